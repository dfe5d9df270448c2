// Replacement for KydlCore (the author's framework mod): the shared Settings hub's contract (pages, tabs, open state).
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine.UIElements;

namespace KydlCore.Features.Hub.Contracts
{
    /// <summary>A tab of a mod's page in the hub.</summary>
    public sealed class KyTab
    {
        internal KyTab(string modId, string tabId, string title, Func<VisualElement> body)
        {
            ModId = modId;
            TabId = tabId;
            Title = title;
            Body = body;
        }

        /// <summary>The mod the tab belongs to.</summary>
        public string ModId { get; }

        /// <summary>The tab's id within the mod.</summary>
        public string TabId { get; }

        /// <summary>The tab's caption.</summary>
        public string Title { get; }

        /// <summary>Builds the tab's content when the hub shows it.</summary>
        public Func<VisualElement> Body { get; }
    }

    /// <summary>The shared Settings hub: each mod's title and tabs.</summary>
    public static class KyHub
    {
        private static readonly Dictionary<string, string> Titles = new Dictionary<string, string>();
        private static readonly List<KyTab> Tabs = new List<KyTab>();

        /// <summary>True while the hub overlay is open (the host opens and closes it).</summary>
        public static bool IsOpen { get; set; }

        /// <summary>Sets the title of the mod's page.</summary>
        public static void SetModTitle(string modId, string title, string subtitle)
        {
            Titles[modId] = title;
        }

        /// <summary>The title of the mod's page, or null.</summary>
        public static string TitleOf(string modId) => Titles.TryGetValue(modId, out string title) ? title : null;

        /// <summary>Adds a tab; null when an id is empty or the tab exists.</summary>
        public static KyTab AddTab(string modId, string tabId, string title, Func<VisualElement> body, int order)
        {
            if (string.IsNullOrEmpty(modId) || string.IsNullOrEmpty(tabId) || HasTab(modId, tabId))
            {
                return null;
            }
            var tab = new KyTab(modId, tabId, title, body);
            Tabs.Add(tab);
            return tab;
        }

        /// <summary>Removes the tab; true when it was there.</summary>
        public static bool RemoveTab(string modId, string tabId) => Tabs.Remove(GetTab(modId, tabId));

        /// <summary>Whether the tab exists.</summary>
        public static bool HasTab(string modId, string tabId) => GetTab(modId, tabId) != null;

        /// <summary>The tab, or null.</summary>
        public static KyTab GetTab(string modId, string tabId) => Tabs.Find(t => t.ModId == modId && t.TabId == tabId);

        /// <summary>One Label row "[Section] Key = value" per setting of <paramref name="config"/> whose key is not in <paramref name="skip"/>.</summary>
        public static VisualElement ConfigEntries(ConfigFile config, params string[] skip)
        {
            var rows = new VisualElement();
            foreach (var pair in config)
            {
                if (Array.IndexOf(skip, pair.Key.Key) < 0)
                {
                    rows.Add(new Label("[" + pair.Key.Section + "] " + pair.Key.Key + " = "
                        + Convert.ToString(pair.Value.BoxedValue, CultureInfo.InvariantCulture)));
                }
            }
            return rows;
        }
    }

    /// <summary>KydlCore's windows.</summary>
    public static class KyUi
    {
        /// <summary>True while any KydlCore window is open (the host opens and closes them).</summary>
        public static bool AnyOpen { get; set; }
    }
}
