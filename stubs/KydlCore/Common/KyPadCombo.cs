// Replacement for KydlCore (the author's framework mod): a gamepad button combo bound as a config entry.
using System;
using System.Linq;
using BepInEx.Configuration;

namespace KydlCore.Common
{
    /// <summary>A string setting naming game buttons joined by '+', e.g. "JoyLTrigger+JoyLBumper+JoyButtonX".</summary>
    public sealed class KyPadCombo
    {
        private readonly ConfigEntry<string> _entry;

        private KyPadCombo(ConfigEntry<string> entry)
        {
            _entry = entry;
        }

        /// <summary>Binds the combo's setting in <paramref name="config"/>.</summary>
        public static KyPadCombo Bind(ConfigFile config, string section, string key, string defaultCombo, string description)
        {
            return new KyPadCombo(config.Bind(section, key, defaultCombo, description));
        }

        /// <summary>True while every button of the combo is held; an empty combo never is.</summary>
        public bool Held()
        {
            string[] buttons = Buttons();
            return buttons.Length > 0 && buttons.All(ZInput.GetButton);
        }

        /// <summary>True in the frame the combo becomes held: all held and one of them went down now.</summary>
        public bool Down()
        {
            return Held() && Buttons().Any(ZInput.GetButtonDown);
        }

        private string[] Buttons() => _entry.Value.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
