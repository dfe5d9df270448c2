/*
 * Self-checks, each returning one line that starts with PASS, FAIL or SKIP. They read the bound
 * settings and recompute the small window's placement from the current screen, minimap and
 * settings. They also check the key ownership the controller tracks, probe where the rear camera
 * lands when asked to sit underground, and report the current mode. SKIP marks a check that cannot
 * run in the present state, such as no local player or the mod switched off.
 */
using System;
using KydlCore.Common;
using RearViewCamera.Logic;
using UnityEngine;

namespace RearViewCamera.Testing;

/// <summary>Pure functions backing the in-game self-test and the console hooks - no rendering.</summary>
internal static class InGameTests
{
    /// <summary>The keys are bound and the settings are read.</summary>
    private static string Startup_ConfigBound()
    {
        // Checked first: the remaining lines dereference the settings and would throw if binding
        // had not happened.
        if (ModSettings.EnableMod == null)
        {
            return "FAIL: ModSettings.Bind did not run (EnableMod is null)";
        }
        if (!ModSettings.On)
        {
            return "SKIP: EnableMod is off in the config";
        }
        return "PASS: EnableMod on, small key " + ModSettings.SmallCameraKey.Value +
            " (" + ModSettings.SmallCameraKeyMode.Value +
            "), full-screen key " + ModSettings.FullScreenKey.Value +
            ", height " + ModSettings.SmallHeight.Value + " px";
    }

    /// <summary>The small window is on screen and clear of the minimap it sits under.</summary>
    private static string World_SmallCameraLayout()
    {
        // Computed here rather than read from the cached LastRect: the settings the
        // layout is computed from may have changed since the window was last drawn,
        // and the test has to describe the configuration the player is looking at.
        var hadMinimap = RearViewController.TryMinimapEdges(out float minimapRight, out float minimapBottom);
        // Both minimap edges are passed as null together when no minimap was found.
        var geometry = new MinimapAnchor(
            hadMinimap ? minimapRight : (float?)null,
            hadMinimap ? minimapBottom : (float?)null,
            ModSettings.MinimapGap.Value,
            ModSettings.ScreenMargin.Value);
        var rect = SmallCameraLayout.Place(
            new ScreenSize(Screen.width, Screen.height), ModSettings.SmallHeight.Value,
            geometry, ModSettings.SmallOffsetX.Value, ModSettings.SmallOffsetY.Value, null,
            ModSettings.StatusEffects.Value);

        ModLog.Verbose("InGameTests: World_SmallCameraLayout " + rect +
            (hadMinimap ? " (minimap right " + minimapRight.ToString("F0") +
                ", bottom " + minimapBottom.ToString("F0") + " px)" : " (no minimap)"));

        // Half a pixel of slack lets a rectangle that ends on the screen edge after float rounding
        // still count as inside.
        var insideScreen = rect.X >= 0f && rect.Y >= 0f &&
            rect.X + rect.Width <= Screen.width + 0.5f &&
            rect.Y + rect.Height <= Screen.height + 0.5f;
        // Width must match the rounded 16:9 width for the height: height 270 gives 270*16/9 = 480,
        // so only widths strictly between 479.5 and 480.5 pass.
        var aspect16x9 = Math.Abs(rect.Width - Math.Round(rect.Height * 16.0 / 9.0)) < 0.5;
        // Screen and aspect failures are reported before the minimap check, so a bad rectangle
        // fails even when there is no minimap.
        if (!insideScreen)
        {
            return "FAIL: small window " + rect + " is not fully on the " +
                Screen.width + "x" + Screen.height + " screen";
        }
        if (!aspect16x9)
        {
            return "FAIL: small window " + rect.Width + "x" + rect.Height + " px is not 16:9";
        }
        if (!rect.UnderMinimap)
        {
            return "SKIP: no visible minimap, the window would be top-right: " + rect;
        }
        return "PASS: " + rect;
    }

    /// <summary>Both keys are still this mod's, not taken over by another.</summary>
    private static string World_KeyBindings()
    {
        // The controller may have moved a key to its backup. Only Off, where both the key and its
        // backup are taken, fails, so running on a backup key still passes.
        var use = RearViewController.KeyUse;
        var detail = "small " + ModSettings.SmallCameraKey.Value + " -> " + use.SmallKey +
            " (" + use.SmallState + "), full " + ModSettings.FullScreenKey.Value +
            " -> " + use.FullKey + " (" + use.FullState + ")";
        if (use.SmallState == KeyState.Off || use.FullState == KeyState.Off)
        {
            return "FAIL: a key and its backup are taken - " + detail;
        }
        return "PASS: " + detail;
    }

    /// <summary>Where the camera ends up when it is asked to sit buried in the terrain.</summary>
    private static string World_CameraOutOfTerrain()
    {
        var player = Player.m_localPlayer;
        if (player == null)
        {
            return "SKIP: no local player";
        }
        var eye = player.GetEyePoint();
        // 12 m behind the player, dug 6 m into the ground.
        var buried = eye - player.transform.forward * 12f;
        var zones = ZoneSystem.instance;
        if (zones == null)
        {
            return "SKIP: no ZoneSystem";
        }
        // Ground is sampled at the point behind the player, then the point is set 6 m below it, so
        // the request is buried whatever the terrain height.
        var ground = zones.GetGroundHeight(buried);
        buried.y = ground - 6f;

        var hidden = Rendering.RearViewRenderer.OutOfTerrain(eye, buried);
        // Ground is sampled again at the returned position, because the camera may have moved
        // sideways as well as up; it must end at least 0.4 m above the ground there.
        var groundHere = zones.GetGroundHeight(hidden);
        var outside = hidden.y >= groundHere + 0.4f;
        var detail = "wanted " + (ground - buried.y).ToString("F1") + " m under the ground, camera ends " +
            (hidden.y - groundHere).ToString("F2") + " m above it (min 0.40), moved " +
            Vector3.Distance(buried, hidden).ToString("F1") + " m";
        ModLog.Verbose("InGameTests: World_CameraOutOfTerrain " + detail);
        return (outside ? "PASS: " : "FAIL: ") + detail;
    }

    /// <summary>Which mode the live window is in right now.</summary>
    private static string World_ShownMode()
    {
        // LastRect is added only in Small mode.
        var mode = RearViewController.Shown;
        return mode == RearViewMode.Off
            ? "SKIP: rear view is off (press N or hold J, then PageDown)"
            : "PASS: " + mode +
               (mode == RearViewMode.Small ? ", window " + RearViewController.LastRect : "");
    }
}
