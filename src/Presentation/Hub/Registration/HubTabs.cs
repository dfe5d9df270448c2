/*
 * Adds and removes the mod's Settings tab in the shared hub, under the mod's identifier, and both
 * methods report success as a bool.
 */
using BepInEx.Configuration;
using RearViewCamera.Core;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;

namespace RearViewCamera.Presentation.Hub.Registration;

/// <summary>
/// The mod's page in the shared Settings hub: a tab whose body is one row per setting,
/// generated from the configuration binding itself.
/// </summary>
internal static class HubTabs
{
    internal const string SettingsId = "settings";

    internal static bool RegisterModPage(ConfigFile config)
    {
        KyHub.SetModTitle(Plugin.ModGuid, "Rear View Camera", null);
        // The body is a delegate, so the rows are built from the config binding when the hub asks
        // for them. The mod title is set before the tab is added.
        var tab = KyHub.AddTab(
            Plugin.ModGuid,
            SettingsId,
            "Settings",
            () => KyHub.ConfigEntries(config),
            0);
        ModLog.Verbose("HubTabs: settings tab " + (tab != null ? "registered" : "FAILED"));
        return tab != null;
    }

    internal static bool UnregisterModPage()
    {
        KyHub.RemoveTab(Plugin.ModGuid, SettingsId);
        // Success is read back with HasTab rather than trusting RemoveTab, so removing a tab that
        // was never added also reports true.
        var removed = !KyHub.HasTab(Plugin.ModGuid, SettingsId);
        if (RuleLog.IsOn())
        {
            ModLog.Verbose($"HubTabs.UnregisterModPage: returns {removed} (line 24)");
        }
        return removed;
    }
}
