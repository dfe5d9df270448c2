// Stand-in for BepInEx: what names a setting and what describes it (text, range, tags).
using System;

namespace BepInEx.Configuration
{
    /// <summary>Section and key of a setting; equal when both are equal.</summary>
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>Names the setting <paramref name="key"/> in <paramref name="section"/>.</summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        /// <summary>The [Section] the setting is written under.</summary>
        public string Section { get; }

        /// <summary>The setting's key.</summary>
        public string Key { get; }

        /// <summary>True when section and key are the same.</summary>
        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;

        /// <summary>True when <paramref name="obj"/> is an equal definition.</summary>
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        /// <summary>Hash of section and key.</summary>
        public override int GetHashCode() => HashCode.Combine(Section, Key);
    }

    /// <summary>Description text, allowed values and free tags of a setting.</summary>
    public class ConfigDescription
    {
        /// <summary>Creates the description.</summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }

        /// <summary>Text written as a comment above the setting.</summary>
        public string Description { get; }

        /// <summary>The values the setting may take, or null for any.</summary>
        public AcceptableValueBase AcceptableValues { get; }

        /// <summary>Objects other plug-ins read (e.g. ConfigurationManagerAttributes).</summary>
        public object[] Tags { get; }
    }

    /// <summary>Base of the allowed-value rules.</summary>
    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest allowed value to <paramref name="value"/>.</summary>
        internal abstract object Clamp(object value);
    }

    /// <summary>Allows the values from min to max.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        /// <summary>Allows <paramref name="minValue"/> to <paramref name="maxValue"/>.</summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        internal override object Clamp(object value)
        {
            if (_min.CompareTo(value) > 0)
            {
                return _min;
            }
            return _max.CompareTo(value) < 0 ? _max : value;
        }
    }
}
