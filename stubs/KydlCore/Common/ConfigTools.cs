// Replacement for KydlCore (the author's framework mod): config file housekeeping at bind time.
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;

namespace KydlCore.Common
{
    /// <summary>Snapshot, comma repair and pruning of a plug-in's config file.</summary>
    public static class ConfigTools
    {
        /// <summary>
        /// The raw values read from the file that no Bind has claimed yet (before any Bind: all of
        /// them), one "[Section]Key=value" line each.
        /// </summary>
        public static string[] Capture(ConfigFile config)
        {
            return config.OrphanedEntries.Select(o => Line(o.Key, o.Value)).ToArray();
        }

        /// <summary>
        /// Each bound float setting whose snapshot text used a comma as decimal separator (e.g.
        /// "0,65", which the invariant read refuses) gets the value that text meant, saved back.
        /// </summary>
        public static void ApplyCommaFix(ConfigFile config, string[] snapshot)
        {
            var comma = new NumberFormatInfo { NumberDecimalSeparator = "," };
            foreach (var pair in config)
            {
                string prefix = Line(pair.Key, "");
                string raw = snapshot.FirstOrDefault(s => s.StartsWith(prefix, StringComparison.Ordinal))?.Substring(prefix.Length);
                if (pair.Value.SettingType == typeof(float) && raw != null && raw.Contains(',')
                    && float.TryParse(raw, NumberStyles.Float, comma, out float value))
                {
                    ModLog.Info("Config: [" + pair.Key.Section + "] " + pair.Key.Key + " = " + raw + " read as " + value.ToString(CultureInfo.InvariantCulture));
                    pair.Value.BoxedValue = value;
                }
            }
        }

        /// <summary>Removes the keys in the file that no Bind claimed and saves the file.</summary>
        public static void DropRemoved(ConfigFile config)
        {
            if (config.OrphanedEntries.Count == 0)
            {
                return;
            }
            ModLog.Info("Config: removed " + string.Join(", ", config.OrphanedEntries.Keys.Select(d => "[" + d.Section + "] " + d.Key)));
            config.OrphanedEntries.Clear();
            config.Save();
        }

        private static string Line(ConfigDefinition definition, string value) => "[" + definition.Section + "]" + definition.Key + "=" + value;
    }
}
