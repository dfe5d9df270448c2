using KydlCore.Common;
using KydlCore.Core;
using RearViewCamera.Ui;

namespace RearViewCamera.Features.RearView.Infrastructure
{
    /// <summary>The rear-view camera as a KydlCore feature: enabled through the config's EnableMod; stopping it
    /// shuts the controller down.</summary>
    internal sealed class RearViewFeature : IFeature
    {
        internal const string FeatureId = "rear-view";

        internal static bool Running { get; private set; }

        public string Id { get { return FeatureId; } }
        /// <summary>
        /// Read from the config on every call, so a changed EnableMod shows here without a restart.
        /// </summary>
        public bool IsEnabled() { return ModSettings.On; }

        public bool Start()
        {
            Running = true;
            ModLog.Verbose("RearViewFeature: started");
            return Running;
        }

        public bool Stop()
        {
            // Cleared before the controller shuts down, so Running is already false during
            // Shutdown.
            Running = false;
            bool others = RearViewController.Shutdown();
            ModLog.Verbose("RearViewFeature: stopped (camera released " + others.ToString() + ")");
            // Always true once Running has been cleared above.
            return !Running;
        }
    }
}
