using System;
using KydlCore.Common;
using RearViewCamera.Bootstrap;
using RearViewCamera.Game;
using RearViewCamera.Logic;
using RearViewCamera.Rendering;
using UnityEngine;

namespace RearViewCamera.Testing
{
    /// <summary>The live self-test, run through the selftest hook: reads back what the controller has built and decided.
    /// Each check returns "PASS:", "FAIL:" or "SKIP:"; a skip says what was missing instead of passing vacuously.</summary>
    internal static class InGameTests
    {
        private static string Startup_ConfigBound()
        {
            if (ModSettings.EnableMod == null) return "FAIL: ModSettings.Bind did not run (EnableMod is null)";
            if (!ModSettings.On) return "SKIP: EnableMod is off in the config";
            return "PASS: EnableMod on, small key " + ModSettings.SmallCameraKey.Value + " (" + ModSettings.SmallCameraKeyMode.Value + "), full-screen key " + ModSettings.FullScreenKey.Value + ", height " + ModSettings.SmallHeight.Value + " px";
        }

        private static string World_SmallCameraLayout()
        {
            // With no minimap, both anchor edges are null.
            bool hasMinimap = RearViewController.TryMinimapEdges(out float right, out float bottom);
            var anchor = new MinimapAnchor(
                hasMinimap ? (float?)right : null,
                hasMinimap ? (float?)bottom : null,
                ModSettings.MinimapGap.Value, ModSettings.ScreenMargin.Value);
            var rect = SmallCameraLayout.Place(
                new ScreenSize(Screen.width, Screen.height), ModSettings.SmallHeight.Value,
                anchor, ModSettings.SmallOffsetX.Value, ModSettings.SmallOffsetY.Value,
                null, ModSettings.StatusEffects.Value);
            ModLog.Verbose("InGameTests: World_SmallCameraLayout " + rect + (hasMinimap ? " (minimap right " + right.ToString("F0") + ", bottom " + bottom.ToString("F0") + " px)" : " (no minimap)"));

            // The 0.5 px allowance absorbs float rounding at the right and bottom screen edges.
            bool onScreen = rect.X >= 0f && rect.Y >= 0f
                            && rect.X + rect.Width <= Screen.width + 0.5f
                            && rect.Y + rect.Height <= Screen.height + 0.5f;
            // Width must equal the height times 16/9, rounded: a height of 270 px needs a width of
            // 480 px.
            bool sixteenNine = Math.Abs(rect.Width - Math.Round(rect.Height * 16.0 / 9.0)) < 0.5;
            if (!onScreen) return "FAIL: small window " + rect + " is not fully on the " + Screen.width + "x" + Screen.height + " screen";
            if (!sixteenNine) return "FAIL: small window " + rect.Width + "x" + rect.Height + " px is not 16:9";
            // Reached only when the window is on screen and 16:9; without a minimap the placement
            // is still checked but reported as a skip.
            if (!rect.UnderMinimap) return "SKIP: no visible minimap, the window would be top-right: " + rect;
            return "PASS: " + rect;
        }

        private static string World_KeyBindings()
        {
            KeyBindings bindings = RearViewController.KeyUse;
            string report = "small " + ModSettings.SmallCameraKey.Value + " -> " + bindings.SmallKey + " (" + bindings.SmallState + "), full " + ModSettings.FullScreenKey.Value + " -> " + bindings.FullKey + " (" + bindings.FullState + ")";
            // A key on its backup still passes; only a key that is off, with its backup taken as
            // well, fails.
            if (bindings.SmallState == KeyState.Off || bindings.FullState == KeyState.Off)
                return "FAIL: a key and its backup are taken - " + report;
            return "PASS: " + report;
        }

        private static string World_CameraOutOfTerrain()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return "SKIP: no local player";

            // a point down in the ground behind the player - the renderer must lift it above the surface
            Vector3 tip = player.GetEyePoint();
            Vector3 back = -player.transform.forward;
            // Aims 12 m straight behind the eye point, then puts that point 6 m under the ground.
            Vector3 wanted = tip + back * 12f;
            ZoneSystem zone = ZoneSystem.instance;
            if (zone == null) return "SKIP: no ZoneSystem";
            float ground = zone.GetGroundHeight(wanted);
            wanted.y = ground - 6f;
            Vector3 clamped = RearViewRenderer.OutOfTerrain(tip, wanted);
            // Ground is measured again at the clamped point, because the camera may have moved to
            // ground of another height.
            float after = zone.GetGroundHeight(clamped);
            // Passes only when the camera ends at least 0.4 m above the ground under its final
            // position.
            bool lifted = clamped.y >= after + 0.4f;
            string note = "wanted " + (wanted.y - ground).ToString("F1") + " m under the ground, camera ends " + (clamped.y - after).ToString("F2") + " m above it (min 0.40), moved " + Vector3.Distance(wanted, clamped).ToString("F1") + " m";
            ModLog.Verbose("InGameTests: World_CameraOutOfTerrain " + note);
            return (lifted ? "PASS: " : "FAIL: ") + note;
        }

        private static string World_ShownMode()
        {
            RearViewMode mode = RearViewController.Shown;
            return mode == RearViewMode.Off ? "SKIP: rear view is off (press N or hold J, then PageDown)" : "PASS: " + mode + (mode == RearViewMode.Small ? ", window " + RearViewController.LastRect : "");
        }
    }
}
