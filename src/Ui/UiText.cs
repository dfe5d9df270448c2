/*
 * Holds the English message table and a lookup that falls back to the key itself when there is no
 * entry. An unknown key then shows up on screen as text rather than failing.
 */
using System.Collections.Generic;

namespace RearViewCamera.Ui;

/// <summary>The text the mod shows.</summary>
/// <remarks>
/// The mod carries its own strings in a compiled table, so no file has to travel with
/// the DLL. A key that is not in the table is shown as it is.
/// </remarks>
internal static class UiText
{
    internal static string English(string key) =>
        En.TryGetValue(key, out var value) ? value : key;

    /// <summary>
    /// Values carry numbered placeholders that the caller fills in, and each caller must supply
    /// every index its entry uses. For example, rearviewcamera_msg_key_backup needs four values and
    /// both key_off entries need five.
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
