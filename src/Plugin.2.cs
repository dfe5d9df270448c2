using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using KydlCore.Common;
using RearViewCamera.Bootstrap;
using RearViewCamera.Core;
using UnityEngine;

namespace RearViewCamera
{
    /// <summary>
    /// The GUID also names the Harmony instance and must stay fixed. With Patch strictness, peers
    /// that both have the mod must match down to the patch number.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.velvemex.KydlCore", "1.1.1")]
    [Jotunn.Utils.NetworkCompatibility(Jotunn.Utils.CompatibilityLevel.VersionCheckOnly,
        Jotunn.Utils.VersionStrictness.Patch)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.velvemex.RearViewCamera";
        public const string ModName = "RearViewCamera";
        public const string ModVersion = "2.0.1";

        public const string BundleName = "rearviewcamera";

        internal static Plugin Instance;
        internal static AssetBundle Bundle;

        private ConfigReloader _cfgWatcher;
        private ModInstaller _installer;

        private void Awake()
        {
            Instance = this;
            // Init runs before Bind, so the debug switch must tolerate unbound options; until
            // then, verbose lines count as debug off.
            ModLog.Init(Logger, ModName, () => ModSettings.DebugLog != null && ModSettings.DebugLog.Value);
            ModLog.Info(ModName + " " + ModVersion + " loaded (dll built " + System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd HH:mm:ss") + ")");

            // Must come before the watcher, the installer and the log line below, which read the
            // bound entries (SmallCameraKey.Value would throw if unbound).
            ModSettings.Bind(Config);
            _cfgWatcher = new ConfigReloader(Config);
            Loc.Register(Ui.UiText.En);

            Bundle = LoadBundle();

            new Harmony(ModGuid).PatchAll(Assembly.GetExecutingAssembly());

            _installer = new ModInstaller(Config);
            bool installed = _installer.Install();

            // The handler outlives OnDestroy's null assignment, hence the check. Every setting
            // change refreshes the installed features.
            Config.SettingChanged += (_, _) => { if (_installer != null) _installer.Refresh(); };

            ModLog.Verbose("Plugin: Awake finished (architecture " + Architecture.Tag + ", features " +
                (installed ? "started" : "had failures") + ", small key " + ModSettings.SmallCameraKey.Value + " " +
                ModSettings.SmallCameraKeyMode.Value + ", full-screen key " + ModSettings.FullScreenKey.Value + ")");
        }

        // Look for our bundle both in the DLL itself (embedded resource) and next to it on disk.
        private static AssetBundle LoadBundle()
        {
            var asm = Assembly.GetExecutingAssembly();
            foreach (var resourceName in asm.GetManifestResourceNames())
            {
                // Embedded names normally carry a namespace or folder prefix, so any name ending
                // in ".rearviewcamera" also counts.
                if (resourceName != BundleName && !resourceName.EndsWith("." + BundleName)) continue;
                using (var stream = asm.GetManifestResourceStream(resourceName))
                using (var ms = new System.IO.MemoryStream())
                {
                    // With no stream the copy stays empty and fails to load; the search then goes
                    // on to the next resource or to the file.
                    stream?.CopyTo(ms);
                    var loaded = AssetBundle.LoadFromMemory(ms.ToArray());
                    if (loaded != null)
                    {
                        ModLog.Verbose("Plugin: bundle '" + BundleName + "' loaded from the DLL (" + loaded.GetAllAssetNames().Length + " asset(s))");
                        return loaded;
                    }
                    ModLog.Warn("Plugin: the embedded bundle '" + resourceName + "' could not be loaded");
                }
            }

            // Reached only when no embedded bundle loaded. A null return is allowed and only
            // logged.
            var dir = System.IO.Path.GetDirectoryName(asm.Location);
            var bundlePath = System.IO.Path.Combine(dir ?? "", BundleName);
            if (!System.IO.File.Exists(bundlePath))
            {
                ModLog.Verbose("Plugin: no bundle '" + BundleName + "' (not embedded, not at " + bundlePath + ") - fine until the mod has assets");
                return null;
            }
            var fromFile = AssetBundle.LoadFromFile(bundlePath);
            if (fromFile == null) ModLog.Warn("Plugin: bundle file " + bundlePath + " could not be loaded");
            else ModLog.Verbose("Plugin: bundle loaded from " + bundlePath);
            return fromFile;
        }

        private void Update()
        {
            // The watcher ticks before the controller so that a reloaded setting takes effect in
            // the same frame.
            if (_cfgWatcher != null) _cfgWatcher.Tick();
            RearViewController.Tick();
        }

        private void LateUpdate()
        {
            // Unity runs LateUpdate after every Update, so the controller sees this frame's final
            // state here.
            RearViewController.LateTick();
        }

        /// <summary>
        /// Tear down in reverse: stop reloading settings, uninstall features, then shut the
        /// controller down.
        /// </summary>
        private void OnDestroy()
        {
            if (_cfgWatcher != null)
            {
                _cfgWatcher.Dispose();
                _cfgWatcher = null;
            }
            if (_installer != null)
            {
                _installer.Uninstall();
                _installer = null;
            }
            RearViewController.Shutdown();
            ModLog.Verbose("Plugin: destroyed");
        }
    }
}
