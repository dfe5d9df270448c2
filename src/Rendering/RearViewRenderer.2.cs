namespace RearViewCamera.Rendering
{
    using System;
    using Fensaro.Common;
    using RearViewCamera.Logic;
    using UnityEngine;

    // Draws the world behind the player onto the render texture. One camera, rendering on demand
    // instead of every frame, with the world camera's look settings copied before each frame.
    internal sealed class RearViewRenderer
    {
        // Depth only: the target is sampled as a colour texture, a stencil is never used.
        private const int DepthBits = 16;

        private const float MinLookSqr = 0.001f;

        private readonly RearColorGrading _grading = new RearColorGrading();
        private readonly AnimalLift _lift = new AnimalLift();
        private Camera _camera;
        private RenderTexture _texture;
        private GameCamera _gameCameraOwner;
        private Camera _gameCamera;
        private string _copiedFrom = "";
        private float _nextRenderTime;
        private bool _warnedNoPlayer;
        private bool _creationFailureLogged;
        private int _renders;
        private int _sameSizeRebuilds;
        private RenderQuality _quality;
        private string _applied = "";

        // How closely the look follows the world's own camera. Changing it releases the camera and
        // the texture, so they are made again with the new quality.
        internal RenderQuality Quality
        {
            get { return _quality; }
            set
            {
                if (value == _quality) { return; }
                ModLog.Warn("Renderer: quality " + _quality + " -> " + value);
                _quality = value;
                Release();
            }
        }

        internal RenderTexture Texture
        {
            get { return _texture; }
        }

        // How far the rear camera was raised to clear an animal; 0 when nothing blocks the view.
        internal float Lift
        {
            get { return _lift.Lift; }
        }

        internal bool IsCreated
        {
            get { return _camera != null && _texture != null; }
        }

        internal int Renders
        {
            get { return _renders; }
        }

        // Creates the camera and the texture, or remakes the texture when the size or format no
        // longer match (screen resize, fullscreen toggle). Returns whether a texture of exactly this
        // size is ready to draw.
        internal bool Ensure(int width, int height)
        {
            // Sizes below 16 px are raised to 16 on both sides, so a minimised or zero-sized
            // window still gets a valid texture (a 0x0 request becomes 16x16).
            width = Mathf.Max(DepthBits, width);
            height = Mathf.Max(DepthBits, height);
            // Reuses what exists only while the format still matches, because the game camera's
            // HDR setting can change the wanted format at the same size.
            if (_camera != null && _texture != null
                && _texture.width == width && _texture.height == height
                && _texture.format == WantedFormat())
            {
                return IsCreated;
            }
            try
            {
                EnsureCamera();
                EnsureTexture(width, height);
                _creationFailureLogged = false;
            }
            catch (UnityException exception)
            {
                // Logged once per failure streak; a successful build clears the flag, so a later
                // failure is reported again.
                if (!_creationFailureLogged)
                {
                    ModLog.Error("Renderer: camera / render texture " + width + "x" + height
                        + " could not be made: " + exception.Message);
                }
                _creationFailureLogged = true;
            }
            // Ready only when a texture of exactly the asked size exists; after a failed rebuild
            // an older texture of another size does not count.
            var ready = _texture != null && _texture.width == width && _texture.height == height;
            if (ready)
            {
                ModLog.Check("Renderer: texture width", _texture.width, width, 0, "px");
            }
            return ready;
        }

        private void EnsureCamera()
        {
            if (_camera != null) { return; }

            var holder = new GameObject("RearViewCamera_Camera")
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            UnityEngine.Object.DontDestroyOnLoad(holder);
            _camera = holder.AddComponent<Camera>();
            // Disabled so the camera never renders on its own each frame; only the explicit Render
            // call draws it.
            _camera.enabled = false;
            _camera.allowHDR = false;
            _camera.allowMSAA = false;
            // The lowest depth, so it would sort before every other camera if it were ever
            // enabled.
            _camera.depth = -100;
            ApplyCameraSettings();
            CameraDiagnostics.WriteOnce(_camera);
            if (_quality == RenderQuality.FollowGame)
            {
                _grading.Attach(_camera, GameCameraNow());
            }
            ModLog.Verbose("Renderer: camera made (near " + _camera.nearClipPlane + " m, far "
                + _camera.farClipPlane + " m, FOV " + _camera.fieldOfView + " deg, culling mask 0x"
                + _camera.cullingMask.ToString("X8") + ")");
        }

        private void EnsureTexture(int width, int height)
        {
            var format = WantedFormat();
            if (_texture != null && _texture.width == width && _texture.height == height && _texture.format == format)
            {
                return;
            }
            var before = _texture != null
                ? _texture.width + "x" + _texture.height + " " + _texture.format
                : "none";
            // A rebuild at the same size means only the format changed; more than one of these
            // while shown is flagged in the log.
            if (_texture != null && _texture.width == width && _texture.height == height)
            {
                _sameSizeRebuilds++;
                ModLog.Check("Renderer: same-size texture rebuilds while shown", _sameSizeRebuilds, 0, 1, "");
            }
            ReleaseTexture();
            _texture = new RenderTexture(width, height, DepthBits, format)
            {
                name = "RearViewCamera_RenderTexture",
                filterMode = FilterMode.Bilinear,
                useMipMap = false,
                autoGenerateMips = false,
                antiAliasing = 1,
            };
            _texture.Create();
            // Point the camera at the new texture before anything renders, because the old one was
            // released just above.
            _camera.targetTexture = _texture;
            // Resetting the due time makes the next RenderIfDue draw at once, so the new texture
            // never shows blank until the next interval.
            _nextRenderTime = 0.0f;
            _renders = 0;
            ModLog.Verbose("Renderer: render texture " + before + " -> " + width + "x" + height + " " + format
                + " (created " + _texture.IsCreated() + ")");
        }

        private RenderTextureFormat WantedFormat()
        {
            // Plain quality always uses ARGB32; half floats are used only when the game camera
            // renders HDR and the platform supports ARGBHalf.
            var gameCamera = _quality == RenderQuality.Plain ? null : GameCameraNow();
            return gameCamera != null && gameCamera.allowHDR && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf)
                ? RenderTextureFormat.ARGBHalf
                : RenderTextureFormat.ARGB32;
        }

        // Looked up lazily and watched for replacement, because GameCamera.instance can change after a
        // scene load while the renderer stays alive.
        private Camera GameCameraNow()
        {
            var instance = GameCamera.instance;
            if (instance != _gameCameraOwner)
            {
                _gameCameraOwner = instance;
                _gameCamera = instance != null ? instance.GetComponent<Camera>() : null;
                // Clearing the copy marker makes the next ApplyCameraSettings log the settings
                // taken from the new camera.
                _copiedFrom = "";
                ModLog.Verbose("Renderer: game camera "
                    + (_gameCamera != null ? "'" + _gameCamera.name + "'" : "not found (GameCamera.instance " + (instance != null) + ")"));
            }
            return _gameCamera;
        }

        private void ApplyCameraSettings()
        {
            // The field of view always comes from the config, even in Plain quality where nothing
            // else is copied.
            _camera.fieldOfView = ModSettings.FieldOfView.Value;
            var gameCamera = _quality == RenderQuality.Plain ? null : GameCameraNow();
            if (gameCamera == null) { return; }

            _camera.renderingPath = gameCamera.renderingPath;
            _camera.allowHDR = gameCamera.allowHDR;
            _camera.allowMSAA = gameCamera.allowMSAA;
            _camera.clearFlags = gameCamera.clearFlags;
            _camera.backgroundColor = gameCamera.backgroundColor;
            _camera.cullingMask = gameCamera.cullingMask;
            _camera.nearClipPlane = gameCamera.nearClipPlane;
            _camera.farClipPlane = gameCamera.farClipPlane;
            _camera.depthTextureMode = gameCamera.depthTextureMode;
            _camera.useOcclusionCulling = gameCamera.useOcclusionCulling;
            _camera.layerCullSpherical = gameCamera.layerCullSpherical;
            // Copied every frame because the game can change these at run time; only the log below
            // is limited to one per game camera.
            _camera.layerCullDistances = gameCamera.layerCullDistances;
            var from = gameCamera.GetInstanceID().ToString();
            // The instance id only gates logging; the settings above are applied on every call.
            if (from == _copiedFrom) { return; }
            _copiedFrom = from;
            ModLog.Verbose("Renderer: settings copied from game camera '" + gameCamera.name + "': path "
                + gameCamera.renderingPath + ", HDR " + gameCamera.allowHDR + ", MSAA " + gameCamera.allowMSAA
                + ", clear " + gameCamera.clearFlags + ", mask 0x" + gameCamera.cullingMask.ToString("X8")
                + ", near/far " + gameCamera.nearClipPlane + "/" + gameCamera.farClipPlane + " m"
                + ", depth texture " + gameCamera.depthTextureMode + ", occlusion "
                + gameCamera.useOcclusionCulling
                + "; FOV " + _camera.fieldOfView + " deg (config)");
            ModLog.Check("Renderer: rear far clip vs game camera", _camera.farClipPlane,
                gameCamera.farClipPlane, 0.01, "m");
            ModLog.Check("Renderer: rear near clip vs game camera", _camera.nearClipPlane,
                gameCamera.nearClipPlane, 0.001, "m");
        }

        // Renders when the configured update rate has come round. Returns whether the texture holds a
        // frame the player can read behind himself.
        internal bool RenderIfDue()
        {
            if (_camera == null || _texture == null) { return _camera != null && _texture != null; }
            // Not yet due: returns false here, so the caller gets no newly rendered frame.
            if (Time.unscaledTime < _nextRenderTime) { return _nextRenderTime <= Time.unscaledTime; }
            // At least 1 fps; with UpdateFps 20 the next render is due 0.05 s later.
            _nextRenderTime = Time.unscaledTime + 1.0f / Mathf.Max(1, ModSettings.UpdateFps.Value);
            return PlaceAndRender();
        }

        private bool PlaceAndRender()
        {
            var player = Player.m_localPlayer;
            if (player == null)
            {
                if (!_warnedNoPlayer) { ModLog.Warn("Renderer: the rear view is shown but there is no local player"); }
                _warnedNoPlayer = true;
                // Always false here.
                return player != null;
            }
            _warnedNoPlayer = false;

            var look = player.GetLookDir();
            // A look direction of near zero length has no usable direction, so the body's facing
            // is used instead before normalising.
            if (look.sqrMagnitude < MinLookSqr) { look = player.transform.forward; }
            look.Normalize();
            var eye = player.GetEyePoint();
            // The camera stands CameraDistance behind the eye along the look and CameraHeight
            // above it, e.g. 2 m back and 0.5 m up from an eye at y 1.8 puts it at y 2.3.
            var position = eye - look * ModSettings.CameraDistance.Value + Vector3.up * ModSettings.CameraHeight.Value;
            // Faces back along -look, the direction opposite to where the player looks.
            var rotation = Quaternion.LookRotation(-look, Vector3.up);
            // An animal between the rear camera and the player blocks the view of the player himself;
            // the lift raises the camera to clear it.
            _lift.Apply(player, eye, look, ref position, ref rotation);
            // Settings are applied after the lift and before the render, so this frame uses the
            // game camera's current clip planes and mask.
            ApplyCameraSettings();
            if (_quality == RenderQuality.FollowGame)
            {
                _grading.Refresh(GameCameraNow());
            }
            var applied = "FOV " + _camera.fieldOfView + " deg, " + ModSettings.CameraDistance.Value + " m behind, "
                + ModSettings.CameraHeight.Value + " m up, " + ModSettings.UpdateFps.Value + " fps";
            if (applied != _applied)
            {
                // The first settings are not logged as a change; only later differences are.
                if (_applied.Length > 0)
                {
                    ModLog.Info("Renderer: now rendering with " + applied + " (was " + _applied + ")");
                }
                _applied = applied;
            }
            _camera.transform.SetPositionAndRotation(position, rotation);
            _camera.Render();
            _renders++;
            if (_renders == 1)
            {
                ModLog.Verbose("Renderer: first frame rendered at " + position.ToString("F2") + ", eye "
                    + eye.ToString("F2") + ", looking " + (-look).ToString("F2") + ", "
                    + ModSettings.CameraDistance.Value + " m behind, " + ModSettings.CameraHeight.Value + " m up");
            }
            return _renders > 0;
        }

        internal bool Release()
        {
            // Nothing to release; returns true.
            if (_camera == null && _texture == null) { return !IsCreated; }
            ReleaseTexture();
            _grading.Detach();
            _lift.Reset();
            if (_camera != null)
            {
                UnityEngine.Object.Destroy(_camera.gameObject);
                _camera = null;
            }
            ModLog.Verbose("Renderer: camera and render texture released after " + _renders + " render(s), "
                + _sameSizeRebuilds + " same-size rebuild(s)");
            // The render count is kept until the next texture is made, where it resets.
            _sameSizeRebuilds = 0;
            return !IsCreated;
        }

        private void ReleaseTexture()
        {
            if (_texture == null) { return; }
            // Detach the target before releasing it, so the camera is never left pointing at a
            // destroyed texture.
            if (_camera != null) { _camera.targetTexture = null; }
            _texture.Release();
            UnityEngine.Object.Destroy(_texture);
            _texture = null;
        }
    }
}
