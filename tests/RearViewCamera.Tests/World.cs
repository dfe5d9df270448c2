// Test helper: does the host's part for the job tests. It builds a small game world on the
// stand-ins, loads Plugin the way BepInEx does, steps frames, presses keys and reads the result.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using KydlCore.Features.Hub.Contracts;
using RearViewCamera.Rendering;
using RearViewCamera.Ui;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace RearViewCamera.Tests
{
    /// <summary>One test's world: a fresh engine, a player on flat ground, the game camera, the
    /// minimap, the HUD with two status icons and the message HUD; Load starts the plug-in.</summary>
    internal sealed class World : IDisposable
    {
        /// <summary>The mod keeps static state; these are its start values, taken once.</summary>
        private static readonly Type[] StaticHolders = { typeof(RearViewController), typeof(CameraDiagnostics) };
        private static readonly Dictionary<FieldInfo, object> StartValues = TakeStartValues();

        internal readonly List<string> Log = new List<string>();
        internal readonly string ConfigDir;
        internal Player Player;
        internal Camera GameCamera;
        internal PostProcessingProfile Profile;
        internal Minimap Minimap;
        internal Hud Hud;
        internal Canvas HudCanvas;
        internal MessageHud Messages;
        internal Plugin Plugin;

        /// <summary>Path of the plug-in's config file.</summary>
        internal string ConfigPath => Path.Combine(ConfigDir, Plugin.ModGuid + ".cfg");

        /// <summary>Small map image: 256 px square, 20 px from the top-right corner.</summary>
        internal static readonly Rect MapRect = new Rect(1920 - 20 - 256, 1080 - 20 - 256, 256, 256);

        internal World(string configText = null)
        {
            Engine.Reset();
            ZInput.Initialize();
            Chainloader.PluginInfos.Clear();
            KyHub.IsOpen = false;
            KyUi.AnyOpen = false;
            ResetModState();
            ConfigDir = Path.Combine(Path.GetTempPath(), "rvc-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDir);
            Paths.ConfigPath = ConfigDir;
            if (configText != null) File.WriteAllText(ConfigPath, configText);
            ManualLogSource.LogWritten += OnLog;

            new GameObject("Ground").AddComponent<ZoneSystem>().m_groundHeight = 0f;
            var ground = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);

            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_name = "Tester";
            Player.transform.SetPositionAndRotation(new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 0f, 0f));

            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            GameCamera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<GameCamera>();
            Profile = new PostProcessingProfile { name = "GameProfile" };
            Profile.colorGrading.enabled = true;
            Profile.bloom.enabled = true;
            cameraObject.AddComponent<PostProcessingBehaviour>().profile = Profile;

            var hudRoot = new GameObject("HudRoot");
            hudRoot.AddComponent<RectTransform>();
            HudCanvas = hudRoot.AddComponent<Canvas>();
            Minimap = new GameObject("Minimap").AddComponent<Minimap>();
            Minimap.m_mode = Minimap.MapMode.Small;
            Minimap.m_mapImageSmall = Ui<RawImage>("MapImageSmall", hudRoot.transform, MapRect);
            Hud = new GameObject("Hud").AddComponent<Hud>();
            Hud.transform.SetParent(hudRoot.transform);
            Hud.m_statusEffectListRoot = Ui<RectTransform>("StatusEffects", hudRoot.transform,
                new Rect(MapRect.x + 100, MapRect.y - 60, 156, 48));
            for (var i = 0; i < 2; i++)
            {
                Ui<RawImage>("Icon" + i, Hud.m_statusEffectListRoot,
                    new Rect(MapRect.x + 100 + i * 56, MapRect.y - 60, 48, 48));
            }
            var loading = new GameObject("Loading");
            loading.transform.SetParent(hudRoot.transform);
            Hud.m_loadingScreen = loading.AddComponent<CanvasGroup>();
            Hud.m_loadingScreen.alpha = 0f;
            Messages = new GameObject("MessageHud").AddComponent<MessageHud>();
            var screens = new GameObject("Screens");
            screens.AddComponent<global::Game>();
            screens.AddComponent<Menu>();
            screens.AddComponent<InventoryGui>();
            screens.AddComponent<Chat>();
            screens.AddComponent<global::Console>();
            ZInput.instance.AddButton("Map", "<Keyboard>/m");
            ZInput.instance.AddButton("Inventory", "<Keyboard>/tab");
        }

        /// <summary>Adds a UI object with a RectTransform at the given screen rectangle.</summary>
        internal static T Ui<T>(string name, Transform parent, Rect rect) where T : Component, new()
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent);
            rt.screenRect = rect;
            return typeof(T) == typeof(RectTransform) ? rt as T : go.AddComponent<T>();
        }

        /// <summary>Loads the plug-in as BepInEx does and steps one frame.</summary>
        internal World Load()
        {
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Step();
            return this;
        }

        /// <summary>Steps frames of 1/60 s (or the given length).</summary>
        internal void Step(int frames = 1, float seconds = 1f / 60f)
        {
            for (var i = 0; i < frames; i++) Engine.Step(seconds);
        }

        /// <summary>Presses a key for one frame and releases it.</summary>
        internal void Tap(KeyCode key)
        {
            Input.Press(key);
            Step();
            Input.Release(key);
            Step();
        }

        /// <summary>Log lines seen so far that contain the text.</summary>
        internal bool Logged(string text) => Log.Any(l => l.Contains(text));

        /// <summary>The rear view's renderer (private in the controller).</summary>
        internal static RearViewRenderer Renderer => (RearViewRenderer)Private(typeof(RearViewController), "Renderer");

        /// <summary>The rear view's HUD element.</summary>
        internal static VisualElement HudElement =>
            ((RearViewHudView)Private(typeof(RearViewController), "_hud"))?.Element;

        /// <summary>The rear camera the renderer made, or null.</summary>
        internal static Camera RearCamera => (Camera)Private(Renderer, "_camera");

        /// <summary>Reads a private field (static when target is a Type).</summary>
        internal static object Private(object target, string name)
        {
            var type = target as Type ?? target.GetType();
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            return field.GetValue(target is Type ? null : target);
        }

        public void Dispose()
        {
            ManualLogSource.LogWritten -= OnLog;
            Engine.Reset();
        }

        private void OnLog(string level, string source, string message) => Log.Add(level + ": " + message);

        private static Dictionary<FieldInfo, object> TakeStartValues()
        {
            var values = new Dictionary<FieldInfo, object>();
            foreach (var type in StaticHolders)
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
                {
                    if (!f.IsLiteral && !f.IsInitOnly) values[f] = f.GetValue(null);
                }
            }
            return values;
        }

        /// <summary>Puts the mod's static state back to its start values, so each test starts as a
        /// fresh game would (the controller's helper objects get the fields of new ones).</summary>
        private static void ResetModState()
        {
            foreach (var pair in StartValues) pair.Key.SetValue(null, pair.Value);
            foreach (var f in typeof(RearViewController).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (!f.IsInitOnly || !f.FieldType.IsClass || f.FieldType.Assembly != typeof(Plugin).Assembly) continue;
                var current = f.GetValue(null);
                var fresh = current is Logic.RearViewKeyLogic ? new Logic.RearViewKeyLogic(null) : Activator.CreateInstance(f.FieldType, true);
                foreach (var field in f.FieldType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(current, field.GetValue(fresh));
                }
            }
            ModSettings.FakeError.Value = 0;
        }
    }
}
