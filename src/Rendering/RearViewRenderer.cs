/*
 * Keeps one hidden, disabled camera and one render texture for the rear view, creating them on
 * demand through Ensure and tearing them down through Release or a quality change. RenderIfDue
 * limits rendering to the configured rate, and PlaceAndRender then puts the camera behind and
 * above the local player's eye, facing backward. It lets the lift and the terrain check move the
 * camera out of cover, copies the live game camera's settings and renders one frame into the
 * texture. The cached game camera, the copy marker and the render counters are shared by these
 * paths, so Ensure must succeed before anything renders.
 */
using KydlCore.Common;

namespace RearViewCamera.Rendering
{
    internal sealed class RearViewRenderer
    {
        private readonly RearColorGrading _grading = new();
        private readonly AnimalLift _lift = new();
        /// <summary>
        /// Plain skips the game camera entirely, so no settings are copied and the texture is
        /// always ARGB32; Full also attaches and refreshes the colour grading.
        /// </summary>
        private RenderQuality _quality;

        private const int DepthBits = 16;
        /// <summary>
        /// Squared length below which the player's look direction counts as zero, a length of about
        /// 0.032.
        /// </summary>
        private const float MinLookSqr = 0.001f;

        private UnityEngine.Camera _camera;
        private UnityEngine.RenderTexture _texture;
        private GameCamera _gameCameraOwner;
        private UnityEngine.Camera _gameCamera;
        /// <summary>
        /// Unscaled time before which RenderIfDue skips; zero makes the next call render.
        /// </summary>
        private float _nextRenderTime;
        /// <summary>
        /// These two flags keep the missing-player warning and the creation error to one log line
        /// each until the condition clears.
        /// </summary>
        private bool _warnedNoPlayer;
        private bool _creationFailureLogged;
        private int _renders;
        private int _sameSizeRebuilds;

        /// <summary>
        /// Instance id of the game camera whose settings were last logged; it is cleared when the
        /// game camera changes, so the next copy is logged again.
        /// </summary>
        private string _copiedFrom = "";
        /// <summary>
        /// Last logged summary of FOV, distance, height and rate, so a line is logged only when it
        /// changes.
        /// </summary>
        private string _applied = "";

        internal RenderQuality Quality
        {
            get => _quality;
            set
            {
                if (value == _quality) return;
                ModLog.Warn("Renderer: quality " + _quality + " -> " + value);
                _quality = value;
                // Any change drops the camera and texture, so the next Ensure rebuilds them with
                // the new format and grading.
                Release();
            }
        }

        internal UnityEngine.RenderTexture Texture
        {
            get => _texture;
        }

        internal float Lift {  get => _lift.Lift; }
        internal bool IsCreated
        {
            get => _camera != null && _texture != null;
        }

        internal int Renders
        {
            get => _renders;
        }

        /// <summary>
        /// Clamps each side to at least 16 pixels and reuses everything when size and wanted format
        /// already match; otherwise it builds what is missing. A Unity failure is logged once until
        /// a build succeeds, and the result is read from the texture actually present.
        /// </summary>
        internal bool Ensure(int width, int height)
        {
            width = UnityEngine.Mathf.Max(DepthBits, width);
            height = UnityEngine.Mathf.Max(DepthBits, height);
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
            catch (UnityEngine.UnityException exception)
            {
                if (!_creationFailureLogged)
                {
                    ModLog.Error("Renderer: camera / render texture " + width + "x" + height
                                 + " could not be made: " + exception.Message);
                }
                _creationFailureLogged = true;
            }

            // If the build threw, the old texture is either gone or still at the old size, so this
            // reports false.
            bool created = _texture != null && _texture.width == width
                                            && _texture.height == height;
            if (created)
            {
                ModLog.Check("Renderer: texture width", _texture.width, width, 0, "px");
            }
            return created;
        }

        private void EnsureCamera()
        {
            if (_camera != null)
            {
                return;
            }

            // Hidden, not saved and kept across scene loads, so only Release ends its life by
            // destroying it.
            var holder = new UnityEngine.GameObject("RearViewCamera_Camera");
            holder.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(holder);

            _camera = holder.AddComponent<UnityEngine.Camera>();
            // Disabled so Unity never renders it on its own; frames come only from the explicit
            // Render call in PlaceAndRender.
            _camera.enabled = false;
            _camera.allowHDR = false;
            _camera.allowMSAA = false;
            _camera.depth = -100f;

            ApplyCameraSettings();
            CameraDiagnostics.WriteOnce(_camera);
            // Grading is attached only when the camera is built, which is fine because a quality
            // change releases the camera and forces a rebuild.
            if (_quality == RenderQuality.Full)
            {
                _grading.Attach(_camera, GameCameraNow());
            }

            ModLog.Verbose("Renderer: camera made (near " + _camera.nearClipPlane
                           + " m, far " + _camera.farClipPlane + " m, FOV " + _camera.fieldOfView
                           + " deg, culling mask 0x" + _camera.cullingMask.ToString("X8") + ")");
        }

        private void EnsureTexture(int width, int height)
        {
            UnityEngine.RenderTextureFormat format = WantedFormat();

            if (_texture != null && _texture.width == width && _texture.height == height
                && _texture.format == format)
            {
                return;
            }

            string previous = _texture != null
                ? _texture.width + "x" + _texture.height + " " + _texture.format : "none";

            // Same size but a different format, as when the game camera's HDR flag flips; these
            // rebuilds are counted for diagnostics.
            if (_texture != null && _texture.width == width && _texture.height == height)
            {
                _sameSizeRebuilds++;
                ModLog.Check("Renderer: same-size texture rebuilds while shown",
                             _sameSizeRebuilds, 0, 1, "");
            }

            // The old texture is unbound and destroyed before the new one exists, so a throw below
            // leaves no texture at all.
            ReleaseTexture();

                _texture = new UnityEngine.RenderTexture(width, height, DepthBits, format)
                {
                name = "RearViewCamera_RenderTexture",
                filterMode = UnityEngine.FilterMode.Bilinear,
                useMipMap = false,
                autoGenerateMips = false,
                antiAliasing = 1,
            };
            _texture.Create();

            _camera.targetTexture = _texture;
            // Resetting the timer renders the new texture on the next due check, and zeroing the
            // count lets the first-frame log fire again.
            _nextRenderTime = 0f;
            _renders = 0;
            ModLog.Verbose("Renderer: render texture " + previous + " -> " + width + "x" + height
                           + " " + format + " (created " + _texture.IsCreated() + ")");
        }

        private UnityEngine.RenderTextureFormat WantedFormat()
        {
            // ARGBHalf only when not Plain, the game camera renders HDR and the device supports
            // the format; otherwise ARGB32.
            UnityEngine.Camera game = _quality == RenderQuality.Plain ? null : GameCameraNow();
            return game != null && game.allowHDR
                   && UnityEngine.SystemInfo.SupportsRenderTextureFormat(
                       UnityEngine.RenderTextureFormat.ARGBHalf)
                ? UnityEngine.RenderTextureFormat.ARGBHalf
                : UnityEngine.RenderTextureFormat.ARGB32;
        }

        private UnityEngine.Camera GameCameraNow()
        {
            GameCamera gameCamera = GameCamera.instance;
            // The Camera component is looked up again only when GameCamera.instance changes, so
            // most calls are a single reference comparison.
            if (gameCamera != _gameCameraOwner)
            {
                _gameCameraOwner = gameCamera;
                _gameCamera = gameCamera != null ? gameCamera.GetComponent<UnityEngine.Camera>() : null;
                _copiedFrom = "";
                ModLog.Verbose("Renderer: game camera "
                               + (_gameCamera != null ? "'" + _gameCamera.name + "'" : "not found (GameCamera.instance "
                                                  + (gameCamera != null) + ")"));
            }
            return _gameCamera;
        }

        /// <summary>
        /// Runs at creation and before every render, so changes on the game camera carry over on
        /// the next frame; FOV always comes from configuration, even in Plain mode, where nothing
        /// else is copied.
        /// </summary>
        private void ApplyCameraSettings()
        {
            _camera.fieldOfView = ModSettings.FieldOfView.Value;
            UnityEngine.Camera game = _quality == RenderQuality.Plain ? null : GameCameraNow();
            if (game == null)
            {
                return;
            }

            _camera.renderingPath = game.renderingPath;
            _camera.allowHDR = game.allowHDR;
            _camera.allowMSAA = game.allowMSAA;
            _camera.clearFlags = game.clearFlags;
            _camera.backgroundColor = game.backgroundColor;
            _camera.cullingMask = game.cullingMask;
            _camera.nearClipPlane = game.nearClipPlane;
            _camera.farClipPlane = game.farClipPlane;
            _camera.depthTextureMode = game.depthTextureMode;
            _camera.useOcclusionCulling = game.useOcclusionCulling;
            _camera.layerCullSpherical = game.layerCullSpherical;
            _camera.layerCullDistances = game.layerCullDistances;

            // The copy above happens on every call; only the log and the checks are limited to a
            // new source camera.
            string from = game.GetInstanceID().ToString();
            if (from == _copiedFrom)
            {
                return;
            }
            _copiedFrom = from;
            ModLog.Verbose("Renderer: settings copied from game camera '" + game.name + "': path "
                           + game.renderingPath + ", HDR " + game.allowHDR + ", MSAA " + game.allowMSAA
                           + ", clear " + game.clearFlags + ", mask 0x" + game.cullingMask.ToString("X8")
                           + ", near/far " + game.nearClipPlane + "/" + game.farClipPlane
                           + " m, depth texture " + game.depthTextureMode + ", occlusion "
                           + game.useOcclusionCulling + "; FOV " + _camera.fieldOfView + " deg (config)");
            ModLog.Check("Renderer: rear far clip vs game camera", _camera.farClipPlane,
                         game.farClipPlane, 0.01, "m");
            ModLog.Check("Renderer: rear near clip vs game camera", _camera.nearClipPlane,
                         game.nearClipPlane, 0.001, "m");

        }

        /// <summary>
        /// Returns true only when a frame was rendered in this call, and false when nothing is
        /// created, the frame is not yet due or there is no player. Example: UpdateFps 10 at time
        /// 5.00 sets the next time to 5.10, and values below 1 count as 1 fps.
        /// </summary>
        internal bool RenderIfDue()
        {
            if (_camera == null || _texture == null)
            {
                return _camera != null && _texture != null;
            }

            if (UnityEngine.Time.unscaledTime < _nextRenderTime)
            {
                return _nextRenderTime <= UnityEngine.Time.unscaledTime;
            }
            _nextRenderTime = UnityEngine.Time.unscaledTime
                              + 1f / UnityEngine.Mathf.Max(1, ModSettings.UpdateFps.Value);

            return PlaceAndRender();
        }

        private bool PlaceAndRender()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                if (!_warnedNoPlayer)
                {
                    ModLog.Warn("Renderer: the rear view is shown but there is no local player (camera="
                                + (_camera != null) + ")");
                }
                _warnedNoPlayer = true;
                return player != null;
            }
            _warnedNoPlayer = false;

            // A near-zero look vector falls back to the body's forward direction, so normalising
            // never divides by almost nothing.
            UnityEngine.Vector3 look = player.GetLookDir();
            if (look.sqrMagnitude < MinLookSqr)
            {
                look = player.transform.forward;
            }
            look.Normalize();

            UnityEngine.Vector3 eye = player.GetEyePoint();
            // Example: eye (0,2,0), look (0,0,1), distance 3 and height 1 give (0,3,-3), with the
            // camera facing (0,0,-1), back along the player's view.
            UnityEngine.Vector3 wanted = eye
                                         - look * ModSettings.CameraDistance.Value
                                         + UnityEngine.Vector3.up * ModSettings.CameraHeight.Value;
            UnityEngine.Quaternion rotation = UnityEngine.Quaternion.LookRotation(
                -look, UnityEngine.Vector3.up);

            // The lift may first raise the camera and tilt its rotation; the terrain check then
            // runs on the lifted spot, so the final position stays out of walls and above the
            // ground.
            _lift.Apply(player, eye, look, ref wanted, ref rotation);
            wanted = OutOfTerrain(eye, wanted);

            ApplyCameraSettings();

            if (_quality == RenderQuality.Full)
            {
                _grading.Refresh(GameCameraNow());
            }

            string applied = "FOV " + _camera.fieldOfView + " deg, "
                             + ModSettings.CameraDistance.Value + " m behind, "
                             + ModSettings.CameraHeight.Value + " m up, "
                             + ModSettings.UpdateFps.Value + " fps";
            // The first summary is stored silently; later changes are logged together with the old
            // value.
            if (applied != _applied)
            {
                if (_applied.Length > 0)
                {
                    ModLog.Info("Renderer: now rendering with " + applied + " (was " + _applied + ")");
                }
                _applied = applied;
            }

            _camera.transform.SetPositionAndRotation(wanted, rotation);
            _camera.Render();
            _renders++;

            if (_renders == 1)
            {
                ModLog.Verbose("Renderer: first frame rendered at " + wanted.ToString("F2")
                               + ", eye " + eye.ToString("F2") + ", looking " + (-look).ToString("F2")
                               + ", " + ModSettings.CameraDistance.Value + " m behind, "
                               + ModSettings.CameraHeight.Value + " m up");
            }
            return _renders > 0;
        }

        private static int _solidMask;
        private const float GroundClearance = 0.5f;
        private const float WallClearance = 0.3f;

        /// <summary>
        /// Traces from the eye to the wanted spot against the solid layers and, on a hit, pulls the
        /// spot back to 0.3 m short of it, never past the eye. It then lifts the spot to 0.5 m
        /// above ground height when a zone system exists. Example: a spot 4 m away with a hit at
        /// 2.5 m ends 2.2 m from the eye, while a hit at 0.2 m puts it on the eye.
        /// </summary>
        internal static UnityEngine.Vector3 OutOfTerrain(UnityEngine.Vector3 eye, UnityEngine.Vector3 wanted)
        {
            // The mask is looked up on first use and cached statically, shared by every caller.
            if (_solidMask == 0)
            {
                _solidMask = UnityEngine.LayerMask.GetMask("terrain", "static_solid", "Default", "piece");
            }

            // Trigger volumes have no body; the trace ignores them so it only stops at solid cover.
            UnityEngine.Vector3 path = wanted - eye;
            float distance = path.magnitude;
            // Spots within 0.01 m of the eye skip the trace, which avoids dividing by a near-zero
            // length.
            if (distance > 0.01f && UnityEngine.Physics.Raycast(
                    eye, path / distance, out UnityEngine.RaycastHit hit, distance,
                    _solidMask, UnityEngine.QueryTriggerInteraction.Ignore))
            {
                wanted = eye + path / distance * UnityEngine.Mathf.Max(0f, hit.distance - WallClearance);
            }

            ZoneSystem zones = ZoneSystem.instance;
            if (zones != null)
            {
                float floor = zones.GetGroundHeight(wanted) + GroundClearance;
                if (wanted.y < floor)
                {
                    wanted.y = floor;
                }
            }
            return wanted;
        }

        /// <summary>
        /// Always returns true when it finishes. The texture goes first so it is unbound from the
        /// camera, and the grading and lift state are cleared so a later Ensure starts fresh.
        /// </summary>
        internal bool Release()
        {
            if (_camera == null && _texture == null)
            {
                return !IsCreated;
            }

            ReleaseTexture();
            _grading.Detach();
            _lift.Reset();
            if (_camera != null)
            {
                UnityEngine.Object.Destroy(_camera.gameObject);
                _camera = null;
            }
            ModLog.Verbose("Renderer: camera and render texture released after " + _renders
                           + " render(s), " + _sameSizeRebuilds + " same-size rebuild(s)");
            _sameSizeRebuilds = 0;
            return !IsCreated;
        }

        private void ReleaseTexture()
        {
            if (_texture == null) {
                return;
            }
            // Unbinding first means the camera never holds a destroyed target.
            if (_camera != null)
            {
                _camera.targetTexture = null;
            }
            _texture.Release();
            UnityEngine.Object.Destroy(_texture);
            _texture = null;
        }
    }
}
