using System.Collections.Generic;

namespace RearViewCamera.Ui
{
    /// <summary>
    /// The English texts of the mod's own messages (status lines, notices). A key without a text
    /// comes back as the key itself. {0}, {1}, ... in the English text are format placeholders.
    /// </summary>
    internal static class UiText
    {
        /// <summary>
        /// A missing key is returned unchanged, so a caller that formats it with string.Format gets
        /// the raw key back and no exception, since a key holds no placeholders.
        /// </summary>
        internal static string English (string key)
        {
            string value;

            // TryGetValue keeps a single lookup and never throws on an unknown key; a null key
            // would throw from the dictionary.
            return En.TryGetValue (key, out value) ? value : key;
        }

        /// <summary>
        /// Keyed by the message key.
        /// </summary>
        internal static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            {"rearviewcamera_msg_stepdown",     "Rear view: an error happened, now running with {0}."},
            {"rearviewcamera_msg_key_backup",   "Rear view: {0} is also used by {1}. Using {2} this session - set a free key in the config ({3})."},
            {"rearviewcamera_msg_key_off",      "Rear view: {0} is used by {1} and {2} is used by {3}. This rear view is off until you set a free key in the config ({4})."},
            {"rearviewcamera_notice_session_off", "Rear view is switched off until you restart the game: it ran into repeated errors (details in the BepInEx log)."},
            {"rearviewcamera_notice_key_off",   "Rear view: {0} does nothing - it is used by {1}, and the backup key {2} is used by {3}. Set a free key in the config ({4})."},
            {"rearviewcamera_msg_off",          "Rear view: switched off for this session after repeated errors (see the BepInEx log)."},
        };
    }
}
