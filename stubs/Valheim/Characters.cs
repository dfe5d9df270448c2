// Stand-in for the game (Valheim's assembly_valheim): the characters, with the local player.
using UnityEngine;

/// <summary>A living creature or player.</summary>
public class Character : MonoBehaviour
{
    /// <summary>Display name.</summary>
    public string m_name = "";

    /// <summary>Host: whether the character is dead.</summary>
    public bool m_dead;

    /// <summary>Host: height of the eyes above the transform's position, in metres.</summary>
    public float m_eyeHeight = 1.6f;

    /// <summary>Whether the character is dead.</summary>
    public bool IsDead()
    {
        return m_dead;
    }

    /// <summary>Where the character looks: its transform's forward.</summary>
    public Vector3 GetLookDir()
    {
        return transform.forward;
    }

    /// <summary>The eye position: transform position raised by the eye height.</summary>
    public Vector3 GetEyePoint()
    {
        return transform.position + Vector3.up * m_eyeHeight;
    }
}

/// <summary>A character that can carry items.</summary>
public class Humanoid : Character
{
}

/// <summary>A player character.</summary>
public class Player : Humanoid
{
    /// <summary>The player this game instance controls (set when it wakes), or null.</summary>
    public static Player m_localPlayer;

    /// <summary>Host: whether the player is teleporting.</summary>
    public bool m_teleporting;

    /// <summary>Whether the player is teleporting.</summary>
    public bool IsTeleporting()
    {
        return m_teleporting;
    }

    private void Awake()
    {
        m_localPlayer = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(m_localPlayer, this))
        {
            m_localPlayer = null;
        }
    }
}
