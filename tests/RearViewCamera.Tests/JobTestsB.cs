// Job tests 10 to 18 of ../shared/jobs.md (rendering, error safety net, camera diagnostics, live
// config, hub page, console hooks, unload, debug log, server sync), each through Plugin as World
// loads it, plus a second Job 10 test for the animal lift.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;
using KydlCore.ServerSync;
using RearViewCamera.Bootstrap;
using RearViewCamera.Logic;
using RearViewCamera.Rendering;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

namespace RearViewCamera.Tests
{
    public class JobTestsB
    {
        private const string FeatureId = "rear-view";

        /// <summary>Job 10: the shown view renders from behind the eye, facing back, at most
        /// UpdateFPS times a second, with the game camera's settings and HDR format, and with a
        /// grading-only copy of the game's post-processing profile, copied again when it
        /// changes.</summary>
        [Fact]
        public void Job10_RendersBehindTheEyeWithTheGameCameraLook()
        {
            using var w = new World("[Camera]\nDistanceBehind = 3\nHeightOffset = 0.5\nFieldOfView = 90\n");
            w.Profile.userLut.enabled = true;
            w.Load();
            w.Tap(KeyCode.N);
            var rear = World.RearCamera;
            Assert.NotNull(rear);
            AssertNear(new Vector3(0f, 2.1f, -3f), rear.lastRenderPosition);
            AssertNear(new Vector3(0f, 0f, -1f), rear.lastRenderRotation * new Vector3(0f, 0f, 1f));
            Assert.Equal(90f, rear.fieldOfView);
            Assert.True(rear.allowHDR);

            var before = rear.renderCount;
            w.Step(60);
            Assert.InRange(rear.renderCount - before, 12, 15);

            var copy = rear.GetComponent<PostProcessingBehaviour>().profile;
            Assert.NotSame(w.Profile, copy);
            Assert.True(copy.colorGrading.enabled && copy.userLut.enabled);
            Assert.False(copy.bloom.enabled);
            Assert.True(w.Profile.bloom.enabled && w.Profile.colorGrading.enabled);
            var night = new PostProcessingProfile { name = "Night" };
            night.colorGrading.enabled = true;
            w.GameCamera.GetComponent<PostProcessingBehaviour>().profile = night;
            w.Step(70);
            Assert.Equal("RearViewCamera_Night", rear.GetComponent<PostProcessingBehaviour>().profile.name);

            Assert.Equal(RenderTextureFormat.ARGBHalf, World.Renderer.Texture.format);
            w.GameCamera.farClipPlane = 2345f;
            w.GameCamera.allowHDR = false;
            w.Step(10);
            Assert.Equal(2345f, rear.farClipPlane);
            Assert.False(rear.allowHDR);
            Assert.Equal(RenderTextureFormat.ARGB32, World.Renderer.Texture.format);
        }

        /// <summary>Job 10 rule (AnimalLift): an animal between eye and camera raises the camera,
        /// which eases back down after the animal leaves (walls and ground: RuleTests).</summary>
        [Fact]
        public void Job10_CameraRaisedOverAnimals()
        {
            using var w = new World("[Camera]\nDistanceBehind = 3\nHeightOffset = 0.5\n").Load();
            w.Tap(KeyCode.N);
            w.Step(60);
            var rear = World.RearCamera;
            AssertNear(new Vector3(0f, 2.1f, -3f), rear.lastRenderPosition);

            var animal = Box("Boar", "character", new Vector3(0f, 0f, -1.5f), new Vector3(1f, 2.4f, 1f));
            animal.gameObject.AddComponent<Character>().m_name = "Boar";
            w.Step(60);
            var lift = World.Renderer.Lift;
            Assert.Equal(1.3f, lift, 3);
            Assert.Equal(2.1f + lift, rear.lastRenderPosition.y, 3);
            UnityEngine.Object.Destroy(animal.gameObject);
            w.Step(5);
            Assert.InRange(World.Renderer.Lift, 0.01f, lift - 0.01f);
            w.Step(60);
            Assert.Equal(0f, World.Renderer.Lift);
            AssertNear(new Vector3(0f, 2.1f, -3f), rear.lastRenderPosition);
        }

        /// <summary>Job 11: errors while shown step the quality down Full -> NoGrading -> Plain ->
        /// off, each with a top-left message; then a key press shows the session-off note.</summary>
        [Fact]
        public void Job11_ErrorsStepTheQualityDownThenSwitchOff()
        {
            using var w = new World().Load();
            ModSettings.FakeError.Value = 1;
            try
            {
                w.Tap(KeyCode.N);
                var seen = new List<RenderQuality> { World.Renderer.Quality };
                w.Step(130);
                seen.Add(World.Renderer.Quality);
                Assert.True(World.Renderer.IsCreated);
                w.Step(130);
                Assert.Equal(new[] { RenderQuality.NoGrading, RenderQuality.Plain }, seen);
                Assert.Equal(RearViewMode.Off, RearViewController.Shown);
                Assert.False(World.Renderer.IsCreated);
                var shown = w.Messages.m_shown;
                Assert.Equal(3, shown.Count);
                Assert.All(shown, m => Assert.Equal(MessageHud.MessageType.TopLeft, m.type));
                Assert.Contains("no colour grading", shown[0].text);
                Assert.Contains("a plain camera", shown[1].text);
                Assert.Contains("switched off for this session", shown[2].text);

                w.Tap(KeyCode.N);
                w.Step(60);
                Assert.False(World.Renderer.IsCreated);
                Assert.True(w.Logged("note shown for 5 s: Rear view is switched off until you restart the game"));
            }
            finally
            {
                ModSettings.FakeError.Value = 0;
            }
        }

        /// <summary>Job 12: the first camera made writes one block of "CameraDiagnostics:" Info
        /// lines with the game and rear cameras; a second camera made later writes nothing.</summary>
        [Fact]
        public void Job12_CameraDiagnosticsWrittenOnce()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            var first = World.RearCamera;
            int Lines() => w.Log.Count(l => l.StartsWith("Info: CameraDiagnostics:"));
            var count = Lines();
            Assert.True(count >= 4);
            Assert.True(w.Logged("CameraDiagnostics: game camera 'Main Camera'"));
            Assert.True(w.Logged("CameraDiagnostics: rear camera enabled False"));

            w.Tap(KeyCode.N);
            w.Tap(KeyCode.N);
            Assert.NotNull(World.RearCamera);
            Assert.True(first == null);
            Assert.Equal(count, Lines());
        }

        /// <summary>Job 13: a setting changed in code and the .cfg edited by hand are both
        /// applied; Enable Mod off stops the feature and releases the camera, on starts it again,
        /// and the change is logged at Info.</summary>
        [Fact]
        public void Job13_LiveConfigChangesApplyAndEnableModStopsAndStarts()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            ModSettings.FieldOfView.Value = 100f;
            w.Step(5);
            Assert.Equal(100f, World.RearCamera.fieldOfView);

            var text = File.ReadAllText(w.ConfigPath);
            Assert.Contains("Enable Mod = true", text);
            File.WriteAllText(w.ConfigPath, text.Replace("Enable Mod = true", "Enable Mod = false")
                .Replace("FieldOfView = 100", "FieldOfView = 50.5"));
            w.Step(2);
            Assert.Equal(50.5f, ModSettings.FieldOfView.Value);
            Assert.False(ModInstaller.Current.Features.IsRunning(FeatureId));
            Assert.False(World.Renderer.IsCreated);
            Assert.True(w.Logged("Info: Config: Enable Mod = False"));

            ModSettings.EnableMod.Value = true;
            w.Step(5);
            Assert.True(ModInstaller.Current.Features.IsRunning(FeatureId));
            Assert.True(w.Logged("Info: Config: Enable Mod = True"));
            Assert.Equal(50.5f, World.RearCamera.fieldOfView);
        }

        /// <summary>Job 14: the hub has the mod's title and a "Settings" tab built from the mod's
        /// config with nothing skipped; the tab is removed when the plug-in unloads.</summary>
        [Fact]
        public void Job14_HubSettingsPageAddedAndRemoved()
        {
            using var w = new World().Load();
            Assert.Equal("Rear View Camera", KyHub.TitleOf(Plugin.ModGuid));
            var tab = KyHub.GetTab(Plugin.ModGuid, "settings");
            Assert.Equal("Settings", tab.Title);
            Assert.Equal(w.Plugin.Config.Count(), tab.Body().Children().Count());

            UnityEngine.Object.Destroy(w.Plugin);
            Assert.Null(KyHub.GetTab(Plugin.ModGuid, "settings"));
        }

        /// <summary>Job 15: the [TestHook] methods run as KydlCore's console runs them: arena moves
        /// the player, selftest gives a PASS line for each InGameTests check, shown gives the mode
        /// and featureRunning whether the feature runs.</summary>
        [Fact]
        public void Job15_ConsoleTestHooks()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            Assert.Equal("Small", World.RunHook("RearViewCamera.shown"));
            Assert.Equal("True", World.RunHook("RearViewCamera.featureRunning rear-view"));
            Assert.Equal("False", World.RunHook("RearViewCamera.featureRunning no-such-feature"));
            var lines = World.RunHook("RearViewCamera.selftest").Split('\n');
            var checks = new[]
            {
                "Startup_ConfigBound", "World_SmallCameraLayout", "World_KeyBindings", "World_CameraOutOfTerrain", "World_ShownMode",
            };
            Assert.All(checks, c => Assert.Single(lines, l => l.StartsWith(c + ": PASS")));
            w.Tap(KeyCode.N);
            Assert.Equal("Off", World.RunHook("RearViewCamera.shown"));

            Assert.StartsWith("arena: player moved", World.RunHook("RearViewCamera.arena"));
            AssertNear(new Vector3(100f, 0f, 100f), w.Player.transform.position);
        }

        /// <summary>Job 16: destroying the plug-in stops the config watcher and the feature,
        /// removes the hub page and releases the camera and its texture.</summary>
        [Fact]
        public void Job16_UnloadReleasesEverything()
        {
            using var w = new World().Load();
            w.Tap(KeyCode.N);
            var camera = World.RearCamera;
            var texture = World.Renderer.Texture;
            var watcher = (ConfigReloader)World.Private(w.Plugin, "_cfgWatcher");
            var installer = ModInstaller.Current;
            Assert.True(camera != null && texture != null && installer.Features.IsRunning(FeatureId));

            UnityEngine.Object.Destroy(w.Plugin);
            File.WriteAllText(w.ConfigPath, File.ReadAllText(w.ConfigPath).Replace("FieldOfView = 75", "FieldOfView = 90.5"));
            watcher.Tick();
            w.Step(5);
            Assert.Equal(75f, ModSettings.FieldOfView.Value);
            Assert.False(installer.Features.IsRunning(FeatureId));
            Assert.Null(ModInstaller.Current);
            Assert.Null(KyHub.GetTab(Plugin.ModGuid, "settings"));
            Assert.False(World.Renderer.IsCreated);
            Assert.True(camera == null && texture == null);
        }

        /// <summary>Job 17: verbose and rule-trace lines are written only while DebugLog.Enable is
        /// on, switched at run time.</summary>
        [Fact]
        public void Job17_DebugLinesOnlyWhileDebugLogIsOn()
        {
            using var w = new World().Load();
            int DebugLines() => w.Log.Count(l => l.StartsWith("Debug:"));
            w.Tap(KeyCode.N);
            w.Step(30);
            Assert.Equal(0, DebugLines());

            ModSettings.DebugLog.Value = true;
            w.Tap(KeyCode.N);
            w.Tap(KeyCode.N);
            Assert.True(w.Logged("Debug: Renderer: camera made"));
            Assert.True(w.Logged("Debug: SmallCameraLayout."));

            ModSettings.DebugLog.Value = false;
            var count = DebugLines();
            w.Tap(KeyCode.N);
            w.Tap(KeyCode.N);
            w.Step(30);
            Assert.Equal(count, DebugLines());
        }

        /// <summary>Job 18: Awake registers the sync channel under the mod's GUID with its name and
        /// version, and hands it the admin-only settings, logging the count.</summary>
        [Fact]
        public void Job18_SyncChannelRegisteredWithAdminOnlySettings()
        {
            using var w = new World("[DebugLog]\nEnable = true\n").Load();
            var channel = KyNetwork.Channels[Plugin.ModGuid];
            Assert.Equal(Plugin.ModName, channel.Name);
            Assert.Equal(Plugin.ModVersion, channel.CurrentVersion);
            Assert.True(w.Logged("Debug: ModSync.ShareAdminOnly: 0 admin-only"));
        }

        /// <summary>A box collider on the named layer at the position.</summary>
        private static BoxCollider Box(string name, string layer, Vector3 position, Vector3 size)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, size.y / 2f, 0f);
            box.size = size;
            return box;
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
        }
    }
}
