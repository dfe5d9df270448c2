// Stand-in for BepInEx: the loader's list of loaded plug-ins.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    /// <summary>The plug-in loader.</summary>
    public static class Chainloader
    {
        /// <summary>Loaded plug-ins by GUID; a plug-in adds itself when it is created.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
