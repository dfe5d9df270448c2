/*
 * Measures parts of the game's HUD for window placement. Resolve finds the HUD, its status-effect
 * icon root and the canvas containing it, and caches them until the HUD instance changes.
 * TryStatusIcons unions the on-screen rectangles of visible icon graphics into one top-down pixel
 * rectangle, and TryHudCanvasOrder reads the root canvas's sorting order. Every result passes
 * through Returns, which traces it at most every two seconds per call site when rule logging is
 * on.
 */
using RearViewCamera.Core;
using System.Collections.Generic;
using RearViewCamera.Logic;
using KydlCore.Common;
using UnityEngine;
using UnityEngine.UI;

namespace RearViewCamera.Game;

/// <summary>
/// Reads where the vanilla HUD puts things, so the small window can sit beside them.
///
/// All of it is guarded: if the HUD is missing, or the HUD canvas is not where expected,
/// the probe reports nothing and the window falls back to its own corner - the mod must
/// never break because the game's UI moved.
/// </summary>
internal sealed class HudProbe
{
    private Hud _hud;
    private RectTransform _iconRoot;
    private Canvas _canvas;

    /// <summary>
    /// Shared buffers, reused on every call so that measuring does not allocate a new array and
    /// list each time.
    /// </summary>
    private static readonly Vector3[] Corners = new Vector3[4];
    private static readonly List<Graphic> Graphics = new List<Graphic>();

    /// <summary>
    /// The screen rectangle (top-left based, pixels) covered by the shown status-effect
    /// icons, or false when none are shown right now.
    /// </summary>
    /// <remarks>
    /// Measured from the icons' own rectangles rather than from the container, which
    /// stretches the whole canvas.
    /// </remarks>
    internal bool TryStatusIcons(out HudRect rect)
    {
        rect = default;
        // With no icon root, or an inactive one, rect stays default and the call returns false.
        if (!Resolve() || !_iconRoot.gameObject.activeInHierarchy)
        {
            return Returns("HudProbe.TryStatusIcons", 27, rect.Width > 0f);
        }

        // Null for overlay canvases, where world corners already are screen points.
        var camera = CanvasCamera();
        var left = float.MaxValue;
        var top = float.MaxValue;   // smallest top-down y is the top of the block
        var right = float.MinValue;
        var bottom = float.MinValue; // largest top-down y is the bottom of the block
        // Counts graphics, not icons, so one icon built from several images adds several to count.
        var count = 0;
        for (var child = 0; child < _iconRoot.childCount; child++)
        {
            if (!(_iconRoot.GetChild(child) is RectTransform rectTransform) ||
                !rectTransform.gameObject.activeInHierarchy)
            {
                continue;
            }
            rectTransform.GetComponentsInChildren(false, Graphics);
            foreach (var graphic in Graphics)
            {
                // Disabled and fully transparent icons are not on screen.
                if (!graphic.enabled || graphic.color.a <= 0.01f)
                {
                    continue;
                }
                graphic.rectTransform.GetWorldCorners(Corners);
                // Corners: 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.
                var topLeft = RectTransformUtility.WorldToScreenPoint(camera, Corners[1]);
                var bottomRight = RectTransformUtility.WorldToScreenPoint(camera, Corners[3]);
                left = Mathf.Min(left, topLeft.x);
                right = Mathf.Max(right, bottomRight.x);
                // Screen.height is bottom-up; HudRect is top-down.
                top = Mathf.Min(top, Screen.height - topLeft.y);
                bottom = Mathf.Max(bottom, Screen.height - bottomRight.y);
                count++;
            }
        }
        // No visible graphic was found: rect stays default and the call returns false.
        if (count == 0)
        {
            return Returns("HudProbe.TryStatusIcons", 47, count > 0);
        }
        rect = new HudRect
        {
            X = left,
            Y = top,
            Width = right - left,
            Height = bottom - top,
        };
        // True only for a rectangle with positive width and height.
        return Returns("HudProbe.TryStatusIcons", 49, rect.Width > 0f && rect.Height > 0f);
    }

    /// <summary>
    /// The sorting order of the HUD canvas, so the small window can be drawn relative to it.
    /// </summary>
    internal bool TryHudCanvasOrder(out int order)
    {
        order = 0;
        if (!Resolve() || _canvas == null)
        {
            return Returns("HudProbe.TryHudCanvasOrder", 58, _canvas != null);
        }
        var root = _canvas.rootCanvas;
        // order is set even when the result is false; false here means the root canvas is not
        // screen-space overlay.
        order = root.sortingOrder;
        return Returns("HudProbe.TryHudCanvasOrder", 61, root.renderMode == RenderMode.ScreenSpaceOverlay);
    }

    private bool Resolve()
    {
        var hud = Hud.instance;
        // Cache hit when the HUD instance is unchanged and either there is no HUD or its icon root
        // was already found. A HUD whose icon root was missing is looked up again on every call.
        if (hud == _hud && (_hud == null || _iconRoot != null))
        {
            return Returns("HudProbe.Resolve", 67, _iconRoot != null);
        }
        _hud = hud;
        _iconRoot = hud != null ? hud.m_statusEffectListRoot : null;
        // The canvas is taken from the icon root's parents, so it is the one that draws the icons.
        _canvas = _iconRoot != null ? _iconRoot.GetComponentInParent<Canvas>() : null;
        var rootCanvas = _canvas != null ? _canvas.rootCanvas : null;
        ModLog.Verbose("HudProbe: status icons root " +
            (_iconRoot != null ? _iconRoot.name + " (" + _iconRoot.childCount + " children)" : "not found") +
            ", canvas " + (rootCanvas != null
                ? rootCanvas.name + " " + rootCanvas.renderMode + " order " + rootCanvas.sortingOrder
                : "none"));
        return Returns("HudProbe.Resolve", 74, _iconRoot != null);
    }

    /// <summary>
    /// The camera UI elements are measured against, or null for overlay canvases (whose
    /// element positions are already screen positions).
    /// </summary>
    private Camera CanvasCamera()
    {
        var root = _canvas != null ? _canvas.rootCanvas : null;
        // A camera canvas yields its world camera; an overlay canvas, or no canvas, yields null.
        var camera = root != null && root.renderMode != RenderMode.ScreenSpaceOverlay
            ? root.worldCamera
            : null;
        return Returns("HudProbe.CanvasCamera", 81, camera);
    }

    // Traces a return value, at most once every two seconds per call site.
    private static T Returns<T>(string method, int line, T value)
    {
        var site = method + ":" + line;
        // The site key joins the method name to the integer the caller passes. The value is
        // returned unchanged whether or not it is traced.
        if (RuleLog.IsOn() && ModLog.IsDue(site, 2d))
        {
            ModLog.Every(site, 2d, string.Format("{0}: returns {1} (line {2})", method, value, line));
        }
        return value;
    }
}
