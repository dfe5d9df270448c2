// Stand-in for Unity: scene-wide settings (RenderSettings, QualitySettings), Material, Shader, Light,
// Resources.FindObjectsOfTypeAll and AssetBundle (recognised by its "UnityFS" signature, holds no assets).
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>Fog, skybox, ambient light and sun of the scene (Unity's defaults; settable).</summary>
    public static class RenderSettings
    {
        /// <summary>Fog on.</summary>
        public static bool fog { get; set; }

        /// <summary>Fog falloff.</summary>
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        /// <summary>Exponential fog density.</summary>
        public static float fogDensity { get; set; } = 0.01f;

        /// <summary>Linear fog start.</summary>
        public static float fogStartDistance { get; set; }

        /// <summary>Linear fog end.</summary>
        public static float fogEndDistance { get; set; } = 300f;

        /// <summary>Fog colour.</summary>
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        /// <summary>Skybox material, or null.</summary>
        public static Material skybox { get; set; }

        /// <summary>Ambient light source.</summary>
        public static Rendering.AmbientMode ambientMode { get; set; } = Rendering.AmbientMode.Skybox;

        /// <summary>Flat ambient colour.</summary>
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        /// <summary>The sun light, or null.</summary>
        public static Light sun { get; set; }
    }

    /// <summary>Fog falloff modes.</summary>
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    /// <summary>Colour space of rendering.</summary>
    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    /// <summary>Graphics quality levels and their settings (settable).</summary>
    public static class QualitySettings
    {
        /// <summary>Index into names of the level in use.</summary>
        internal static int Level = 5;

        /// <summary>Names of the quality levels.</summary>
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        /// <summary>LOD distance factor.</summary>
        public static float lodBias { get; set; } = 1f;

        /// <summary>Highest LOD level dropped.</summary>
        public static int maximumLODLevel { get; set; }

        /// <summary>Shadow draw distance in metres.</summary>
        public static float shadowDistance { get; set; } = 150f;

        /// <summary>Per-pixel lights.</summary>
        public static int pixelLightCount { get; set; } = 4;

        /// <summary>MSAA samples (0 = off).</summary>
        public static int antiAliasing { get; set; }

        /// <summary>Colour space used.</summary>
        public static ColorSpace activeColorSpace { get; } = ColorSpace.Linear;

        /// <summary>The level in use.</summary>
        public static int GetQualityLevel()
        {
            return Level;
        }
    }

    /// <summary>A material: a shader and its settings.</summary>
    public class Material : Object
    {
        /// <summary>The shader.</summary>
        public Shader shader { get; set; }
    }

    /// <summary>A shader (name only).</summary>
    public class Shader : Object
    {
        /// <summary>Highest shader LOD used by all shaders.</summary>
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
    }

    /// <summary>A light component (name only).</summary>
    public class Light : Behaviour
    {
    }

    /// <summary>Access to loaded objects.</summary>
    public static class Resources
    {
        /// <summary>Every live object of type T, inactive and disabled ones too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    /// <summary>A bundle of assets; recognised by its signature, it holds no assets here.</summary>
    public class AssetBundle : Object
    {
        /// <summary>A bundle when the data starts with "UnityFS", otherwise null.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var signature = Encoding.ASCII.GetBytes("UnityFS");
            return binary != null && binary.Take(signature.Length).SequenceEqual(signature) ? new AssetBundle() : null;
        }

        /// <summary>LoadFromMemory on the file's bytes; null when the file is missing.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
        }

        /// <summary>Names of the assets (none).</summary>
        public string[] GetAllAssetNames()
        {
            return new string[0];
        }
    }
}
