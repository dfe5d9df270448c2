/*
 * Maps console hook names to the mod's test entry points. The hooks move the player to the test
 * arena, run every check in InGameTests through the lab runner, and probe which view is shown and
 * whether a feature is running.
 */
using KydlCore.Common;

namespace RearViewCamera.Testing;

/// <summary>Console hooks for the in-game test lab.</summary>
internal static class TestHooks
{
    [TestHook("RearViewCamera.arena")]
    private static string Arena()
    {
        return TestArena.MovePlayer();
    }

    [TestHook("RearViewCamera.selftest")]
    private static string SelfTest()
    {
        // The whole InGameTests type is handed to the runner, which decides which of its checks to
        // run.
        return TestLabSupport.RunInGameTests(typeof(InGameTests), true);
    }

    /// <summary>Lab probe: which rear view is on screen.</summary>
    [TestHook("RearViewCamera.shown")]
    private static string Shown()
    {
        return RearViewController.Shown.ToString();
    }

    /// <summary>Lab probe: whether a feature of this mod is running.</summary>
    [TestHook("RearViewCamera.featureRunning")]
    private static bool FeatureRunning(string id)
    {
        var installer = Bootstrap.ModInstaller.Current;
        // Returns false, instead of throwing, when no installer is current.
        return installer != null && installer.Features.IsRunning(id);
    }
}
