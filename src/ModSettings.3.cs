using BepInEx.Configuration;
using Fensaro.Common;
using RearViewCamera.Logic;
using UnityEngine;

namespace RearViewCamera
{
    /// <summary>Config surface. EnableAll is the single runtime off switch.</summary>
    internal static class ModSettings
    {
        /// <summary>
        /// Read through On, which treats a missing entry as on, so code running before Bind does
        /// not see the mod as switched off.
        /// </summary>
        public static ConfigEntry<bool> EnableAll;

        // Small camera (R6)
        public static ConfigEntry<KeyCode> SmallCameraKey;
        /// <summary>
        /// Only decides how SmallCameraKey acts; a key of None turns the small camera off whatever
        /// this mode is.
        /// </summary>
        public static ConfigEntry<SmallCameraMode> SmallCameraKeyMode;
        public static ConfigEntry<KeyCode> FullScreenKey;          // R8: hold = full-screen rear view
        /// <summary>
        /// Only the height is set; the width follows at 16:9, so 450 gives 800x450.
        /// </summary>
        public static ConfigEntry<int> SmallHeight;
        public static ConfigEntry<int> SmallOffsetX;
        public static ConfigEntry<int> SmallOffsetY;
        public static ConfigEntry<StatusIconPlacement> StatusEffects; // R9

        /// <summary>Render-texture size as a fraction of the camera's on-screen size (R6:
        /// ~1 texel per physical pixel).</summary>
        public static readonly Tunable<float> SmallRenderScale = new Tunable<float>(
            "Rendering", "SmallRenderScale", 1.0f, 0.25f, 1.0f,
            "Render-texture size of the small camera as a fraction of its on-screen size (1 = one rendered pixel per screen pixel).");

        /// <summary>
        /// Capped at the screen height as well, so a 2160 setting on a 1080 display still renders
        /// at 1080.
        /// </summary>
        public static readonly Tunable<int> FullScreenMaxHeight = new Tunable<int>(
            "Rendering", "FullScreenMaxHeight", 1080, 360, 2160,
            "Highest render height of the full-screen view, pixels (user: 1080p, upscaled to the display); never above the screen height.");

        /// <summary>
        /// Measured back from the eye position; CameraHeight then moves the camera up or down from
        /// eye height.
        /// </summary>
        public static ConfigEntry<float> CameraDistance;           // R1a
        public static ConfigEntry<float> CameraHeight;

        /// <summary>
        /// The Lift values only matter while an animal is between the player's eyes and the camera.
        /// </summary>
        public static readonly Tunable<float> LiftClearance = new Tunable<float>(
            "Camera", "LiftClearance", 0.5f, 0.0f, 2.0f,
            "R7: how far above an animal's back the rear camera goes when the animal is between player and camera, metres.");

        public static readonly Tunable<float> LiftMax = new Tunable<float>(
            "Camera", "LiftMax", 3.0f, 0.5f, 6.0f,
            "R7: highest the rear camera is lifted over an animal, metres.");

        public static readonly Tunable<float> LiftLookAhead = new Tunable<float>(
            "Camera", "LiftLookAhead", 8.0f, 2.0f, 30.0f,
            "R7: the lifted camera tilts down to aim at eye height this far behind the player, metres.");

        public static readonly Tunable<float> LiftSpeed = new Tunable<float>(
            "Camera", "LiftSpeed", 4.0f, 0.5f, 20.0f,
            "R7: how fast the camera moves up / down when an animal comes or goes, metres per second.");

        public static readonly Tunable<float> LiftProbeRadius = new Tunable<float>(
            "Camera", "LiftProbeRadius", 0.3f, 0.05f, 1.0f,
            "R7: radius of the check for animals between the eyes and the camera, metres.");

        /// <summary>
        /// Vertical angle, so the horizontal reach gets wider on wider render targets.
        /// </summary>
        public static ConfigEntry<float> FieldOfView;              // R1b
        /// <summary>
        /// Clamped to 5..60; the rear view redraws this often, not every frame, so a lower value
        /// costs less.
        /// </summary>
        public static ConfigEntry<int> UpdateFps;                  // R1c
        /// <summary>
        /// Flips only the rear picture left-right; the game view is untouched.
        /// </summary>
        public static ConfigEntry<bool> MirrorImage;               // R1d

        /// <summary>Gap between the minimap's lower edge and the small camera's top edge, screen px (R6).</summary>
        public static readonly Tunable<float> MinimapGap = new Tunable<float>(
            "Layout", "MinimapGap", 10f, 0f, 60f,
            "Space between the bottom of the minimap and the small camera, screen pixels.");

        /// <summary>Distance of the small camera to the top / right screen edge when the minimap is
        /// hidden or not found, screen px (R9).</summary>
        public static readonly Tunable<float> ScreenMargin = new Tunable<float>(
            "Layout", "ScreenMargin", 20f, 0f, 100f,
            "Distance of the small camera to the top / right screen edge when the minimap is hidden or not found, screen pixels.");

        /// <summary>Gold-brown frame around the small camera (user request), screen px; 0 = no frame.</summary>
        public static readonly Tunable<float> BorderWidth = new Tunable<float>(
            "Layout", "BorderWidth", 2f, 0f, 8f,
            "Gold-brown frame around the small camera, screen pixels (0 = no frame).");

        /// <summary>
        /// Read lazily by the ModLog.Init predicate in Plugin.Awake, so switching it takes effect
        /// at once.
        /// </summary>
        public static ConfigEntry<bool> DebugLog;

        /// <summary>How long a "this key does nothing" note stays on screen (user: 5 s).</summary>
        public static readonly Tunable<float> NoticeSeconds = new Tunable<float>(
            "Layout", "NoticeSeconds", 5f, 1f, 15f,
            "How long the note on the left stays when a rear-view key does nothing (user: 5 s), seconds.");

        /// <summary>In-game test of the error safety net (R4): 1 makes the rear view throw a fake error
        /// every 2 s while it is shown; each one steps the rear view down. Set back to 0 afterwards.</summary>
        public static readonly Tunable<int> FakeError = new Tunable<int>(
            "Debug", "FakeError", 0, 0, 1,
            "Test of the error safety net (R4): 1 = while the rear view is shown, throw a fake error every 2 s (each one steps down: no colour grading, plain camera, off for the session). Set back to 0 afterwards.");

        /// <summary>How often the per-frame diagnostic is written while the rear view is shown and the
        /// debug log is on.</summary>
        public static readonly Tunable<float> DiagnosticSeconds = new Tunable<float>(
            "Debug", "DiagnosticSeconds", 3f, 1f, 30f,
            "How often the per-frame diagnostic line is written while the rear view is shown (debug log on), seconds.");

        /// <summary>
        /// A null EnableAll means Bind has not run yet, and the mod counts as on until then.
        /// </summary>
        public static bool On => EnableAll == null || EnableAll.Value;

        public static bool Bind(ConfigFile c)
        {
            // Must run before the first Bind call so ApplyCommaFix can later put back the values
            // it captured.
            string[] commaFix = ConfigTools.Capture(c);
            EnableAll = c.Bind("General", "EnableAll", true,
                "Switches the whole mod on / off while playing. Off: no rear view is shown.");

            SmallCameraKey = c.Bind("Controls", "SmallCameraKey", KeyCode.N,
                "Key for the small rear-view camera under the minimap. None = no small camera.");

            SmallCameraKeyMode = c.Bind("Controls", "SmallCameraKeyMode", SmallCameraMode.Toggle,
                "Toggle: press the key to show the small camera, press again to hide it. " +
                "Hold: the small camera shows only while the key is held.");

            FullScreenKey = c.Bind("Controls", "FullScreenKey", KeyCode.J,
                "Hold this key to see behind you on the whole screen. Your character keeps facing forward. " +
                "None = no full-screen view.");

            SmallHeight = c.Bind("SmallCamera", "Height", 450,
                new ConfigDescription("Height of the small camera in screen pixels; the width follows at 16:9 (450 = 800x450).",
                    new AcceptableValueRange<int>(360, 540)));

            SmallOffsetX = c.Bind("SmallCamera", "OffsetX", 0,
                new ConfigDescription("Moves the small camera sideways from its place under the minimap, screen pixels (negative = left, positive = right). It always stays on screen.",
                    new AcceptableValueRange<int>(-1500, 1500)));

            SmallOffsetY = c.Bind("SmallCamera", "OffsetY", 0,
                new ConfigDescription("Moves the small camera up or down from its place under the minimap, screen pixels (negative = up, positive = down). It always stays on screen.",
                    new AcceptableValueRange<int>(-1000, 1000)));

            StatusEffects = c.Bind("SmallCamera", "StatusEffects", StatusIconPlacement.Under,
                "How the small camera treats the status-effect icons under the minimap. " +
                "Under: it moves down below the icons that are showing. " +
                "Behind: it stays in place and the icons are drawn over the camera picture. " +
                "OnTop: it stays in place and covers the icons.");

            CameraDistance = c.Bind("Camera", "DistanceBehind", 0.65f,
                new ConfigDescription("How far behind your eyes the rear camera sits, metres.",
                    new AcceptableValueRange<float>(0.05f, 3f)));

            CameraHeight = c.Bind("Camera", "HeightOffset", 0f,
                new ConfigDescription("Raises (positive) or lowers (negative) the rear camera from eye height, metres.",
                    new AcceptableValueRange<float>(-1f, 1f)));

            FieldOfView = c.Bind("Camera", "FieldOfView", 75f,
                new ConfigDescription("Vertical field of view of the rear camera, degrees.",
                    new AcceptableValueRange<float>(40f, 110f)));

            UpdateFps = c.Bind("Camera", "UpdateFPS", 15,
                new ConfigDescription("How many times per second the rear view is redrawn. Higher = smoother, costs more performance.",
                    new AcceptableValueRange<int>(5, 60)));

            MirrorImage = c.Bind("Camera", "MirrorImage", false,
                "Flips the rear view left-right, like a car mirror.");

            DebugLog = c.Bind("DebugLog", "Enable", false,
                "Writes detailed lines about everything the mod does to the BepInEx log (for bug reports). Leave off while playing normally.");

            // Runs only after every entry is bound, so both steps see the full set of current
            // keys.
            ConfigTools.ApplyCommaFix(c, commaFix);
            ConfigTools.DropRemoved(c);

            // Added after the bindings, so loading the stored value at bind time is not logged as
            // a change.
            EnableAll.SettingChanged += (s, e) => ModLog.Info(
                "Config: EnableAll = " + EnableAll.Value +
                (EnableAll.Value ? ", the mod is on" : ", the mod is inert (no rear view)"));

            ModLog.Verbose("Config: bound (EnableAll " + EnableAll.Value +
                ", small key " + SmallCameraKey.Value + " " + SmallCameraKeyMode.Value +
                ", full-screen key " + FullScreenKey.Value +
                ", height " + SmallHeight.Value + " px, offset " + SmallOffsetX.Value + "/" + SmallOffsetY.Value +
                " px, distance " + CameraDistance.Value + " m, height offset " + CameraHeight.Value +
                " m, FOV " + FieldOfView.Value + " deg, " + UpdateFps.Value + " fps, mirror " + MirrorImage.Value +
                ", debug log " + DebugLog.Value + ")");

            // True only when every ConfigEntry field got bound; the Tunable fields are not checked
            // here.
            return EnableAll != null && SmallCameraKey != null && SmallCameraKeyMode != null &&
                FullScreenKey != null && SmallHeight != null && SmallOffsetX != null &&
                SmallOffsetY != null && StatusEffects != null && CameraDistance != null &&
                CameraHeight != null && FieldOfView != null && UpdateFps != null &&
                MirrorImage != null && DebugLog != null;
        }
    }
}
