namespace RearViewCamera.Game
{
    using System.Collections.Generic;
    using Fensaro.Common;
    using RearViewCamera.Logic;
    using UnityEngine;
    using UnityEngine.UI;

    // Reads the game's own HUD, used only to keep the rear view clear of the status icons. What is
    // found is logged, so a renamed field shows up in the log rather than as a silent miss.
    internal sealed class HudProbe
    {
        /// <summary>
        /// Shared buffers avoid allocating every call; they are not safe to use from more than one
        /// thread at once.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];
        private static readonly List<Graphic> Graphics = new List<Graphic>();

        private Hud _hud;
        private RectTransform _iconRoot;
        private Canvas _canvas;

        // The on-screen footprint of the status effect icons (buff / debuff icons), in screen pixels
        // with (0,0) at the top left - the same convention as HudRect. False when the HUD or the icon
        // root is not up, or no icon is visible.
        internal bool TryStatusIcons(out HudRect rect)
        {
            rect = new HudRect();
            // Always false here, since the rect was just emptied.
            if (!Resolve() || !_iconRoot.gameObject.activeInHierarchy) { return rect.Width > 0.0f; }
            var camera = CanvasCamera();
            var left = float.MaxValue;
            var bottom = float.MaxValue;
            var right = float.MinValue;
            var top = float.MinValue;
            var seen = 0;
            for (var i = 0; i < _iconRoot.childCount; i++)
            {
                var child = _iconRoot.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) { continue; }
                child.GetComponentsInChildren(false, Graphics);
                foreach (var graphic in Graphics)
                {
                    // Hidden or almost fully transparent icons do not take up room.
                    if (!graphic.enabled || graphic.color.a <= 0.01f) { continue; }
                    graphic.rectTransform.GetWorldCorners(Corners);
                    // Corner 1 is the top-left and corner 3 the bottom-right in world space; Y is
                    // flipped to the top-left origin below, so after the flip "bottom" holds the
                    // smaller Y, the rectangle's top edge.
                    var bl = RectTransformUtility.WorldToScreenPoint(camera, Corners[1]);
                    var tr = RectTransformUtility.WorldToScreenPoint(camera, Corners[3]);
                    left = Mathf.Min(left, bl.x);
                    right = Mathf.Max(right, tr.x);
                    bottom = Mathf.Min(bottom, Screen.height - bl.y);
                    top = Mathf.Max(top, Screen.height - tr.y);
                    seen++;
                }
            }
            if (seen == 0) { return seen > 0; }
            rect = new HudRect { X = left, Y = bottom, Width = right - left, Height = top - bottom };
            return rect.Width > 0.0f && rect.Height > 0.0f;
        }

        // The HUD's root canvas sorting order; true only when that canvas is a screen-space-overlay one.
        internal bool TryHudCanvasOrder(out int order)
        {
            order = 0;
            if (!Resolve() || _canvas == null) { return _canvas != null; }
            var root = _canvas.rootCanvas;
            order = root.sortingOrder;
            return root.renderMode == RenderMode.ScreenSpaceOverlay;
        }

        // Re-finds the status icon root when the HUD instance changes (scene reload) and logs the fields
        // it found, so a renamed field shows up in the log as a failure rather than as a camera that
        // silently stops dodging the icons.
        private bool Resolve()
        {
            var hud = Hud.instance;
            // Re-resolves when the HUD instance changes, or on every call while the icon root is
            // still missing on a live HUD.
            if (hud == _hud && (_hud == null || _iconRoot != null)) { return _iconRoot != null; }
            _hud = hud;
            _iconRoot = hud != null ? hud.m_statusEffectListRoot : null;
            _canvas = _iconRoot != null ? _iconRoot.GetComponentInParent<Canvas>() : null;
            var root = _canvas != null ? _canvas.rootCanvas : null;
            ModLog.Verbose("HudProbe: status icons root "
                + (_iconRoot != null ? _iconRoot.name + " (" + _iconRoot.childCount + " children)" : "not found")
                + ", canvas "
                + (root != null ? root.name + " " + root.renderMode + " order " + root.sortingOrder : "none"));
            return _iconRoot != null;
        }

        // Screen-space-overlay canvases take no camera for RectTransformUtility.WorldToScreenPoint; other
        // canvases need the one rendering them.
        private Camera CanvasCamera()
        {
            var root = _canvas != null ? _canvas.rootCanvas : null;
            // Falls back to null for overlay canvases, as the conversion expects.
            return root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
        }
    }
}
