using Fensaro.Common;
using RearViewCamera.Game;
using RearViewCamera.Logic;
using UnityEngine;

namespace RearViewCamera.Testing
{
    /// <summary>
    /// In-game checks of the rear view. Each returns a line starting with PASS, FAIL or SKIP.
    /// </summary>
    internal static class InGameTests
    {
        private static string Startup_ConfigBound ()
        {
            if (ModSettings.EnableAll == null) return "FAIL: ModSettings.Bind did not run (EnableAll is null)";
            if (!ModSettings.On) return "SKIP: EnableAll is off in the config";

            return "PASS: EnableAll on, small key " + ModSettings.SmallCameraKey.Value
                + " (" + ModSettings.SmallCameraKeyMode.Value + "), full-screen key " + ModSettings.FullScreenKey.Value
                + ", height " + ModSettings.SmallHeight.Value + " px";
        }

        private static string World_SmallCameraLayout ()
        {
            // The minimap edges are used only when found; otherwise both are passed as null so
            // Place falls back to its own spot.
            bool fromMap = RearViewController.TryMinimapEdges (out float right, out float bottom);
            int screenW = Screen.width, screenH = Screen.height, height = ModSettings.SmallHeight.Value;
            HudRect r = SmallCameraLayout.Place (screenW, screenH, height,
                fromMap ? right : (float?) null, fromMap ? bottom : (float?) null,
                ModSettings.MinimapGap.Value, ModSettings.ScreenMargin.Value,
                ModSettings.SmallOffsetX.Value, ModSettings.SmallOffsetY.Value, null, ModSettings.StatusEffects.Value);
            ModLog.Verbose ("InGameTests: World_SmallCameraLayout " + r
                + (fromMap ? " (minimap right " + right.ToString ("F0") + ", bottom " + bottom.ToString ("F0") + " px)" : " (no minimap)"));
            // Half a pixel of slack on the right and bottom edges lets a rounded width or height
            // that lands exactly on the screen edge still count as on screen.
            bool onScreen = r.X >= 0f && r.Y >= 0f
                            && r.X + r.Width <= Screen.width + 0.5f && r.Y + r.Height <= Screen.height + 0.5f;
            // The width must equal the height times 16/9 rounded to a whole pixel, e.g. a height
            // of 180 px needs a width of 320 px.
            bool ratio = System.Math.Abs (r.Width - System.Math.Round (r.Height * 16.0 / 9.0)) < 0.5;

            if (!onScreen) return "FAIL: small window " + r + " is not fully on the " + Screen.width + "x" + Screen.height + " screen";
            if (!ratio) return "FAIL: small window " + r.Width + "x" + r.Height + " px is not 16:9";
            // The layout checks come first, so a window with no minimap still fails when it is off
            // screen or not 16:9, and is only skipped when it passes both.
            if (!r.UnderMinimap) return "SKIP: no visible minimap, the window would be top-right: " + r;

            return "PASS: " + r;
        }

        private static string World_KeyBindings ()
        {
            KeyBindings kb = RearViewController.KeyUse;
            string detail = "small " + ModSettings.SmallCameraKey.Value + " -> " + kb.SmallKey + " (" + kb.SmallState + "), full "
                            + ModSettings.FullScreenKey.Value + " -> " + kb.FullKey + " (" + kb.FullState + ")";

            // A key that falls back to its backup is still a pass; only a key whose backup is also
            // taken fails.
            if (kb.SmallState == KeyState.Off || kb.FullState == KeyState.Off) return "FAIL: a key and its backup are taken - " + detail;

            return "PASS: " + detail;
        }

        private static string World_ShownMode ()
        {
            RearViewMode mode = RearViewController.Shown;

            if (mode != RearViewMode.Off) return "PASS: " + mode + (mode == RearViewMode.Small ? ", window " + RearViewController.LastRect : "");

            return "SKIP: rear view is off (press N or hold J, then PageDown)";
        }
    }
}
