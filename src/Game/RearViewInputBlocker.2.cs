using System;
using System.Reflection;
using BepInEx.Bootstrap;
using Fensaro.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RearViewCamera.Game
{
    /// <summary>
    /// Why the camera keys are being ignored right now.
    /// </summary>
    internal enum BlockReason
    {
        None,
        Chat,
        Console,
        ConfigurationManager,
        TextField,
    }

    /// <summary>
    /// Tells whether a UI layer currently takes keyboard input: the chat box, the Valheim
    /// console, Configuration Manager's settings window, or any other UI text field
    /// (`EventSystem.current.currentSelectedGameObject`). The camera keys stay inert meanwhile.
    /// </summary>
    internal sealed class RearViewInputBlocker
    {
        const BindingFlags InstanceAny = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Current block state.</summary>
        internal BlockReason Current()
        {
            // Checked in this order, so the first active layer gives the reported reason.
            if (Chat.instance != null && Chat.instance.HasFocus()) return BlockReason.Chat;
            if (Console.IsVisible()) return BlockReason.Console;
            if (IsConfigManagerOpen()) return BlockReason.ConfigurationManager;
            if (IsTextFieldFocused()) return BlockReason.TextField;
            return BlockReason.None;
        }

        // Keys that open a game UI on the frame they are pressed, before its focus is visible.
        internal static bool UiOpeningKeyPressed()
            => Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
               || Input.GetKeyDown(KeyCode.F5) || Input.GetKeyDown(KeyCode.Slash)
               || Input.GetKeyDown(KeyCode.F2);

        /// <summary>
        /// Tried in order; the first non-indexed bool property found on the plugin is the one read.
        /// </summary>
        static readonly string[] ConfigWindowMembers = { "DisplayingWindow", "IsWindowFullscreen", "IsWindowVisible" };
        object _configManager;
        PropertyInfo _configWindowProperty;
        bool _configManagerResolved;

        bool IsConfigManagerOpen()
        {
            ResolveConfigManager();
            if (_configManager == null || _configWindowProperty == null) return false;
            try
            {
                object window = _configWindowProperty.GetValue(_configManager, null);
                // Any non-bool value reads as closed.
                return window is bool open && open;
            }
            catch (TargetInvocationException e)
            {
                ModLog.Warn($"InputBlocker: reading {_configManager.GetType().FullName}.{_configWindowProperty.Name} failed, no longer checked: {e.InnerException?.Message}");
                // After one failed read the property is dropped, so the window is never checked
                // again and no longer blocks.
                _configWindowProperty = null;
                return false;
            }
        }

        void ResolveConfigManager()
        {
            if (_configManagerResolved) return;
            // Set before the search, so the plugin list is scanned once even when nothing is
            // found; a manager loaded later is not seen.
            _configManagerResolved = true;
            foreach (BepInEx.PluginInfo wrapper in Chainloader.PluginInfos.Values)
            {
                if (wrapper == null || wrapper.Instance == null) continue;
                Type t = wrapper.Instance.GetType();
                string name = t.FullName ?? t.Name;
                // Matched by type name, so any plugin whose type name contains
                // ConfigurationManager is tried.
                if (name.IndexOf("ConfigurationManager", StringComparison.OrdinalIgnoreCase) < 0) continue;
                foreach (string member in ConfigWindowMembers)
                {
                    PropertyInfo p = t.GetProperty(member, InstanceAny);
                    if (p == null || p.PropertyType != typeof(bool) || p.GetIndexParameters().Length != 0) continue;
                    _configManager = wrapper.Instance;
                    _configWindowProperty = p;
                    ModLog.Verbose($"InputBlocker: Configuration Manager found ({name}.{member}, plugin {wrapper.Metadata.GUID})");
                    return;
                }
                ModLog.Verbose($"InputBlocker: {name} looks like a configuration manager but has none of {string.Join("/", ConfigWindowMembers)}");
            }
            ModLog.Verbose($"InputBlocker: no Configuration Manager loaded ({Chainloader.PluginInfos.Count} plugins checked)");
        }

        static bool IsTextFieldFocused()
        {
            EventSystem es = EventSystem.current;
            GameObject selected = es != null ? es.currentSelectedGameObject : null;
            bool focused = false;
            // Only focused UI and TextMeshPro input fields block; a selected button or slider does
            // not.
            if (selected != null && selected.TryGetComponent<InputField>(out var field))
                focused = field.isFocused;
            else if (selected != null && selected.TryGetComponent<TMPro.TMP_InputField>(out var tmp))
                focused = tmp.isFocused;
            return focused;
        }
    }
}
