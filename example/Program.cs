// The host's part: what BepInEx inside the game does. It builds a small world on the stand-ins,
// loads Plugin, steps frames while pressing the rear-view keys, destroys the plug-in and prints what
// the player would see. Every value printed comes from the plug-in's code or the stand-ins' state.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using KydlCore.Ui;
using UnityEngine;
using UnityEngine.UIElements;

namespace RearViewCamera.Example
{
    using Console = System.Console; // the game has a global Console class too

    /// <summary>Runs the plug-in through a few frames of a small world.</summary>
    internal static class Program
    {
        private static int _messagesSeen;

        private static void Main(string[] args)
        {
            // 1. Screen and config folder (the first argument, else a fresh temporary folder).
            Screen.width = 1920;
            Screen.height = 1080;
            Paths.ConfigPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "rvc-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Paths.ConfigPath);
            var cfg = Path.Combine(Paths.ConfigPath, Plugin.ModGuid + ".cfg");
            // A new cfg only switches the debug log on, so the Verbose lines (window, camera,
            // shutdown) show; the plug-in writes every other entry with its defaults.
            if (!File.Exists(cfg)) File.WriteAllText(cfg, "[DebugLog]\nEnable = true\n");
            Console.WriteLine("Config: " + cfg);
            // The log: the stand-in ManualLogSource writes each line to the console as it comes.

            // 2. The world: the player on flat ground, the game camera, the minimap, the HUD, the
            // game's screens and buttons (HostWorld), and KydlCore's shared UI panel.
            new HostWorld().Build();
            ZInput.instance.AddButton("Jump", "<Keyboard>/space");
            var panel = UiKit.Root;

            // 3. Load the plug-in the way BepInEx does.
            var host = new GameObject("BepInEx_Manager");
            var plugin = host.AddComponent<Plugin>();
            Step("loaded", panel, 1);

            // 4. The keys, as the player presses them.
            Input.Press(KeyCode.N);
            Step("N pressed", panel, 1);
            Input.Release(KeyCode.N);
            Step("N released", panel, 10);
            Input.Press(KeyCode.J);
            Step("J held", panel, 10);
            Input.Release(KeyCode.J);
            Step("J released", panel, 10);
            Input.Press(KeyCode.N);
            Step("N pressed again", panel, 1);
            Input.Release(KeyCode.N);
            Step("N released", panel, 1);

            // Unload: the host destroys the plug-in.
            UnityEngine.Object.Destroy(plugin);
            Console.WriteLine("--- plug-in destroyed; rear cameras left: "
                + Resources.FindObjectsOfTypeAll<Camera>().Count(c => c.name == "RearViewCamera_Camera"));
        }

        /// <summary>Steps frames of 1/60 s, then prints one line of what the player would see.</summary>
        private static void Step(string what, VisualElement panel, int frames)
        {
            for (var i = 0; i < frames; i++) Engine.Step();
            Console.WriteLine("--- " + what + " (" + frames + " frame(s)): " + Seen(panel));
        }

        /// <summary>The shown mode, the window, its texture, the rear camera and new messages.</summary>
        private static string Seen(VisualElement panel)
        {
            var line = "shown " + HostWorld.RunHook("RearViewCamera.shown");
            var frame = Find(panel, "RearViewCamera_Hud");
            if (frame == null || frame.style.display == DisplayStyle.None)
            {
                line += ", no window";
            }
            else
            {
                var s = frame.style;
                line += ", window left " + Px(s.left) + " top " + Px(s.top) + " width " + Px(s.width) + " height " + Px(s.height)
                    + (s.width.keyword == StyleKeyword.Auto ? " right " + Px(s.right) + " bottom " + Px(s.bottom) : "");
                var texture = Find(frame, "RearViewCamera_Image")?.style.backgroundImage.value.renderTexture;
                line += texture != null ? ", texture " + texture.width + "x" + texture.height : ", no texture";
            }
            var camera = Resources.FindObjectsOfTypeAll<Camera>().FirstOrDefault(c => c.name == "RearViewCamera_Camera");
            line += camera != null ? ", rear camera at " + camera.lastRenderPosition + " (" + camera.renderCount + " renders)" : ", no rear camera";
            var shown = MessageHud.instance.m_shown;
            var fresh = shown.Skip(_messagesSeen).Select(m => m.type + " \"" + m.text + "\"").ToArray();
            _messagesSeen = shown.Count;
            return line + (fresh.Length > 0 ? ", message " + string.Join("; ", fresh) : ", no message");
        }

        /// <summary>The first element under root with the given name, or null.</summary>
        private static VisualElement Find(VisualElement root, string name)
        {
            foreach (var child in root.Children())
            {
                var found = child.name == name ? child : Find(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>A style length as "123" (pixels) or its keyword.</summary>
        private static string Px(StyleLength length)
        {
            return length.keyword == StyleKeyword.Undefined ? length.value.value.ToString("F0") : length.keyword.ToString().ToLowerInvariant();
        }
    }
}
