// Stand-in for the game (Valheim's assembly_valheim): the game object, its camera, the terrain
// zones, the grass system, and the screens and text boxes that take input.
using UnityEngine;

/// <summary>The running game session.</summary>
public class Game : MonoBehaviour
{
    /// <summary>The live game, or null.</summary>
    public static Game instance { get; private set; }

    /// <summary>Host: whether the game is paused.</summary>
    public bool m_paused;

    /// <summary>Whether the game is paused.</summary>
    public static bool IsPaused()
    {
        return instance != null && instance.m_paused;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>The game's main camera rig (its GameObject carries the Camera).</summary>
public class GameCamera : MonoBehaviour
{
    /// <summary>The live game camera, or null.</summary>
    public static GameCamera instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>The world's terrain zones.</summary>
public class ZoneSystem : MonoBehaviour
{
    /// <summary>The live zone system, or null.</summary>
    public static ZoneSystem instance { get; private set; }

    /// <summary>Host: height of the (flat) terrain, in metres.</summary>
    public float m_groundHeight;

    /// <summary>Terrain height under a point.</summary>
    public float GetGroundHeight(Vector3 p)
    {
        return m_groundHeight;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>Draws grass and small plants.</summary>
public class ClutterSystem : MonoBehaviour
{
    /// <summary>The live clutter system, or null.</summary>
    public static ClutterSystem instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>The pause menu.</summary>
public class Menu : MonoBehaviour
{
    /// <summary>The live menu, or null.</summary>
    public static Menu instance { get; private set; }

    /// <summary>Host: whether the menu is open.</summary>
    public bool m_visible;

    /// <summary>Whether the menu is open.</summary>
    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>The inventory screen.</summary>
public class InventoryGui : MonoBehaviour
{
    /// <summary>The live inventory screen, or null.</summary>
    public static InventoryGui instance { get; private set; }

    /// <summary>Host: whether the inventory is open.</summary>
    public bool m_visible;

    /// <summary>Whether the inventory is open.</summary>
    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>The chat box.</summary>
public class Chat : MonoBehaviour
{
    /// <summary>The live chat, or null.</summary>
    public static Chat instance { get; private set; }

    /// <summary>Host: whether the chat input has focus.</summary>
    public bool m_focused;

    /// <summary>Whether the chat input has focus.</summary>
    public bool HasFocus()
    {
        return m_focused;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>The developer console.</summary>
public class Console : MonoBehaviour
{
    /// <summary>The live console, or null.</summary>
    public static Console instance { get; private set; }

    /// <summary>Host: whether the console is open.</summary>
    public bool m_visible;

    /// <summary>Whether the console is open.</summary>
    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}
