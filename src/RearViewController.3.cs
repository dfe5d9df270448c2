using System;
using Fensaro.Common;
using Fensaro.Ui;
using RearViewCamera.Logic;
using RearViewCamera.Rendering;
using RearViewCamera.Ui;
using RearViewInput = RearViewCamera.Game;
using UnityEngine;
using UnityEngine.UIElements;

namespace RearViewCamera
{
    /// <summary>Gates, asks the renderer for a frame and presents, a step at a time so a failure at any point leaves a safe state instead of an exception out of the game loop.</summary>
    internal static class RearViewController
    {
        /// <summary>
        /// The logic logs through ModLog.Verbose, so its decisions appear in the same log as the
        /// controller's transitions.
        /// </summary>
        private static readonly RearViewKeyLogic Logic = new RearViewKeyLogic(message => ModLog.Verbose(message));
        private static readonly RearViewRenderer Renderer = new RearViewRenderer();
        private static readonly RearViewInput.RearViewInputBlocker Blocker = new RearViewInput.RearViewInputBlocker();
        private static readonly RearViewInput.HudProbe Probe = new RearViewInput.HudProbe();
        private static readonly RearViewInput.KeyBindings Keys = new RearViewInput.KeyBindings();

        /// <summary>The canvas sorting order the rear view panels are given, above the game's HUD layers so the view and its notice always draw over it.</summary>
        private const int PanelOrderAboveHud = 500;

        /// <summary>The sorting order last written to the shared panel.</summary>
        private static int _panelOrder = 500;

        /// <summary>Latches after one warning that <c>StatusEffects = Behind</c> cannot be honoured, so a changed canvas order does not re-warn every layout.</summary>
        private static bool _behindWarned;
        /// <summary>
        /// Unscaled time before which the periodic state line is not written again; zero writes it
        /// on the first rendered frame.
        /// </summary>
        private static float _nextDiagnostic;
        /// <summary>
        /// Cached with the minimap instance it came from, and cleared when Minimap.instance
        /// changes, so a rebuilt HUD is looked up afresh.
        /// </summary>
        private static RectTransform _mapRect;
        private static Canvas _mapCanvas;
        /// <summary>
        /// Reused buffer for GetWorldCorners, so measuring the minimap allocates nothing per frame.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];

        /// <summary>Set once errors have occurred at every quality level: the rear view is switched off for the rest of the session.</summary>
        private static bool _disabledForSession;

        /// <summary>Last pause state, to log the transition rather than every frame.</summary>
        private static bool _wasPaused;

        /// <summary><c>Debug.FakeError = 1</c> throws every frame, which would drown the log and the chat in the same message.</summary>
        private static float _nextFakeError;

        /// <summary>The note shown when a rear view key does nothing, and when it is hidden again.</summary>
        private static RearViewNoticeView _notice;
        /// <summary>
        /// Unscaled time at which the notice is hidden; zero means no hide is pending.
        /// </summary>
        private static float _noticeUntil;

        /// <summary>The reason the view is switched off at the moment, logged only when it changes.</summary>
        private static string _lastOffReason = "";

        /// <summary>The blocker's answer at the last frame, logged only when it changes.</summary>
        private static RearViewInput.BlockReason _lastBlock = RearViewInput.BlockReason.None;

        /// <summary>The screen or menu covering the rear view at the last frame, logged only when it changes.</summary>
        private static string _lastScreen = "";
        internal static RearViewInput.KeyBindings KeyUse => Keys;
        private const float FakeErrorSeconds = 2f;

        /// <summary>What is on screen: the small window, the full-screen view, or nothing.</summary>
        private static RearViewMode _shown = RearViewMode.Off;

        internal static RearViewMode Shown { get { return _shown; } }

        /// <summary>Where the small window was last placed.</summary>
        private static HudRect _lastRect;
        internal static HudRect LastRect { get { return _lastRect; } }

        /// <summary>
        /// The minimap instance the cached rect and canvas belong to.
        /// </summary>
        private static Minimap _map;

        /// <summary>The view element, rebuilt whenever it is no longer on a panel.</summary>
        private static RearViewHudView _hud;

        /// <summary>
        /// Runs once per frame. Any exception is caught and turned into a quality step down, so the
        /// game loop never sees it. The notice runs even after the session is switched off, so keys
        /// still explain why nothing happens.
        /// </summary>
        internal static RearViewMode Tick()
        {
            try
            {
                TickNotice();
                if (_disabledForSession) return _shown;
                return TickInner();
            }
            catch (Exception exception)
            {
                StepDown("Update", exception);
                return _shown;
            }
        }

        /// <summary>
        /// Note for <c>rearviewcamera_notice</c> when a key bound to
        /// <see cref="ModSettings.SmallCameraKey"/> or
        /// <see cref="ModSettings.FullScreenKey"/> is pressed while
        /// the rear view is switched off entirely, by the setting or by the
        /// stepping down - otherwise a dead key looks like a broken mod.
        /// Checked before <c>Logic.Step</c> can latch anything.
        /// </summary>
        private static void TickNotice()
        {
            // Unscaled time keeps the timer running while the game is paused or slowed.
            if (_notice != null && _noticeUntil > 0f && UnityEngine.Time.unscaledTime >= _noticeUntil)
            {
                _notice.Hide();
                _noticeUntil = 0f;
            }

            // With the setting off or no player, the notice stays silent, because Keys.NoticeFor
            // is never asked.
            if (Player.m_localPlayer == null || !ModSettings.On) return;

            KeyCode smallKey = ModSettings.SmallCameraKey.Value;
            KeyCode fullKey = ModSettings.FullScreenKey.Value;
            // The small key wins when both are pressed in the same frame, so only one notice is
            // shown.
            KeyCode pressed = KeyPressed(smallKey) ? smallKey : KeyPressed(fullKey) ? fullKey : KeyCode.None;
            if (pressed == KeyCode.None) return;

            string message = _disabledForSession ? Fensaro.Common.Loc.T("rearviewcamera_notice_session_off")
                : Keys.NoticeFor(pressed);
            // A null message means the key does something at the moment, so no notice is shown.
            if (message == null) return;

            // The element is rebuilt when it has dropped off its panel, for example after the
            // shared root is replaced. A missing root skips the notice for this frame without
            // failing.
            if (_notice == null || _notice.Element.panel == null)
            {
                VisualElement root = UiKit.Root;
                if (root == null) return;
                _notice = RearViewNoticeView.Build();
                root.Add(_notice.Element);
            }

            _notice.Show(message);
            _noticeUntil = UnityEngine.Time.unscaledTime + ModSettings.NoticeSeconds.Value;
            ModLog.Info("Controller: " + pressed + " pressed but does nothing - note shown for " + ModSettings.NoticeSeconds.Value + " s: " + message);
        }

        /// <summary>Does the rest in <see cref="Tick"/>'s exception boundary.</summary>
        private static RearViewMode TickInner()
        {
            // Throws only while something is shown, and at most once every FakeErrorSeconds. With
            // two levels to step through, the third throw switches the view off for the session.
            if (ModSettings.FakeError.Value == 1
                && _shown != RearViewMode.Off
                && UnityEngine.Time.unscaledTime >= _nextFakeError)
            {
                _nextFakeError = UnityEngine.Time.unscaledTime + FakeErrorSeconds;
                throw new InvalidOperationException("FakeError test (FensaroTools: RearViewCamera Debug.FakeError = 1) at quality " + Renderer.Quality);
            }

            // Blocker, screen and key state are read only when the view may show. While off,
            // Show(Off) still runs every frame and keeps the texture released.
            string offReason = OffReason();
            var mode = RearViewMode.Off;
            if (offReason == null)
            {
                RearViewInput.BlockReason blocker = Blocker.Current();
                if (blocker != _lastBlock)
                {
                    ModLog.Verbose("Controller: key block " + _lastBlock + " -> " + blocker);
                    _lastBlock = blocker;
                }

                Keys.CheckIfNeeded();

                bool mapOpen = RearViewInput.ScreenState.MapOpen();
                string hiding = RearViewInput.ScreenState.HidingScreen(Player.m_localPlayer);
                // An empty string means no covering screen, so the change check below logs both
                // entering and leaving.
                string screen = hiding ?? (mapOpen ? "large map" : "");
                if (screen != _lastScreen)
                {
                    ModLog.Verbose("Controller: screen '" + _lastScreen + "' -> '" + screen + "'"
                        + (hiding != null ? " (rear view hidden, state kept)" : mapOpen ? " (map: may only hide)" : ""));
                    _lastScreen = screen;
                }

                var keys = new RearViewKeys
                {
                    MapOpen = mapOpen,
                    ScreenHidden = hiding != null,
                    SmallHeld = KeyHeld(Keys.SmallKey),
                    SmallPressed = KeyPressed(Keys.SmallKey),
                    FullHeld = KeyHeld(Keys.FullKey),
                    Blocked = blocker != RearViewInput.BlockReason.None,
                    UiOpeningKey = RearViewInput.RearViewInputBlocker.UiOpeningKeyPressed()
                };
                // Logic.Step owns toggles and latches; the controller only maps its result to what
                // is drawn.
                mode = Logic.Step(keys, ModSettings.SmallCameraKeyMode.Value);
                // Cleared so that the same off reason is logged again after the view has come
                // back.
                _lastOffReason = "";
            }
            else if (offReason != _lastOffReason)
            {
                ModLog.Verbose("Controller: rear view off - " + offReason);
                _lastOffReason = offReason;
            }
            Show(mode);
            return _shown;
        }

        /// <summary>
        /// Logs the error, hides the view and drops one render quality level. After the
        /// lowest level the rear view is switched off for the session, which stops the
        /// same failure being retried, and reported, forever.
        /// </summary>
        private static void StepDown(string where, Exception e)
        {
            // Once switched off, the quality is not stepped further and no more chat messages are
            // sent.
            if (_disabledForSession)
            {
                // The view is already off; later errors are only logged.
                ModLog.Error("Controller: error in " + where + " after the rear view was switched off: " + e.Message);
                return;
            }
            ModLog.Error("Controller: error in " + where + " at quality " + Renderer.Quality + ": " + e);

            string message;
            // Hiding is attempted first so a half-drawn view does not stay on screen. Its own
            // failure is logged but does not stop the step down.
            try { Show(RearViewMode.Off); }
            catch (Exception releaseError) { ModLog.Error("Controller: hiding after the error failed too: " + releaseError.Message); }

            // Order of steps: Full, then NoGrading, then Plain, then off for the session. Each
            // error moves exactly one step.
            if (Renderer.Quality == RenderQuality.Full)
            {
                Renderer.Quality = RenderQuality.NoGrading;
                message = Fensaro.Common.Loc.T("rearviewcamera_msg_stepdown", "no colour grading");
            }
            else if (Renderer.Quality == RenderQuality.NoGrading)
            {
                Renderer.Quality = RenderQuality.Plain;
                message = Fensaro.Common.Loc.T("rearviewcamera_msg_stepdown", "a plain camera");
            }
            else
            {
                _disabledForSession = true;
                message = Fensaro.Common.Loc.T("rearviewcamera_msg_off");
                ModLog.Error("Controller: rear view switched off for this session (errors at every quality level)");
            }

            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, message, 0, null, false, true);
        }

        /// <summary>Renders the view when due, inside the same error boundary as <see cref="Tick"/>.</summary>
        internal static bool LateTick()
        {
            // Returns false once switched off, so the caller knows nothing was rendered.
            if (_disabledForSession) return !_disabledForSession;
            try { return LateTickInner(); }
            catch (Exception exception) { StepDown("LateUpdate", exception); return _disabledForSession; }
        }

        /// <summary>Returns false when nothing is shown or the game is paused, otherwise the renderer's result.</summary>
        private static bool LateTickInner()
        {
            // Returns false: nothing is shown, so nothing is rendered.
            if (_shown == RearViewMode.Off) return _shown != RearViewMode.Off;

            bool paused = RearViewInput.ScreenState.Paused();
            if (paused != _wasPaused)
            {
                ModLog.Verbose("Controller: game " + (paused ? "paused - keeping the last frame, no new renders" : "unpaused - rendering again"));
                _wasPaused = paused;
            }
            // While paused, returns false and keeps the last texture, so the view shows a frozen
            // frame instead of rendering.
            if (paused) return !paused;

            bool ok = Renderer.RenderIfDue();

            if (Time.unscaledTime >= _nextDiagnostic)
            {
                // Rate limited by DiagnosticSeconds, measured in unscaled time, so the line also
                // appears while slowed.
                _nextDiagnostic = Time.unscaledTime + ModSettings.DiagnosticSeconds.Value;
                RenderTexture target = Renderer.Texture;
                ModLog.Verbose("Controller: " + _shown + ", texture "
                    + (target != null ? target.width + "x" + target.height : "none") + ", "
                    + Renderer.Renders + " render(s), "
                    + (_shown == RearViewMode.Small ? "window " + _lastRect + ", " : "")
                    + "screen " + Screen.width + "x" + Screen.height + ", toggle " + (Logic.ToggleOn ? "on" : "off") + ", block " + _lastBlock + ", animal lift " + Renderer.Lift.ToString("F2") + " m");
            }
            return ok;
        }

        /// <summary>Hides the view and releases its texture; true when nothing is left shown or allocated.</summary>
        internal static bool Shutdown()
        {
            Show(RearViewMode.Off);
            ModLog.Verbose("Controller: shut down");
            // True only when both the view is hidden and the renderer holds no texture.
            return _shown == RearViewMode.Off && !Renderer.IsCreated;
        }

        /// <summary>Off reason for the current frame, null when the rear view may show: the setting, the local player and whether it is dead.</summary>
        private static string OffReason()
        {
            if (!ModSettings.On) return "EnableAll is off";

            Player player = Player.m_localPlayer;
            if (player == null) return "no local player";
            if (player.IsDead()) return "player is dead";
            return null;
        }

        /// <summary>Places and shows the view for the mode, or hides it and releases the texture for Off.</summary>
        private static void Show(RearViewMode mode)
        {
            if (mode == RearViewMode.Off)
            {
                if (_shown != RearViewMode.Off) ModLog.Verbose("Controller: " + _shown + " -> Off");
                if (_hud != null) _hud.Hide();
                // Off always releases the texture, so a later Show allocates it again at the size
                // needed then.
                Renderer.Release();
                _shown = RearViewMode.Off;
                return;
            }

            // Without a panel nothing can be drawn, so the state is recorded as Off. The texture
            // is left as it is, and the next frame tries again.
            if (!EnsureHud()) { _shown = RearViewMode.Off; return; }

            float unitsPerPixel = PanelUnitsPerPixel();

            bool mirror = ModSettings.MirrorImage.Value;
            if (mode == RearViewMode.Small)
            {
                HudRect rect = PlaceSmall();
                float scale = ModSettings.SmallRenderScale.Value;
                // The render size is the window in screen pixels times SmallRenderScale. For
                // example, a 320x180 window at 0.5 gives a 160x90 texture.
                if (!Renderer.Ensure(Mathf.RoundToInt(rect.Width * scale), Mathf.RoundToInt(rect.Height * scale)))
                { _hud.Hide(); return; }
                _hud.ShowSmall(Renderer.Texture, rect.X * unitsPerPixel, rect.Y * unitsPerPixel,
                    rect.Width * unitsPerPixel, rect.Height * unitsPerPixel,
                    ModSettings.BorderWidth.Value * unitsPerPixel, mirror);
            }
            else
            {
                // Not Screen.width x Screen.height: the view shares the HUD's
                // budget and the panel scales the texture up anyway.
                int width, height;
                FullScreenSize.For(
                    Screen.width, Screen.height,
                    ModSettings.FullScreenMaxHeight.Value, out width, out height);
                // Checked only on entering full screen: the height should be the screen height
                // capped by FullScreenMaxHeight, with no tolerance.
                if (mode != _shown)
                    ModLog.Check("Controller: full-screen render height", height,
                        Math.Min(Screen.height, ModSettings.FullScreenMaxHeight.Value), 0.0, "px");
                if (!Renderer.Ensure(width, height)) { _hud.Hide(); return; }
                _hud.ShowFullScreen(Renderer.Texture, mirror);
            }

            // Logged before _shown is updated so the message can show the old mode and the new
            // one.
            if (mode != _shown) ModLog.Verbose("Controller: " + _shown + " -> " + mode + " (panel units per px " + unitsPerPixel.ToString("F3") + ")");
            _shown = mode;
        }

        /// <summary>Adds the HUD the first time and whenever it is no longer on a panel.</summary>
        private static bool EnsureHud()
        {
            if (_hud == null || _hud.Element.panel == null) AddHud();
            // True only when the element is actually attached; AddHud may have returned without
            // one.
            return _hud != null && _hud.Element.panel != null;
        }

        /// <summary>Builds the HUD element and adds it to the shared panel root.</summary>
        private static void AddHud()
        {
            VisualElement root = UiKit.Root;
            if (root == null)
            {
                ModLog.Warn("Controller: UI Toolkit panel not available, the rear view cannot be shown");
                return;
            }
            _hud = RearViewHudView.Build();
            root.Add(_hud.Element);
            ModLog.Verbose("Controller: HUD element added to the shared panel (root "
                + root.layout.width.ToString("F0") + "x" + root.layout.height.ToString("F0") + " units)");
        }

        /// <summary>Panel units per screen pixel.</summary>
        private static float PanelUnitsPerPixel()
        {
            // Converts screen pixels to panel units. A 1080-unit panel on a 2160 px screen gives
            // 0.5. Without a usable layout, it assumes a panel 1080 units high.
            float units = UiKit.Root != null ? UiKit.Root.layout.height : 0f;
            return units > 1f && !float.IsNaN(units)
                ? units / Screen.height
                : 1080f / Mathf.Max(1, Screen.height);
        }

        /// <summary>The small window's screen rect from the minimap, the status icons and the settings; while the large map is open a window placed under the minimap stays where it was.</summary>
        private static HudRect PlaceSmall()
        {
            // While the large map is open, a window under the minimap is not moved, because the
            // small minimap is hidden then.
            if (RearViewInput.ScreenState.MapOpen() && _lastRect.UnderMinimap) return _lastRect;

            bool haveMap = TryMinimapEdges(out float mapRight, out float mapBottom);
            StatusIconPlacement placement = ModSettings.StatusEffects.Value;
            bool haveIcons = Probe.TryStatusIcons(out HudRect icons);
            // Applied before the rect is placed, on every call, so a change to the setting also
            // changes the layer.
            ApplyLayer(placement);

            HudRect rect = SmallCameraLayout.Place(Screen.width, Screen.height, ModSettings.SmallHeight.Value,
                haveMap ? mapRight : (float?)null, haveMap ? mapBottom : (float?)null,
                ModSettings.MinimapGap.Value, ModSettings.ScreenMargin.Value,
                ModSettings.SmallOffsetX.Value, ModSettings.SmallOffsetY.Value,
                haveIcons ? icons : (HudRect?)null, placement);

            if (!rect.SameAs(_lastRect))
            {
                ModLog.Verbose("Controller: small window " + _lastRect + " -> " + rect
                    + (haveMap ? " (minimap right " + mapRight.ToString("F0") + " px, bottom " + mapBottom.ToString("F0") + " px)" : "")
                    + ", status icons "
                    + (haveIcons
                        ? icons.Width.ToString("F0") + "x" + icons.Height.ToString("F0") + " px at ("
                            + icons.X.ToString("F0") + ", " + icons.Y.ToString("F0") + ")"
                        : "none")
                    + ", placement " + placement);
                // The width is expected to be 16:9 of the clamped height, within half a pixel. For
                // example, height 180 gives 320.
                ModLog.Check("Controller: small window width", rect.Width,
                    Mathf.Round(SmallCameraLayout.ClampHeight(ModSettings.SmallHeight.Value) * 16f / 9f), 0.5, "px");
                _lastRect = rect;
            }
            return rect;
        }

        /// <summary>
        /// Sets the shared panel's sorting order. Behind goes one below the game's HUD canvas, so
        /// the status icons draw over the view. Otherwise the view stays at PanelOrderAboveHud.
        /// </summary>
        private static void ApplyLayer(StatusIconPlacement placement)
        {
            int order = PanelOrderAboveHud;
            if (placement == StatusIconPlacement.Behind)
            {
                // Only an overlay HUD canvas gives an order to compare with. If there is none, the
                // view stays on top, with one warning per session.
                if (Probe.TryHudCanvasOrder(out int hudOrder)) order = hudOrder - 1;
                else if (!_behindWarned)
                {
                    ModLog.Warn("Controller: StatusEffects = Behind needs the game's HUD on a Screen Space - Overlay canvas; it is not, so the camera stays on top");
                    _behindWarned = true;
                }
            }

            // Written only when it changes. _panelOrder starts at PanelOrderAboveHud, so the first
            // call in the default case writes nothing.
            if (order == _panelOrder || UiKit.Settings == null) return;

            ModLog.Verbose("Controller: panel sorting order " + _panelOrder + " -> " + order + " (StatusEffects " + placement + ")");
            UiKit.Settings.sortingOrder = order;
            _panelOrder = order;
        }

        /// <summary>The small minimap's right edge and bottom edge in screen pixels, measured from the left and the top; false when it is not shown. <see cref="UnityEngine.RectTransform.GetWorldCorners"/> runs clockwise from bottom-left, so the bottom-right is corner 3.</summary>
        internal static bool TryMinimapEdges(out float right, out float bottom)
        {
            right = 0f;
            bottom = 0f;

            Minimap map = Minimap.instance;
            if (map != _map)
            {
                _map = map;
                _mapRect = null;
                _mapCanvas = null;
                if (map != null)
                {
                    // Prefers the map image and falls back to the small root. A non-RectTransform
                    // root yields null and counts as no minimap.
                    _mapRect = map.m_mapImageSmall != null ? map.m_mapImageSmall.rectTransform : map.m_smallRoot != null ? map.m_smallRoot.transform as RectTransform : null;
                    _mapCanvas = _mapRect != null ? _mapRect.GetComponentInParent<Canvas>() : null;

                    ModLog.Verbose("Controller: minimap " + (_mapRect != null ? _mapRect.name : "rect not found") + ", canvas " + (_mapCanvas != null ? _mapCanvas.name + " " + _mapCanvas.renderMode : "none"));
                }
            }

            // Returns false in both cases: no rect, or a rect that is inactive.
            if (_mapRect == null || !_mapRect.gameObject.activeInHierarchy)
                return _mapRect != null && _mapRect.gameObject.activeInHierarchy;

            // Overlay canvases map world corners straight to screen pixels and need a null camera.
            // Other modes need their camera.
            Camera cam = _mapCanvas != null && _mapCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? _mapCanvas.worldCamera : null;
            _mapRect.GetWorldCorners(Corners);
            Vector2 corner = RectTransformUtility.WorldToScreenPoint(cam, Corners[3]);
            right = corner.x;
            // Screen y is measured from the bottom; subtracting it from the height gives the
            // distance from the top.
            bottom = Screen.height - corner.y;
            // An edge at or beyond the top-left counts as not shown.
            return right > 0f && bottom > 0f;
        }

        private static bool KeyHeld(KeyCode key)
        {
            // KeyCode.None counts as unbound and is never held; the same applies to pressed below.
            return key != KeyCode.None && ZInput.GetKey(key, true);
        }

        private static bool KeyPressed(KeyCode key)
        {
            return key != KeyCode.None && ZInput.GetKeyDown(key, true);
        }
    }
}
