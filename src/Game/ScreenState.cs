/*
 * Answers per-call questions about the game's screens straight from the game's own static state,
 * keeping no state of its own.
 */
using RearViewCamera.Logic;
using UnityEngine;

namespace RearViewCamera.Game
{
    /// <summary>
    /// Reads simple game-screen state. Methods that query input fields or the
    /// config manager belong in RearViewInputBlocker.
    /// </summary>
    internal static class ScreenState
    {
        internal static bool Paused() => global::Game.IsPaused();

        internal static bool MapOpen()
        {
            var map = Minimap.instance;
            // Only the large map counts; the small corner map leaves this false.
            return map != null && map.m_mode == Minimap.MapMode.Large;
        }

        /// <summary>Why the camera is hidden right now, or null when there is no reason.</summary>
        internal static string HidingScreen(Player player)
        {
            // The first matching reason is returned, so a hidden HUD is reported even while the
            // inventory is open.
            if (Hud.IsUserHidden()) return "HUD hidden";
            if (InventoryGui.IsVisible()) return "inventory";
            if (Menu.IsVisible()) return "menu";
            if (player != null && player.IsTeleporting()) return "teleport";

            // Valheim only keeps these visible while loading is not finished; once the game is
            // playing, leftover alpha must not count as "loading" forever.
            var hud = Hud.instance;
            // The loading screen counts only while its object is active and its alpha is above
            // 0.01, so a screen faded to near zero no longer hides the camera.
            if (hud != null && hud.m_loadingScreen != null
                && hud.m_loadingScreen.gameObject.activeInHierarchy && hud.m_loadingScreen.alpha > 0.01f)
                return "loading screen";

            return null;
        }
    }
}
