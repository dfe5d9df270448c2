using System.Collections.Generic;

namespace RearViewCamera.Ui
{
    /// <summary>English display text by key; an unknown key comes back as it is.</summary>
    internal static class UiText
    {
        /// <summary>
        /// An unknown key comes back unchanged, so a missing entry shows its key on screen instead
        /// of failing.
        /// </summary>
        internal static string English(string key) { return En.TryGetValue(key, out var text) ? text : key; }

        /// <summary>
        /// The numbered placeholders must match the argument order in the Loc.T calls in
        /// KeyBindings, where {0} is the configured key.
        /// </summary>
        internal static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            ["rearviewcamera_msg_stepdown"] = "Rear view: an error happened, now running with {0}.",
            ["rearviewcamera_msg_key_backup"] = "Rear view: {0} is also used by {1}. Using {2} this session - set a free key in the config ({3}).",
            ["rearviewcamera_msg_key_off"] = "Rear view: {0} is used by {1} and {2} is used by {3}. This rear view is off until you set a free key in the config ({4}).",
            ["rearviewcamera_notice_session_off"] = "Rear view is switched off until you restart the game: it ran into repeated errors (details in the BepInEx log).",
            ["rearviewcamera_notice_key_off"] = "Rear view: {0} does nothing - it is used by {1}, and the backup key {2} is used by {3}. Set a free key in the config ({4}).",
            ["rearviewcamera_msg_off"] = "Rear view: switched off for this session after repeated errors (see the BepInEx log).",
        };
    }
}
