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
using RearViewCamera.Example;
using RearViewCamera.Rendering;
using RearViewCamera.Ui;
using UnityEngine;
using UnityEngine.UIElements;

namespace RearViewCamera.Tests
{
    /// <summary>One test's world: a fresh engine, the mod's static state reset, a fresh config
    /// folder and the host's world (HostWorld); Load starts the plug-in.</summary>
    internal sealed class World : HostWorld, IDisposable
    {
        /// <summary>The mod keeps static state; these are its start values, taken once.</summary>
        private static readonly Type[] StaticHolders = { typeof(RearViewController), typeof(CameraDiagnostics) };
        private static readonly Dictionary<FieldInfo, object> StartValues = TakeStartValues();

        internal readonly List<string> Log = new List<string>();
        internal readonly string ConfigDir;
        internal Plugin Plugin;

        /// <summary>Path of the plug-in's config file.</summary>
        internal string ConfigPath => Path.Combine(ConfigDir, Plugin.ModGuid + ".cfg");

        internal World(string configText = null)
        {
            Engine.Reset();
            Chainloader.PluginInfos.Clear();
            KyHub.IsOpen = false;
            KyUi.AnyOpen = false;
            ResetModState();
            ConfigDir = Path.Combine(Path.GetTempPath(), "rvc-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDir);
            Paths.ConfigPath = ConfigDir;
            if (configText != null) File.WriteAllText(ConfigPath, configText);
            ManualLogSource.LogWritten += OnLog;

            Build();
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
