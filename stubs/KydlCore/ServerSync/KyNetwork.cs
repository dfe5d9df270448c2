// Replacement for KydlCore (the author's framework mod): the version-check and config-sync channel (no server runs here).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;

namespace KydlCore.ServerSync
{
    /// <summary>A mod's sync channel: its name and version.</summary>
    public sealed class ConfigSync
    {
        internal ConfigSync(string name, string version)
        {
            Name = name;
            CurrentVersion = version;
        }

        /// <summary>The mod's name.</summary>
        public string Name { get; }

        /// <summary>The mod's version, compared between server and clients.</summary>
        public string CurrentVersion { get; }

        /// <summary>Whether every player must have the mod (off unless the mod sets it).</summary>
        public bool ModRequired { get; set; }
    }

    /// <summary>KydlCore's network part: registers channels and the settings they share.</summary>
    public static class KyNetwork
    {
        private static readonly Dictionary<string, ConfigSync> ChannelsByGuid = new Dictionary<string, ConfigSync>();

        /// <summary>The registered channels by mod GUID.</summary>
        public static IReadOnlyDictionary<string, ConfigSync> Channels => ChannelsByGuid;

        /// <summary>Creates the channel of the mod <paramref name="guid"/>.</summary>
        public static ConfigSync Register(string guid, string name, string version)
        {
            var sync = new ConfigSync(name, version);
            ChannelsByGuid[guid] = sync;
            return sync;
        }

        /// <summary>Makes <paramref name="entry"/> server-decided (no server runs here, so its local value stays) and returns the entry to keep.</summary>
        public static ConfigEntry<T> Share<T>(ConfigSync sync, ConfigEntry<T> entry)
        {
            return entry;
        }

        /// <summary>Shares each setting of <paramref name="config"/> tagged admin-only (a tag with a true IsAdminOnly field or property); returns how many.</summary>
        public static int ShareAdminOnly(ConfigSync sync, ConfigFile config)
        {
            int count = 0;
            foreach (var pair in config)
            {
                if (pair.Value.Description.Tags.Any(IsAdminOnly))
                {
                    count++;
                }
            }
            return count;
        }

        private static bool IsAdminOnly(object tag)
        {
            const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var type = tag?.GetType();
            object value = type?.GetField("IsAdminOnly", Any)?.GetValue(tag) ?? type?.GetProperty("IsAdminOnly", Any)?.GetValue(tag);
            return value is true;
        }
    }
}
