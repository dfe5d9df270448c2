/*
 * Drives the rear-view camera each frame: Tick runs from Update, reads keyboard and gamepad input,
 * asks RearViewKeyLogic for the wanted mode and applies it through Show, which sizes the render
 * texture and places the UI Toolkit element. LateTick runs from LateUpdate and renders a new image
 * only while a mode is shown and the game is not paused. Both passes share static state, so the
 * _shown value set in Update decides whether LateUpdate renders. Any exception in either pass goes
 * to StepDown, which hides the view and lowers RenderQuality from Full to NoGrading to Plain; one
 * more error sets _disabledForSession and both passes stop. A separate per-frame notice explains
 * rear-view keys that change nothing, and the shared panel's sorting order moves under or over the
 * game HUD for the status-icon setting.
 */
using System;
using KydlCore.Common;
using RearViewCamera.Game;
using RearViewCamera.Logic;
using RearViewCamera.Rendering;
using RearViewCamera.Ui;
using UnityEngine;

namespace RearViewCamera
{
    /// <summary>The mod's brain. Update handles keys and state; LateUpdate
    /// renders the camera and refreshes the HUD.</summary>
    internal static class RearViewController
    {
        /// <summary>The shared panel's sorting order while the mod shows an
        /// image - above the vanilla HUD canvas (sorting order 0).</summary>
        private const int PanelOrderAboveHud = 500;

        /// <summary>
        /// Last sorting order written to the shared panel settings. It starts equal to
        /// PanelOrderAboveHud, so ApplyLayer and KeepCoreWindowsOnTop write the setting only when
        /// the wanted order differs from this cached value.
        /// </summary>
        private static int _panelOrder = PanelOrderAboveHud;

        /// <summary>
        /// Key state machine; its callback routes trace text to the verbose log. It keeps the
        /// toggle state that Step advances each frame, and LateTickInner reports that state in its
        /// diagnostic line.
        /// </summary>
        private static readonly RearViewKeyLogic Logic = new RearViewKeyLogic(s => KydlCore.Common.ModLog.Verbose(s));
        /// <summary>
        /// Owns the camera image. Show sizes it through Ensure, Show(Off) frees it through Release,
        /// and StepDown lowers its Quality.
        /// </summary>
        private static readonly RearViewRenderer Renderer = new RearViewRenderer();
        private static readonly RearViewInputBlocker Blocker = new RearViewInputBlocker();
        private static readonly HudProbe Probe = new HudProbe();
        /// <summary>
        /// Gives other code the same Keys instance; Tick calls CheckIfNeeded on it and reads its
        /// SmallKey and FullKey.
        /// </summary>
        internal static KeyBindings KeyUse { get { return Keys; } }
        private static readonly KeyBindings Keys = new KeyBindings();
        /// <summary>
        /// Mode actually on screen after the last Show. It can differ from what the key logic asked
        /// for when the HUD or the texture could not be set up.
        /// </summary>
        internal static RearViewMode Shown { get { return _shown; } }
        /// <summary>
        /// Last placed small window in screen pixels. PlaceSmall returns it unchanged while the
        /// large map is open and the window sits under the minimap.
        /// </summary>
        internal static HudRect LastRect { get { return _lastRect; } }

        private static RearViewMode _shown = RearViewMode.Off;
        private static RearViewHudView _hud;
        private static HudRect _lastRect;
        /// <summary>
        /// unscaledTime at or after which LateTickInner writes its next diagnostic line. It is 0 at
        /// start, so the first rendered frame logs at once.
        /// </summary>
        private static float _nextDiagnostic;
        /// <summary>
        /// Set after the first Behind warning in ApplyLayer, so that warning is logged once per
        /// session.
        /// </summary>
        private static bool _behindWarned;
        /// <summary>
        /// Previous block reason, off reason and hiding screen. Each is logged only when it
        /// changes, so a steady state adds no log line per frame.
        /// </summary>
        private static BlockReason _lastBlock = BlockReason.None;
        private static string _lastOffReason = "";
        private static string _lastScreen = "";

        // --- Graceful degradation ---------------------------
        private static Minimap _map;
        /// <summary>
        /// Cached minimap rect and its canvas, looked up again only when Minimap.instance differs
        /// from _map.
        /// </summary>
        private static RectTransform _mapRect;
        private static Canvas _mapCanvas;
        /// <summary>
        /// Scratch array for GetWorldCorners, reused each frame; Unity fills it bottom-left,
        /// top-left, top-right, bottom-right, so index 3 is the bottom-right corner.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];
        /// <summary>
        /// Once true it stays true; nothing in this class sets it back. Tick then returns _shown
        /// unchanged and LateTick returns false, and only the notice and the panel order keep
        /// running.
        /// </summary>
        private static bool _disabledForSession;
        /// <summary>
        /// Pause state seen by the previous LateTickInner, used only to log pause transitions once.
        /// </summary>
        private static bool _wasPaused;
        /// <summary>
        /// Earliest unscaledTime for the next test error. With FakeErrorSeconds = 2 it fires at
        /// most once every 2 s, so each quality level is visible before the next step-down.
        /// </summary>
        private static float _nextFakeError;
        private const float FakeErrorSeconds = 2f;

        // --- Disabled-key notice (RearViewNoticeView) -----------------------------------------
        /// <summary>The "what the key does here" note; built on first use.</summary>
        private static RearViewNoticeView _notice;

        /// <summary>unscaledTime at which the note hides; 0 = not visible.</summary>
        private static float _noticeUntil;

        /// <summary>Per-frame: hides an expired note and - when the player presses
        /// a rear-view key that does nothing right now - explains why.
        /// A no-op in every normal situation (the key changes nothing then).</summary>
        private static void TickNotice()
        {
            // Expiry is handled first, even with the mod off or no player, so a note never stays
            // past its time. The _noticeUntil > 0 test skips the default, not-shown state.
            if (_notice != null && _noticeUntil > 0f && Time.unscaledTime >= _noticeUntil)
            {
                _notice.Hide();
                _noticeUntil = 0f;
            }
            // With no local player or the mod switched off, no new note is shown.
            if (Player.m_localPlayer == null || !ModSettings.On)
            {
                return;
            }
            var small = ModSettings.SmallCameraKey.Value;
            var full = ModSettings.FullScreenKey.Value;
            // The small-camera key wins when both keys go down in the same frame. KeyPressed
            // rejects KeyCode.None, so an unbound key never counts as pressed.
            var pressed = KeyPressed(small) ? small : KeyPressed(full) ? full : KeyCode.None;
            if (pressed == KeyCode.None)
            {
                return;
            }
            // After a session switch-off every press gets the session-off text; otherwise
            // Keys.NoticeFor picks the text, and a null from it leaves the note unshown.
            var text = _disabledForSession
                ? Loc.T("rearviewcamera_notice_session_off")
                : Keys.NoticeFor(pressed);
            if (text == null)
            {
                return;
            }
            // The note is rebuilt when it was never built or its element no longer sits in a
            // panel, then added to the shared root. Without a root the press is ignored for this
            // frame.
            if (_notice == null || _notice.Element.panel == null)
            {
                var root = KydlCore.Ui.UiKit.Root;
                if (root == null)
                {
                    return;
                }
                _notice = RearViewNoticeView.Build();
                root.Add(_notice.Element);
            }
            _notice.Show(text);
            // Example: NoticeSeconds 4 at unscaledTime 100 gives _noticeUntil 104, and the top of
            // this method hides the note on the first frame at or after 104. Unscaled time keeps
            // the timer running while timeScale is 0.
            _noticeUntil = Time.unscaledTime + ModSettings.NoticeSeconds.Value;
            KydlCore.Common.ModLog.Info("Controller: " + pressed
                      + " pressed but does nothing - note shown for "
                      + ModSettings.NoticeSeconds.Value + " s: " + text);
        }

        /// <summary>Update: reads keys via ZInput, steps toggle/hurry state,
        /// blocks game input while showing. An exception steps the camera
        /// down one quality level (see StepDown); a second one, beyond Plain,
        /// switches the rear view off for the session - the game keeps
        /// running.</summary>
        internal static RearViewMode Tick()
        {
            try
            {
                // Runs before the session check, so the panel order still follows core windows
                // after a switch-off.
                KeepCoreWindowsOnTop();
                // Also runs after a switch-off; that is how the session-off text reaches the
                // player.
                TickNotice();
                return _disabledForSession ? _shown : TickInner();
            }
            catch (Exception e)
            {
                // StepDown has already tried Show(Off), so the caller normally gets Off back here.
                StepDown("Update", e);
                return _shown;
            }
        }

        private static RearViewMode TickInner()
        {
            // Debug test: with FakeError set to 1 and a view shown, the throw lands in Tick's
            // catch and drives StepDown through NoGrading, Plain and then off, one level per 2 s.
            if (ModSettings.FakeError.Value == 1 && _shown != RearViewMode.Off
                && Time.unscaledTime >= _nextFakeError)
            {
                _nextFakeError = Time.unscaledTime + FakeErrorSeconds;
                throw new InvalidOperationException(
                    "FakeError test (KydlTools: RearViewCamera Debug.FakeError = 1) at quality "
                    + Renderer.Quality);
            }
            // When death or the settings force Off, keys are not read and Logic.Step is not
            // called, so its toggle state stays as it was.
            var reason = OffReason();
            var result = RearViewMode.Off;
            if (reason == null)
            {
                var block = Blocker.Current();
                if (block != _lastBlock)
                {
                    KydlCore.Common.ModLog.Verbose("Controller: key block " + _lastBlock + " -> " + block);
                    _lastBlock = block;
                }
                Keys.CheckIfNeeded();
                var mapOpen = ScreenState.MapOpen();
                var screenHide = ScreenState.HidingScreen(Player.m_localPlayer);
                // Used only for change logging: a hiding screen wins, then the large map, else the
                // empty string.
                var screen = screenHide ?? (mapOpen ? "large map" : "");
                if (screen != _lastScreen)
                {
                    KydlCore.Common.ModLog.Verbose("Controller: screen '" + _lastScreen + "' -> '" + screen + "'"
                              + (screenHide != null ? " (rear view hidden, state kept)"
                                 : mapOpen ? " (map: may only hide)" : ""));
                    _lastScreen = screen;
                }
                // Keyboard and gamepad are ORed, so either one holds or presses. Only the small
                // key has a press edge here; the full-screen key is read as held.
                var keys = new RearViewKeys
                {
                    MapOpen = mapOpen,
                    ScreenHidden = screenHide != null,
                    SmallHeld = KeyHeld(Keys.SmallKey) || ModSettings.SmallCameraPad.Held(),
                    SmallPressed = KeyPressed(Keys.SmallKey) || ModSettings.SmallCameraPad.Down(),
                    FullHeld = KeyHeld(Keys.FullKey) || ModSettings.FullScreenPad.Held(),
                    Blocked = block != BlockReason.None,
                    UiOpeningKey = RearViewInputBlocker.UiOpeningKeyPressed()
                };
                // Step turns these inputs and the small-key mode setting into the wanted mode;
                // Show below applies it.
                result = Logic.Step(keys, ModSettings.SmallCameraKeyMode.Value);
                if (keys.SmallPressed)
                {
                    KydlCore.Common.ModLog.Info("Controller: " + ModSettings.SmallCameraKey.Value + " pressed ("
                              + ModSettings.SmallCameraKeyMode.Value + ") -> rear view " + result);
                }
                // Clearing the off reason lets the same reason log again the next time the view is
                // forced off.
                _lastOffReason = "";
            }
            else if (reason != _lastOffReason)
            {
                KydlCore.Common.ModLog.Verbose("Controller: rear view off - " + reason);
                _lastOffReason = reason;
            }
            // Only logs; the player-facing text for such a press comes from TickNotice.
            if (reason != null && (KeyPressed(ModSettings.SmallCameraKey.Value) || KeyPressed(ModSettings.FullScreenKey.Value)))
            {
                KydlCore.Common.ModLog.Info("Controller: rear-view key pressed while the rear view is off (" + reason
                           + ") - nothing to show");
            }
            // Show runs every frame, Off included, so the small window follows minimap moves and
            // screen size changes frame by frame.
            Show(result);
            return _shown;
        }

        /// <summary>LateUpdate: renders this frame's camera image (after the
        /// game's agents positioned themselves) and refreshes the HUD if the
        /// view changed since Update.</summary>
        internal static bool LateTick()
        {
            // After a session switch-off the renderer is never touched again.
            if (_disabledForSession)
            {
                return false;
            }
            try
            {
                // True when a new image was rendered this frame.
                return LateTickInner();
            }
            catch (Exception e)
            {
                StepDown("LateUpdate", e);
                // True when this error was the one that switched the view off for the session,
                // false after a quality step-down.
                return _disabledForSession;
            }
        }

        /// <summary>An exception steps the camera down: once to the variant
        /// without colour grading, once to a plain camera, then switches it
        /// off for the session. Nothing else is touched; the game keeps
        /// running.</summary>
        private static void StepDown(string where, Exception e)
        {
            // An error after the switch-off is only logged; quality and state stay as they are.
            if (_disabledForSession)
            {
                KydlCore.Common.ModLog.Error("Controller: error in " + where + " after the rear view was switched off: " + e.Message);
                return;
            }
            KydlCore.Common.ModLog.Error("Controller: error in " + where + " at quality " + Renderer.Quality + ": " + e);
            // Hiding comes first, so the failing path does not run again at the old quality. An
            // error while hiding is logged and swallowed, so the step-down still happens.
            try { Show(RearViewMode.Off); }
            catch (Exception hide) { KydlCore.Common.ModLog.Error("Controller: hiding after the error failed too: " + hide.Message); }
            string message;
            // Example: the first error moves Full to NoGrading, the second NoGrading to Plain, and
            // a third at Plain sets _disabledForSession.
            if (Renderer.Quality == RenderQuality.Full)
            {
                Renderer.Quality = RenderQuality.NoGrading;
                message = Loc.T("rearviewcamera_msg_stepdown", "no colour grading");
            }
            else if (Renderer.Quality == RenderQuality.NoGrading)
            {
                Renderer.Quality = RenderQuality.Plain;
                message = Loc.T("rearviewcamera_msg_stepdown", "a plain camera");
            }
            else
            {
                _disabledForSession = true;
                message = Loc.T("rearviewcamera_msg_off");
                KydlCore.Common.ModLog.Error("Controller: rear view switched off for this session (errors at every quality level; last at "
                           + where + ": " + e.GetType().FullName + ")");
            }
            // Without a MessageHud the player sees nothing, and only the log holds the message.
            if (MessageHud.instance != null)
            {
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, message, 0, null, false, true);
            }
        }

        private static bool LateTickInner()
        {
            if (_shown == RearViewMode.Off)
            {
                return false;
            }
            // While paused the last texture stays on screen: nothing renders and the diagnostic
            // timer does not advance.
            var paused = ScreenState.Paused();
            if (paused != _wasPaused)
            {
                KydlCore.Common.ModLog.Verbose("Controller: game " + (paused
                           ? "paused - keeping the last frame, no new renders"
                           : "unpaused - rendering again"));
                _wasPaused = paused;
            }
            if (paused)
            {
                return false;
            }
            // RenderIfDue decides the render timing itself; its result becomes LateTick's return
            // value.
            var rendered = Renderer.RenderIfDue();
            if (Time.unscaledTime >= _nextDiagnostic)
            {
                // Example: DiagnosticSeconds 5 writes one state line about every 5 s of real time
                // while a view is shown.
                _nextDiagnostic = Time.unscaledTime + ModSettings.DiagnosticSeconds.Value;
                var tex = Renderer.Texture;
                KydlCore.Common.ModLog.Verbose("Controller: " + _shown + ", texture "
                           + (tex != null ? tex.width + "x" + tex.height : "none") + ", "
                           + Renderer.Renders + " render(s), "
                           + (_shown == RearViewMode.Small ? "window " + _lastRect + ", " : "")
                           + "screen " + Screen.width + "x" + Screen.height
                           + ", toggle " + (Logic.ToggleOn ? "on" : "off") + ", block " + _lastBlock
                           + ", animal lift " + Renderer.Lift.ToString("F2") + " m");
            }
            return rendered;
        }

        /// <summary>OnDestroy: close the rear view and release the render
        /// resources, so an unloaded mod leaves nothing behind.</summary>
        internal static bool Shutdown()
        {
            // Show(Off) hides the HUD and releases the renderer; released is true only if both
            // took effect.
            Show(RearViewMode.Off);
            var released = _shown == RearViewMode.Off && !Renderer.IsCreated;
            KydlCore.Common.ModLog.Verbose($"Controller: shut down - shown={_shown}, renderer created={Renderer.IsCreated}");
            return released;
        }

        /// <summary>Why the rear view must be off right now, or null when a key
        /// may toggle it. Only death and the settings stop it here.</summary>
        private static string OffReason()
        {
            // Checked in order, so the settings reason wins over a missing or dead player.
            if (!ModSettings.On)
            {
                return "EnableMod is off";
            }
            var player = Player.m_localPlayer;
            if (player == null)
            {
                return "no local player";
            }
            if (player.IsDead())
            {
                return "player is dead";
            }
            return null;
        }

        private static void Show(RearViewMode mode)
        {
            // The Off path hides and releases on every call, even when already Off, so the texture
            // is freed whenever nothing is shown.
            if (mode == RearViewMode.Off)
            {
                if (_shown != RearViewMode.Off)
                {
                    KydlCore.Common.ModLog.Verbose("Controller: " + _shown + " -> Off");
                }
                if (_hud != null)
                {
                    _hud.Hide();
                }
                Renderer.Release();
                _shown = RearViewMode.Off;
                return;
            }
            // With no panel to attach to, the view reports Off, so LateTick renders no image
            // nobody can see; the next frame tries again.
            if (!EnsureHud())
            {
                _shown = RearViewMode.Off;
                return;
            }
            // Layout values are screen pixels; they become panel units only when handed to the
            // HUD.
            var unitsPerPixel = PanelUnitsPerPixel();
            var mirror = ModSettings.MirrorImage.Value;
            if (mode == RearViewMode.Small)
            {
                var rect = PlaceSmall();
                var scale = ModSettings.SmallRenderScale.Value;
                // Example: a 320x180 px window with SmallRenderScale 0.5 renders at 160x90,
                // stretched to the window. If Ensure fails the HUD is hidden, but _shown keeps its
                // previous value, so the next frame calls Ensure again.
                if (!Renderer.Ensure(Mathf.RoundToInt(rect.Width * scale), Mathf.RoundToInt(rect.Height * scale)))
                {
                    _hud.Hide();
                    return;
                }
                _hud.ShowSmall(Renderer.Texture, rect.X * unitsPerPixel, rect.Y * unitsPerPixel,
                              rect.Width * unitsPerPixel, rect.Height * unitsPerPixel,
                              ModSettings.BorderWidth.Value * unitsPerPixel, mirror);
            }
            else
            {
                // FullScreenSize.For picks the render size from the screen and
                // FullScreenMaxHeight. The check below compares that height with the smaller of
                // the screen height and the setting, only on a mode change.
                FullScreenSize.For(Screen.width, Screen.height, ModSettings.FullScreenMaxHeight.Value,
                                   out var width, out var height);
                if (mode != _shown)
                {
                    KydlCore.Common.ModLog.Check("Controller: full-screen render height", height,
                          System.Math.Min(Screen.height, ModSettings.FullScreenMaxHeight.Value), 0, "px");
                }
                if (!Renderer.Ensure(width, height))
                {
                    _hud.Hide();
                    return;
                }
                _hud.ShowFullScreen(Renderer.Texture, mirror);
            }
            // Transitions are logged once, not on every frame that shows the same mode.
            if (mode != _shown)
            {
                KydlCore.Common.ModLog.Verbose("Controller: " + _shown + " -> " + mode + " (panel units per px " + unitsPerPixel.ToString("F3") + ")");
            }
            _shown = mode;
        }

        private static bool EnsureHud()
        {
            // A non-null _hud is not enough: an element that has left the tree has a null panel
            // and must be rebuilt.
            if (_hud == null || _hud.Element.panel == null)
            {
                AddHud();
            }
            // False when the root was missing, which makes Show report Off.
            return _hud != null && _hud.Element.panel != null;
        }

        private static void AddHud()
        {
            var root = KydlCore.Ui.UiKit.Root;
            if (root == null)
            {
                KydlCore.Common.ModLog.Warn("Controller: UI Toolkit panel not available (root=" + (root != null) + "), the rear view cannot be shown");
                return;
            }
            _hud = RearViewHudView.Build();
            root.Add(_hud.Element);
            KydlCore.Common.ModLog.Verbose("Controller: HUD element added to the shared panel (root " + root.layout.width.ToString("F0") + "x"
                       + root.layout.height.ToString("F0") + " units)");
        }

        /// <summary>Panel units per screen pixel - sizes the image and its
        /// border so both look the same on every display.</summary>
        private static float PanelUnitsPerPixel()
        {
            // Example: a root layout 1080 units high on a 1440-px screen gives 0.75 units per
            // pixel. Before layout (height 0 or NaN) it falls back to 1080 over the screen height,
            // and Max(1, ...) keeps the divisor non-zero.
            var size = KydlCore.Ui.UiKit.Root != null ? KydlCore.Ui.UiKit.Root.layout.height : 0f;
            if (size > 1f && !float.IsNaN(size))
            {
                return size / Screen.height;
            }
            return 1080f / Mathf.Max(1, Screen.height);
        }

        /// <summary>Where the small camera goes: beside the minimap, with the
        /// status icons taken into account per the StatusEffects setting,
        /// clamped to the screen. While the large map is open a window under
        /// the minimap keeps its last place.</summary>
        private static HudRect PlaceSmall()
        {
            // Here the minimap and icon probes and ApplyLayer are skipped, so the rect and the
            // panel order stay as they were.
            if (ScreenState.MapOpen() && _lastRect.UnderMinimap)
            {
                return _lastRect;
            }
            var haveMinimap = TryMinimapEdges(out var right, out var bottom);
            var placement = ModSettings.StatusEffects.Value;
            var haveIcons = Probe.TryStatusIcons(out var icons);
            // Runs on every placement, so the panel order follows the StatusEffects setting and
            // core windows even when the rect does not change.
            ApplyLayer(placement);
            // A missing minimap or icon area is passed as null rather than as zeros.
            var rect = SmallCameraLayout.Place(
                new ScreenSize(Screen.width, Screen.height),
                ModSettings.SmallHeight.Value,
                new MinimapAnchor(haveMinimap ? (float?)right : null,
                                  haveMinimap ? (float?)bottom : null,
                                  ModSettings.MinimapGap.Value, ModSettings.ScreenMargin.Value),
                ModSettings.SmallOffsetX.Value, ModSettings.SmallOffsetY.Value,
                haveIcons ? (HudRect?)icons : null, placement);
            // _lastRect changes only on a real difference, so these lines log on moves and not
            // every frame.
            if (!rect.SameAs(_lastRect))
            {
                KydlCore.Common.ModLog.Verbose("Controller: small window " + _lastRect + " -> " + rect
                           + (haveMinimap ? " (minimap right " + right.ToString("F0") + " px, bottom " + bottom.ToString("F0") + " px)" : "")
                           + ", status icons " + (haveIcons ? icons.Width.ToString("F0") + "x" + icons.Height.ToString("F0")
                               + " px at (" + icons.X.ToString("F0") + ", " + icons.Y.ToString("F0") + ")" : "none")
                           + ", placement " + placement);
                // Width is checked against the clamped height times 16/9 within 0.5 px; a height
                // of 180 expects 320.
                KydlCore.Common.ModLog.Check("Controller: small window width", rect.Width,
                      Mathf.Round(SmallCameraLayout.ClampHeight(ModSettings.SmallHeight.Value) * 16f / 9f), 0.5, "px");
                _lastRect = rect;
            }
            return rect;
        }

        /// <summary>True while a KydlCore window (KyUi.AnyOpen) or the Hub
        /// overlay is open.</summary>
        private static bool CoreWindowOpen()
        {
            return KydlCore.Features.Hub.Contracts.KyUi.AnyOpen || KydlCore.Features.Hub.Contracts.KyHub.IsOpen;
        }

        /// <summary>Whether a core window was open on the last check; the
        /// panel's sorting order is reapplied once per transition between
        /// "some core window is open" and "none is open", not once per
        /// frame.</summary>
        private static bool _coreOpenLast;

        private static void KeepCoreWindowsOnTop()
        {
            var open = CoreWindowOpen();
            // Acts only on transitions. When a core window opens, the panel goes above the HUD so
            // that window is not covered; closing changes nothing here, and the next ApplyLayer
            // call from PlaceSmall restores Behind.
            if (open == _coreOpenLast)
            {
                return;
            }
            _coreOpenLast = open;
            if (open && KydlCore.Ui.UiKit.Settings != null && _panelOrder != PanelOrderAboveHud)
            {
                KydlCore.Common.ModLog.Verbose("Controller: a KydlCore window opened - panel sorting order " + _panelOrder + " -> " + PanelOrderAboveHud);
                KydlCore.Ui.UiKit.Settings.sortingOrder = PanelOrderAboveHud;
                _panelOrder = PanelOrderAboveHud;
            }
        }

        /// <summary>OnTop: the panel sits above the game's HUD, status icons
        /// included. Behind: the panel steps under the HUD canvas (one below
        /// its sorting order) while no core window is open. Behind needs the
        /// HUD on a Screen Space - Overlay canvas (HudProbe); otherwise the
        /// panel keeps its order and the camera overlaps the icons.</summary>
        private static void ApplyLayer(StatusIconPlacement placement)
        {
            var order = PanelOrderAboveHud;
            // Behind is skipped while a core window is open, so that window stays above the HUD.
            if (placement == StatusIconPlacement.Behind && !CoreWindowOpen())
            {
                if (Probe.TryHudCanvasOrder(out var hudOrder))
                {
                    // Example: a HUD canvas at order 0 puts the panel at -1, just under it.
                    order = hudOrder - 1;
                }
                else if (!_behindWarned)
                {
                    KydlCore.Common.ModLog.Warn("Controller: StatusEffects = Behind needs the game's HUD on a Screen Space - Overlay canvas; it is not (placement "
                              + placement + "), so the camera stays on top");
                    _behindWarned = true;
                }
            }
            // Writes only when the order changed and the panel settings exist.
            if (order == _panelOrder || KydlCore.Ui.UiKit.Settings == null)
            {
                return;
            }
            KydlCore.Common.ModLog.Verbose("Controller: panel sorting order " + _panelOrder + " -> " + order
                       + " (StatusEffects " + placement + ")");
            KydlCore.Ui.UiKit.Settings.sortingOrder = order;
            _panelOrder = order;
        }

        /// <summary>Right and bottom minimap edges in UI px (top-left
        /// origin), via the minimap's own mapping.</summary>
        internal static bool TryMinimapEdges(out float right, out float bottom)
        {
            right = 0f;
            bottom = 0f;
            var instance = Minimap.instance;
            // The cache is refreshed when the minimap instance changes. The small map image is
            // preferred, with the small root as the fallback.
            if (instance != _map)
            {
                _map = instance;
                _mapRect = null;
                _mapCanvas = null;
                if (instance != null)
                {
                    _mapRect = instance.m_mapImageSmall != null ? instance.m_mapImageSmall.rectTransform
                        : instance.m_smallRoot != null ? instance.m_smallRoot.transform as RectTransform : null;
                    _mapCanvas = _mapRect != null ? _mapRect.GetComponentInParent<Canvas>() : null;
                    KydlCore.Common.ModLog.Verbose("Controller: minimap " + (_mapRect != null ? _mapRect.name : "rect not found")
                               + ", canvas " + (_mapCanvas != null ? _mapCanvas.name + " " + _mapCanvas.renderMode : "none"));
                }
            }
            // A missing or inactive minimap returns false, with both edges left at 0.
            if (_mapRect == null || !_mapRect.gameObject.activeInHierarchy)
            {
                return _mapRect != null && _mapRect.gameObject.activeInHierarchy;
            }
            // A Screen Space - Overlay canvas needs a null camera for WorldToScreenPoint; other
            // render modes use the canvas camera.
            var camera = _mapCanvas != null && _mapCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? _mapCanvas.worldCamera : null;
            _mapRect.GetWorldCorners(Corners);
            var point = RectTransformUtility.WorldToScreenPoint(camera, Corners[3]);
            right = point.x;
            // Turns Unity's bottom-left screen origin into the top-left origin of the layout;
            // corner y 900 on a 1080-px screen gives bottom 180.
            bottom = Screen.height - point.y;
            // A corner at or beyond the left or top edge reports false, and the layout gets no
            // minimap anchor.
            return right > 0f && bottom > 0f;
        }


        private static bool KeyHeld(KeyCode key)
        {
            // KeyCode.None means unbound and always reads as not held.
            return key != KeyCode.None && ZInput.GetKey(key, true);
        }

        private static bool KeyPressed(KeyCode key)
        {
            // KeyCode.None is never reported as pressed, so an unbound setting cannot trigger a
            // toggle or a note.
            return key != KeyCode.None && ZInput.GetKeyDown(key, true);
        }
    }
}
