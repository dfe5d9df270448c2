// The host's world, built on the stand-ins the way the game sets it up, shared by the example and
// the tests: flat ground, the local player, the game camera with colour grading and bloom, the
// minimap, the HUD with two status icons and a hidden loading screen, the message HUD, the game's
// screens and its button table; and the console that runs the plug-in's test hooks.
using System;
using System.Linq;
using System.Reflection;
using KydlCore.Common;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace RearViewCamera.Example
{
    /// <summary>The game world the plug-in runs in.</summary>
    internal class HostWorld
    {
        internal Player Player;
        internal Camera GameCamera;
        internal PostProcessingProfile Profile;
        internal Minimap Minimap;
        internal Hud Hud;
        internal Canvas HudCanvas;
        internal MessageHud Messages;

        /// <summary>Small map image: 256 px square, 20 px from the top-right corner (screen rects
        /// have their origin bottom-left).</summary>
        internal static readonly Rect MapRect = new Rect(1920 - 20 - 256, 1080 - 20 - 256, 256, 256);

        /// <summary>Builds the world on the current engine.</summary>
        internal void Build()
        {
            new GameObject("Ground").AddComponent<ZoneSystem>().m_groundHeight = 0f;
            var ground = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);

            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_name = "Player";

            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            GameCamera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<GameCamera>();
            Profile = new PostProcessingProfile { name = "GameProfile" };
            Profile.colorGrading.enabled = true;
            Profile.bloom.enabled = true;
            cameraObject.AddComponent<PostProcessingBehaviour>().profile = Profile;

            var hudRoot = new GameObject("HudRoot");
            hudRoot.AddComponent<RectTransform>();
            HudCanvas = hudRoot.AddComponent<Canvas>();
            Minimap = new GameObject("Minimap").AddComponent<Minimap>();
            Minimap.m_mode = Minimap.MapMode.Small;
            Minimap.m_mapImageSmall = Ui<RawImage>("MapImageSmall", hudRoot.transform, MapRect);
            Hud = new GameObject("Hud").AddComponent<Hud>();
            Hud.transform.SetParent(hudRoot.transform);
            Hud.m_statusEffectListRoot = Ui<RectTransform>("StatusEffects", hudRoot.transform,
                new Rect(MapRect.x + 100, MapRect.y - 60, 156, 48));
            for (var i = 0; i < 2; i++)
            {
                Ui<RawImage>("Icon" + i, Hud.m_statusEffectListRoot,
                    new Rect(MapRect.x + 100 + i * 56, MapRect.y - 60, 48, 48));
            }
            var loading = new GameObject("Loading");
            loading.transform.SetParent(hudRoot.transform);
            Hud.m_loadingScreen = loading.AddComponent<CanvasGroup>();
            Hud.m_loadingScreen.alpha = 0f;
            Messages = new GameObject("MessageHud").AddComponent<MessageHud>();
            var screens = new GameObject("Screens");
            screens.AddComponent<global::Game>();
            screens.AddComponent<Menu>();
            screens.AddComponent<InventoryGui>();
            screens.AddComponent<Chat>();
            screens.AddComponent<global::Console>();
            ZInput.Initialize();
            ZInput.instance.AddButton("Map", "<Keyboard>/m");
            ZInput.instance.AddButton("Inventory", "<Keyboard>/tab");
        }

        /// <summary>Adds a UI object with a RectTransform at the given screen rectangle.</summary>
        internal static T Ui<T>(string name, Transform parent, Rect rect) where T : Component, new()
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent);
            rt.screenRect = rect;
            return typeof(T) == typeof(RectTransform) ? rt as T : go.AddComponent<T>();
        }

        /// <summary>Runs a console line "hook arg ..." as KydlCore's console does: the plug-in's
        /// [TestHook] method of that name, with the words after it as arguments; its result as text.</summary>
        internal static string RunHook(string line)
        {
            var parts = line.Split(' ');
            var hook = typeof(Plugin).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.NonPublic | BindingFlags.Static))
                .First(m => m.GetCustomAttribute<TestHookAttribute>()?.HookName == parts[0]);
            return Convert.ToString(hook.Invoke(null, parts.Skip(1).ToArray<object>()));
        }
    }
}
