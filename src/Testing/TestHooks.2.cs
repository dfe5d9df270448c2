using KydlCore.Common;
using RearViewCamera.Bootstrap;

namespace RearViewCamera.Testing
{
    /// <summary>Console hooks for the live tests: move to the test arena, run the self-test, read what is shown and whether a feature runs.</summary>
    internal static class TestHooks
    {
        [TestHook("RearViewCamera.arena")]
        private static string Arena() { return TestArena.MovePlayer(); }

        [TestHook("RearViewCamera.selftest")]
        private static string SelfTest() { return TestLabSupport.RunInGameTests(typeof(InGameTests), true); }

        // what is on screen right now
        [TestHook("RearViewCamera.shown")]
        private static string Shown() { return RearViewController.Shown.ToString(); }

        /// <summary>
        /// False when no installer exists yet, as well as for an id that is not running.
        /// </summary>
        [TestHook("RearViewCamera.featureRunning")]
        private static bool FeatureRunning(string id) { return ModInstaller.Current != null && ModInstaller.Current.Features.IsRunning(id); }
    }
}
