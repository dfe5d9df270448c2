// Stand-in for Unity: Screen, Time and legacy Input, driven by the host through Engine and Input.Press/Release.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Screen size in pixels.</summary>
    public static class Screen
    {
        /// <summary>Width in pixels (host may set).</summary>
        public static int width { get; set; } = 1920;

        /// <summary>Height in pixels (host may set).</summary>
        public static int height { get; set; } = 1080;
    }

    /// <summary>Frame clock, advanced by Engine.Step.</summary>
    public static class Time
    {
        /// <summary>Seconds since start, unaffected by time scale.</summary>
        public static float unscaledTime { get; internal set; }

        /// <summary>Number of the current frame.</summary>
        public static int frameCount { get; internal set; }
    }

    /// <summary>Legacy keyboard input; the host presses and releases keys.</summary>
    public static class Input
    {
        /// <summary>Held keys and the frame each was pressed in.</summary>
        internal static readonly Dictionary<KeyCode, int> Held = new Dictionary<KeyCode, int>();

        /// <summary>True while the key is held.</summary>
        public static bool GetKey(KeyCode key)
        {
            return Held.ContainsKey(key);
        }

        /// <summary>True in the frame the key was pressed.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return Held.TryGetValue(key, out var frame) && frame == Time.frameCount;
        }

        /// <summary>Host: presses a key in the current frame (no effect while already held).</summary>
        public static void Press(KeyCode key)
        {
            Held.TryAdd(key, Time.frameCount);
        }

        /// <summary>Host: releases a key.</summary>
        public static void Release(KeyCode key)
        {
            Held.Remove(key);
        }
    }
}
