using System;
using System.Collections;
using System.Reflection;
using BepInEx.Configuration;
using RearViewCamera.Logic;
using KydlCore.Common;
using UnityEngine;

namespace RearViewCamera
{
    // Options grouped by what they change: General, Controls, SmallCamera,
    // Camera, DebugLog; the internal tunables follow below. An old saved
    // on / off value is carried over to Enable Mod.
    internal sealed class ConfigurationManagerAttributes
    {
        /// <summary>
        /// Read by name by the BepInEx configuration manager, so the class and field names must
        /// stay as they are; a higher Order is listed earlier.
        /// </summary>
        public int? Order;
    }

    /// <summary>
    /// First pins an entry to the top of its section and Last pins it to the bottom; entries
    /// without an order sit between.
    /// </summary>
    internal static class ConfigOrder
    {
        public const int FirstOrder = 1000;
        public const int LastOrder = -1000;

        public static ConfigDescription First(string description) =>
            new ConfigDescription(description, null, new ConfigurationManagerAttributes { Order = FirstOrder });

        public static ConfigDescription Last(string description) =>
            new ConfigDescription(description, null, new ConfigurationManagerAttributes { Order = LastOrder });
    }

    internal static class ModSettings
    {
        public static ConfigEntry<bool> EnableMod;

        public static ConfigEntry<KeyCode> SmallCameraKey;
        public static ConfigEntry<SmallCameraMode> SmallCameraKeyMode;
        public static ConfigEntry<KeyCode> FullScreenKey;

        public static ConfigEntry<int> SmallHeight;
        public static ConfigEntry<int> SmallOffsetX;
        public static ConfigEntry<int> SmallOffsetY;
        public static ConfigEntry<StatusIconPlacement> StatusEffects;

        public static ConfigEntry<float> CameraDistance;
        public static ConfigEntry<float> CameraHeight;
        public static ConfigEntry<float> FieldOfView;
        public static ConfigEntry<int> UpdateFps;
        public static ConfigEntry<bool> MirrorImage;

        public static ConfigEntry<bool> DebugLog;

        /// <summary>True while the mod is switched on (also before the options are bound).</summary>
        public static bool On => EnableMod == null || EnableMod.Value;

        // ---- migration ------------------------------------------------

        // Looks for an old saved value among the orphaned entries, trying each
        // "section/key" pair in turn; true when none is found or readable.
        static bool Old(ConfigFile c, params string[] sectionAndKey)
        {
            // Looked up by reflection with public and non-public flags. If the property is absent,
            // orphaned stays null, the loop is skipped and the mod defaults to on.
            var prop = typeof(ConfigFile).GetProperty("OrphanedEntries",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var orphaned = prop != null ? prop.GetValue(c, null) as IDictionary : null;
            // Arguments are read as pairs, and a trailing odd argument is ignored. Pairs are tried
            // in order, and the first readable value wins.
            for (int i = 0; orphaned != null && i + 1 < sectionAndKey.Length; i += 2)
            {
                var def = new ConfigDefinition(sectionAndKey[i], sectionAndKey[i + 1]);
                // A non-string value or text that is not "true" / "false" (after trimming) falls
                // through to the next pair.
                if (orphaned.Contains(def) && bool.TryParse(((orphaned[def] as string) ?? "").Trim(), out var b))
                    return b;
            }
            return true;
        }

        /// <summary>Bind every option; true when all bound.</summary>
        public static bool Bind(ConfigFile c)
        {
            // The snapshot must be taken before the first Bind and handed to ApplyCommaFix after
            // the last one, so keep both calls where they are.
            string[] captured = ConfigTools.Capture(c);

            // The old keys only supply the default. Bind keeps a value already saved under "Enable
            // Mod", so migration acts once, while the new key is absent.
            EnableMod = c.Bind("General", "Enable Mod",
                Old(c, "General", "Enable mod", "General", "EnableAll"),
                ConfigOrder.First("Switches the whole mod on / off while playing. Off: no rear view is shown."));

            SmallCameraKey = c.Bind("Controls", "SmallCameraKey", KeyCode.N,
                "Key for the small rear-view camera under the minimap. None = no small camera.");
            SmallCameraKeyMode = c.Bind("Controls", "SmallCameraKeyMode", SmallCameraMode.Toggle,
                "Toggle: press the key to show the small camera, press again to hide it. " +
                "Hold: the small camera shows only while the key is held.");
            FullScreenKey = c.Bind("Controls", "FullScreenKey", KeyCode.J,
                "Hold this key to see behind you on the whole screen. Your character keeps facing forward. " +
                "None = no full-screen view.");

            // Width is height * 16 / 9, so the range 360..540 gives 640x360 up to 960x540.
            SmallHeight = c.Bind("SmallCamera", "Height", 450,
                new ConfigDescription("Height of the small camera in screen pixels; the width follows at 16:9 (450 = 800x450).",
                    new AcceptableValueRange<int>(360, 540)));
            SmallOffsetX = c.Bind("SmallCamera", "OffsetX", 0,
                new ConfigDescription("Moves the small camera sideways from its place under the minimap, screen pixels " +
                    "(negative = left, positive = right). It always stays on screen.",
                    new AcceptableValueRange<int>(-1500, 1500)));
            SmallOffsetY = c.Bind("SmallCamera", "OffsetY", 0,
                new ConfigDescription("Moves the small camera up or down from its place under the minimap, screen pixels " +
                    "(negative = up, positive = down). It always stays on screen.",
                    new AcceptableValueRange<int>(-1000, 1000)));
            StatusEffects = c.Bind("SmallCamera", "StatusEffects", StatusIconPlacement.Under,
                "How the small camera treats the status-effect icons under the minimap. " +
                "Under: it moves down below the icons that are showing. " +
                "Behind: it stays in place and the icons are drawn over the camera picture. " +
                "OnTop: it stays in place and covers the icons.");

            CameraDistance = c.Bind("Camera", "DistanceBehind", 0.65f,
                new ConfigDescription("How far behind your eyes the rear camera sits, metres.",
                    new AcceptableValueRange<float>(0.05f, 3.0f)));
            CameraHeight = c.Bind("Camera", "HeightOffset", 0.0f,
                new ConfigDescription("Raises (positive) or lowers (negative) the rear camera from eye height, metres.",
                    new AcceptableValueRange<float>(-1.0f, 1.0f)));
            FieldOfView = c.Bind("Camera", "FieldOfView", 75f,
                new ConfigDescription("Vertical field of view of the rear camera, degrees.",
                    new AcceptableValueRange<float>(40f, 110f)));
            UpdateFps = c.Bind("Camera", "UpdateFPS", 15,
                new ConfigDescription("How many times per second the rear view is redrawn. Higher = smoother, costs more performance.",
                    new AcceptableValueRange<int>(5, 60)));
            MirrorImage = c.Bind("Camera", "MirrorImage", false,
                "Flips the rear view left-right, like a car mirror.");

            DebugLog = c.Bind("DebugLog", "Enable", false,
                "Writes detailed lines about everything the mod does to the BepInEx log (for bug reports). " +
                "Leave off while playing normally.");

            // Runs after every Bind so that all entries already exist when the fix-ups see them.
            ConfigTools.ApplyCommaFix(c, captured);
            ConfigTools.DropRemoved(c);
            // Subscribed after the fix-ups, so only later changes are announced.
            EnableMod.SettingChanged += (_, _) => ModLog.Info("Config: Enable Mod = " + EnableMod.Value +
                (EnableMod.Value ? ", the mod is on" : ", the mod is inert (no rear view)"));
            ModLog.Verbose("Config: bound (Enable Mod " + EnableMod.Value +
                ", small key " + SmallCameraKey.Value + " " + SmallCameraKeyMode.Value +
                ", full-screen key " + FullScreenKey.Value +
                ", height " + SmallHeight.Value + " px, offset " + SmallOffsetX.Value + "/" + SmallOffsetY.Value + " px" +
                ", distance " + CameraDistance.Value + " m, height offset " + CameraHeight.Value + " m, FOV " + FieldOfView.Value +
                " deg, " + UpdateFps.Value + " fps, mirror " + MirrorImage.Value + ", debug log " + DebugLog.Value + ")");

            // False only if some Bind call left its entry null.
            return EnableMod != null && SmallCameraKey != null && SmallCameraKeyMode != null && FullScreenKey != null &&
                   SmallHeight != null && SmallOffsetX != null && SmallOffsetY != null && StatusEffects != null &&
                   CameraDistance != null && CameraHeight != null && FieldOfView != null && UpdateFps != null &&
                   MirrorImage != null && DebugLog != null;
        }

        // ---- internal tunables ----
        public static readonly Tunable<float> SmallRenderScale =
            new Tunable<float>("Rendering", "SmallRenderScale", 1f, 0.25f, 1f,
                "Render-texture size of the small camera as a fraction of its on-screen size (1 = one rendered pixel per screen pixel).");

        /// <summary>
        /// At 1080 on a 2160-high screen the view renders half height and is upscaled 2x. On a
        /// 900-high screen it renders at 900.
        /// </summary>
        public static readonly Tunable<int> FullScreenMaxHeight =
            new Tunable<int>("Rendering", "FullScreenMaxHeight", 1080, 360, 2160,
                "Highest render height of the full-screen view, pixels (user: 1080p, upscaled to the display); never above the screen height.");

        public static readonly Tunable<float> LiftClearance =
            new Tunable<float>("Camera", "LiftClearance", 0.5f, 0f, 2f,
                "R7: how far above an animal's back the rear camera goes when the animal is between player and camera, metres.");
        public static readonly Tunable<float> LiftMax =
            new Tunable<float>("Camera", "LiftMax", 3.0f, 0.5f, 6f,
                "R7: highest the rear camera is lifted over an animal, metres.");
        public static readonly Tunable<float> LiftLookAhead =
            new Tunable<float>("Camera", "LiftLookAhead", 8.0f, 2f, 30f,
                "R7: the lifted camera tilts down to aim at eye height this far behind the player, metres.");
        /// <summary>
        /// At the default 4 m/s, a full 3 m lift (LiftMax) takes 0.75 s.
        /// </summary>
        public static readonly Tunable<float> LiftSpeed =
            new Tunable<float>("Camera", "LiftSpeed", 4.0f, 0.5f, 20f,
                "R7: how fast the camera moves up / down when an animal comes or goes, metres per second.");
        public static readonly Tunable<float> LiftProbeRadius =
            new Tunable<float>("Camera", "LiftProbeRadius", 0.3f, 0.05f, 1f,
                "R7: radius of the check for animals between the eyes and the camera, metres.");

        public static readonly Tunable<float> MinimapGap =
            new Tunable<float>("Layout", "MinimapGap", 10f, 0f, 60f,
                "Space between the bottom of the minimap and the small camera, screen pixels.");
        public static readonly Tunable<float> ScreenMargin =
            new Tunable<float>("Layout", "ScreenMargin", 20f, 0f, 100f,
                "Distance of the small camera to the top / right screen edge when the minimap is hidden or not found, screen pixels.");
        public static readonly Tunable<float> BorderWidth =
            new Tunable<float>("Layout", "BorderWidth", 2f, 0f, 8f,
                "Gold-brown frame around the small camera, screen pixels (0 = no frame).");
        public static readonly Tunable<float> NoticeSeconds =
            new Tunable<float>("Layout", "NoticeSeconds", 5.0f, 1f, 15f,
                "How long the note on the left stays when a rear-view key does nothing (user: 5 s), seconds.");

        /// <summary>
        /// Three fake errors walk through all three steps, so with 1 set the rear view is off for
        /// the session about 6 s after it is first shown.
        /// </summary>
        public static readonly Tunable<int> FakeError =
            new Tunable<int>("Debug", "FakeError", 0, 0, 1,
                "Test of the error safety net (R4): 1 = while the rear view is shown, throw a fake error every 2 s " +
                "(each one steps down: no colour grading, plain camera, off for the session). Set back to 0 afterwards.");
        public static readonly Tunable<float> DiagnosticSeconds =
            new Tunable<float>("Debug", "DiagnosticSeconds", 3.0f, 1f, 30f,
                "How often the per-frame diagnostic line is written while the rear view is shown (debug log on), seconds.");
    }
}
