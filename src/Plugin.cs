/*
 * Starts the rear-view camera mod and keeps it running each frame. Awake sets up logging, then
 * binds and shares the settings, starts a watcher for hand-edits of the config file, registers the
 * UI texts and loads the optional asset bundle. It then applies the Harmony patches and installs
 * the features, re-applying them on every setting change. Update and LateUpdate pass per-frame
 * work to the config watcher and RearViewController. OnDestroy takes things down in the opposite
 * order.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using KydlCore.Common;
using RearViewCamera.Configuration;
using RearViewCamera.Core;
using RearViewCamera.Ui;
using RearViewCamera.Bootstrap;

namespace RearViewCamera
{
    /// <summary>
    /// Rear View Camera: binds the settings, registers the UI texts, loads the optional asset bundle,
    /// applies the Harmony patches and starts the mod's features through the installer.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.velvemex.KydlCore", "1.2.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>Unique plugin ID in the BepInEx plugin list.</summary>
        public const string ModGuid    = "com.velvemex.RearViewCamera";
        /// <summary>Name for the config file and the log lines.</summary>
        public const string ModName    = "RearViewCamera";
        /// <summary>Plugin version.</summary>
        public const string ModVersion = "2.0.2";
        /// <summary>
        /// A resource matches when its name equals this or ends with "." plus this, so a
        /// namespace-prefixed name such as "X.rearviewcamera" also matches; it is also the file
        /// name looked for next to the DLL.
        /// </summary>
        public const string BundleName = "rearviewcamera";

        /// <summary>
        /// Both are set once in Awake; Bundle stays null when no bundle is embedded or found on
        /// disk.
        /// </summary>
        internal static Plugin    Instance;
        internal static AssetBundle Bundle;

        private ConfigReloader _cfgWatcher;// in-game hand-edit of the BepInEx config -> re-apply

        private void Awake()
        {
            Instance = this;
            // The debug predicate checks DebugLog for null because logging starts before
            // ModSettings.Bind creates that entry, so verbose output stays off until then.
            ModLog.Init(Logger, ModName, () => ModSettings.DebugLog != null && ModSettings.DebugLog.Value);
            ModLog.Info(ModName + " " + ModVersion + " loaded (dll built " + System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd HH:mm:ss") + ")");
            // Wire the framework's internal logger: its Verbose lines go to the debug-gated verbose log,
            // its Warn / Error lines go straight to the log.
            KydlCore.Ui.UiLog.VerboseSink = s => ModLog.Verbose(s);
            // The sinks are set before Bind and the bundle load so that framework messages from
            // those steps already reach the log.
            KydlCore.Ui.UiLog.WarnSink = s => ModLog.Warn(s);
            KydlCore.Ui.UiLog.ErrorSink = s => ModLog.Error(s);
            KydlCore.Ui.UiKit.Owner = ModName; // for regaining focus on this mod's own open screen
            // Must run before anything below: the final log line reads SmallCameraKey.Value and
            // friends, which would throw on unbound null entries.
            ModSettings.Bind(Config);
            ModSync.Start();
            ModSync.ShareAdminOnly(Config);
            RuleLog.Sink = ModLog.Verbose; RuleLog.DebugOn = () => ModSettings.DebugLog != null && ModSettings.DebugLog.Value;
            _cfgWatcher = new ConfigReloader(Config);// in-game hand-edit of the BepInEx config -> re-apply
            Loc.Register(UiText.En);// the mod's English UI texts
            Bundle = LoadBundle();
            // Patches every Harmony patch class in this assembly, after the settings they may read
            // are bound.
            new Harmony(ModGuid).PatchAll(Assembly.GetExecutingAssembly());
            _installer = new ModInstaller(Config);
            // The result only feeds the log line below; Awake carries on even if some features
            // failed.
            bool featuresOk = _installer.Install();
            // Any config change -> let the installer re-apply.
            Config.SettingChanged += (_, __) => { if (_installer != null) _installer.Refresh(); };
            ModLog.Verbose("Plugin: Awake finished (architecture " + Architecture.Tag + ", features " + (featuresOk ? "started" : "had failures") + ", small key " + ModSettings.SmallCameraKey.Value + " " + ModSettings.SmallCameraKeyMode.Value + ", full-screen key " + ModSettings.FullScreenKey.Value + ")");
        }

        // The asset bundle ships embedded in the DLL (resource named rearviewcamera),
        // falling back to a bundle file next to the DLL. The mod has no
        // assets of its own yet, so absence is normal and just noted.
        private static AssetBundle LoadBundle()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // Tries each matching resource in turn; the first that loads is returned, and a
            // failure only warns and moves on.
            foreach (string resName in asm.GetManifestResourceNames())
            {
                if (resName != BundleName && !resName.EndsWith("." + BundleName)) continue;
                using (Stream rs = asm.GetManifestResourceStream(resName))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // A null stream leaves the buffer empty, so LoadFromMemory gets zero
                        // bytes; that load fails and the warning below is logged.
                        if (rs != null) rs.CopyTo(ms);
                        AssetBundle b = AssetBundle.LoadFromMemory(ms.ToArray());
                        if (b != null) { ModLog.Verbose("Plugin: bundle '" + BundleName + "' loaded from the DLL (" + b.GetAllAssetNames().Length + " asset(s))"); return b; }
                        ModLog.Warn("Plugin: the embedded bundle '" + resName + "' could not be loaded");
                    }
                }
            }
            // GetDirectoryName can return null, and "" then makes the path just the bare bundle
            // name, relative to the working directory.
            string dir = Path.GetDirectoryName(asm.Location) ?? "";
            string path = Path.Combine(dir, BundleName);
            if (!File.Exists(path)) { ModLog.Verbose("Plugin: no bundle '" + BundleName + "' (not embedded, not at " + path + ") - fine until the mod has assets"); return null; }
            AssetBundle ab = AssetBundle.LoadFromFile(path);
            if (ab == null) { ModLog.Warn("Plugin: bundle file " + path + " could not be loaded"); return null; }
            ModLog.Verbose("Plugin: bundle loaded from " + path);
            return ab;
        }

        private void Update()
        {
            // The IsDue check runs before the string is built, so the trace line costs nothing on
            // most frames and appears at most every 2 seconds.
            if (RuleLog.IsOn() && ModLog.IsDue("Plugin.Update", 2.0)) ModLog.Every("Plugin.Update", 2.0, "Plugin.Update() - watcher=" + (_cfgWatcher != null));
            if (_cfgWatcher != null) _cfgWatcher.Tick();// poll the config file for hand-edits
            RearViewController.Tick();
        }
        private void LateUpdate() { if (RuleLog.IsOn() && ModLog.IsDue("Plugin.LateUpdate", 2.0)) ModLog.Every("Plugin.LateUpdate", 2.0, "Plugin.LateUpdate() - debug=" + ModSettings.On); RearViewController.LateTick(); }

        private void OnDestroy()
        {
            // The watcher is disposed before the installer is uninstalled, so a late hand-edit
            // cannot start a Refresh during teardown.
            if (_cfgWatcher != null) { _cfgWatcher.Dispose(); _cfgWatcher = null; }
            // Nulling the field turns the SettingChanged handler from Awake into a no-op, since
            // that handler checks _installer for null.
            if (_installer != null) { _installer.Uninstall(); _installer = null; }
            RearViewController.Shutdown();
            ModLog.Verbose("Plugin: destroyed (" + ModGuid + " " + ModVersion + ")");
        }

        /// <summary>
        /// Created in Awake and read by the SettingChanged handler; null before Awake and after
        /// OnDestroy.
        /// </summary>
        private ModInstaller _installer;
    }
}
