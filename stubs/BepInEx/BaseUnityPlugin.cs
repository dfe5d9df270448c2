// Stand-in for BepInEx: the plug-in base class, the loaded-plug-in record and the config folder.
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// Base of every plug-in. Creating one (AddComponent) reads its [BepInPlugin], makes its logger
    /// and its config file, and lists it in <see cref="Chainloader.PluginInfos"/>.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Sets up the plug-in from its [BepInPlugin] attribute.</summary>
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? throw new InvalidOperationException(GetType().FullName + " has no [BepInPlugin] attribute");
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
            Chainloader.PluginInfos[metadata.GUID] = new PluginInfo(this, metadata);
        }

        /// <summary>The plug-in's config file, &lt;config folder&gt;/&lt;GUID&gt;.cfg.</summary>
        public ConfigFile Config { get; }

        /// <summary>The plug-in's log source, named after the plug-in.</summary>
        protected ManualLogSource Logger { get; }
    }

    /// <summary>A loaded plug-in: the instance and its metadata.</summary>
    public class PluginInfo
    {
        internal PluginInfo(BaseUnityPlugin instance, BepInPlugin metadata)
        {
            Instance = instance;
            Metadata = metadata;
        }

        /// <summary>The plug-in object (counts as null once destroyed).</summary>
        public BaseUnityPlugin Instance { get; }

        /// <summary>The plug-in's [BepInPlugin] attribute.</summary>
        public BepInPlugin Metadata { get; }
    }

    /// <summary>Folders BepInEx uses.</summary>
    public static class Paths
    {
        /// <summary>Folder of the config files: BepInEx/config under the working folder unless the host sets another.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
