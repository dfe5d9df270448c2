// Stand-in for the game (Valheim's assembly_valheim): the game object, its camera, the terrain
// zones, the grass system, and the screens and text boxes that take input.
using UnityEngine;

/// <summary>A game component with one live instance: set when it wakes, cleared when it is destroyed.</summary>
public abstract class GameSingleton<T> : MonoBehaviour where T : GameSingleton<T>
{
    /// <summary>The live instance, or null.</summary>
    public static T instance { get; private set; }

    private void Awake()
    {
        instance = (T)this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(instance, this))
        {
            instance = null;
        }
    }
}

/// <summary>A screen of the game that the host opens and closes.</summary>
public abstract class GameScreen<T> : GameSingleton<T> where T : GameScreen<T>
{
    /// <summary>Host: whether the screen is open.</summary>
    public bool m_visible;

    /// <summary>Whether the screen is open.</summary>
    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }
}

/// <summary>The running game session.</summary>
public class Game : GameSingleton<Game>
{
    /// <summary>Host: whether the game is paused.</summary>
    public bool m_paused;

    /// <summary>Whether the game is paused.</summary>
    public static bool IsPaused()
    {
        return instance != null && instance.m_paused;
    }
}

/// <summary>The game's main camera rig (its GameObject carries the Camera).</summary>
public class GameCamera : GameSingleton<GameCamera>
{
}

/// <summary>The world's terrain zones.</summary>
public class ZoneSystem : GameSingleton<ZoneSystem>
{
    /// <summary>Host: height of the (flat) terrain, in metres.</summary>
    public float m_groundHeight;

    /// <summary>Terrain height under a point.</summary>
    public float GetGroundHeight(Vector3 p)
    {
        return m_groundHeight;
    }
}

/// <summary>Draws grass and small plants.</summary>
public class ClutterSystem : GameSingleton<ClutterSystem>
{
}

/// <summary>The pause menu.</summary>
public class Menu : GameScreen<Menu>
{
}

/// <summary>The inventory screen.</summary>
public class InventoryGui : GameScreen<InventoryGui>
{
}

/// <summary>The chat box.</summary>
public class Chat : GameSingleton<Chat>
{
    /// <summary>Host: whether the chat input has focus.</summary>
    public bool m_focused;

    /// <summary>Whether the chat input has focus.</summary>
    public bool HasFocus()
    {
        return m_focused;
    }
}

/// <summary>The developer console.</summary>
public class Console : GameScreen<Console>
{
}
