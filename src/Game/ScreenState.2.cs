namespace RearViewCamera.Game
{
    /// <summary>
    /// Whether a real game screen is hiding the ordinary game view, as opposed to one of
    /// RearViewCamera's own camera modes.
    /// </summary>
    internal static class ScreenState
    {
        /// <summary>True while the game is paused.</summary>
        internal static bool Paused() => global::Game.IsPaused();

        /// <summary>
        /// True while the large map screen covers the game view.
        /// </summary>
        internal static bool MapOpen()
        {
            var minimap = Minimap.instance;
            return minimap != null && minimap.m_mode == Minimap.MapMode.Large;
        }

        /// <summary>Kind of gameplay screen currently hiding the ordinary game view, or null.</summary>
        internal static string HidingScreen(Player player)
        {
            // Checked in this order, so the first match names the screen.
            if (Hud.IsUserHidden()) return "HUD hidden";
            if (InventoryGui.IsVisible()) return "inventory";
            if (Menu.IsVisible()) return "menu";
            if (player != null && player.IsTeleporting()) return "teleport";

            Hud hud = Hud.instance;
            // A faded-out loading screen that stays active counts as hidden once its alpha is at
            // most 0.01.
            if (hud != null && hud.m_loadingScreen != null
                && hud.m_loadingScreen.gameObject.activeInHierarchy && hud.m_loadingScreen.alpha > 0.01f)
                return "loading screen";

            return null;
        }
    }
}
