// Stand-in for the game (Valheim's assembly_valheim): ZInput, the game's input layer over keys and
// named buttons.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>The game's input: keys, named buttons and its button table.</summary>
public class ZInput
{
    /// <summary>One entry of the button table.</summary>
    public class ButtonDef
    {
        /// <summary>The input action the button is bound to.</summary>
        public InputAction ButtonAction;
    }

    /// <summary>The game's button table, by button name.</summary>
    private readonly Dictionary<string, ButtonDef> m_buttons = new Dictionary<string, ButtonDef>();

    /// <summary>Held buttons and the frame each was pressed in.</summary>
    private readonly Dictionary<string, int> m_held = new Dictionary<string, int>();

    /// <summary>The input instance, or null before Initialize.</summary>
    public static ZInput instance { get; private set; }

    /// <summary>Host: creates a fresh input instance (empty table, no buttons held).</summary>
    public static void Initialize()
    {
        instance = new ZInput();
    }

    /// <summary>Host: adds a button to the table, bound to the given paths.</summary>
    public void AddButton(string name, params string[] paths)
    {
        m_buttons[name] = new ButtonDef { ButtonAction = new InputAction(paths) };
    }

    /// <summary>Host: presses a named button in the current frame (needs Initialize).</summary>
    public static void PressButton(string name)
    {
        instance.m_held.TryAdd(name, Time.frameCount);
    }

    /// <summary>Host: releases a named button.</summary>
    public static void ReleaseButton(string name)
    {
        instance?.m_held.Remove(name);
    }

    /// <summary>True while the key is held.</summary>
    public static bool GetKey(KeyCode key, bool logWarning = true)
    {
        return Input.GetKey(key);
    }

    /// <summary>True in the frame the key was pressed.</summary>
    public static bool GetKeyDown(KeyCode key, bool logWarning = true)
    {
        return Input.GetKeyDown(key);
    }

    /// <summary>True while the named button is held.</summary>
    public static bool GetButton(string name)
    {
        return instance != null && instance.m_held.ContainsKey(name);
    }

    /// <summary>True in the frame the named button was pressed.</summary>
    public static bool GetButtonDown(string name)
    {
        return instance != null && instance.m_held.TryGetValue(name, out var frame) && frame == Time.frameCount;
    }

    /// <summary>The keyboard control path of a key, e.g. "&lt;Keyboard&gt;/n"; null for None.</summary>
    private static string KeyCodeToPath(KeyCode key, bool flag)
    {
        if (key == KeyCode.None)
        {
            return null;
        }
        string name = key.ToString();
        if (name.StartsWith("Alpha"))
        {
            name = name.Substring(5);
        }
        else if (name.StartsWith("Keypad"))
        {
            name = "numpad" + name.Substring(6);
        }
        else if (name == "Return")
        {
            name = "enter";
        }
        else if (name.EndsWith("Control"))
        {
            name = name.Replace("Control", "Ctrl");
        }
        return "<Keyboard>/" + char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
