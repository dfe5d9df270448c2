// Replacement for KydlCore (the author's framework mod): the shared UI Toolkit panel, theme colours and UI log.
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace KydlCore.Ui
{
    /// <summary>Text roles of the theme.</summary>
    public enum TextRole
    {
        /// <summary>Main text.</summary>
        Primary,
        /// <summary>Secondary, dimmed text.</summary>
        Muted,
    }

    /// <summary>KydlCore's shared UI Toolkit panel and theme.</summary>
    public static class UiKit
    {
        private static UIDocument _document;

        /// <summary>Panel background: dark, translucent.</summary>
        public static readonly Color Panel = new Color(0.08f, 0.07f, 0.06f, 0.85f);

        /// <summary>Frame colour: gold-brown.</summary>
        public static readonly Color Border = new Color(0.72f, 0.53f, 0.26f);

        /// <summary>Accent colour.</summary>
        public static readonly Color Gold = new Color(0.86f, 0.68f, 0.32f);

        private static readonly Color PrimaryText = new Color(0.93f, 0.90f, 0.82f);
        private static readonly Color MutedText = new Color(0.62f, 0.59f, 0.53f);

        /// <summary>The mod that owns the open screen (for giving focus back).</summary>
        public static string Owner { get; set; }

        /// <summary>
        /// Root of the shared panel, made on first use (again after it was destroyed) on a new
        /// PanelSettings; null when it cannot be made.
        /// </summary>
        public static VisualElement Root
        {
            get
            {
                if (_document == null)
                {
                    try
                    {
                        _document = new GameObject("KydlCore UI").AddComponent<UIDocument>();
                        // The shared panel starts above the game's HUD canvas (order 0).
                        _document.panelSettings = new PanelSettings { sortingOrder = 500 };
                    }
                    catch (Exception e)
                    {
                        UiLog.Error("UiKit: shared panel not made (" + e.Message + ")");
                        _document = null;
                        return null;
                    }
                }
                return _document.rootVisualElement;
            }
        }

        /// <summary>Settings of the shared panel; null before it is made.</summary>
        public static PanelSettings Settings => _document != null ? _document.panelSettings : null;

        /// <summary>Sets the text colour of <paramref name="role"/>.</summary>
        public static void Tint(this TextElement text, TextRole role)
        {
            text.style.color = role == TextRole.Muted ? MutedText : PrimaryText;
        }
    }

    /// <summary>KydlCore's UI log; each level goes to its sink (dropped while the sink is null).</summary>
    public static class UiLog
    {
        /// <summary>Receives Verbose lines.</summary>
        public static Action<string> VerboseSink { get; set; }

        /// <summary>Receives Warn lines.</summary>
        public static Action<string> WarnSink { get; set; }

        /// <summary>Receives Error lines.</summary>
        public static Action<string> ErrorSink { get; set; }

        /// <summary>Writes a debug line.</summary>
        public static void Verbose(string message) => VerboseSink?.Invoke(message);

        /// <summary>Writes an error.</summary>
        public static void Error(string message) => ErrorSink?.Invoke(message);
    }
}
