/*
 * Tells the camera when keyboard input belongs to something else. Current checks chat focus, the
 * console, an open Configuration Manager window and a focused text field in that order and reports
 * the first that applies, or None. The Configuration Manager is searched for once among loaded
 * plugins, then read through a reflected bool property on each call; a failing read drops that
 * property for good. UiOpeningKeyPressed keeps no state and answers only for keys pressed in the
 * current frame.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using KydlCore.Common;
using RearViewCamera.Logic;
using UnityEngine;

namespace RearViewCamera.Game
{
    /// <summary>Reads which screens currently keep input for themselves.</summary>
    internal sealed class RearViewInputBlocker
    {
        // Read through reflection because Configuration Manager is not a required mod.
        private static readonly string[] ConfigWindowMembers = {
            "DisplayingWindow", "IsWindowFullscreen", "IsWindowVisible"
        };
        /// <summary>
        /// Includes non-public members so a private window flag can still be found.
        /// </summary>
        private const BindingFlags InstanceAny = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Filled by the one-time search: the plugin instance, its window flag, and whether the
        /// search has already run.
        /// </summary>
        private object _configManager;
        private PropertyInfo _configWindowProperty;
        private bool _configManagerResolved;

        internal BlockReason Current()
        {
            // The order decides which reason is reported when several apply, e.g. chat focus wins
            // over an open console.
            if (Chat.instance != null && Chat.instance.HasFocus()) return BlockReason.Chat;
            if (Console.IsVisible()) return BlockReason.Console;
            if (IsConfigManagerOpen()) return BlockReason.ConfigurationManager;
            if (IsTextFieldFocused()) return BlockReason.TextField;
            return BlockReason.None;
        }

        /// <summary>
        /// True when a key that opens chat, the console or another text entry was pressed this frame.
        /// </summary>
        internal static bool UiOpeningKeyPressed()
        {
            // Key-down checks make this true only on the frame of the press, not while the key is
            // held.
            return Input.GetKeyDown(KeyCode.Return)
                || Input.GetKeyDown(KeyCode.KeypadEnter)
                || Input.GetKeyDown(KeyCode.F5)
                || Input.GetKeyDown(KeyCode.Slash)
                || Input.GetKeyDown(KeyCode.F2);
        }

        private bool IsConfigManagerOpen()
        {
            // Costs nothing after the first call, since the search runs only once.
            ResolveConfigManager();
            if (_configManager == null || _configWindowProperty == null) return false;
            try
            {
                object value = _configWindowProperty.GetValue(_configManager, null);
                // A null or non-bool value reads as closed.
                return value is bool b && b;
            }
            catch (TargetInvocationException e)
            {
                ModLog.Warn("InputBlocker: reading " + _configManager.GetType().FullName + "." + _configWindowProperty.Name +
                            " failed, no longer checked: " + e.InnerException?.Message);
                // Clearing the property makes every later call return false early instead of
                // throwing and logging each frame.
                _configWindowProperty = null;
                return false;
            }
        }

        private void ResolveConfigManager()
        {
            if (_configManagerResolved) return;
            // Set before searching, so a search that finds nothing is not repeated, even if a
            // matching plugin is loaded later.
            _configManagerResolved = true;

            foreach (var info in Chainloader.PluginInfos.Values)
            {
                if (info == null || info.Instance == null) continue;
                var type = info.Instance.GetType();
                string name = type.FullName ?? type.Name;
                // Matches by type name, so the plugin is found without referencing its assembly;
                // any class whose name contains ConfigurationManager is tried.
                if (name.IndexOf("ConfigurationManager", StringComparison.OrdinalIgnoreCase) < 0) continue;

                foreach (string candidate in ConfigWindowMembers)
                {
                    var property = type.GetProperty(candidate, InstanceAny);
                    // Candidates are tried in list order and the first plain bool property wins;
                    // indexers and non-bool members are skipped.
                    if (property == null || property.PropertyType != typeof(bool) || property.GetIndexParameters().Length != 0) continue;
                    _configManager = info.Instance;
                    _configWindowProperty = property;
                    ModLog.Verbose("InputBlocker: Configuration Manager found (" + name + "." + candidate + ", plugin " + info.Metadata.GUID + ")");
                    return;
                }
                // A matching type without a usable property does not end the search; later plugins
                // are still tried.
                ModLog.Verbose("InputBlocker: " + name + " looks like a configuration manager but has none of " +
                               string.Join("/", ConfigWindowMembers));
            }
            ModLog.Verbose("InputBlocker: no Configuration Manager loaded (" + Chainloader.PluginInfos.Count + " plugins checked)");
        }

        /// <summary>True while a Unity UI or TextMeshPro input field has keyboard focus.</summary>
        private static bool IsTextFieldFocused()
        {
            var eventSystem = UnityEngine.EventSystems.EventSystem.current;
            var selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            bool focused = false;
            // The legacy Unity InputField is checked first and a TextMeshPro field only when the
            // selected object has none; no event system or nothing selected means not focused.
            if (selected != null && selected.TryGetComponent<UnityEngine.UI.InputField>(out var input))
                focused = input.isFocused;
            else if (selected != null && selected.TryGetComponent<TMPro.TMP_InputField>(out var tmpInput))
                focused = tmpInput.isFocused;
            return focused;
        }
    }
}
