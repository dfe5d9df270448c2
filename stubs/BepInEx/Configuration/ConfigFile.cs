// Stand-in for BepInEx: a plug-in's config file on disk, its bound settings and its orphaned keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A config file: "[Section]" headers, each setting as "## description" comment lines then
    /// "Key = Value", sections and keys in bind order. Keys read from the file that no Bind claimed
    /// stay in <see cref="OrphanedEntries"/> and are written back until removed.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        /// <summary>Opens <paramref name="configPath"/>: reads it when it exists, else writes it when <paramref name="saveOnInit"/>.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        /// <summary>Raised after any bound setting's value changed.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        /// <summary>Full path of the file.</summary>
        public string ConfigFilePath { get; }

        /// <summary>Raw values read from the file whose keys no Bind has claimed.</summary>
        public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        /// <summary>
        /// Returns the setting for section and key, creating it on the first call: its value comes
        /// from the file when the file has a readable one, else the default, kept within the
        /// allowed values. The file is saved.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            T value = defaultValue;
            if (OrphanedEntries.TryGetValue(definition, out string text))
            {
                OrphanedEntries.Remove(definition);
                if (ValueText.TryRead(text, typeof(T), out object read))
                {
                    value = (T)read;
                }
            }
            var entry = new ConfigEntry<T>(this, definition, value, configDescription ?? new ConfigDescription(""));
            _entries.Add(definition, entry);
            Save();
            return entry;
        }

        /// <summary>Bind with a plain description text.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Reads the file again: each bound setting whose text there differs gets the value read
        /// (raising the change events); the other keys become the orphaned entries.
        /// </summary>
        public void Reload()
        {
            OrphanedEntries.Clear();
            var changed = new List<(ConfigEntryBase Entry, object Value)>();
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigFilePath))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2).Trim();
                }
                else if (!text.StartsWith("#") && equals > 0)
                {
                    var definition = new ConfigDefinition(section, text.Substring(0, equals).Trim());
                    string value = text.Substring(equals + 1).Trim();
                    if (!_entries.TryGetValue(definition, out ConfigEntryBase entry))
                    {
                        OrphanedEntries[definition] = value;
                    }
                    else if (entry.Text != value && ValueText.TryRead(value, entry.SettingType, out object read))
                    {
                        changed.Add((entry, read));
                    }
                }
            }
            foreach (var change in changed)
            {
                change.Entry.BoxedValue = change.Value;
            }
        }

        /// <summary>Writes every bound setting, then the orphaned entries, grouped by section.</summary>
        public void Save()
        {
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var rows = _entries.Values.Select(e => (e.Definition, e.Text, e.Description.Description))
                .Concat(OrphanedEntries.Select(o => (Definition: o.Key, Text: o.Value, Description: (string)null)));
            var file = new StringBuilder();
            foreach (var section in rows.GroupBy(r => r.Definition.Section))
            {
                file.Append('[').Append(section.Key).Append(']').AppendLine().AppendLine();
                foreach (var row in section)
                {
                    if (!string.IsNullOrEmpty(row.Description))
                    {
                        foreach (string line in row.Description.Split('\n'))
                        {
                            file.Append("## ").AppendLine(line.Trim());
                        }
                    }
                    file.Append(row.Definition.Key).Append(" = ").AppendLine(row.Text).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, file.ToString());
        }

        /// <summary>The bound settings in bind order.</summary>
        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs());
            Save();
        }
    }
}
