// Stand-in for Unity: Camera (settings stored and read back, Render counted for the host) with its
// enums, and UnityEngine.Rendering's CameraEvent, CommandBuffer, OpaqueSortMode and AmbientMode.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>A camera; Render records what it would have drawn from.</summary>
    public sealed class Camera : Behaviour
    {
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> _buffers =
            new Dictionary<CameraEvent, List<CommandBuffer>>();

        /// <summary>First enabled camera on an active GameObject tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in allCameras)
                {
                    if (camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        /// <summary>Enabled cameras on active GameObjects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                var found = new List<Camera>();
                foreach (var obj in Live)
                {
                    if (obj is Camera { enabled: true } camera && camera.gameObject != null
                        && camera.gameObject.activeInHierarchy)
                    {
                        found.Add(camera);
                    }
                }

                return found.ToArray();
            }
        }

        /// <summary>Number of allCameras.</summary>
        public static int allCamerasCount
        {
            get => allCameras.Length;
        }

        /// <summary>Draw order among cameras.</summary>
        public float depth { get; set; }

        /// <summary>Requested rendering path.</summary>
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        /// <summary>The path used: renderingPath, or Forward (the player setting) for UsePlayerSettings.</summary>
        public RenderingPath actualRenderingPath
        {
            get => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
        }

        /// <summary>High dynamic range allowed.</summary>
        public bool allowHDR { get; set; } = true;

        /// <summary>Multisample anti-aliasing allowed.</summary>
        public bool allowMSAA { get; set; } = true;

        /// <summary>How the background is cleared.</summary>
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        /// <summary>Clear colour.</summary>
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>Bit n set: layer n is drawn.</summary>
        public int cullingMask { get; set; } = -1;

        /// <summary>Near clip distance.</summary>
        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>Far clip distance.</summary>
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Depth textures generated.</summary>
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>Occlusion culling used.</summary>
        public bool useOcclusionCulling { get; set; } = true;

        /// <summary>Layer cull distances measured spherically.</summary>
        public bool layerCullSpherical { get; set; }

        /// <summary>Per-layer cull distances (0 = far plane).</summary>
        public float[] layerCullDistances { get; set; } = new float[32];

        /// <summary>Render target, or null for the screen.</summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>Layers that receive mouse events.</summary>
        public int eventMask { get; } = -1;

        /// <summary>Opaque object sorting.</summary>
        public OpaqueSortMode opaqueSortMode { get; } = OpaqueSortMode.Default;

        /// <summary>Host: number of Render calls.</summary>
        public int renderCount { get; private set; }

        /// <summary>Host: transform position at the last Render.</summary>
        public Vector3 lastRenderPosition { get; private set; }

        /// <summary>Host: transform rotation at the last Render.</summary>
        public Quaternion lastRenderRotation { get; private set; }

        /// <summary>Renders one frame: counted, and the pose recorded.</summary>
        public void Render()
        {
            renderCount++;
            lastRenderPosition = transform.position;
            lastRenderRotation = transform.rotation;
        }

        /// <summary>Adds a command buffer run at the event.</summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!_buffers.TryGetValue(evt, out var list))
            {
                _buffers[evt] = list = new List<CommandBuffer>();
            }

            list.Add(buffer);
        }

        /// <summary>The command buffers added for the event.</summary>
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return _buffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
        }
    }

    /// <summary>Rendering path of a camera.</summary>
    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3
    }

    /// <summary>How a camera clears the background.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>Depth textures a camera generates.</summary>
    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Points in a camera's frame where command buffers run.</summary>
    public enum CameraEvent
    {
        BeforeDepthTexture,
        AfterDepthTexture,
        BeforeDepthNormalsTexture,
        AfterDepthNormalsTexture,
        BeforeGBuffer,
        AfterGBuffer,
        BeforeLighting,
        AfterLighting,
        BeforeFinalPass,
        AfterFinalPass,
        BeforeForwardOpaque,
        AfterForwardOpaque,
        BeforeImageEffectsOpaque,
        AfterImageEffectsOpaque,
        BeforeSkybox,
        AfterSkybox,
        BeforeForwardAlpha,
        AfterForwardAlpha,
        BeforeImageEffects,
        AfterImageEffects,
        AfterEverything,
        BeforeReflections,
        AfterReflections,
        BeforeHaloAndLensFlares,
        AfterHaloAndLensFlares
    }

    /// <summary>A list of rendering commands (only its name here).</summary>
    public class CommandBuffer
    {
        /// <summary>Name shown in diagnostics.</summary>
        public string name { get; set; } = "";
    }

    /// <summary>How a camera sorts opaque objects.</summary>
    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2
    }

    /// <summary>Source of ambient light.</summary>
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }
}
