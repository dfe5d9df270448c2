// Stand-in for Unity: Texture, Texture2D, RenderTexture (with an "is created" flag, no pixels),
// RenderTextureFormat, FilterMode, SystemInfo and Sprite.
namespace UnityEngine
{
    /// <summary>Base of textures: size and filtering.</summary>
    public class Texture : Object
    {
        /// <summary>Width in pixels.</summary>
        public int width { get; private protected set; }

        /// <summary>Height in pixels.</summary>
        public int height { get; private protected set; }

        /// <summary>Sampling filter.</summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture with pixels in memory.</summary>
    public class Texture2D : Texture
    {
    }

    /// <summary>A texture a camera renders into.</summary>
    public class RenderTexture : Texture
    {
        private bool _created;

        /// <summary>Describes the texture; Create makes it.</summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        /// <summary>Pixel format.</summary>
        public RenderTextureFormat format { get; }

        /// <summary>Mip maps used.</summary>
        public bool useMipMap { get; set; }

        /// <summary>Mip maps generated automatically.</summary>
        public bool autoGenerateMips { get; set; } = true;

        /// <summary>Samples per pixel.</summary>
        public int antiAliasing { get; set; } = 1;

        /// <summary>Makes the texture on the device.</summary>
        public bool Create()
        {
            _created = true;
            return true;
        }

        /// <summary>Whether the texture exists on the device.</summary>
        public bool IsCreated()
        {
            return _created;
        }

        /// <summary>Frees the device texture.</summary>
        public void Release()
        {
            _created = false;
        }

        /// <summary>Destroying a render texture releases it.</summary>
        internal override void DestroyNow()
        {
            Release();
            base.DestroyNow();
        }
    }

    /// <summary>Render texture pixel formats (Unity's values).</summary>
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2
    }

    /// <summary>Texture sampling filter.</summary>
    public enum FilterMode
    {
        Bilinear = 1
    }

    /// <summary>What the device supports.</summary>
    public static class SystemInfo
    {
        /// <summary>True for the colour formats ARGB32 and ARGBHalf.</summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return format == RenderTextureFormat.ARGB32 || format == RenderTextureFormat.ARGBHalf;
        }
    }

    /// <summary>A 2D image asset (no members used).</summary>
    public class Sprite : Object
    {
    }
}
