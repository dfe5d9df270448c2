// Host part of the Unity stand-in: drives frames (Time, Update/LateUpdate by name) and resets the world.
using System.Linq;

namespace UnityEngine
{
    /// <summary>Host: the player loop.</summary>
    public static class Engine
    {
        /// <summary>Advances Time, calls Update then LateUpdate on live enabled MonoBehaviours of active GameObjects, then ends the frame.</summary>
        public static void Step(float seconds = 1f / 60f)
        {
            Time.unscaledTime += seconds;
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToArray();
            foreach (var method in new[] { "Update", "LateUpdate" })
            {
                foreach (var behaviour in behaviours)
                {
                    if (behaviour != null && behaviour.enabled && behaviour.gameObject != null
                        && behaviour.gameObject.activeInHierarchy)
                    {
                        Object.SendMessage(behaviour, method);
                    }
                }
            }

            Time.frameCount++;
        }

        /// <summary>Destroys every live object and resets Time, Input and Screen.</summary>
        public static void Reset()
        {
            foreach (var obj in Object.Live.ToArray())
            {
                Object.Destroy(obj);
            }

            Object.Live.Clear();
            Time.unscaledTime = 0f;
            Time.frameCount = 0;
            Input.Held.Clear();
            Screen.width = 1920;
            Screen.height = 1080;
        }
    }
}
