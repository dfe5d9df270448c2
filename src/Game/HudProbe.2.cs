using System.Collections.Generic;
using KydlCore.Common;
using RearViewCamera.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace RearViewCamera.Game
{
    /// <summary>The HUD's status icons in screen space, for the no-overlap window placement.
    /// Measured from the icons' Graphics, whose rectTransform is the icon's own visual rect.</summary>
    internal sealed class HudProbe
    {
        /// <summary>The visible icons' bounding rect in screen pixels counted from the top; false when none is visible or there is no Hud.</summary>
        internal bool TryStatusIcons(out HudRect rect)
        {
            rect = default(HudRect);
            // Returns false when no Hud or icon root is found, or when the icon root is inactive.
            if (!Resolve() || !_iconRoot.gameObject.activeInHierarchy) return false;

            Camera canvasCamera = CanvasCamera();
            float left = float.MaxValue, right = float.MinValue, top = float.MaxValue, bottom = float.MinValue;
            int corners = 0;

            for (int i = 0; i < _iconRoot.childCount; i++)
            {
                var icon = _iconRoot.GetChild(i) as RectTransform;
                if (icon == null || !icon.gameObject.activeInHierarchy) continue;
                icon.GetComponentsInChildren(false, Graphics);
                foreach (Graphic graphic in Graphics)
                {
                    // Disabled graphics and ones faded to an alpha of 0.01 or less are left out of
                    // the bounds.
                    if (!graphic.enabled || graphic.color.a <= 0.01f) continue; // an icon faded out
                    graphic.rectTransform.GetWorldCorners(Corners);
                    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so 1
                    // and 3 span the rect.
                    Vector2 low = RectTransformUtility.WorldToScreenPoint(canvasCamera, Corners[1]); // top-left
                    Vector2 high = RectTransformUtility.WorldToScreenPoint(canvasCamera, Corners[3]); // bottom-right
                    left = Mathf.Min(left, low.x);
                    right = Mathf.Max(right, high.x);
                    // Screen points count up from the bottom, so y is flipped: on a 1080 px
                    // screen, y 1000 becomes 80 px from the top.
                    top = Mathf.Min(top, Screen.height - low.y);
                    bottom = Mathf.Max(bottom, Screen.height - high.y);
                    corners++;
                }
            }

            // No visible graphic at all leaves the rect at its default and returns false.
            if (corners == 0) return corners > 0;
            rect = new HudRect { X = left, Y = top, Width = right - left, Height = bottom - top };
            // A rect with no width or no height counts as no icons.
            return rect.Width > 0f && rect.Height > 0f;
        }

        /// <summary>The HUD's root canvas order, for diagnostics; true only for an overlay canvas.</summary>
        internal bool TryHudCanvasOrder(out int order)
        {
            order = 0;
            // The order stays 0 when nothing resolves.
            if (!Resolve() || _canvas == null) return _canvas != null;
            Canvas root = _canvas.rootCanvas;
            order = root.sortingOrder;
            // The order is filled in for any canvas, but the result is true only for an overlay.
            return root.renderMode == RenderMode.ScreenSpaceOverlay;
        }

        private bool Resolve()
        {
            Hud hud = Hud.instance;
            // Uses the cached lookup while the Hud is unchanged; the same Hud whose icon root was
            // not found is looked up again on every call.
            if (hud == _hud && (_hud == null || _iconRoot != null)) return _iconRoot != null;
            _hud = hud;
            _iconRoot = hud != null ? hud.m_statusEffectListRoot : null;
            _canvas = _iconRoot != null ? _iconRoot.GetComponentInParent<Canvas>() : null;
            Canvas root = _canvas != null ? _canvas.rootCanvas : null;
            ModLog.Verbose("HudProbe: status icons root " + (_iconRoot != null ? _iconRoot.name + " (" + _iconRoot.childCount + " children)" : "not found") + ", canvas " + (root != null ? root.name + " " + root.renderMode + " order " + root.sortingOrder : "none"));
            return _iconRoot != null;
        }

        // an overlay canvas has no camera
        private Camera CanvasCamera()
        {
            Canvas root = _canvas != null ? _canvas.rootCanvas : null;
            return root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
        }

        private Hud _hud;
        private RectTransform _iconRoot;
        private Canvas _canvas;
        /// <summary>
        /// Shared buffers, refilled on every call so scanning the icons allocates nothing per
        /// graphic.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];
        private static readonly List<Graphic> Graphics = new List<Graphic>();
    }
}
