// Stand-in for BepInEx: the attributes a plug-in class carries (its identity and its dependencies).
using System;

namespace BepInEx
{
    /// <summary>Names a plug-in: its unique id, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>Creates the plug-in's metadata.</summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        /// <summary>Unique id of the plug-in; also the config file's name.</summary>
        public string GUID { get; }

        /// <summary>Display name of the plug-in; also the name of its log source.</summary>
        public string Name { get; }
    }

    /// <summary>Declares that the plug-in needs another plug-in (not checked here).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>Declares the dependency on <paramref name="dependencyGUID"/>.</summary>
        public BepInDependency(string dependencyGUID, string minimumVersion)
        {
        }
    }
}
