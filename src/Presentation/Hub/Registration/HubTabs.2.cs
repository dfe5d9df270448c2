using System;
using BepInEx.Configuration;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;

namespace RearViewCamera.Presentation.Hub.Registration
{
    /// <summary>The mod's page in the Hub: a title and a settings tab that lists this plugin's config entries.</summary>
    internal static class HubTabs
    {
        internal const string SettingsId = "settings";

        internal static bool RegisterModPage(ConfigFile config)
        {
            KyHub.SetModTitle("com.velvemex.RearViewCamera", "Rear View Camera", null);
            // The lambda reads the config entries only when the Hub calls it, not at registration.
            KyTab tab = KyHub.AddTab("com.velvemex.RearViewCamera", SettingsId, "Settings",
                () => KyHub.ConfigEntries(config, Array.Empty<string>()), 0);
            ModLog.Verbose("HubTabs: settings tab " + (tab != null ? "registered" : "FAILED"));
            // True only when the Hub handed back a tab.
            return tab != null;
        }

        internal static bool UnregisterModPage()
        {
            KyHub.RemoveTab("com.velvemex.RearViewCamera", SettingsId);
            // True whenever no tab is left afterwards, including when none was ever registered.
            return !KyHub.HasTab("com.velvemex.RearViewCamera", SettingsId);
        }
    }
}
