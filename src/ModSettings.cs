/*
 * Holds the mod's settings as static config entries, two gamepad combos and a set of Tunables with
 * defaults and ranges. The entries stay null until Bind runs, so the On property counts a null
 * switch as on. Old reads boolean values from the config file's orphaned entries, meaning lines
 * left in the file whose keys are no longer bound. Bind uses it so a switch under an earlier key
 * name keeps its saved value when it gets a new name.
 */
using System;
using System.Collections;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using KydlCore.Common;
using RearViewCamera.Core;
using RearViewCamera.Logic;

namespace RearViewCamera
{
    internal static partial class ModSettings
    {
        /// <summary>
        /// Null until Bind; readers that may run earlier must null-check, as On does.
        /// </summary>
        public static ConfigEntry<bool>    EnableMod;// master switch, off = no rear view
        public static ConfigEntry<KeyCode> SmallCameraKey;
        /// <summary>
        /// Chooses how SmallCameraKey and SmallCameraPad act: press to toggle, or show only while
        /// held.
        /// </summary>
        public static ConfigEntry<SmallCameraMode> SmallCameraKeyMode;
        public static ConfigEntry<KeyCode> FullScreenKey;
        /// <summary>
        /// Plain fields, not ConfigEntry values; Bind fills them through KyPadCombo.Bind, and the
        /// final null check in Bind does not cover them.
        /// </summary>
        public static KyPadCombo SmallCameraPad; public static KyPadCombo FullScreenPad;// optional gamepad combos (mirror of the keys)
        /// <summary>
        /// Bind limits this to 360–540 px; the width follows at 16:9.
        /// </summary>
        public static ConfigEntry<int> SmallHeight;
        public static ConfigEntry<int> SmallOffsetX;
        public static ConfigEntry<int> SmallOffsetY;
        /// <summary>
        /// Chooses among Under, Behind and OnTop for the small camera and the status-effect icons
        /// under the minimap.
        /// </summary>
        public static ConfigEntry<StatusIconPlacement> StatusEffects;
        public static ConfigEntry<float> CameraDistance;
        public static ConfigEntry<float> CameraHeight;
        public static ConfigEntry<float> FieldOfView;
        /// <summary>
        /// Bind limits this to 5–60 redraws per second.
        /// </summary>
        public static ConfigEntry<int> UpdateFps;
        public static ConfigEntry<bool> MirrorImage;
        /// <summary>
        /// Also read by the logging predicates set up in Plugin.Awake, which switch verbose output
        /// on and off at run time.
        /// </summary>
        public static ConfigEntry<bool> DebugLog;
        /// <summary>
        /// Counts as on before Bind has created EnableMod, so early callers see the mod as enabled.
        /// </summary>
        public static bool On => EnableMod == null || EnableMod.Value;

        // Old(c,...) -> bool value of the first section+key found among the config file's orphaned entries; true if none is found.
        private static bool Old(ConfigFile c, params string[] sectionAndKey)
        { if (RuleLog.IsOn()) ModLog.Verbose("ModSettings.Old(c=" + c + ")");
            // Read by reflection with public and non-public flags; if the property is missing, od
            // is null, the loop never runs and the result is true.
            PropertyInfo pi = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            IDictionary od = pi != null ? pi.GetValue(c, null) as IDictionary : null;
            // The arguments come in section/key pairs, and a lone trailing element is ignored; for
            // ("General","Enable mod","General","EnableAll") the pair General/Enable mod is
            // checked first, then General/EnableAll.
            for (int i = 0; od != null && i + 1 < sectionAndKey.Length; i += 2)
            {
                ConfigDefinition d = new ConfigDefinition(sectionAndKey[i], sectionAndKey[i + 1]);
                // Orphaned values are raw strings, trimmed before parsing, so " false " gives
                // false; a missing or non-boolean value moves on to the next pair.
                if (od.Contains(d) && bool.TryParse((od[d] as string ?? "").Trim(), out bool v)) { if (RuleLog.IsOn()) ModLog.Verbose("ModSettings.Old: returns " + v + " (line 86)"); return v; }
            }
            if (RuleLog.IsOn()) ModLog.Verbose("ModSettings.Old: returns true (line 90) - inputs (c=" + c + ")");
            // True when nothing usable is found, so a fresh config gets the switch on.
            return true;
        }

        /// <summary>Render-texture size of the small camera as a fraction of its on-screen size. KydlCore Tunable, not a bound config entry.</summary>
        public static readonly Tunable<float> SmallRenderScale = new Tunable<float>("Rendering", "SmallRenderScale", 1f, 0.25f, 1f, "Render-texture size of the small camera as a fraction of its on-screen size (1 = one rendered pixel per screen pixel)."); // small camera: 1 RT px per on-screen px (no RT upscale)
        /// <summary>
        /// At SmallRenderScale 0.5, an 800x450 small camera would render into a 400x225 texture,
        /// following that Tunable's description; the full-screen limit here ranges from 360 to 2160
        /// with a default of 1080.
        /// </summary>
        public static readonly Tunable<int> FullScreenMaxHeight = new Tunable<int>("Rendering", "FullScreenMaxHeight", FullScreenSize.DefaultMaxHeight, 360, 2160, "Highest render height of the full-screen view, pixels (user: 1080p, upscaled to the display); never above the screen height."); // render the full-screen view up to 1080p; never above the screen height

        // ---- Animal lift ---------------------------------------------------------
        /// <summary>How far above an animal's back the rear camera goes when the animal is between player and camera. Metres, 0–2, default 0.5.</summary>
        public static readonly Tunable<float> LiftClearance = new Tunable<float>("Camera", "LiftClearance", 0.5f, 0f, 2f, "R7: how far above an animal's back the rear camera goes when the animal is between player and camera, metres.");
        /// <summary>Highest the rear camera is lifted over an animal, metres, 0.5–6, default 3.</summary>
        public static readonly Tunable<float> LiftMax = new Tunable<float>("Camera", "LiftMax", 3f, 0.5f, 6f, "R7: highest the rear camera is lifted over an animal, metres.");
        /// <summary>The lifted camera tilts down to aim at eye height this far behind the player, metres, 2–30, default 8.</summary>
        public static readonly Tunable<float> LiftLookAhead = new Tunable<float>("Camera", "LiftLookAhead", 8f, 2f, 30f, "R7: the lifted camera tilts down to aim at eye height this far behind the player, metres.");
        /// <summary>How fast the camera moves up / down when an animal comes or goes, metres per second, 0.5–20, default 4.</summary>
        public static readonly Tunable<float> LiftSpeed = new Tunable<float>("Camera", "LiftSpeed", 4f, 0.5f, 20f, "R7: how fast the camera moves up / down when an animal comes or goes, metres per second.");
        /// <summary>Radius of the check for animals between the eyes and the camera, metres, 0.05–1, default 0.3.</summary>
        public static readonly Tunable<float> LiftProbeRadius = new Tunable<float>("Camera", "LiftProbeRadius", 0.3f, 0.05f, 1f, "R7: radius of the check for animals between the eyes and the camera, metres.");

        /// <summary>Layout: 10 px gap under the minimap.</summary>
        public static readonly Tunable<float> MinimapGap = new Tunable<float>("Layout", "MinimapGap", 10f, 0f, 60f, "Space between the bottom of the minimap and the small camera, screen pixels.");
        /// <summary>Layout: 20 px from top/right screen edge.</summary>
        public static readonly Tunable<float> ScreenMargin = new Tunable<float>("Layout", "ScreenMargin", 20f, 0f, 100f, "Distance of the small camera to the top / right screen edge when the minimap is hidden or not found, screen pixels.");
        /// <summary>Layout: 2 px gold-brown frame thickness around the small camera.</summary>
        public static readonly Tunable<float> BorderWidth = new Tunable<float>("Layout", "BorderWidth", 2f, 0f, 8f, "Gold-brown frame around the small camera, screen pixels (0 = no frame).");
        /// <summary>Layout: how long the note on screen stays, user 5 s.</summary>
        public static readonly Tunable<float> NoticeSeconds = new Tunable<float>("Layout", "NoticeSeconds", 5f, 1f, 15f, "How long the note on the left stays when a rear-view key does nothing (user: 5 s), seconds.");

        /// <summary>Test of the error safety net: 1 = throw a fake error every 2 s while the rear view is shown, 0 = off. Default 0.</summary>
        public static readonly Tunable<int> FakeError = new Tunable<int>("Debug", "FakeError", 0, 0, 1, "Test of the error safety net (R4): 1 = while the rear view is shown, throw a fake error every 2 s (each one steps down: no colour grading, plain camera, off for the session). Set back to 0 afterwards.");

        /// <summary>How often the per-frame diagnostic line is written while the rear view is shown.</summary>
        public static readonly Tunable<float> DiagnosticSeconds = new Tunable<float>("Debug", "DiagnosticSeconds", 3f, 1f, 30f, "How often the per-frame diagnostic line is written while the rear view is shown (debug log on), seconds.");
    }
}
