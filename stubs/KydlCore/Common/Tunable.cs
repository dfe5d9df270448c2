// Replacement for KydlCore (the author's framework mod): an internal tuning value (not a config entry).
using System;

namespace KydlCore.Common
{
    /// <summary>A tuning value that KydlCore's tools may change; always within [min, max].</summary>
    public sealed class Tunable<T> where T : IComparable<T>
    {
        private readonly T _min;
        private readonly T _max;
        private T _value;

        /// <summary>Creates the value at <paramref name="defaultValue"/>.</summary>
        public Tunable(string section, string key, T defaultValue, T min, T max, string description)
        {
            _min = min;
            _max = max;
            Value = defaultValue;
        }

        /// <summary>The current value; setting it clamps to [min, max].</summary>
        public T Value
        {
            get => _value;
            set => _value = value.CompareTo(_min) < 0 ? _min : value.CompareTo(_max) > 0 ? _max : value;
        }
    }
}
