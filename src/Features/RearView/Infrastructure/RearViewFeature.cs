/*
 * Ties the rear view to the feature host. IsEnabled follows the master setting, and Start only
 * raises the static Running flag. Stop clears the flag and then shuts the controller's camera
 * down.
 */
using RearViewCamera.Core;
using KydlCore.Common;
using KydlCore.Core;

namespace RearViewCamera.Features.RearView.Infrastructure;

/// <summary>
/// Rear View Camera's only feature - the mirror the player sees in the window.
///
/// Because the mod has exactly one, the feature and the mod master toggle are the same
/// switch: starting the feature arms the rear view, stopping it shuts the camera down so
/// the game gets its camera back.
/// </summary>
internal sealed class RearViewFeature : IFeature
{
    internal const string FeatureId = "rear-view";

    internal static bool Running { get; private set; }

    public string Id => FeatureId;

    public bool IsEnabled()
    {
        return ModSettings.On;
    }

    public bool Start()
    {
        Running = true;
        ModLog.Verbose($"RearViewFeature: started - running={Running}");
        return Running;
    }

    public bool Stop()
    {
        // Running is cleared before Shutdown, so anything reading it during shutdown already sees
        // the feature stopped. Stop, like Start, always reports success.
        Running = false;
        var released = RearViewController.Shutdown();
        ModLog.Verbose("RearViewFeature: stopped (camera released " + released + ")");
        return !Running;
    }
}
