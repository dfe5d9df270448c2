// Rule tests: the key logic, the small window's placement, key clashes, the full-screen size, the
// animal lift, the renderer's wall and ground check, an error after the controller's session
// switch-off, the carried-over Enable Mod value, the hiding screens and the input blocks.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using RearViewCamera.Logic;
using RearViewCamera.Game;
using RearViewCamera.Rendering;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static RearViewCamera.Logic.RearViewMode;

namespace RearViewCamera.Tests
{
    public class RuleTests
    {
        private const SmallCameraMode T = SmallCameraMode.Toggle;
        private const SmallCameraMode H = SmallCameraMode.Hold;

        /// <summary>One frame's keys; a press also holds the key.</summary>
        private static RearViewKeys K(bool small = false, bool press = false, bool full = false, bool blocked = false,
            bool ui = false, bool map = false, bool hidden = false)
        {
            return new RearViewKeys
            {
                SmallHeld = small || press, SmallPressed = press, FullHeld = full, Blocked = blocked,
                UiOpeningKey = ui, MapOpen = map, ScreenHidden = hidden
            };
        }

        /// <summary>Jobs 2-4 / RearViewKeyLogic.Step: a press flips the toggle (even under the
        /// full-screen key, which wins while held), Hold shows only while held, and a mode change
        /// resets the toggle.</summary>
        [Fact]
        public void KeyLogicTogglesHoldsAndResetsOnModeChange()
        {
            var l = new RearViewKeyLogic(null);
            Assert.Equal(FullScreen, l.Step(K(press: true, full: true), T));
            Assert.True(l.ToggleOn);
            Assert.Equal(Small, l.Step(K(), T));
            Assert.Equal(Off, l.Step(K(press: true), T));
            Assert.Equal(Small, l.Step(K(press: true), T));
            Assert.Equal(Off, l.Step(K(), H));
            Assert.False(l.ToggleOn);
            Assert.Equal(Small, l.Step(K(small: true), H));
            Assert.Equal(Off, l.Step(K(), H));
            Assert.Equal(Off, l.Step(K(), T));
        }

        /// <summary>Job 7 / RearViewKeyLogic.Step: a block keeps the toggled view and ignores the
        /// press; a key held over the block's end does nothing until both keys are up; in Hold
        /// mode a block gives Off even with the key held.</summary>
        [Fact]
        public void KeyLogicSuppressesUntilBothKeysAreUp()
        {
            var l = new RearViewKeyLogic(null);
            l.Step(K(press: true), T);
            Assert.Equal(Small, l.Step(K(press: true, full: true, blocked: true), T));
            Assert.True(l.ToggleOn);
            Assert.Equal(Small, l.Step(K(press: true), T));
            Assert.Equal(Small, l.Step(K(full: true), T));
            Assert.True(l.Suppressed);
            Assert.Equal(Small, l.Step(K(), T));
            Assert.False(l.Suppressed);
            Assert.Equal(Off, l.Step(K(press: true), T));

            var hold = new RearViewKeyLogic(null);
            Assert.Equal(Off, hold.Step(K(small: true, ui: true), H));
            Assert.Equal(Off, hold.Step(K(), H));
            Assert.Equal(Small, hold.Step(K(small: true), H));
        }

        /// <summary>Job 8 / RearViewKeyLogic.Step: a hiding screen shows nothing, ignores the
        /// press and keeps the toggle; a block while it is open still hides, and the suppression
        /// it leaves is not cleared by the hidden screen.</summary>
        [Fact]
        public void KeyLogicHiddenScreensKeepTheToggle()
        {
            var l = new RearViewKeyLogic(null);
            l.Step(K(press: true), T);
            Assert.Equal(Off, l.Step(K(press: true, hidden: true), T));
            Assert.True(l.ToggleOn);
            Assert.Equal(Small, l.Step(K(), T));
            Assert.Equal(Off, l.Step(K(blocked: true, hidden: true), T));
            Assert.Equal(Off, l.Step(K(small: true, hidden: true), T));
            Assert.True(l.Suppressed);
            Assert.Equal(Small, l.Step(K(small: true), T));
            Assert.True(l.Suppressed);
            Assert.Equal(Small, l.Step(K(), T));
            Assert.False(l.Suppressed);
        }

        /// <summary>Job 8 / RearViewKeyLogic.Step on the large map: full screen drops to the
        /// toggled small view (Off with the toggle off), a press can only switch the toggle off,
        /// and Hold keeps Small only when it was shown before the map opened.</summary>
        [Fact]
        public void KeyLogicLargeMapMayOnlyHide()
        {
            var l = new RearViewKeyLogic(null);
            l.Step(K(press: true), T);
            Assert.Equal(FullScreen, l.Step(K(full: true), T));
            Assert.Equal(Small, l.Step(K(full: true, map: true), T));
            Assert.Equal(Small, l.Step(K(map: true), T));
            Assert.Equal(Off, l.Step(K(press: true, map: true), T));
            Assert.Equal(Off, l.Step(K(press: true, map: true), T));
            Assert.False(l.ToggleOn);
            Assert.Equal(FullScreen, l.Step(K(full: true), T));
            Assert.Equal(Off, l.Step(K(full: true, map: true), T));

            var hold = new RearViewKeyLogic(null);
            Assert.Equal(Small, hold.Step(K(small: true), H));
            Assert.Equal(Small, hold.Step(K(small: true, map: true), H));
            Assert.Equal(Off, hold.Step(K(map: true), H));
            Assert.Equal(Off, hold.Step(K(small: true, map: true), H));
        }

        private static (float, float, float, float, bool, bool, bool) R(HudRect r)
        {
            return (r.X, r.Y, r.Width, r.Height, r.UnderMinimap, r.UnderIcons, r.Clamped);
        }

        /// <summary>Job 9 / SmallCameraLayout.Place: under the minimap's corner plus the gap,
        /// top-right at the margin without one (height clamped to 360, width 16:9), Under moves
        /// below an overlapping icon plate (Y offset added after), OnTop and a plate beside the
        /// picture do not, and offsets are clamped inside the screen (a picture larger than the screen pinned
        /// top-left).</summary>
        [Fact]
        public void SmallCameraPlacement()
        {
            var screen = new ScreenSize(1920, 1080);
            var map = new MinimapAnchor(1880f, 276f, 10f, 20f);
            var plate = new HudRect { X = 1700f, Y = 280f, Width = 156f, Height = 48f };
            Assert.Equal((1080f, 286f, 800f, 450f, true, false, false),
                R(SmallCameraLayout.Place(screen, 450, map, 0f, 0f)));
            Assert.Equal((1260f, 20f, 640f, 360f, false, false, false),
                R(SmallCameraLayout.Place(screen, 300, new MinimapAnchor(1880f, null, 10f, 20f), 0f, 0f)));
            Assert.Equal((1080f, 343f, 800f, 450f, true, true, false),
                R(SmallCameraLayout.Place(screen, 450, map, 0f, 5f, plate, StatusIconPlacement.Under)));
            Assert.Equal((1080f, 286f, 800f, 450f, true, false, false),
                R(SmallCameraLayout.Place(screen, 450, map, 0f, 0f, plate)));
            var beside = new HudRect { X = 100f, Y = 280f, Width = 156f, Height = 48f };
            Assert.Equal((1080f, 286f, 800f, 450f, true, false, false),
                R(SmallCameraLayout.Place(screen, 450, map, 0f, 0f, beside, StatusIconPlacement.Under)));
            Assert.Equal((1120f, 0f, 800f, 450f, true, false, true),
                R(SmallCameraLayout.Place(screen, 450, map, 800f, -1000f)));
            Assert.Equal((0f, 0f, 800f, 450f, false, false, true),
                R(SmallCameraLayout.Place(new ScreenSize(600, 300), 450, new MinimapAnchor(null, null, 10f, 20f), 1000f, 0f)));
        }

        /// <summary>Job 6 / KeyConflict.Resolve: the configured key when free, the backup when it
        /// is taken, off (no key) when both are, and an unbound key stays unbound unchecked.</summary>
        [Fact]
        public void KeyConflictResolves()
        {
            Func<int, bool> taken = k => k == (int)KeyCode.N || k == (int)KeyCode.Home;
            Assert.Equal(KeyState.Free, KeyConflict.Resolve((int)KeyCode.J, (int)KeyCode.End, taken, out var used));
            Assert.Equal((int)KeyCode.J, used);
            Assert.Equal(KeyState.Backup, KeyConflict.Resolve((int)KeyCode.N, (int)KeyCode.End, taken, out used));
            Assert.Equal((int)KeyCode.End, used);
            Assert.Equal(KeyState.Off, KeyConflict.Resolve((int)KeyCode.N, (int)KeyCode.Home, taken, out used));
            Assert.Equal(0, used);
            Assert.Equal(KeyState.Unbound, KeyConflict.Resolve(0, (int)KeyCode.End, k => throw new InvalidOperationException(), out used));
            Assert.Equal(0, used);
        }

        /// <summary>Job 4 / FullScreenSize.For: height min(screen, cap) keeping the screen's aspect
        /// (rounded), sides and height never below 16.</summary>
        [Fact]
        public void FullScreenSizeFollowsScreenUnderCap()
        {
            (int, int) For(int w, int h, int max)
            {
                FullScreenSize.For(w, h, max, out var width, out var height);
                return (width, height);
            }
            Assert.Equal((1280, 720), For(1280, 720, 1080));
            Assert.Equal((1707, 720), For(2560, 1080, 720));
            Assert.Equal((16, 16), For(0, -5, 1080));
            Assert.Equal((28, 16), For(1920, 1080, 8));
        }

        /// <summary>Job 10 / OccluderLift.For and Toward: raise clamped to 0..max, pitch atan of
        /// raise over look-ahead capped at 89 and 0 without raise or look-ahead; Toward moves one
        /// step either way, snaps within a step and never moves on a negative step.</summary>
        [Fact]
        public void OccluderLiftRaisesAndEases()
        {
            (float, float) For(float eye, float top, float clear, float max, float ahead)
            {
                OccluderLift.For(eye, top, clear, max, ahead, out var raise, out var pitch);
                return (raise, pitch);
            }
            var (r, p) = For(10f, 11f, 0.5f, 2f, 3f);
            Assert.Equal(1.5f, r, 1e-5f);
            Assert.Equal(26.5651f, p, 1e-3f);
            Assert.Equal((2f, 45f), For(0f, 5f, 0.5f, 2f, 2f));
            Assert.Equal((0f, 0f), For(2f, 1f, 0.5f, 2f, 3f));
            Assert.Equal((1f, 0f), For(0f, 1f, 0f, 2f, 0f));
            Assert.Equal((1f, 89f), For(0f, 1f, 0f, 2f, 0.001f));

            Assert.Equal(0.2f, OccluderLift.Toward(0f, 1.5f, 2f, 0.1f), 1e-5f);
            Assert.Equal(1.3f, OccluderLift.Toward(1.5f, 0f, 2f, 0.1f), 1e-5f);
            Assert.Equal(1.5f, OccluderLift.Toward(1.4f, 1.5f, 2f, 0.1f));
            Assert.Equal(1f, OccluderLift.Toward(1f, 0f, -2f, 0.1f));
        }

        /// <summary>Job 10 / RearViewRenderer.OutOfTerrain: a wall between eye and spot pulls the
        /// spot to 0.3 m short of it (never past the eye), and a spot below ground rises to 0.5 m
        /// above the zone system's ground height.</summary>
        [Fact]
        public void OutOfTerrainKeepsCameraOutOfWallsAndGround()
        {
            using var w = new World();
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("static_solid") };
            wall.transform.position = new Vector3(0f, 0f, -2f);
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);

            var pulled = RearViewRenderer.OutOfTerrain(new Vector3(0f, 2f, 0f), new Vector3(0f, 2f, -4f));
            Assert.Equal(-1.2f, pulled.z, 1e-4f);
            Assert.Equal((0f, 2f), (pulled.x, pulled.y));
            var close = RearViewRenderer.OutOfTerrain(new Vector3(0f, 2f, -1.3f), new Vector3(0f, 2f, -5f));
            Assert.Equal(-1.3f, close.z, 1e-4f);
            var lifted = RearViewRenderer.OutOfTerrain(new Vector3(0f, 2f, 0f), new Vector3(5f, 0.2f, 0f));
            Assert.Equal((5f, 0.5f, 0f), (lifted.x, lifted.y, lifted.z));
        }

        /// <summary>Job 11 / the controller's StepDown: an error after the session switch-off is
        /// only logged; the view, the quality and the messages stay as they are.</summary>
        [Fact]
        public void ControllerErrorAfterSwitchOffChangesNothing()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            typeof(RearViewController).GetField("_disabledForSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            typeof(RearViewController).GetMethod("StepDown", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "Update", new InvalidOperationException("late") });
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Assert.Equal(RenderQuality.Full, World.Renderer.Quality);
            Assert.Empty(w.Messages.m_shown);
            Assert.True(w.Logged("after the rear view was switched off: late"));
        }

        /// <summary>Job 1 / ModSettings.Old: the first section/key pair (in order) with a boolean orphaned
        /// value gives it (a non-boolean one is skipped); none found gives true.</summary>
        [Fact]
        public void OldEnableValueIsCarriedOver()
        {
            var path = Path.Combine(Path.GetTempPath(), "rvc-old-" + Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllText(path, "[General]\nEnable mod = false\nEnableAll = true\nLegacy = maybe\n");
            try
            {
                var c = new ConfigFile(path, true);
                var old = typeof(ModSettings).GetMethod("Old", BindingFlags.NonPublic | BindingFlags.Static);
                bool Old(params string[] keys) => (bool)old.Invoke(null, new object[] { c, keys });
                Assert.False(Old("General", "Enable mod", "General", "EnableAll"));
                Assert.True(Old("General", "Legacy", "General", "EnableAll"));
                Assert.True(Old("General", "Gone"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>Job 8 / ScreenState.HidingScreen: each hiding screen is named while it is open,
        /// and none open gives null.</summary>
        [Fact]
        public void HidingScreensAreEachSeen()
        {
            using var w = new World();
            var screens = new (string, Action<bool>)[]
            {
                ("HUD hidden", on => w.Hud.m_userHidden = on),
                ("inventory", on => InventoryGui.instance.m_visible = on),
                ("menu", on => Menu.instance.m_visible = on),
                ("teleport", on => w.Player.m_teleporting = on),
                ("loading screen", on => w.Hud.m_loadingScreen.alpha = on ? 1f : 0f),
            };
            foreach (var (name, open) in screens)
            {
                open(true);
                Assert.Equal(name, ScreenState.HidingScreen(w.Player));
                open(false);
                Assert.Null(ScreenState.HidingScreen(w.Player));
            }
        }

        /// <summary>Job 7 / RearViewInputBlocker: chat, console, the Configuration Manager window
        /// and a focused text field (both kinds) each block; Enter, KeypadEnter, F5, Slash and F2
        /// each count as a UI-opening key in the frame they go down.</summary>
        [Fact]
        public void InputBlocksAreEachSeen()
        {
            using var w = new World();
            var manager = new GameObject("Manager").AddComponent<ConfigurationManagerWindow>();
            var selection = new GameObject("Events").AddComponent<EventSystem>();
            var field = new GameObject("Field").AddComponent<InputField>();
            var tmpField = new GameObject("TmpField").AddComponent<TMP_InputField>();
            var blocker = new RearViewInputBlocker();
            var blocks = new (BlockReason, Action<bool>)[]
            {
                (BlockReason.Chat, on => Chat.instance.m_focused = on),
                (BlockReason.Console, on => global::Console.instance.m_visible = on),
                (BlockReason.ConfigurationManager, on => manager.DisplayingWindow = on),
                (BlockReason.TextField, on => { field.isFocused = on; selection.currentSelectedGameObject = field.gameObject; }),
                (BlockReason.TextField, on => { tmpField.isFocused = on; selection.currentSelectedGameObject = tmpField.gameObject; }),
            };
            foreach (var (reason, set) in blocks)
            {
                set(true);
                Assert.Equal(reason, blocker.Current());
                set(false);
                Assert.Equal(BlockReason.None, blocker.Current());
            }
            foreach (var key in new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.F5, KeyCode.Slash, KeyCode.F2 })
            {
                Input.Press(key);
                Assert.True(RearViewInputBlocker.UiOpeningKeyPressed());
                Engine.Step();
                Assert.False(RearViewInputBlocker.UiOpeningKeyPressed());
                Input.Release(key);
            }
        }

        [BepInEx.BepInPlugin("test.configurationmanager", "Configuration Manager", "1.0.0")]
        private sealed class ConfigurationManagerWindow : BepInEx.BaseUnityPlugin
        {
            public bool DisplayingWindow { get; set; }
        }
    }
}
