// Replacement for KydlCore (the author's framework mod): the mod's log over its BepInEx log source.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace KydlCore.Common
{
    /// <summary>
    /// The mod's log. Info, Warn and Error always reach the BepInEx log source; Verbose lines are
    /// written at Debug level and only while the debug predicate answers true.
    /// </summary>
    public static class ModLog
    {
        private static readonly Dictionary<string, float> LastWritten = new Dictionary<string, float>();
        private static ManualLogSource _logger;
        private static Func<bool> _debugOn;

        /// <summary>Binds the log source (a new one named <paramref name="modName"/> when null) and the debug predicate.</summary>
        public static void Init(ManualLogSource logger, string modName, Func<bool> debugOn)
        {
            _logger = logger ?? new ManualLogSource(modName);
            _debugOn = debugOn;
            LastWritten.Clear();
        }

        /// <summary>Writes an Info line.</summary>
        public static void Info(string message) => _logger?.LogInfo(message);

        /// <summary>Writes a Warning line.</summary>
        public static void Warn(string message) => _logger?.LogWarning(message);

        /// <summary>Writes an Error line.</summary>
        public static void Error(string message) => _logger?.LogError(message);

        /// <summary>Writes a Debug line while the debug predicate (asked on every call) answers true.</summary>
        public static void Verbose(string message)
        {
            if (_debugOn != null && _debugOn())
            {
                _logger?.LogDebug(message);
            }
        }

        /// <summary>Whether <see cref="Every"/> would write for <paramref name="key"/> now; records nothing.</summary>
        public static bool IsDue(string key, double seconds)
        {
            return !LastWritten.TryGetValue(key, out float last) || Time.unscaledTime - last >= seconds;
        }

        /// <summary>Writes <paramref name="message"/> as a Verbose line at most once per <paramref name="seconds"/> for <paramref name="key"/>.</summary>
        public static void Every(string key, double seconds, string message)
        {
            if (IsDue(key, seconds))
            {
                LastWritten[key] = Time.unscaledTime;
                Verbose(message);
            }
        }

        /// <summary>Self-check: a Verbose line when actual is within tolerance of expected, else a warning naming both.</summary>
        public static void Check(string label, double actual, double expected, double tolerance, string unit)
        {
            if (Math.Abs(actual - expected) <= tolerance)
            {
                Verbose(FormattableString.Invariant($"Check OK: {label} = {actual}{unit}"));
            }
            else
            {
                Warn(FormattableString.Invariant($"Check FAILED: {label} = {actual}{unit}, expected {expected}{unit} (tolerance {tolerance}{unit})"));
            }
        }
    }
}
