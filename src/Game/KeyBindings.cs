/*
 * Decides which keys the two camera hotkeys really use. CheckIfNeeded compares the configured pair
 * with the pair it last checked, and only on a change gathers the owners of the configured and
 * backup keys, first from other plugins' config entries and then from the game's button table. It
 * then resolves the small-camera key before the full-screen key, logs the outcome and shows a
 * message for each key moved to a backup or switched off. The owner map is kept so NoticeFor can
 * later explain a press of a switched-off key. SmallKey, FullKey and their states stay Unbound
 * until the first check runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using KydlCore.Common;
using RearViewCamera.Core;
using RearViewCamera.Logic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RearViewCamera.Game
{
    /// <summary>
    /// Checks the camera hotkeys against keys already taken by other plugins and by the game.
    /// A taken key falls back to its backup key, or is switched off when the backup is taken too,
    /// and the player is told about it. The check runs again whenever the configured keys change.
    /// </summary>
    internal sealed class KeyBindings
    {
        /// <summary>
        /// Fallback for the small-camera key; its owner is looked up too, so the fallback itself
        /// can be judged.
        /// </summary>
        private const KeyCode SmallBackup = KeyCode.Home;
        private const KeyCode FullBackup = KeyCode.End;

        /// <summary>
        /// Configured pair from the last check as "small/full"; null at start, so the first call
        /// always runs a check.
        /// </summary>
        private string _checkedFor;
        /// <summary>
        /// Owners found by the last check, kept for NoticeFor; empty until a check has run.
        /// </summary>
        private Dictionary<KeyCode, string> _owners = new Dictionary<KeyCode, string>();

        internal KeyCode SmallKey { get; private set; }
        internal KeyCode FullKey { get; private set; }
        internal KeyState SmallState { get; private set; } = KeyState.Unbound;
        internal KeyState FullState { get; private set; } = KeyState.Unbound;

        internal bool CheckIfNeeded()
        {
            KeyCode small = ModSettings.SmallCameraKey.Value;
            KeyCode full = ModSettings.FullScreenKey.Value;
            // Joining both names means a change to either key starts a new check, e.g. "F/G"
            // differs from "F/H".
            string combo = small + "/" + full;
            if (combo == _checkedFor) return false;
            _checkedFor = combo;

            // All four keys are looked up in one scan, so the backups are judged without a second
            // pass.
            var owners = Collect(new[] { small, full, SmallBackup, FullBackup });
            _owners = owners;

            int used;
            // A key counts as taken when another plugin or the game owns it, or when it equals the
            // configured full-screen key; k != 0 keeps KeyCode.None from clashing with an unset
            // other key. With both hotkeys set to F, F counts as taken here.
            SmallState = KeyConflict.Resolve(
                (int)small, (int)SmallBackup,
                k => owners.ContainsKey((KeyCode)k) || (k != 0 && k == (int)full),
                out used);
            SmallKey = (KeyCode)used;

            // Runs after the small key is settled and tests against the resolved SmallKey, not the
            // configured one, so the full-screen key only has to avoid the key the small camera
            // really uses.
            FullState = KeyConflict.Resolve(
                (int)full, (int)FullBackup,
                k => owners.ContainsKey((KeyCode)k) || (k != 0 && k == (int)SmallKey),
                out used);
            FullKey = (KeyCode)used;

            ModLog.Info("KeyBindings: small camera " + small + " -> " + SmallKey + " (" + SmallState +
                        "), full screen " + full + " -> " + FullKey + " (" + FullState + "); checked against " +
                        owners.Count + " taken key(s) of interest");
            // Owner names are worked out against the same other key each predicate used, so the
            // message names the clash that caused the change.
            Tell("SmallCameraKey", small, SmallBackup, SmallState,
                Owner(owners, small, full), Owner(owners, SmallBackup, full));
            Tell("FullScreenKey", full, FullBackup, FullState,
                Owner(owners, full, SmallKey), Owner(owners, FullBackup, SmallKey));

            // _checkedFor was set to combo above, so a call that reached a check returns true; an
            // unchanged pair already returned false.
            return combo == _checkedFor;
        }

        private static string Owner(Dictionary<KeyCode, string> owners, KeyCode key, KeyCode ourOther)
        {
            // The owner map wins; a key nobody else owns but that equals the mod's other hotkey is
            // a clash with itself, and anything else gives "?".
            return owners.TryGetValue(key, out var who) ? who : (key == ourOther ? "RearViewCamera's other key" : "?");
        }

        /// <summary>The notice belonging to a press of a switched-off key, or null.</summary>
        internal string NoticeFor(KeyCode pressed)
        {
            // Reads the configured keys, not the resolved ones, because a switched-off key is
            // still the one the player presses; the owners come from the last check.
            KeyCode small = ModSettings.SmallCameraKey.Value;
            KeyCode full = ModSettings.FullScreenKey.Value;
            if (pressed == small && SmallState == KeyState.Off)
                return Loc.T("rearviewcamera_notice_key_off", small.ToString(), Owner(_owners, small, full),
                    SmallBackup.ToString(), Owner(_owners, SmallBackup, full), "SmallCameraKey");
            if (pressed == full && FullState == KeyState.Off)
                return Loc.T("rearviewcamera_notice_key_off", full.ToString(), Owner(_owners, full, SmallKey),
                    FullBackup.ToString(), Owner(_owners, FullBackup, SmallKey), "FullScreenKey");
            return null;
        }

        private static void Tell(string entry, KeyCode configured, KeyCode backup, KeyState state,
            string owner, string backupOwner)
        {
            // Only Backup and Off produce text; any other state returns below without logging or
            // showing anything.
            string text = null;
            if (state == KeyState.Backup)
                text = Loc.T("rearviewcamera_msg_key_backup", configured.ToString(), owner, backup.ToString(), entry);
            else if (state == KeyState.Off)
                text = Loc.T("rearviewcamera_msg_key_off", configured.ToString(), owner, backup.ToString(), backupOwner, entry);
            if (text == null) return;

            ModLog.Warn("KeyBindings: " + text);
            // The on-screen message is skipped while the game's message HUD does not exist; the
            // warning is still logged.
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text, 0, null, false, true);
        }

        /// <summary>
        /// Collects which of the given keys are already used by another plugin's config entries
        /// (single keys and shortcuts without modifiers) or by one of the game's button bindings.
        /// </summary>
        private static Dictionary<KeyCode, string> Collect(KeyCode[] keys)
        {
            // Removing None keeps unset entries in other plugins from matching an unset hotkey.
            var wanted = new HashSet<KeyCode>(keys);
            wanted.Remove(KeyCode.None);
            var found = new Dictionary<KeyCode, string>();
            int seen = 0;

            // Plugins are scanned before the game bindings and the first owner found for a key is
            // kept, so a plugin's name wins over a game button for the same key.
            foreach (var info in Chainloader.PluginInfos.Values)
            {
                // Skips empty plugin records and this mod's own entries, whose keys would
                // otherwise always count as taken.
                if (info == null || info.Instance == null || info.Metadata.GUID == Plugin.ModGuid) continue;
                ConfigFile config;
                // Reading Config can throw for some plugins; such a plugin is logged and skipped
                // instead of ending the whole scan.
                try { config = info.Instance.Config; }
                catch (NullReferenceException e)
                {
                    ModLog.Verbose("KeyBindings: " + info.Metadata.GUID + " has no readable config (" +
                                   e.GetType().FullName + ": " + e.Message + ") - its keys are not checked");
                    continue;
                }
                if (config == null) continue;
                foreach (var entry in config)
                {
                    KeyCode key = KeyCode.None;
                    object value = entry.Value.BoxedValue;
                    if (value is KeyCode kc)
                        key = kc;
                    else if (value is KeyboardShortcut ks && !HasModifiers(ks))
                        key = ks.MainKey; // Shift + X and friends are combinations, not the single key
                    if (key == KeyCode.None) continue;
                    // Counts every single-key entry, wanted or not, for the log.
                    seen++;
                    if (wanted.Contains(key) && !found.ContainsKey(key))
                        found[key] = info.Metadata.Name + " [" + entry.Key.Section + "] " + entry.Key.Key;
                }
            }

            int gameBindings = GameBindings(wanted, found);

            ModLog.Verbose("KeyBindings: " + seen + " key entries in " + (Chainloader.PluginInfos.Count - 1) +
                           " other plugin(s), " + gameBindings + " game binding(s) checked");
            return found;
        }

        private static bool HasModifiers(KeyboardShortcut ks)
        {
            // Only the first modifier is looked at; any key other than None there makes the
            // shortcut a combination.
            return ks.Modifiers.FirstOrDefault() != KeyCode.None;
        }

        // Valheim does not know its keys as KeyCode values: it renders them into a string path and translates back when asked.
        private static readonly FieldInfo ButtonsField = AccessTools.Field(typeof(ZInput), "m_buttons");
        private static readonly MethodInfo KeyToPath = AccessTools.Method(typeof(ZInput), "KeyCodeToPath", new[] { typeof(KeyCode), typeof(bool) });

        /// <summary>
        /// Walks Valheim's own button table and marks every wanted key whose input path is bound to a
        /// button. Paths are compared without regard to case. The table is reached through reflection.
        /// Returns the number of bindings looked at.
        /// </summary>
        private static int GameBindings(HashSet<KeyCode> wanted, Dictionary<KeyCode, string> owners)
        {
            var input = ZInput.instance;
            // Without the input instance or either reflected member nothing can be compared, so
            // the game is treated as owning none of the keys.
            if (input == null || ButtonsField == null || KeyToPath == null)
            {
                ModLog.Warn("KeyBindings: game bindings not checked (ZInput " + (input != null) +
                            ", m_buttons " + (ButtonsField != null) + ", KeyCodeToPath " + (KeyToPath != null) + ")");
                return 0;
            }

            // Maps each wanted key's input path back to the key; a key whose path comes back null
            // or empty is left out and never matches a game binding.
            var keyByPath = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in wanted)
            {
                string path = KeyToPath.Invoke(null, new object[] { key, false }) as string;
                if (!string.IsNullOrEmpty(path))
                    keyByPath[path] = key;
            }

            // Read as a non-generic dictionary, so the key type need not be known; entry.Key only
            // names the button in the owner text.
            var buttons = ButtonsField.GetValue(input) as System.Collections.IDictionary;
            if (buttons == null) return 0;

            int checked_ = 0;
            foreach (System.Collections.DictionaryEntry entry in buttons)
            {
                var button = entry.Value as ZInput.ButtonDef;
                var action = button?.ButtonAction;
                if (action == null) continue;
                foreach (var binding in action.bindings)
                {
                    // Counted before the match test, so the return value is every binding walked,
                    // not the matches.
                    checked_++;
                    string path = binding.effectivePath;
                    if (string.IsNullOrEmpty(path) || !keyByPath.TryGetValue(path, out var key)) continue;
                    // A key already owned by a plugin keeps that owner.
                    if (!owners.ContainsKey(key)) owners[key] = "Valheim (" + entry.Key + ")";
                }
            }

            ModLog.Verbose("KeyBindings: key paths checked: " + string.Join(", ", keyByPath.Keys));
            return checked_;
        }
    }
}
