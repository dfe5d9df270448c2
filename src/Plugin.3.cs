using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;
using Fensaro.Common;
using UnityEngine;

namespace RearViewCamera
{
    /// <summary>
    /// RearViewCamera for Valheim: a small rear-view image under the minimap (R6) and/or a
    /// hold-key full-screen view behind you (R8) without turning your character around.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used as the Harmony id too, so changing it changes which patch set this mod owns.
        /// </summary>
        public const string ModGuid = "com.kydldev.RearViewCamera";
        public const string ModName = "RearViewCamera";
        public const string ModVersion = "1.0.0";
        public const string BundleName = "rearviewcamera";

        internal static Plugin Instance;
        internal static AssetBundle Bundle;

        private ConfigReloader _cfgWatcher;

        private void Awake()
        {
            Instance = this;
            // The gate is a lambda because DebugLog is still null here; Bind runs later in Awake
            // and verbose lines stay silent until then.
            ModLog.Init(Logger, ModName, () => ModSettings.DebugLog != null && ModSettings.DebugLog.Value);
            ModLog.Info(ModName + " " + ModVersion + " loaded (dll built " +
                File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd HH:mm:ss") + ")");

            // Wire the framework's internal logger: its Verbose lines go to the debug-gated verbose log,
            // its Warn / Error lines go straight to the log.
            Fensaro.Ui.UiLog.VerboseSink = s => ModLog.Verbose(s);
            // The sinks are set before Bind and the bundle load so that framework messages from
            // those steps already reach the log.
            Fensaro.Ui.UiLog.WarnSink = s => ModLog.Warn(s);
            Fensaro.Ui.UiLog.ErrorSink = s => ModLog.Error(s);
            Fensaro.Ui.UiKit.Owner = ModName; // for regaining focus on this mod's own open screen

            // Must come before ConfigReloader, Harmony patching and the Awake log line, which all
            // read the bound entries.
            ModSettings.Bind(Config);
            _cfgWatcher = new ConfigReloader(Config); // values the user saves in a text editor apply live

            Fensaro.Common.Loc.Register(Ui.UiText.En);

            Bundle = LoadBundle();
            // Patching is the last step, so patched code finds settings, text and bundle already
            // in place.
            new Harmony(ModGuid).PatchAll(Assembly.GetExecutingAssembly());
            ModLog.Verbose("Plugin: Awake finished (Harmony patches applied, small key " + ModSettings.SmallCameraKey.Value + " " + ModSettings.SmallCameraKeyMode.Value + ", full-screen key " + ModSettings.FullScreenKey.Value + ")");
        }

        /// <summary>Loads the mod's asset bundle. Order: embedded resource inside the DLL named
        /// after the bundle, then a file next to the DLL (manual install). Returns null if none
        /// exists.</summary>
        private static AssetBundle LoadBundle()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            foreach (string res in asm.GetManifestResourceNames())
            {
                // Resource names carry a namespace prefix, so a suffix match after a dot is
                // accepted as well as the bare name.
                bool looksLikeBundle = res == BundleName || res.EndsWith("." + BundleName);
                if (!looksLikeBundle)
                {
                    continue;
                }

                using (Stream s = asm.GetManifestResourceStream(res))
                using (MemoryStream ms = new MemoryStream())
                {
                    // A null stream leaves the buffer empty; LoadFromMemory then gives back null
                    // and the warning path runs.
                    s?.CopyTo(ms);
                    AssetBundle ab = AssetBundle.LoadFromMemory(ms.ToArray());
                    if (ab != null)
                    {
                        ModLog.Verbose("Plugin: bundle '" + BundleName + "' loaded from the DLL (" + ab.GetAllAssetNames().Length + " asset(s))");
                        return ab;
                    }
                    // A failed embedded bundle does not end the search; later resources and the
                    // file next to the DLL are still tried.
                    ModLog.Warn("Plugin: the embedded bundle '" + res + "' could not be loaded");
                }
            }

            // The null check covers a location with no directory part and falls back to the
            // working directory.
            string path = Path.Combine(Path.GetDirectoryName(asm.Location) ?? "", BundleName);
            if (!File.Exists(path))
            {
                ModLog.Verbose("Plugin: no bundle '" + BundleName + "' (not embedded, not at " + path +
                    ") - fine until the mod has assets");
                // Returns null without a warning because the mod can run with no assets at all.
                return null;
            }
            AssetBundle fileBundle = AssetBundle.LoadFromFile(path);
            if (fileBundle == null)
            {
                ModLog.Warn("Plugin: bundle file " + path + " could not be loaded");
                return null;
            }
            ModLog.Verbose("Plugin: bundle loaded from " + path);
            return fileBundle;
        }

        private void Update()
        {
            if (_cfgWatcher != null)
            {
                // Config edits are applied before the controller tick, so this frame already uses
                // the new values.
                _cfgWatcher.Tick();
            }
            RearViewController.Tick();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after the game's own Update work, so the rear camera follows this
            // frame's player pose.
            RearViewController.LateTick();
        }

        private void OnDestroy()
        {
            if (_cfgWatcher != null)
            {
                _cfgWatcher.Dispose();
                _cfgWatcher = null;
            }
            // The watcher is disposed first, so no reload can fire while the controller shuts
            // down.
            RearViewController.Shutdown();
            ModLog.Verbose("Plugin: destroyed");
        }
    }
}
