/*
 * Runs the mod's install and uninstall sequence and publishes the active installer. Install sets
 * Current, registers the hub's mod page, adds the rear view feature to the registry and refreshes
 * every feature. Refresh can be called again later to re-run the registry's refresh. Uninstall
 * stops all features, removes the mod page and clears Current.
 */
using BepInEx.Configuration;
using KydlCore.Common;
using KydlCore.Core;
using RearViewCamera.Features.RearView.Infrastructure;
using RearViewCamera.Game;
using RearViewCamera.Presentation.Hub.Registration;

namespace RearViewCamera.Bootstrap
{
    /// <summary>
    /// Installs the mod's features and tears them down when the mod uninstalls:
    /// the feature registry's lifecycle, and the hub's mod page added and
    /// removed again at the end of the run.
    /// </summary>
    internal sealed class ModInstaller
    {
        readonly ConfigFile _config;

        /// <summary>
        /// The one installer of the loaded mod, published by Install and cleared
        /// by Uninstall.
        /// </summary>
        internal static ModInstaller Current { get; private set; }

        /// <summary>The feature lifecycle the mod installs itself into.</summary>
        internal FeatureRegistry Features { get; }

        internal ModInstaller(ConfigFile config)
        {
            _config = config;
            // Registry lines go to the mod's verbose log.
            Features = new FeatureRegistry(line => ModLog.Verbose(line));
        }

        /// <summary>
        /// Installs the mod's parts in order: the hub's mod page, then the rear
        /// view feature, then refreshes every feature.
        /// </summary>
        internal bool Install()
        {
            // Published before any step runs, so Current is set even when a later step fails.
            Current = this;
            bool tab = HubTabs.RegisterModPage(_config);
            OperationResponse<int> response = Features.Add(new RearViewFeature());
            // A refused feature is logged as an error and the install still goes on to the
            // refresh.
            if (!response.IsSuccess)
            {
                ModLog.Error("ModInstaller: " + response.Reason);
            }
            // Refresh runs even when the mod page failed to register, so the features still
            // start; Install then returns false.
            bool refreshed = Refresh();
            return tab && refreshed;
        }

        /// <summary>
        /// Re-applies every feature's entry decision to the current game state;
        /// returns whether the refresh succeeded, with a refusal already in the log.
        /// </summary>
        internal bool Refresh()
        {
            OperationResponse<int> response = Features.Refresh();
            // A guard refusal is logged as a warning; every other status, failures included, is
            // logged at verbose level.
            if (response.Status == ResponseStatus.GuardFailed)
            {
                ModLog.Warn("ModInstaller: " + response.Reason);
            }
            else
            {
                ModLog.Verbose("ModInstaller: refresh - " + response.ToString());
            }
            return response.IsSuccess;
        }

        /// <summary>
        /// Removes every entry the mod added: the features stop themselves
        /// first, and the hub's mod page is removed last. Returns whether both
        /// succeeded.
        /// </summary>
        internal bool Uninstall()
        {
            // Both steps always run, so the mod page is removed even when stopping the features
            // fails.
            OperationResponse<int> response = Features.StopAll();
            bool tab = HubTabs.UnregisterModPage();
            // Clears Current only when it still points at this instance, so a newer installer
            // published since then is left in place.
            if (ReferenceEquals(Current, this))
            {
                Current = null;
            }
            // True only when the features stopped and the mod page was removed.
            bool result = response.IsSuccess && tab;
            if (Core.RuleLog.IsOn()) ModLog.Verbose(string.Format("ModInstaller.Uninstall: returns {0} (line 40)", result));
            return result;
        }
    }
}
