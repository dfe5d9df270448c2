// Stand-in for BepInEx: a bound setting, its value and its change events.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    /// <summary>A bound setting, whatever its type.</summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, ConfigDescription description)
        {
            File = file;
            Definition = definition;
            SettingType = settingType;
            Description = description;
        }

        internal ConfigFile File { get; }

        /// <summary>Section and key.</summary>
        public ConfigDefinition Definition { get; }

        /// <summary>Description, allowed values and tags.</summary>
        public ConfigDescription Description { get; }

        /// <summary>The type of the value.</summary>
        public Type SettingType { get; }

        /// <summary>The value as an object; setting it works like setting Value.</summary>
        public abstract object BoxedValue { get; set; }

        /// <summary>The value as written in the file.</summary>
        internal string Text => ValueText.Write(BoxedValue);
    }

    /// <summary>A bound setting of type <typeparamref name="T"/>.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T value, ConfigDescription description)
            : base(file, definition, typeof(T), description)
        {
            _value = Clamp(value);
        }

        /// <summary>Raised after Value changed.</summary>
        public event EventHandler SettingChanged;

        /// <summary>
        /// The value. Setting a different one clamps it to the allowed values, raises this entry's
        /// and the file's SettingChanged, then saves the file.
        /// </summary>
        public T Value
        {
            get => _value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                File.OnSettingChanged();
            }
        }

        /// <inheritdoc/>
        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Clamp(T value)
        {
            var range = Description.AcceptableValues;
            return range == null ? value : (T)range.Clamp(value);
        }
    }

    /// <summary>Raised by ConfigFile after one of its settings changed.</summary>
    public sealed class SettingChangedEventArgs : EventArgs
    {
    }
}
