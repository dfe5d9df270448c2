// Stand-in for BepInEx: a key with optional modifier keys, as a setting value.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>A main key plus modifier keys; written "LeftShift + N" in the config file.</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        /// <summary>Creates the shortcut.</summary>
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        /// <summary>The key pressed last.</summary>
        public KeyCode MainKey { get; }

        /// <summary>Keys held with it.</summary>
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? Array.Empty<KeyCode>();

        /// <summary>The modifiers, then the main key, joined by " + ".</summary>
        public override string ToString() => string.Join(" + ", Modifiers.Append(MainKey));

        internal static bool TryParse(string text, out KeyboardShortcut shortcut)
        {
            shortcut = default;
            var keys = new List<KeyCode>();
            foreach (string part in text.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!Enum.TryParse(part, true, out KeyCode key))
                {
                    return false;
                }
                keys.Add(key);
            }
            if (keys.Count > 0)
            {
                shortcut = new KeyboardShortcut(keys[^1], keys.Take(keys.Count - 1).ToArray());
            }
            return true;
        }
    }
}
