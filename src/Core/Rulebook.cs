/*
 * Holds a fixed version and tag, and the shared debug log gate used across the mod's rules.
 * RuleLog writes through two static hooks set from outside, Sink and DebugOn, and writes nothing
 * until both are set and the switch answers true. Every throttles writes per key with a monotonic
 * stopwatch and a table shared by all callers, while Verbose writes every time. Shown flattens any
 * value to one bounded line for a log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RearViewCamera.Core
{
    /// <summary>
    /// Fixed KYDL projection architecture for this mod.
    /// </summary>
    internal static class Architecture
    {
        /// <summary>Stable architecture version.</summary>
        internal const int Version = 1;

        /// <summary>Stable architecture tag.</summary>
        internal static readonly string Tag = "RearViewCamera-KYDL-SPEC-V1";
    }

    /// <summary>
    /// Diagnostic hook shared by the business rules: each rule writes its
    /// debrief lines through these members, with the call site's line number
    /// in the message.
    /// </summary>
    public static class RuleLog
    {
        /// <summary>The mod's log sink, wired once when the plugin starts.</summary>
        public static Action<string> Sink { get; set; }

        /// <summary>
        /// The debug switch - the mod's, read at every debrief. The check and the
        /// string building stay behind it, so with the switch off a frame pays the
        /// one check and nothing else.
        /// </summary>
        public static Func<bool> DebugOn { get; set; }

        /// <summary>True when a debrief written now would reach the log.</summary>
        public static bool On
        {
            // Checks both hooks before calling DebugOn, so an unwired hook turns logging off
            // without throwing.
            get { return Sink != null && DebugOn != null && DebugOn(); }
        }

        /// <summary>True when a debrief written now would reach the log - the name the port uses.</summary>
        public static bool IsOn()
        {
            return On;
        }

        /// <summary>
        /// Writes one debrief line unthrottled, so a message built by any other
        /// means (or one that must not be throttled) goes through the same hook as
        /// <see cref="Every"/>: bails unless the hook is wired and the debug switch
        /// is on.
        /// </summary>
        public static void Verbose(string message)
        {
            if (On)
            {
                Sink(message);
            }
        }

        /// <summary>
        /// Writes one debrief line for the key if the last write under that key is
        /// at least the given seconds old, and says whether it wrote: bails unless
        /// the hook is wired and the debug switch is on, and a throttled line does
        /// not touch the key table.
        /// </summary>
        public static bool Every(string key, double seconds, string message)
        {
            if (!On)
            {
                return false;
            }
            // A stopwatch started with the class, so throttling ignores wall clock changes.
            long now = Clock.ElapsedMilliseconds;
            // The table is shared by every caller, so reads and writes happen under one lock.
            lock (LastWritten)
            {
                long previous;
                // Example with 2.0 seconds: a write at 0 ms, a call at 1500 ms is skipped, and a
                // call at 2000 ms writes. A skipped call leaves the stored time alone, so the
                // window runs from the last actual write.
                if (LastWritten.TryGetValue(key, out previous) && now - previous < seconds * 1000.0)
                {
                    return false;
                }
                LastWritten[key] = now;
            }
            // Called outside the lock, so a slow sink does not hold up other keys' throttle
            // checks.
            Sink(message);
            return true;
        }

        /// <summary>
        /// One-liner rendering of the value: single line, and at most 160
        /// characters with the full length as a count.
        /// "CHECK OFF" is rewritten to "CHECK_OFF".
        /// </summary>
        public static string Shown(object value)
        {
            string text = value == null ? "null" : value.ToString();
            text = text.Replace("\r\n", " | ").Replace("\n", " | ").Replace("\r", " | ")
                .Replace("CHECK OFF", "CHECK_OFF");
            // Example: a 200 character text yields its first 160 characters followed by "... (200
            // chars)".
            if (text.Length > 160)
            {
                return text.Substring(0, 160) + "... (" + text.Length + " chars)";
            }
            return text;
        }

        /// <summary>
        /// Entries are never removed: one per distinct key for the life of the process.
        /// </summary>
        static readonly Dictionary<string, long> LastWritten = new Dictionary<string, long>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
    }
}
