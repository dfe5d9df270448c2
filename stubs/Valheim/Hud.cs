// Stand-in for the game (Valheim's assembly_valheim): the HUD, the minimap and the message HUD.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The in-game HUD.</summary>
public class Hud : GameSingleton<Hud>
{
    /// <summary>Host: whether the player has hidden the HUD.</summary>
    public bool m_userHidden;

    /// <summary>Parent of the status-effect icons.</summary>
    public RectTransform m_statusEffectListRoot;

    /// <summary>The loading screen's fader.</summary>
    public CanvasGroup m_loadingScreen;

    /// <summary>Whether the player has hidden the HUD.</summary>
    public static bool IsUserHidden()
    {
        return instance != null && instance.m_userHidden;
    }
}

/// <summary>The map, small in the corner or large over the screen.</summary>
public class Minimap : GameSingleton<Minimap>
{
    /// <summary>How the map is shown.</summary>
    public enum MapMode
    {
        None,
        Small,
        Large,
    }

    /// <summary>Current map mode (host sets it).</summary>
    public MapMode m_mode;

    /// <summary>Image of the small map.</summary>
    public RawImage m_mapImageSmall;

    /// <summary>Root object of the small map.</summary>
    public GameObject m_smallRoot;
}

/// <summary>Shows short messages to the player.</summary>
public class MessageHud : GameSingleton<MessageHud>
{
    /// <summary>Where a message appears.</summary>
    public enum MessageType
    {
        TopLeft,
        Center,
    }

    /// <summary>Host: every message shown, oldest first.</summary>
    public readonly List<(MessageType type, string text)> m_shown = new List<(MessageType type, string text)>();

    /// <summary>Shows a message (kept in m_shown and written to the console).</summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool flag1 = false, bool flag2 = false)
    {
        m_shown.Add((type, text));
        System.Console.WriteLine("[MessageHud " + type + "] " + text);
    }
}
