using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Fensaro.Common;
using RearViewCamera.Logic;
using UnityEngine;
using PZInput = ZInput;

namespace RearViewCamera.Game
{
    /// <summary>
    /// Checks the two camera keys against the keys bound by other plugins' config entries
    /// (`KeyCode` and `KeyboardShortcut` entries alike) and by Valheim's own buttons via
    /// `m_buttons`. A taken key falls back to its backup key; when that is taken too the key
    /// is switched off and the player is told why. The check runs again only when the
    /// configured keys change.
    /// </summary>
    internal sealed class KeyBindings
    {
        const KeyCode SmallBackup = KeyCode.Home;   // 278
        const KeyCode FullBackup = KeyCode.End;     // 279

        string _checkedFor;

        internal KeyState SmallState { get; private set; } = KeyState.Unbound;
        internal KeyState FullState { get; private set; } = KeyState.Unbound;
        internal KeyCode SmallKey { get; private set; }
        internal KeyCode FullKey { get; private set; }

        internal bool CheckIfNeeded()
        {
            KeyCode small = ModSettings.SmallCameraKey.Value;
            KeyCode full = ModSettings.FullScreenKey.Value;
            // The key pair is the cache key, so plugin or game bindings that change later are not
            // seen until a camera key changes.
            string checkedFor = $"{small}/{full}";
            if (checkedFor == _checkedFor)
                return false;
            _checkedFor = checkedFor;
            // Both backups are looked up too, so a backup key taken by someone else is known
            // before it is offered as a fallback.
            Dictionary<KeyCode, string> owners = Collect(new[] { small, full, SmallBackup, FullBackup });
            _owners = owners;
            int s;
            // The small key also counts as taken when it equals the full-screen key, so the two
            // camera keys never share a key; None is excluded so two unbound keys do not clash.
            SmallState = KeyConflict.Resolve((int)small, (int)SmallBackup, k => owners.ContainsKey((KeyCode)k) || (k != (int)KeyCode.None && k == (int)full), out s);
            SmallKey = (KeyCode)s;
            int f;
            // Resolved after the small key and checked against its result s, not the configured
            // value, so a small key moved to Home blocks Home for the full-screen key.
            FullState = KeyConflict.Resolve((int)full, (int)FullBackup, k => owners.ContainsKey((KeyCode)k) || (k != (int)KeyCode.None && k == s), out f);
            FullKey = (KeyCode)f;
            ModLog.Info($"KeyBindings: small camera {small} -> {SmallKey} ({SmallState}), full screen {full} -> {FullKey} ({FullState}); checked against {owners.Count} taken key(s) of interest");
            // The owner of the configured full-screen key is named here when it is not in the
            // owners map, which explains a clash between our own two keys.
            Tell("SmallCameraKey", small, SmallBackup, SmallState, Owner(owners, small, full), Owner(owners, SmallBackup, full));
            Tell("FullScreenKey", full, FullBackup, FullState, Owner(owners, full, SmallKey), Owner(owners, FullBackup, SmallKey));
            return true;
        }

        /// <summary>
        /// Falls back to "?" when the key is free or was only taken by a binding that was not
        /// collected.
        /// </summary>
        static string Owner(Dictionary<KeyCode, string> owners, KeyCode key, KeyCode ourOther) => owners.TryGetValue(key, out var owner) ? owner
            : key == ourOther ? "RearViewCamera's other key" : "?";

        /// <summary>Notice for a press of a camera key that was switched off, or null.</summary>
        internal string NoticeFor(KeyCode pressed)
        {
            KeyCode small = ModSettings.SmallCameraKey.Value;
            KeyCode full = ModSettings.FullScreenKey.Value;
            // Null when the pressed key is not a switched-off camera key, so callers show a notice
            // only for a press that does nothing.
            return pressed == small && SmallState == KeyState.Off
                ? KeyOffNotice(small.ToString(), Owner(_owners, small, full), SmallBackup.ToString(), Owner(_owners, SmallBackup, full), "SmallCameraKey")
                : pressed == full && FullState == KeyState.Off
                    ? KeyOffNotice(full.ToString(), Owner(_owners, full, SmallKey), FullBackup.ToString(), Owner(_owners, FullBackup, SmallKey), "FullScreenKey")
                    : null;
        }

        static string KeyOffNotice(string key, string owner, string backup, string backupOwner, string entry)
            => Loc.T("rearviewcamera_notice_key_off", key, owner, backup, backupOwner, entry);

        static void Tell(string entry, KeyCode configured, KeyCode backup, KeyState state,
            string owner, string backupOwner)
        {
            string text = state == KeyState.Backup
                ? Loc.T("rearviewcamera_msg_key_backup", configured.ToString(), owner, backup.ToString(), entry)
                : state == KeyState.Off
                    ? Loc.T("rearviewcamera_msg_key_off", configured.ToString(), owner, backup.ToString(), backupOwner, entry)
                    : null;
            // A Free or Unbound key gives no message, so players are only told about changed or
            // switched-off keys.
            if (text == null) return;
            ModLog.Warn($"KeyBindings: {text}");
            // Before the HUD exists the warning only goes to the log.
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }

        Dictionary<KeyCode, string> _owners = new Dictionary<KeyCode, string>();

        /// <summary>
        /// Collects who binds any of the given keys: config entries of every other loaded plugin
        /// (shortcuts with modifiers are ignored), then Valheim's own button bindings.
        /// </summary>
        static Dictionary<KeyCode, string> Collect(KeyCode[] keys)
        {
            // None is removed so unset entries of other plugins never count as owners.
            var wanted = new HashSet<KeyCode>(keys);
            wanted.Remove(KeyCode.None);
            var owners = new Dictionary<KeyCode, string>();

            int entries = 0;
            foreach (BepInEx.PluginInfo wrapper in Chainloader.PluginInfos.Values)
            {
                // This plugin is skipped so its own two config entries do not mark the camera keys
                // as taken.
                if (wrapper == null || wrapper.Instance == null || wrapper.Metadata.GUID == "com.velvemex.RearViewCamera") continue;
                ConfigFile config;
                // Reading Config of a half-built plugin can throw; such a plugin is skipped rather
                // than stopping the whole scan.
                try { config = wrapper.Instance.Config; }
                catch (NullReferenceException) { continue; }
                if (config == null) continue;

                foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> kv in config)
                {
                    KeyCode key = KeyCode.None;
                    object value = kv.Value.BoxedValue;
                    if (value is KeyCode kc)
                        key = kc;
                    else if (value is KeyboardShortcut ks && !HasModifiers(ks))
                        key = ks.MainKey;
                    if (key == KeyCode.None) continue;
                    entries++;
                    // The first owner found is kept, so the reported owner depends on plugin
                    // enumeration order.
                    if (wanted.Contains(key) && !owners.ContainsKey(key))
                        owners[key] = $"{wrapper.Metadata.Name} [{kv.Key.Section}] {kv.Key.Key}";
                }
            }

            // Game bindings come after the plugins, so a plugin owner wins over a game button for
            // the same key.
            int boundPaths = GameBindings(wanted, owners);
            ModLog.Verbose($"KeyBindings: {entries} key entries in {Chainloader.PluginInfos.Count - 1} other plugin(s), {boundPaths} game binding(s) checked");
            return owners;
        }

        static bool HasModifiers(KeyboardShortcut ks)
        {
            // Returns after the first element only: a shortcut counts as modified when its first
            // modifier is a real key.
            foreach (KeyCode mod in ks.Modifiers) return mod != KeyCode.None;
            return false;
        }

        /// <summary>
        /// Private members are reached by reflection; when either is missing the game check is
        /// skipped and only plugin bindings count.
        /// </summary>
        static readonly FieldInfo ButtonsField = AccessTools.Field(typeof(PZInput), "m_buttons");
        static readonly MethodInfo KeyToPath = AccessTools.Method(typeof(PZInput), "KeyCodeToPath", new[] { typeof(KeyCode), typeof(bool) });

        /// <summary>
        /// Valheim's own key bindings: the wanted keys are turned into input paths and matched
        /// against the bindings of every button in `ZInput.m_buttons`. A key already claimed by
        /// a plugin keeps that owner.
        /// </summary>
        static int GameBindings(HashSet<KeyCode> wanted, Dictionary<KeyCode, string> owners)
        {
            PZInput instance = PZInput.instance;
            if (instance == null || ButtonsField == null || KeyToPath == null)
            {
                ModLog.Warn($"KeyBindings: game bindings not checked (ZInput {instance != null}, m_buttons {ButtonsField != null}, KeyCodeToPath {KeyToPath != null})");
                return 0;
            }

            // Input paths are compared case-insensitively, so paths that differ only in letter
            // case still match.
            var pathOf = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyCode key in wanted)
            {
                // Keys with no input path are left out and can only be found taken by plugins.
                if (KeyToPath.Invoke(null, new object[] { key, false }) is string path && path.Length > 0)
                    pathOf[path] = key;
            }

            if (!(ButtonsField.GetValue(instance) is System.Collections.IDictionary buttons))
                return 0;

            int bound = 0;
            foreach (System.Collections.DictionaryEntry de in buttons)
            {
                if (!(de.Value is PZInput.ButtonDef def) || def.ButtonAction == null) continue;
                foreach (var binding in def.ButtonAction.bindings)
                {
                    bound++;
                    // effectivePath includes a player's rebinding, so keys moved in the game's
                    // settings are matched.
                    string path = binding.effectivePath;
                    if (!string.IsNullOrEmpty(path) && pathOf.TryGetValue(path, out KeyCode key)
                        && !owners.ContainsKey(key))
                        owners[key] = $"Valheim ({de.Key})";
                }
            }
            var list = new List<string>(pathOf.Keys);
            ModLog.Verbose($"KeyBindings: key paths checked: {string.Join(", ", list.ToArray())}");
            return bound;
        }
    }
}
