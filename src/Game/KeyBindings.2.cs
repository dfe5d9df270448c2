using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using KydlCore.Common;
using RearViewCamera.Logic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RearViewCamera.Game
{
    /// <summary>Which rear-view keys are usable. The configured keys are checked against every other plugin's bound KeyCode/KeyboardShortcut entries and against Valheim's own bindings. A taken key falls back to its backup (Home / End), and a chat message names the occupants when the backup is taken as well.</summary>
    internal sealed class KeyBindings
    {
        internal KeyCode SmallKey { get; private set; }
        internal KeyCode FullKey { get; private set; }

        internal KeyState SmallState { get; private set; } = KeyState.Unbound;
        internal KeyState FullState { get; private set; } = KeyState.Unbound;

        private static readonly FieldInfo ButtonsField = AccessTools.Field(typeof(ZInput), "m_buttons");
        private static readonly MethodInfo KeyToPath = AccessTools.Method(typeof(ZInput), "KeyCodeToPath", new[] { typeof(KeyCode), typeof(bool) });

        private const KeyCode SmallBackup = KeyCode.Home;
        private const KeyCode FullBackup = KeyCode.End;

        /// <summary>
        /// Both keys form one string like "F8/F9", so changing either key triggers a new check.
        /// </summary>
        private string _checkedFor; // the configured keys at the last check: rebinding them at runtime rechecks
        private Dictionary<KeyCode, string> _owners = new Dictionary<KeyCode, string>(); // taken key -> who uses it, for the notices

        /// <summary>Checks the two configured keys against every other plugin's bindings and the game's own. True when the configured keys were (re)checked.</summary>
        internal bool CheckIfNeeded()
        {
            KeyCode wanted = ModSettings.SmallCameraKey.Value;
            KeyCode wantedFull = ModSettings.FullScreenKey.Value;
            string key = wanted + "/" + wantedFull;
            // Unchanged keys return false without checking again.
            if (key == _checkedFor) return key != _checkedFor;
            _checkedFor = key;

            // The backups are collected with the configured keys, so the owner of a taken backup
            // is known too.
            var owners = Collect(new[] { wanted, wantedFull, SmallBackup, FullBackup });
            _owners = owners;
            int small, full;
            SmallState = KeyConflict.Resolve((int)wanted, (int)SmallBackup,
                k => owners.ContainsKey((KeyCode)k) || (k != 0 && k == (int)wantedFull), out small);
            SmallKey = (KeyCode)small;
            // Resolved after the small key on purpose: the full-screen key avoids whatever key the
            // small camera actually ended up with, backup included.
            FullState = KeyConflict.Resolve((int)wantedFull, (int)FullBackup,
                k => owners.ContainsKey((KeyCode)k) || (k != 0 && k == small), out full);
            FullKey = (KeyCode)full;
            ModLog.Info("KeyBindings: small camera " + wanted + " -> " + SmallKey + " (" + SmallState + "), full screen " + wantedFull + " -> " + FullKey + " (" + FullState + "); checked against " + owners.Count + " taken key(s) of interest");

            Tell("SmallCameraKey", wanted, SmallBackup, SmallState, Owner(owners, wanted, wantedFull), Owner(owners, SmallBackup, wantedFull));
            // The full-screen key's other key is the small key as resolved, not as configured.
            Tell("FullScreenKey", wantedFull, FullBackup, FullState, Owner(owners, wantedFull, SmallKey), Owner(owners, FullBackup, SmallKey));
            return key == _checkedFor;
        }

        /// <summary>Who takes a key, for a message the player can act on; the mod's own other key is named as such.</summary>
        private static string Owner(Dictionary<KeyCode, string> owners, KeyCode key, KeyCode ourOther)
        {
            if (owners.TryGetValue(key, out var owner)) return owner;
            // "?" marks a key that was judged taken without a known owner.
            return key == ourOther ? "RearViewCamera's other key" : "?";
        }

        /// <summary>The notice for a pressed configured key that is off (backup taken too), null otherwise.</summary>
        internal string NoticeFor(KeyCode pressed)
        {
            KeyCode small = ModSettings.SmallCameraKey.Value;
            KeyCode full = ModSettings.FullScreenKey.Value;
            // Compared with the configured key, since that is the key the player presses and
            // expects to work.
            if (pressed == small && SmallState == KeyState.Off)
                return Loc.T("rearviewcamera_notice_key_off",
                    small.ToString(), Owner(_owners, small, full), SmallBackup.ToString(), Owner(_owners, SmallBackup, full), "SmallCameraKey");
            if (pressed == full && FullState == KeyState.Off)
                return Loc.T("rearviewcamera_notice_key_off",
                    full.ToString(), Owner(_owners, full, SmallKey), FullBackup.ToString(), Owner(_owners, FullBackup, SmallKey), "FullScreenKey");
            return null;
        }

        /// <summary>Logs and shows in the middle of the screen why a key fell back to its backup or is off.</summary>
        private static void Tell(string entry, KeyCode configured, KeyCode backup, KeyState state, string owner, string backupOwner)
        {
            string message = null;
            if (state == KeyState.Backup)
                message = Loc.T("rearviewcamera_msg_key_backup", configured.ToString(), owner, backup.ToString(), entry);
            else if (state == KeyState.Off)
                message = Loc.T("rearviewcamera_msg_key_off", configured.ToString(), owner, backup.ToString(), backupOwner, entry);
            // A usable key gives no message, so nothing is logged or shown.
            if (message == null) return;

            ModLog.Warn("KeyBindings: " + message);
            // Without a MessageHud the message still goes to the log.
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message, 0, null, false, true);
        }

        /// <summary>
        /// A shortcut with any modifier is not counted as taking its main key.
        /// </summary>
        private static bool HasModifiers(KeyboardShortcut ks) => ks.Modifiers.FirstOrDefault() != KeyCode.None;

        /// <summary>Every other plugin's KeyCode/KeyboardShortcut settings without modifiers, plus Valheim's own bindings, for the given keys. This mod's own config is skipped.</summary>
        private static Dictionary<KeyCode, string> Collect(KeyCode[] keys)
        {
            var wanted = new HashSet<KeyCode>(keys);
            // Removing None keeps unbound entries elsewhere from matching an unbound key here.
            wanted.Remove(KeyCode.None);

            var owners = new Dictionary<KeyCode, string>();
            int entries = 0;
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                // This mod's own entries are skipped, or its keys would always count as taken by
                // itself.
                if (info == null || info.Instance == null || info.Metadata.GUID == "com.velvemex.RearViewCamera") continue;
                ConfigFile config;
                // A plugin whose Config getter throws a NullReferenceException is skipped rather
                // than ending the scan.
                try { config = info.Instance.Config; }
                catch (NullReferenceException) { continue; }
                if (config == null) continue;
                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> entry in config)
                {
                    KeyCode key = KeyCode.None;
                    object value = entry.Value.BoxedValue;
                    if (value is KeyCode code) key = code;
                    else if (value is KeyboardShortcut shortcut && !HasModifiers(shortcut)) key = shortcut.MainKey;
                    if (key == KeyCode.None) continue;
                    entries++;
                    // The first owner found is kept; plugins are scanned before the game, so a
                    // plugin is named over the game's binding.
                    if (wanted.Contains(key) && !owners.ContainsKey(key))
                        owners[key] = info.Metadata.Name + " [" + entry.Key.Section + "] " + entry.Key.Key;
                }
            }
            int gameBindings = GameBindings(wanted, owners);
            ModLog.Verbose("KeyBindings: " + entries + " key entries in " + (Chainloader.PluginInfos.Count - 1) + " other plugin(s), " + gameBindings + " game binding(s) checked");
            return owners;
        }

        /// <summary>Valheim's own button bindings for the wanted keys, matched through the game's key-to-path map; returns the number of bindings checked.</summary>
        private static int GameBindings(HashSet<KeyCode> wanted, Dictionary<KeyCode, string> owners)
        {
            ZInput zinput = ZInput.instance;
            // Any of these missing means the game's own bindings are not checked, and only other
            // plugins can take a key.
            if (zinput == null || ButtonsField == null || KeyToPath == null)
            {
                ModLog.Warn("KeyBindings: game bindings not checked (ZInput " + (zinput != null) + ", m_buttons " + (ButtonsField != null) + ", KeyCodeToPath " + (KeyToPath != null) + ")");
                return 0;
            }

            // Binding paths are matched ignoring case.
            var paths = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyCode key in wanted)
            {
                // KeyCodeToPath is static, so Invoke gets a null target; a key with no path cannot
                // match any game binding.
                string path = KeyToPath.Invoke(null, new object[] { key, false }) as string;
                if (!string.IsNullOrEmpty(path)) paths[path] = key;
            }

            var buttons = ButtonsField.GetValue(zinput) as System.Collections.IDictionary;
            // A missing button table counts as zero bindings checked.
            if (buttons == null) return 0;
            int bindings = 0;
            foreach (System.Collections.DictionaryEntry entry in buttons)
            {
                var def = entry.Value as ZInput.ButtonDef;
                InputAction action = def != null ? def.ButtonAction : null;
                if (action == null) continue;
                foreach (InputBinding binding in action.bindings)
                {
                    bindings++;
                    // The effective path includes a player's rebinding, so a remapped game action
                    // is checked on its current key.
                    string path = binding.effectivePath;
                    if (!string.IsNullOrEmpty(path) && paths.TryGetValue(path, out KeyCode key) && !owners.ContainsKey(key))
                        owners[key] = "Valheim (" + entry.Key + ")";
                }
            }
            ModLog.Verbose("KeyBindings: key paths checked: " + string.Join(", ", new List<string>(paths.Keys).ToArray()));
            return bindings;
        }
    }
}
