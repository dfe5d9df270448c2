// Replacement for KydlCore (the author's framework mod): the shared table of UI texts.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace KydlCore.Common
{
    /// <summary>Localised texts by key.</summary>
    public static class Loc
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        /// <summary>Adds (or replaces) the texts of <paramref name="texts"/>.</summary>
        public static void Register(IDictionary<string, string> texts)
        {
            foreach (var pair in texts)
            {
                Texts[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// The text for <paramref name="key"/> (the key itself when unknown) with {0}..{n} replaced
        /// by the arguments; placeholders without an argument stay as they are.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            string text = key != null && Texts.TryGetValue(key, out string found) ? found : key ?? "";
            for (int i = 0; args != null && i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", Convert.ToString(args[i], CultureInfo.InvariantCulture));
            }
            return text;
        }
    }
}
