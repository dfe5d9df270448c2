/*
 * Bind creates every settings entry in the order they appear in the config window and file. It
 * takes a snapshot of the file before the first Bind call and, after the last one, hands it to the
 * comma repair. It then prunes keys that are no longer used, subscribes a log line to the master
 * switch and reports whether every entry was created. The Enable Mod default comes from Old, so a
 * value saved under an earlier key name carries over.
 */
using BepInEx.Configuration;
using UnityEngine;
using KydlCore.Common;
using RearViewCamera.Logic;

namespace RearViewCamera
{
    internal static partial class ModSettings
    {
        /// <summary>Creates the mod's settings entries in the config file.</summary>
        public static bool Bind(ConfigFile c)
        {
            // Taken before any c.Bind call; the snapshot is used only by ApplyCommaFix once all
            // entries exist.
            string[] persisted = ConfigTools.Capture(c);
            // Order = config window / file order: the master switch first, then the controls, then the small camera's position / size, then the rear camera.
            EnableMod = c.Bind("General", "Enable Mod", Old(c, "General", "Enable mod", "General", "EnableAll"), ConfigOrder.First("Switches the whole mod on / off while playing. Off: no rear view is shown."));
            // Default N for the small camera and J for full screen below.
            SmallCameraKey = c.Bind("Controls", "SmallCameraKey", KeyCode.N, "Key for the small rear-view camera under the minimap. None = no small camera.");
            SmallCameraKeyMode = c.Bind("Controls", "SmallCameraKeyMode", SmallCameraMode.Toggle, "Toggle: press the key to show the small camera, press again to hide it. Hold: the small camera shows only while the key is held.");
            FullScreenKey = c.Bind("Controls", "FullScreenKey", KeyCode.J, "Hold this key to see behind you on the whole screen. Your character keeps facing forward. None = no full-screen view.");
            // Optional gamepad combos, one per action.
            SmallCameraPad = KyPadCombo.Bind(c, "Controls", "SmallCameraPad", "JoyLTrigger+JoyLBumper+JoyButtonX", "Gamepad combo for the small rear-view camera (same as SmallCameraKey, follows SmallCameraKeyMode)");
            // Combo defaults join button names with '+'.
            FullScreenPad = KyPadCombo.Bind(c, "Controls", "FullScreenPad", "JoyLTrigger+JoyLBumper+JoyButtonB", "Gamepad combo, hold it to see behind you on the whole screen (same as FullScreenKey)");
            // The 360–540 range gives widths from 640 to 960 at 16:9; for example 540 * 16 / 9 =
            // 960.
            SmallHeight = c.Bind("SmallCamera", "Height", SmallCameraLayout.DefaultHeight, new ConfigDescription("Height of the small camera in screen pixels; the width follows at 16:9 (450 = 800x450).", new AcceptableValueRange<int>(SmallCameraLayout.MinHeight, SmallCameraLayout.MaxHeight)));
            // Offsets start from the spot under the minimap; the ranges are ±1500 px sideways and
            // ±1000 px up or down.
            SmallOffsetX = c.Bind("SmallCamera", "OffsetX", 0, new ConfigDescription("Moves the small camera sideways from its place under the minimap, screen pixels (negative = left, positive = right). It always stays on screen.", new AcceptableValueRange<int>(-1500, 1500)));
            SmallOffsetY = c.Bind("SmallCamera", "OffsetY", 0, new ConfigDescription("Moves the small camera up or down from its place under the minimap, screen pixels (negative = up, positive = down). It always stays on screen.", new AcceptableValueRange<int>(-1000, 1000)));
            StatusEffects = c.Bind("SmallCamera", "StatusEffects", StatusIconPlacement.Under, "How the small camera treats the status-effect icons under the minimap. Under: it moves down below the icons that are showing. Behind: it stays in place and the icons are drawn over the camera picture. OnTop: it stays in place and covers the icons.");
            // 0.05–3 m behind the eyes, default 0.65 m.
            CameraDistance = c.Bind("Camera", "DistanceBehind", 0.65f, new ConfigDescription("How far behind your eyes the rear camera sits, metres.", new AcceptableValueRange<float>(0.05f, 3f)));
            // Combined with the eye height: at -1 the camera sits a metre below eye level.
            CameraHeight = c.Bind("Camera", "HeightOffset", 0f, new ConfigDescription("Raises (positive) or lowers (negative) the rear camera from eye height, metres.", new AcceptableValueRange<float>(-1f, 1f)));
            FieldOfView = c.Bind("Camera", "FieldOfView", 75f, new ConfigDescription("Vertical field of view of the rear camera, degrees.", new AcceptableValueRange<float>(40f, 110f)));
            // At the default 15, the view is redrawn about every 67 ms.
            UpdateFps = c.Bind("Camera", "UpdateFPS", 15, new ConfigDescription("How many times per second the rear view is redrawn. Higher = smoother, costs more performance.", new AcceptableValueRange<int>(5, 60)));
            MirrorImage = c.Bind("Camera", "MirrorImage", false, "Flips the rear view left-right, like a car mirror.");
            // The debug log toggles the mod's diagnostic lines in the BepInEx log. Off for normal play.
            DebugLog = c.Bind("DebugLog", "Enable", false, "Writes detailed lines about everything the mod does to the BepInEx log (for bug reports). Leave off while playing normally.");
            // Must follow every Bind call so each entry it repairs already exists, and it uses the
            // snapshot taken before them.
            ConfigTools.ApplyCommaFix(c, persisted);   // KydlCore: repair comma-truncated values
            // Runs after all binds, so every key used here is already registered when the rest are
            // pruned.
            ConfigTools.DropRemoved(c);   // KydlCore: remove config keys/sections that are gone in this mod version
            // Logged at Info level, so the switch change appears even with the debug log off.
            EnableMod.SettingChanged += delegate { ModLog.Info("Config: Enable Mod = " + EnableMod.Value + (EnableMod.Value ? ", the mod is on" : ", the mod is inert (no rear view)")); };
            ModLog.Verbose("Config: bound (Enable Mod " + EnableMod.Value + ", small key " + SmallCameraKey.Value + " " + SmallCameraKeyMode.Value + ", full-screen key " + FullScreenKey.Value + ", height " + SmallHeight.Value + " px, offset " + SmallOffsetX.Value + "/" + SmallOffsetY.Value + " px, distance " + CameraDistance.Value + " m, height offset " + CameraHeight.Value + " m, FOV " + FieldOfView.Value + " deg, " + UpdateFps.Value + " fps, mirror " + MirrorImage.Value + ", debug log " + DebugLog.Value + ")");
            // Only a null entry makes this false; Plugin.Awake ignores the result, and the gamepad
            // combos are not checked.
            return EnableMod != null && SmallCameraKey != null && SmallCameraKeyMode != null && FullScreenKey != null
                && SmallHeight != null && SmallOffsetX != null && SmallOffsetY != null && StatusEffects != null
                && CameraDistance != null && CameraHeight != null && FieldOfView != null && UpdateFps != null
                && MirrorImage != null && DebugLog != null;
        }
    }
}
