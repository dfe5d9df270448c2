// Stand-in for BepInEx: how setting values are written to and read from the config file.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    /// <summary>Text form of setting values (bool, int, float, string, enums, KeyboardShortcut).</summary>
    internal static class ValueText
    {
        /// <summary>The value as written in the file; numbers in invariant culture.</summary>
        internal static string Write(object value)
        {
            if (value is bool b)
            {
                return b ? "true" : "false";
            }
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
        }

        /// <summary>
        /// Reads <paramref name="text"/> as a <paramref name="type"/>. Numbers use the invariant
        /// culture without thousands separators, so "0,65" is refused rather than read as 65.
        /// </summary>
        internal static bool TryRead(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string))
            {
                value = text;
            }
            else if (type == typeof(bool) && bool.TryParse(text, out bool b))
            {
                value = b;
            }
            else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                value = i;
            }
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            {
                value = f;
            }
            else if (type.IsEnum && Enum.TryParse(type, text, true, out object e))
            {
                value = e;
            }
            else if (type == typeof(KeyboardShortcut) && KeyboardShortcut.TryParse(text, out KeyboardShortcut k))
            {
                value = k;
            }
            return value != null;
        }
    }
}
