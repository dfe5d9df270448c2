/*
 * Owns the mod's single config sync channel and routes settings onto it. The channel is created
 * with the static field when the class is first used, so Start, Share and ShareAdminOnly all act
 * on that same instance. Share and ShareAdminOnly hand settings to KyNetwork and log what was
 * shared.
 */
using BepInEx.Configuration;
using KydlCore.Common;
using KydlCore.ServerSync;

namespace RearViewCamera.Configuration
{
    /// <summary>
    /// The mod's multiplayer network check and its server-authoritative settings:
    /// the version match between server and client, and the values the server
    /// hands to its clients.
    /// </summary>
    internal static class ModSync
    {
        /// <summary>
        /// The config sync channel, shared by every setting of the mod.
        /// Registered once, when the class is first used.
        /// </summary>
        public static readonly ConfigSync Sync =
            KyNetwork.Register(Plugin.ModGuid, Plugin.ModName, Plugin.ModVersion);

        /// <summary>
        /// Logs that the network check is active, with the channel's name,
        /// version and whether the mod is required on every player.
        /// </summary>
        public static void Start()
        {
            // Only writes a log line; reading Sync here is enough to create the channel if nothing
            // has touched the class yet.
            ModLog.Verbose("ModSync.Start: network check active for " +
                Sync.Name + " " + Sync.CurrentVersion + " (required on every player: " + Sync.ModRequired + ")");
        }

        /// <summary>
        /// Adds one setting to the channel, so its value is decided by the server.
        /// </summary>
        public static ConfigEntry<T> Share<T>(ConfigEntry<T> entry)
        {
            // Callers should keep the entry returned here rather than the one they passed in.
            ConfigEntry<T> shared = KyNetwork.Share(Sync, entry);
            ModLog.Verbose("ModSync.Share: [" + entry.Definition.Section + "] " + entry.Definition.Key +
                " is decided by the server (mod version " + Plugin.ModVersion + ")");
            return shared;
        }

        /// <summary>
        /// Adds the file's admin-only settings to the channel, and says how
        /// many were added.
        /// </summary>
        public static int ShareAdminOnly(ConfigFile config)
        {
            // The count comes straight from KyNetwork and is logged as is.
            int shared = KyNetwork.ShareAdminOnly(Sync, config);
            ModLog.Verbose("ModSync.ShareAdminOnly: " + shared + " admin-only setting(s) decided by the server");
            return shared;
        }
    }
}
