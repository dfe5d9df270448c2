/*
 * Computes the small picture's pixel rectangle from the screen size, a requested height, the
 * minimap's corner and the drag offsets, without reading any Unity state. Place clamps the height,
 * derives a 16:9 width, picks an anchor under the minimap or in the top-right corner, may lower it
 * below the status icon plate, adds the offsets, and clamps the result into the screen. HudRect is
 * the result, with flags saying how it was placed. ScreenSize and MinimapAnchor are read-only
 * inputs built by the caller each frame.
 */
using RearViewCamera.Core;

namespace RearViewCamera.Logic
{
    /// <summary>
    /// Where the small camera's picture sits on the screen, and how big: the
    /// size stepper's height presets and the free drag offset, which has to
    /// stay on the screen and may push the picture in under the minimap.
    /// </summary>
    /// <remarks>
    /// Every screen number is given in and out rather than read from Unity's
    /// Screen and RectTransform.
    /// </remarks>
    internal static class SmallCameraLayout
    {
        /// <summary>Picture height of the smallest size.</summary>
        internal const int MinHeight = 360;
        /// <summary>Picture height of the largest size (1.5x the small picture's 360 px).</summary>
        internal const int MaxHeight = 540;
        /// <summary>Picture height of a fresh install's small picture (16 to 9 at 800 x 450).</summary>
        internal const int DefaultHeight = 450;

        /// <summary>
        /// The height clamped onto the size presets.
        /// </summary>
        internal static int ClampHeight(int height)
        {
            if (RuleLog.IsOn()) RuleLog.Every("SmallCameraLayout.ClampHeight", 2.0, string.Format("SmallCameraLayout.ClampHeight(height={0})", height));
            // Example: 300 gives 360, 600 gives 540, and 450 passes unchanged.
            int clamped = System.Math.Max(MinHeight, System.Math.Min(MaxHeight, height));
            if (RuleLog.IsOn()) RuleLog.Every("SmallCameraLayout.ClampHeight:74", 2.0, string.Format("SmallCameraLayout.ClampHeight: returns {0} (line 74)", clamped));
            return clamped;
        }

        /// <summary>
        /// The width matching the 16:9 aspect of the height, in whole pixels:
        /// a 360 px height yields a 640 px width.
        /// </summary>
        internal static int WidthFor(int height)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SmallCameraLayout.WidthFor(height={0})", height));
            // Clamps again, so any height maps to a preset width: 450 gives 800 and 540 gives 960,
            // each rounded to whole pixels.
            int width = (int)System.Math.Round(ClampHeight(height) * 16.0 / 9.0);
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SmallCameraLayout.WidthFor: returns {0} (line 81)", width));
            return width;
        }

        /// <summary>
        /// Where the picture stands on a screen of that size: under the minimap
        /// while there is one, in the top-right corner otherwise, and below the
        /// status icon plate when the placement is Under and the plate overlaps
        /// the picture. The free drag offset moves it from there, and the
        /// result is kept inside the screen.
        /// </summary>
        internal static HudRect Place(ScreenSize screen, int height, MinimapAnchor map, float offsetX, float offsetY,
            HudRect? icons = null, StatusIconPlacement placement = StatusIconPlacement.OnTop)
        {
            int screenWidth = screen.Width;
            int screenHeight = screen.Height;
            float? mapRight = map.Right;
            float? mapBottom = map.Bottom;
            float mapGap = map.Gap;
            float mapMargin = map.Margin;
            // Width is derived from the clamped height, so the rectangle always keeps 16:9
            // whatever height the caller passes.
            int h = ClampHeight(height);
            int w = WidthFor(h);
            // Both corner values must be present; with either one null the picture falls back to
            // the top-right corner.
            bool underMinimap = mapRight.HasValue && mapBottom.HasValue;
            // The picture's right edge lines up with the minimap's right edge, or sits the margin
            // in from the screen's right edge.
            float anchorRight = underMinimap ? mapRight.Value : screenWidth - mapMargin;
            float anchorTop = underMinimap ? mapBottom.Value + mapGap : mapMargin;
            bool underIcons = false;
            // A plate of zero width or height is treated as absent, and the Behind and OnTop
            // placements never move the picture.
            if (placement == StatusIconPlacement.Under && icons.HasValue && icons.Value.Width > 0f && icons.Value.Height > 0f)
            {
                // When the icon plate overlaps the picture, the picture moves
                // below the plate, set apart by the same gap as from the minimap.
                HudRect plate = icons.Value;
                // The plate overlaps horizontally with the picture's span after the X offset, and
                // its bottom plus the gap reaches below the anchor top. The plate's top edge is
                // not compared, and the Y offset is not part of this test.
                if ((plate.X < anchorRight + offsetX) &&
                    (plate.Right > anchorRight - w + offsetX) &&
                    (plate.Bottom + mapGap > anchorTop))
                {
                    // Only the anchor moves; the Y offset is still added afterwards, so a dragged
                    // picture keeps its drag relative to the plate.
                    anchorTop = plate.Bottom + mapGap;
                    underIcons = true;
                }
            }
            float rawX = anchorRight - w + offsetX;
            float rawY = anchorTop + offsetY;
            // The upper bound is never below zero, so a picture wider or taller than the screen is
            // pinned to the left or top edge. Example: 1920 x 1080 screen, height 360, width 640,
            // no minimap, margin 20: rawX is 1260 and rawY 20. With an X offset of 800, rawX is
            // 2060, x clamps to 1280 and Clamped is set.
            float x = Clamp(rawX, 0f, System.Math.Max(0f, screenWidth - w));
            float y = Clamp(rawY, 0f, System.Math.Max(0f, screenHeight - h));
            // Clamped compares the final position with the raw one using a 0.01 px tolerance.
            return new HudRect
            {
                X = x, Y = y, Width = w, Height = h,
                UnderMinimap = underMinimap, UnderIcons = underIcons,
                Clamped = System.Math.Abs(x - rawX) > 0.01f || System.Math.Abs(y - rawY) > 0.01f
            };
        }

        static float Clamp(float v, float min, float max)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SmallCameraLayout.Clamp(v={0}, min={1}, max={2})", v, min, max));
            // Callers here always pass min no greater than max, so the order of the two tests does
            // not matter.
            float clamped = v < min ? min : (v > max ? max : v);
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("SmallCameraLayout.Clamp: returns {0} (line 130)", clamped));
            return clamped;
        }
    }

    /// <summary>
    /// One frame's rectangle for the small camera's picture: inside the game
    /// window, measured from its top-left corner with Y growing downward to
    /// match the screen.
    /// </summary>
    internal struct HudRect
    {
        /// <summary>Left edge in pixels.</summary>
        internal float X;
        /// <summary>Top edge in pixels.</summary>
        internal float Y;
        /// <summary>Width in pixels.</summary>
        internal float Width;
        /// <summary>Height in pixels.</summary>
        internal float Height;
        /// <summary>True when the offset pushed the rectangle inside the screen.</summary>
        internal bool Clamped;
        /// <summary>True when the picture sits under the minimap rather than top-right.</summary>
        internal bool UnderMinimap;
        /// <summary>True when the picture sits below the status icon plate of its corner.</summary>
        internal bool UnderIcons;

        /// <summary>The rectangle's right edge in pixels.</summary>
        internal float Right { get { return X + Width; } }
        /// <summary>The rectangle's bottom edge in pixels.</summary>
        internal float Bottom { get { return Y + Height; } }

        /// <summary>
        /// True when the two rectangles are the same within half a pixel, so a
        /// caller can skip re-applying a frame that did not change.
        /// </summary>
        internal bool SameAs(HudRect o)
        {
            if (RuleLog.IsOn()) RuleLog.Every("HudRect.SameAs", 2.0, string.Format("HudRect.SameAs(o={0})", o));
            // Compares only position and size; the three flags are ignored, so a frame that
            // differs only in a flag counts as unchanged.
            bool same = System.Math.Abs(X - o.X) < 0.5f && System.Math.Abs(Y - o.Y) < 0.5f &&
                System.Math.Abs(Width - o.Width) < 0.5f && System.Math.Abs(Height - o.Height) < 0.5f;
            if (RuleLog.IsOn()) RuleLog.Every("HudRect.SameAs:23", 2.0, string.Format("HudRect.SameAs: returns {0} (line 23)", same));
            return same;
        }

        public override string ToString()
        {
            if (RuleLog.IsOn()) RuleLog.Every("HudRect.ToString", 2.0, string.Format("HudRect.ToString() - {0:F0}x{1:F0} at ({2:F0}, {3:F0})", Width, Height, X, Y));
            // Sizes and positions are printed rounded to whole pixels, followed by the placement
            // flags in words.
            return Width.ToString("F0") + "x" + Height.ToString("F0") + " px at (" +
                X.ToString("F0") + ", " + Y.ToString("F0") + ")" +
                (UnderMinimap ? " under the minimap" : " top-right (no minimap)") +
                (UnderIcons ? ", below the status icons" : "") +
                (Clamped ? ", pushed inside the screen" : "");
        }
    }

    /// <summary>The game window's size in pixels.</summary>
    internal readonly struct ScreenSize
    {
        internal ScreenSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
        internal int Width { get; }
        internal int Height { get; }
    }

    /// <summary>
    /// Where the minimap's frame is this frame: its bottom-right corner and the
    /// picture's clearance, all in screen pixels from the top-left (Y down);
    /// a null corner means there is no minimap to fit under.
    /// </summary>
    internal readonly struct MinimapAnchor
    {
        internal MinimapAnchor(float? right, float? bottom, float gap, float margin)
        {
            if (RuleLog.IsOn()) RuleLog.Every("MinimapAnchor.MinimapAnchor", 2.0, string.Format("MinimapAnchor.MinimapAnchor(right={0}, bottom={1}, gap={2}, margin={3})", new object[] { right, bottom, gap, margin }));
            // The corner values are stored as given; a null in either one is what Place reads as
            // having no minimap.
            Right = right;
            Bottom = bottom;
            Gap = gap;
            Margin = margin;
        }
        internal float? Right { get; }
        internal float? Bottom { get; }
        internal float Gap { get; }
        internal float Margin { get; }
    }
}
