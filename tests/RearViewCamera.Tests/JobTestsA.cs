// Job tests 1 to 9 of ../shared/jobs.md: plug-in start, the small view (toggle and hold), the
// full-screen view, gamepad combos, key clashes, the input block, hiding screens and the map, and
// placement - each through Plugin as World loads it.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;
using KydlCore.Ui;
using RearViewCamera.Bootstrap;
using RearViewCamera.Logic;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace RearViewCamera.Tests
{
    public class JobTestsA
    {
        /// <summary>Job 1: Awake logs, writes the config (every entry, Enable Mod first in the config
        /// window, old switch carried over, removed keys dropped, comma value repaired, range
        /// clamped), registers texts and the hub page, and starts the rear-view feature only when
        /// Enable Mod is on.</summary>
        [Fact]
        public void Job1_PluginStart()
        {
            var cases = new[] { ("EnableAll = false", false), ("Enable mod = true\nEnableAll = false", true) };
            foreach (var (old, on) in cases)
            {
                using var w = new World("[General]\n" + old + "\n[Camera]\nDistanceBehind = 1,5\nOldKey = 3\n"
                    + "[SmallCamera]\nHeight = 9999\n[DebugLog]\nEnable = true\n").Load();
                Assert.True(w.Logged("Info: RearViewCamera 2.0.2 loaded"));
                var lines = File.ReadAllLines(w.ConfigPath).Where(l => l.Contains(" = ") && !l.StartsWith("#")).ToArray();
                Assert.Equal(new[]
                {
                    "DistanceBehind", "Enable", "Enable Mod", "FieldOfView", "FullScreenKey", "FullScreenPad",
                    "Height", "HeightOffset", "MirrorImage", "OffsetX", "OffsetY", "SmallCameraKey",
                    "SmallCameraKeyMode", "SmallCameraPad", "StatusEffects", "UpdateFPS",
                }, lines.Select(l => l.Substring(0, l.IndexOf(" = "))).Order(StringComparer.Ordinal));
                Assert.Equal(ConfigOrder.FirstOrder,
                    ModSettings.EnableMod.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().Order);
                Assert.Contains("Enable Mod = " + (on ? "true" : "false"), lines);
                Assert.Contains("DistanceBehind = 1.5", lines);
                Assert.Contains("Height = 540", lines);
                Assert.Contains("SmallCameraKey = N", lines);
                Assert.NotEqual("rearviewcamera_msg_off", Loc.T("rearviewcamera_msg_off"));
                Assert.True(w.Logged("Plugin: no bundle 'rearviewcamera'"));
                Assert.Equal("Rear View Camera", KyHub.TitleOf(Plugin.ModGuid));
                Assert.NotNull(KyHub.GetTab(Plugin.ModGuid, "settings"));
                Assert.Equal(on, ModInstaller.Current.Features.IsRunning("rear-view"));
                Assert.True(w.Logged("Plugin: Awake finished"));
            }
        }

        /// <summary>Job 2: N shows the small window under the minimap (16:9 at Height, texture of
        /// the window's size, gold-brown border, mirrored); a second N hides it and frees the
        /// texture.</summary>
        [Fact]
        public void Job2_SmallToggle()
        {
            using var w = new World("[SmallCamera]\nHeight = 360\nStatusEffects = OnTop\n[Camera]\nMirrorImage = true\n").Load();
            w.Tap(KeyCode.N);
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            var right = World.MapRect.x + World.MapRect.width;
            var top = 1080 - World.MapRect.y + 10;
            AssertRect(right - 640, top, 640, 360, RearViewController.LastRect);
            var style = World.HudElement.style;
            Assert.Equal(new[] { right - 640, top, 640f, 360f },
                new[] { style.left.value.value, style.top.value.value, style.width.value.value, style.height.value.value });
            Assert.Equal(DisplayStyle.Flex, style.display.value);
            Assert.Equal((640, 360), (World.Renderer.Texture.width, World.Renderer.Texture.height));
            Assert.Equal(2f, style.borderLeftWidth.value);
            Assert.Equal(UiKit.Border, style.borderTopColor.value);
            Assert.Equal(-1f, World.HudElement[0].style.scale.value.value.x);
            var texture = World.Renderer.Texture;
            w.Tap(KeyCode.N);
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);
            Assert.Equal(DisplayStyle.None, style.display.value);
            Assert.Null(World.Renderer.Texture);
            Assert.False(texture.IsCreated());
        }

        /// <summary>Job 3: in Hold mode the small window shows only while N is held.</summary>
        [Fact]
        public void Job3_SmallHold()
        {
            using var w = new World("[Controls]\nSmallCameraKeyMode = Hold\n").Load();
            Input.Press(KeyCode.N);
            w.Step(30);
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Assert.Equal(DisplayStyle.Flex, World.HudElement.style.display.value);
            Input.Release(KeyCode.N);
            w.Step();
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);
            Assert.False(World.Renderer.IsCreated);
        }

        /// <summary>Job 4: holding J covers the screen with a texture of min(screen height,
        /// FullScreenMaxHeight) at the screen's aspect; on release the toggled small view is back,
        /// and with the toggle off the view goes off.</summary>
        [Fact]
        public void Job4_FullScreen()
        {
            using var w = new World();
            Screen.width = 2560;
            Screen.height = 1440;
            w.Load();
            w.Tap(KeyCode.N);
            Input.Press(KeyCode.J);
            w.Step();
            Assert.Equal(RearViewMode.FullScreen, RearViewController.Shown);
            Assert.Equal((1920, 1080), (World.Renderer.Texture.width, World.Renderer.Texture.height));
            var style = World.HudElement.style;
            Assert.Equal(new[] { 0f, 0f, 0f, 0f },
                new[] { style.left.value.value, style.top.value.value, style.right.value.value, style.bottom.value.value });
            Assert.Equal(StyleKeyword.Auto, style.width.keyword);
            Assert.Equal(DisplayStyle.Flex, style.display.value);
            Input.Release(KeyCode.J);
            w.Step();
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Assert.Equal(800, World.Renderer.Texture.width);
            w.Tap(KeyCode.N);
            Input.Press(KeyCode.J);
            w.Step();
            Input.Release(KeyCode.J);
            w.Step();
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);
        }

        /// <summary>Job 5: the SmallCameraPad combo toggles the small view (held in Hold mode) and
        /// holding the FullScreenPad combo shows the full-screen view, as the keys do.</summary>
        [Fact]
        public void Job5_GamepadCombos()
        {
            using var w = new World().Load();
            PadTap("JoyLTrigger", "JoyLBumper", "JoyButtonX");
            w.Step();
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Press("JoyLTrigger", "JoyLBumper", "JoyButtonB");
            w.Step();
            Assert.Equal(RearViewMode.FullScreen, RearViewController.Shown);
            Release("JoyLTrigger", "JoyLBumper", "JoyButtonB");
            w.Step();
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            PadTap("JoyLTrigger", "JoyLBumper", "JoyButtonX");
            w.Step();
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);
            ModSettings.SmallCameraKeyMode.Value = SmallCameraMode.Hold;
            Press("JoyLTrigger", "JoyLBumper", "JoyButtonX");
            w.Step(5);
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Release("JoyLTrigger");
            w.Step();
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);

            void PadTap(params string[] buttons)
            {
                Press(buttons);
                w.Step();
                Release(buttons);
            }
        }

        /// <summary>Job 6: N taken by another plug-in falls back to Home with a centre message
        /// naming the owner while J (also in the mod's own config) stays; with Home taken too the
        /// small key is off and pressing N shows the left-side note for NoticeSeconds; J taken by a
        /// game button falls back to End.</summary>
        [Fact]
        public void Job6_KeyClashes()
        {
            using (var w = new World())
            {
                new GameObject("OtherN").AddComponent<TakesN>();
                w.Load();
                Assert.Equal((KeyCode.Home, KeyCode.J), (RearViewController.KeyUse.SmallKey, RearViewController.KeyUse.FullKey));
                Assert.Contains(w.Messages.m_shown, m => m.type == MessageHud.MessageType.Center
                    && m.text.Contains("N is also used by TakesN [Keys] Open. Using Home"));
                Assert.Single(w.Messages.m_shown);
                w.Tap(KeyCode.Home);
                Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            }
            using (var w = new World())
            {
                new GameObject("OtherN").AddComponent<TakesN>();
                new GameObject("OtherHome").AddComponent<TakesHome>();
                ZInput.instance.AddButton("Jump", "<Keyboard>/j");
                w.Load();
                Assert.Equal((KeyCode.None, KeyCode.End), (RearViewController.KeyUse.SmallKey, RearViewController.KeyUse.FullKey));
                Assert.Contains(w.Messages.m_shown, m => m.type == MessageHud.MessageType.Center
                    && m.text.Contains("N is used by TakesN [Keys] Open and Home is used by TakesHome [Keys] Menu"));
                Assert.Contains(w.Messages.m_shown, m => m.type == MessageHud.MessageType.Center
                    && m.text.Contains("J is also used by Valheim (Jump). Using End"));
                w.Tap(KeyCode.N);
                Assert.Equal(RearViewMode.Off, RearViewController.Shown);
                var note = UiKit.Root.Children().Single(e => e.name == "RearViewCamera_Notice");
                Assert.Equal(DisplayStyle.Flex, note.style.display.value);
                Assert.StartsWith("Rear view: N does nothing", ((Label)note[0]).text);
                w.Step(1, ModSettings.NoticeSeconds.Value - 0.5f);
                Assert.Equal(DisplayStyle.Flex, note.style.display.value);
                w.Step(1, 0.5f);
                Assert.Equal(DisplayStyle.None, note.style.display.value);
            }
        }

        /// <summary>Job 7: while chat is focused, or in the frame Enter is pressed, the keys are
        /// ignored and the toggled view stays; J held when the block ends does nothing until
        /// released.</summary>
        [Fact]
        public void Job7_InputBlock()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            Chat.instance.m_focused = true;
            w.Tap(KeyCode.N);
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Input.Press(KeyCode.J);
            w.Step();
            Chat.instance.m_focused = false;
            w.Step(3);
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Input.Release(KeyCode.J);
            w.Step();
            Input.Press(KeyCode.Return);
            Input.Press(KeyCode.N);
            w.Step();
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Input.Release(KeyCode.Return);
            Input.Release(KeyCode.N);
            w.Step();
            Input.Press(KeyCode.J);
            w.Step();
            Assert.Equal(RearViewMode.FullScreen, RearViewController.Shown);
        }

        /// <summary>Job 8: the inventory hides the view and closing it brings the toggled view
        /// back; on the large map full screen drops to small and nothing new starts; while paused
        /// the rear camera renders nothing.</summary>
        [Fact]
        public void Job8_HidingScreensAndMap()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            InventoryGui.instance.m_visible = true;
            w.Step();
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);
            Assert.Equal(DisplayStyle.None, World.HudElement.style.display.value);
            InventoryGui.instance.m_visible = false;
            w.Step();
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);

            Input.Press(KeyCode.J);
            w.Step();
            w.Minimap.m_mode = Minimap.MapMode.Large;
            w.Step();
            Assert.Equal(RearViewMode.Small, RearViewController.Shown);
            Input.Release(KeyCode.J);
            w.Tap(KeyCode.N);
            w.Tap(KeyCode.N);
            Input.Press(KeyCode.J);
            w.Step();
            Assert.Equal(RearViewMode.Off, RearViewController.Shown);
            Input.Release(KeyCode.J);
            w.Minimap.m_mode = Minimap.MapMode.Small;

            w.Tap(KeyCode.N);
            w.Step(10);
            var renders = World.RearCamera.renderCount;
            Assert.True(renders > 0);
            global::Game.instance.m_paused = true;
            w.Step(60);
            Assert.Equal(renders, World.RearCamera.renderCount);
            global::Game.instance.m_paused = false;
            w.Step(10);
            Assert.True(World.RearCamera.renderCount > renders);
        }

        /// <summary>Job 9: the window sits under the minimap's bottom-right corner (MinimapGap),
        /// Under moves it below the status icons, top-right with ScreenMargin without the minimap,
        /// offsets stay inside the screen; Behind puts the panel one under the HUD canvas, OnTop and
        /// an open KydlCore window or hub put it at 500.</summary>
        [Fact]
        public void Job9_Placement()
        {
            using var w = new World().Load();
            w.HudCanvas.sortingOrder = 7;
            w.Tap(KeyCode.N);
            var right = World.MapRect.x + World.MapRect.width;
            var iconsBottom = 1080 - (World.MapRect.y - 60);
            AssertRect(right - 800, iconsBottom + ModSettings.MinimapGap.Value, 800, 450, RearViewController.LastRect);
            Assert.True(RearViewController.LastRect.UnderIcons);

            ModSettings.StatusEffects.Value = StatusIconPlacement.Behind;
            w.Step();
            AssertRect(right - 800, 1080 - World.MapRect.y + ModSettings.MinimapGap.Value, 800, 450, RearViewController.LastRect);
            Assert.Equal(6f, UiKit.Settings.sortingOrder);
            KyUi.AnyOpen = true;
            w.Step();
            Assert.Equal(500f, UiKit.Settings.sortingOrder);
            KyUi.AnyOpen = false;
            w.Step();
            Assert.Equal(6f, UiKit.Settings.sortingOrder);
            w.Tap(KeyCode.N);
            KyHub.IsOpen = true;
            w.Step();
            Assert.Equal(500f, UiKit.Settings.sortingOrder);
            KyHub.IsOpen = false;
            w.Tap(KeyCode.N);
            Assert.Equal(6f, UiKit.Settings.sortingOrder);
            ModSettings.StatusEffects.Value = StatusIconPlacement.OnTop;
            w.Step();
            Assert.Equal(500f, UiKit.Settings.sortingOrder);

            w.Minimap.m_mapImageSmall.gameObject.SetActive(false);
            w.Step();
            var margin = ModSettings.ScreenMargin.Value;
            AssertRect(1920 - margin - 800, margin, 800, 450, RearViewController.LastRect);
            ModSettings.SmallOffsetX.Value = 1500;
            ModSettings.SmallOffsetY.Value = -1000;
            w.Step();
            AssertRect(1120, 0, 800, 450, RearViewController.LastRect);
            Assert.True(RearViewController.LastRect.Clamped);
            Assert.Equal(1120f, World.HudElement.style.left.value.value);
        }

        private static void AssertRect(float x, float y, float width, float height, HudRect rect)
        {
            Assert.Equal((x, y, width, height), (rect.X, rect.Y, rect.Width, rect.Height));
        }

        private static void Press(params string[] buttons)
        {
            foreach (var b in buttons) ZInput.PressButton(b);
        }

        private static void Release(params string[] buttons)
        {
            foreach (var b in buttons) ZInput.ReleaseButton(b);
        }

        /// <summary>Another mod whose config binds N.</summary>
        [BepInPlugin("test.takes.n", "TakesN", "1.0.0")]
        private sealed class TakesN : BaseUnityPlugin
        {
            private void Awake() => Config.Bind("Keys", "Open", KeyCode.N, "Opens something.");
        }

        /// <summary>Another mod whose config binds Home as a shortcut without modifiers.</summary>
        [BepInPlugin("test.takes.home", "TakesHome", "1.0.0")]
        private sealed class TakesHome : BaseUnityPlugin
        {
            private void Awake() => Config.Bind("Keys", "Menu", new KeyboardShortcut(KeyCode.Home), "Opens a menu.");
        }
    }
}
