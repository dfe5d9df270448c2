namespace RearViewCamera;

using System;
using RearViewCamera.Game;
using RearViewCamera.Logic;
using RearViewCamera.Rendering;
using RearViewCamera.Ui;
using KydlCore.Common;
using KydlCore.Features.Hub.Contracts;
using KydlCore.Ui;
using UnityEngine;

using UnityEngine.UIElements;

/// <summary>
/// Runs the rear view: reads the keys (separately from the panel), keeps the camera rendering, and
/// draws the small camera window through KydlCore's shared UI Toolkit panel.
/// </summary>
/// <remarks>
/// Every hook below sits behind a boundary guard. On an error the rear view is switched off that frame
/// and the render quality is taken one step lower (normal, then without colour grading, then a plain
/// camera), so a renderer that failed is not retried at the same setting. When a plain camera fails as
/// well the rear view is switched off for the rest of the session. KydlCore's own windows are raised
/// above the rear view panel while one of them is open.
/// </remarks>
internal static class RearViewController
{
    /// <summary>
    /// Sorting order of the shared panel when it sits above the game's HUD; KydlCore windows raise
    /// it back to this value.
    /// </summary>
    private const int PanelOrderAboveHud = 500;

    private static RearViewMode _shown = RearViewMode.Off;
    private static BlockReason _lastBlock = BlockReason.None;
    private static bool _behindWarned;
    /// <summary>
    /// The key logic keeps its own toggle state between frames, so one instance lives for the
    /// session.
    /// </summary>
    private static readonly RearViewKeyLogic Logic = new RearViewKeyLogic(s => ModLog.Verbose(s));
    private static readonly RearViewRenderer Renderer = new();
    private static readonly RearViewInputBlocker Blocker = new();
    private static readonly HudProbe Probe = new();
    private static readonly KeyBindings Keys = new();
    internal static KeyBindings KeyUse => Keys;
    private static string _lastOffReason = "";
    private static string _lastScreen = "";
    private static RearViewHudView? _hud;
    private static HudRect _lastRect;
    private static float _nextDiagnostic;
    private static int _panelOrder = PanelOrderAboveHud;

    // cached minimap rect and canvas, refreshed when the minimap object changes
    private static Minimap? _map;
    private static RectTransform? _mapRect;
    private static Canvas? _mapCanvas;
    private static readonly Vector3[] Corners = new Vector3[4];

    // the renderer keeps failing after it was stepped all the way down
    private static bool _disabledForSession;
    internal static RearViewMode Shown => _shown;
    internal static HudRect LastRect => _lastRect;

    /// <summary>Runs once per Update and returns the rear view state.</summary>
    internal static RearViewMode Tick()
    {
        try
        {
            // Runs before the disabled check, so KydlCore windows are still raised after the rear
            // view is off for the session.
            KeepCoreWindowsOnTop();
            TickNotice();
            // Once disabled for the session, no keys are read and the state left by the last
            // step-down is returned.
            return _disabledForSession ? _shown : TickInner();
        }
        catch (Exception e)
        {
            StepDown("Update", e);
            return _shown;
        }
    }

    /// <summary>
    /// Informs the player about a bound key that does nothing under the current settings, instead of letting the
    /// press pass in silence.
    /// </summary>
    private static void TickNotice()
    {
        // A zero deadline means no notice is pending, so the hide runs once per notice.
        if (_notice is not null && _noticeUntil > 0f && Time.unscaledTime >= _noticeUntil)
        {
            _notice.Hide();
            _noticeUntil = 0f;
        }

        if (Player.m_localPlayer == null || !ModSettings.On)
        {
            return;
        }

        var small = ModSettings.SmallCameraKey.Value;
        var full = ModSettings.FullScreenKey.Value;
        // If both keys go down in the same frame, only the small-camera key is reported.
        var pressed = KeyPressed(small) ? small : KeyPressed(full) ? full : KeyCode.None;
        if (pressed == KeyCode.None)
        {
            return;
        }

        // After the session shutdown every press gets the same notice; otherwise a null text means
        // the key has an effect and nothing is shown.
        var text = _disabledForSession
            ? Loc.T("rearviewcamera_notice_session_off")
            : Keys.NoticeFor(pressed);
        if (text is null)
        {
            return;
        }

        // Rebuilt when it was never built or has been detached from a panel.
        if (_notice is null || _notice.Element.panel is null)
        {
            var root = UiKit.Root;
            if (root is null)
            {
                return;
            }

            _notice = RearViewNoticeView.Build();
            root.Add(_notice.Element);
        }

        _notice.Show(text);
        _noticeUntil = Time.unscaledTime + ModSettings.NoticeSeconds.Value;
        ModLog.Info($"Controller: {pressed} pressed but does nothing - note shown for {ModSettings.NoticeSeconds.Value} s: {text}");
    }

    private static RearViewNoticeView? _notice;
    private static float _noticeUntil;

    private static RearViewMode TickInner()
    {
        // Throws only while the view is up, at most once every FakeErrorSeconds, so each throw
        // takes one quality step. If the view comes back up each time, it goes Normal at t,
        // NoGrading at t+2 s, then session-off at t+4 s.
        if (ModSettings.FakeError.Value == 1 && _shown != RearViewMode.Off && Time.unscaledTime >= _nextFakeError)
        {
            _nextFakeError = Time.unscaledTime + FakeErrorSeconds;
            throw new InvalidOperationException($"FakeError test (KydlTools: RearViewCamera Debug.FakeError = 1) at quality {Renderer.Quality}");
        }

        var offReason = OffReason();
        var desired = RearViewMode.Off;
        if (offReason is null)
        {
            var block = Blocker.Current();
            if (block != _lastBlock)
            {
                ModLog.Verbose($"Controller: key block {_lastBlock} -> {block}");
                _lastBlock = block;
            }

            Keys.CheckIfNeeded();
            var mapOpen = ScreenState.MapOpen();
            var hiddenBy = ScreenState.HidingScreen(Player.m_localPlayer);
            // Used only to log changes; the hiding screen takes precedence over the large map.
            var screen = hiddenBy ?? (mapOpen ? "large map" : "");
            if (screen != _lastScreen)
            {
                ModLog.Verbose($"Controller: screen '{_lastScreen}' -> '{screen}'" +
                               (hiddenBy is not null ? " (rear view hidden, state kept)" : mapOpen ? " (map: may only hide)" : ""));
                _lastScreen = screen;
            }

            var keys = new RearViewKeys
            {
                MapOpen = mapOpen,
                ScreenHidden = hiddenBy is not null,
                SmallHeld = KeyHeld(Keys.SmallKey),
                SmallPressed = KeyPressed(Keys.SmallKey),
                FullHeld = KeyHeld(Keys.FullKey),
                Blocked = block != BlockReason.None,
                UiOpeningKey = RearViewInputBlocker.UiOpeningKeyPressed()
            };
            desired = Logic.Step(keys, ModSettings.SmallCameraKeyMode.Value);
            if (keys.SmallPressed)
            {
                ModLog.Verbose($"Controller: {ModSettings.SmallCameraKey.Value} pressed ({ModSettings.SmallCameraKeyMode.Value}) -> rear view {desired}");
            }

            // Cleared so the same off reason is logged again the next time the view turns off.
            _lastOffReason = "";
        }
        else if (offReason != _lastOffReason)
        {
            ModLog.Verbose($"Controller: rear view off - {offReason}");
            _lastOffReason = offReason;
        }

        Show(desired);
        return _shown;
    }

    /// <summary>Captures a frame when one is due and reports whether the new frame is ready to be shown.</summary>
    internal static bool LateTick()
    {
        if (_disabledForSession)
        {
            return !_disabledForSession;
        }

        try
        {
            return LateTickInner();
        }
        catch (Exception e)
        {
            StepDown("LateUpdate", e);
            return _disabledForSession;
        }
    }

    /// <summary>
    /// Takes the rear view down a step after an error: hide it, lower the quality, and switch it off
    /// once a plain camera fails as well. The next frame tries one step lower again, so a renderer that
    /// failed is not retried at the same setting.
    /// </summary>
    /// <param name="where">For example "Update" or "LateUpdate".</param>
    /// <param name="e">The exception that was caught.</param>
    private static void StepDown(string where, Exception e)
    {
        if (_disabledForSession)
        {
            ModLog.Error($"Controller: error in {where} after the rear view was switched off: {e.Message}");
            return;
        }

        ModLog.Error($"Controller: error in {where} at quality {Renderer.Quality}: {e}");
        // A failing hide must not stop the quality step below from happening.
        try
        {
            Show(RearViewMode.Off);
        }
        catch (Exception inner)
        {
            ModLog.Error($"Controller: hiding after the error failed too: {inner.Message}");
        }

        string what;
        // Quality ladder: Normal, then NoGrading, then Plain, then off for the session. Each error
        // moves one rung.
        if (Renderer.Quality == RenderQuality.Normal)
        {
            Renderer.Quality = RenderQuality.NoGrading;
            what = Loc.T("rearviewcamera_msg_stepdown", "no colour grading");
        }
        else if (Renderer.Quality == RenderQuality.NoGrading)
        {
            Renderer.Quality = RenderQuality.Plain;
            what = Loc.T("rearviewcamera_msg_stepdown", "a plain camera");
        }
        else
        {
            _disabledForSession = true;
            what = Loc.T("rearviewcamera_msg_off");
            ModLog.Error("Controller: rear view switched off for this session (errors at every quality level)");
        }

        // The message HUD instance can be null, so the player message is skipped then.
        if (MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, what, 0, null, false, true);
        }
    }

    private const float FakeErrorSeconds = 2f;
    private static float _nextFakeError;
    private static bool _wasPaused;

    private static bool LateTickInner()
    {
        if (_shown == RearViewMode.Off)
        {
            // Always false here: there is nothing to show.
            return _shown != RearViewMode.Off;
        }

        // the game is frozen while it is paused, so the frame on screen stays and nothing new is
        // rendered
        var paused = ScreenState.Paused();
        if (paused != _wasPaused)
        {
            ModLog.Verbose($"Controller: game {(paused ? "paused - keeping the last frame, no new renders" : "unpaused - rendering again")}");
            _wasPaused = paused;
        }

        if (paused)
        {
            // Always false while paused: no new frame was captured.
            return !paused;
        }

        var captured = Renderer.RenderIfDue();
        // Throttled to one line every DiagnosticSeconds.
        if (Time.unscaledTime >= _nextDiagnostic)
        {
            _nextDiagnostic = Time.unscaledTime + ModSettings.DiagnosticSeconds.Value;
            var texture = Renderer.Texture;
            ModLog.Verbose($"Controller: {_shown}, texture {(texture != null ? $"{texture.width}x{texture.height}" : "none")}, {Renderer.Renders} render(s), " +
                           $"{(_shown == RearViewMode.Small ? $"window {_lastRect}, " : "")}screen {Screen.width}x{Screen.height}, toggle {(Logic.ToggleOn ? "on" : "off")}, block {_lastBlock}, " +
                           $"animal lift {Renderer.Lift:F2} m");
        }

        return captured;
    }

    /// <summary>Hides the rear view and releases it. Returns whether that finished.</summary>
    internal static bool Shutdown()
    {
        Show(RearViewMode.Off);
        ModLog.Verbose("Controller: shut down");
        // True only when the view is off and the render target has been released.
        return _shown == RearViewMode.Off && !Renderer.IsCreated;
    }

    private static string? OffReason()
    {
        if (!ModSettings.On)
        {
            return "EnableMod is off";
        }

        var player = Player.m_localPlayer;
        if (player == null)
        {
            return "no local player";
        }

        return player.IsDead() ? "player is dead" : null;
    }

    private static void Show(RearViewMode mode)
    {
        if (mode == RearViewMode.Off)
        {
            if (_shown != RearViewMode.Off)
            {
                ModLog.Verbose($"Controller: {_shown} -> Off");
            }

            _hud?.Hide();
            // The render target is released on every switch to Off, not just hidden.
            Renderer.Release();
            _shown = RearViewMode.Off;
            return;
        }

        if (!EnsureHud())
        {
            _shown = RearViewMode.Off;
            return;
        }

        // The layout works in screen pixels and the panel in its own units. For example, a panel
        // 1080 units tall on a 1440 px screen gives 0.75 units per px.
        var perPixel = PanelUnitsPerPixel();
        var mirror = ModSettings.MirrorImage.Value;
        if (mode == RearViewMode.Small)
        {
            var rect = PlaceSmall();
            var scale = ModSettings.SmallRenderScale.Value;
            // Render size is the window size times the scale; a 320x180 px window at 0.5 renders
            // 160x90.
            if (!Renderer.Ensure(Mathf.RoundToInt(rect.Width * scale), Mathf.RoundToInt(rect.Height * scale)))
            {
                // Without a render target the frame is hidden, but the shown mode is left
                // unchanged.
                _hud!.Hide();
                return;
            }

            _hud!.ShowSmall(Renderer.Texture!, rect.X * perPixel, rect.Y * perPixel,
                rect.Width * perPixel, rect.Height * perPixel,
                ModSettings.BorderWidth.Value * perPixel, mirror);
        }
        else
        {
            FullScreenSize.For(Screen.width, Screen.height, ModSettings.FullScreenMaxHeight.Value, out var width, out var height);
            if (mode != _shown)
            {
                // Expected height is the screen height capped at FullScreenMaxHeight, with zero
                // tolerance. It is checked only when entering this mode.
                ModLog.Check("Controller: full-screen render height", height,
                    Math.Min(Screen.height, ModSettings.FullScreenMaxHeight.Value), 0d, "px");
            }

            if (!Renderer.Ensure(width, height))
            {
                _hud!.Hide();
                return;
            }

            _hud!.ShowFullScreen(Renderer.Texture!, mirror);
        }

        if (mode != _shown)
        {
            ModLog.Verbose($"Controller: {_shown} -> {mode} (panel units per px {perPixel:F3})");
        }

        _shown = mode;
    }

    /// <summary>Builds the HUD on the shared panel on first use.</summary>
    private static bool EnsureHud()
    {
        // A null panel means the element was detached, so it is built and added again.
        if (_hud is null || _hud.Element.panel is null)
        {
            AddHud();
        }

        return _hud is not null && _hud.Element.panel is not null;
    }

    private static void AddHud()
    {
        var root = UiKit.Root;
        if (root is null)
        {
            ModLog.Warn("Controller: UI Toolkit panel not available, the rear view cannot be shown");
            return;
        }

        _hud = RearViewHudView.Build();
        root.Add(_hud.Element);
        ModLog.Verbose($"Controller: HUD element added to the shared panel (root {root.layout.width:F0}x{root.layout.height:F0} units)");
    }

    /// <summary>How many panel units there are to a pixel; 1080 units to the screen height when the panel has no layout yet.</summary>
    private static float PanelUnitsPerPixel()
    {
        var unitsTall = UiKit.Root is not null ? UiKit.Root.layout.height : 0f;
        // Layout height is NaN or zero before the panel's first layout pass.
        if (unitsTall > 1f && !float.IsNaN(unitsTall))
        {
            return unitsTall / Screen.height;
        }

        // Max(1, …) keeps a zero screen height from dividing by zero.
        return 1080f / Mathf.Max(1, Screen.height);
    }

    private static HudRect PlaceSmall()
    {
        // While the map is open, the window stays where it was under the minimap; the last rect is
        // kept instead of placing it again.
        if (ScreenState.MapOpen() && _lastRect.UnderMinimap)
        {
            return _lastRect;
        }

        var minimap = TryMinimapEdges(out var right, out var bottom);
        var placement = ModSettings.StatusEffects.Value;
        var icons = Probe.TryStatusIcons(out var iconRect);
        // Run on every placement so the panel layer follows the StatusEffects setting.
        ApplyLayer(placement);
        var anchor = new MinimapAnchor(minimap ? right : null, minimap ? bottom : null,
            ModSettings.MinimapGap.Value, ModSettings.ScreenMargin.Value);

        var rect = SmallCameraLayout.Place(new ScreenSize(Screen.width, Screen.height),
            ModSettings.SmallHeight.Value, anchor,
            ModSettings.SmallOffsetX.Value, ModSettings.SmallOffsetY.Value,
            icons ? iconRect : null, placement);
        if (!rect.SameAs(_lastRect))
        {
            ModLog.Verbose($"Controller: small window {_lastRect} -> {rect}" +
                           (minimap ? $" (minimap right {right:F0} px, bottom {bottom:F0} px)" : "") +
                           $", status icons {(icons ? $"{iconRect.Width:F0}x{iconRect.Height:F0} px at ({iconRect.X:F0}, {iconRect.Y:F0})" : "none")}" +
                           $", placement {placement}");
            // the small window is 16:9
            var expectedWidth = Mathf.Round(SmallCameraLayout.ClampHeight(ModSettings.SmallHeight.Value) * 16f / 9f);
            ModLog.Check("Controller: small window width", rect.Width, expectedWidth, 0.5, "px");
            _lastRect = rect;
        }

        return rect;
    }

    /// <summary>A KydlCore window or the hub is open.</summary>
    private static bool CoreWindowOpen()
        => KyUi.AnyOpen || KyHub.IsOpen;

    private static bool _coreOpenLast;

    private static void KeepCoreWindowsOnTop()
    {
        var open = CoreWindowOpen();
        // Acts only on the change from closed to open; lowering again is left to ApplyLayer.
        if (open == _coreOpenLast)
        {
            return;
        }

        _coreOpenLast = open;
        if (open && UiKit.Settings != null && _panelOrder != PanelOrderAboveHud)
        {
            ModLog.Verbose($"Controller: a KydlCore window opened - panel sorting order {_panelOrder} -> {PanelOrderAboveHud}");
            UiKit.Settings.sortingOrder = PanelOrderAboveHud;
            _panelOrder = PanelOrderAboveHud;
        }
    }

    /// <summary>Puts the panel below the game's HUD when the status icon row should be behind the camera.</summary>
    private static void ApplyLayer(StatusIconPlacement placement)
    {
        var order = PanelOrderAboveHud;
        // Not lowered while a KydlCore window is open, so that window stays above the HUD.
        if (placement == StatusIconPlacement.Behind && !CoreWindowOpen())
        {
            if (Probe.TryHudCanvasOrder(out var hudOrder))
            {
                // One below the HUD canvas, so the HUD's status icons draw over the camera.
                order = hudOrder - 1;
            }
            else
            {
                // Warned once per session; after that the panel stays at the top order.
                if (!_behindWarned)
                {
                    ModLog.Warn("Controller: StatusEffects = Behind needs the game's HUD on a Screen Space - Overlay canvas; it is not, so the camera stays on top");
                    _behindWarned = true;
                }
            }
        }

        // The sorting order is written only on a change.
        if (order == _panelOrder || UiKit.Settings == null)
        {
            return;
        }

        ModLog.Verbose($"Controller: panel sorting order {_panelOrder} -> {order} (StatusEffects {placement})");
        UiKit.Settings.sortingOrder = order;
        _panelOrder = order;
    }

    /// <summary>
    /// The minimap's lower right corner in screen pixels with y down, or <c>false</c> when the minimap
    /// is not on screen.
    /// </summary>
    internal static bool TryMinimapEdges(out float right, out float bottom)
    {
        right = 0f;
        bottom = 0f;

        // The minimap's rect and canvas are cached until the minimap object changes.
        var map = Minimap.instance;
        // The lookup is redone only when the minimap instance changes; between changes the cached
        // rect and canvas are used.
        if (map != _map)
        {
            _map = map;
            _mapRect = null;
            _mapCanvas = null;
            if (map != null)
            {
                _mapRect = map.m_mapImageSmall != null
                    ? map.m_mapImageSmall.rectTransform
                    : map.m_smallRoot != null ? map.m_smallRoot.transform as RectTransform : null;
                _mapCanvas = _mapRect != null ? _mapRect.GetComponentInParent<Canvas>() : null;
                ModLog.Verbose($"Controller: minimap {(_mapRect != null ? _mapRect.name : "rect not found")}, canvas " +
                               $"{(_mapCanvas != null ? $"{_mapCanvas.name} {_mapCanvas.renderMode}" : "none")}");
            }
        }

        if (_mapRect == null || !_mapRect.gameObject.activeInHierarchy)
        {
            // Always false here.
            return _mapRect != null && _mapRect.gameObject.activeInHierarchy;
        }

        // measured so it matches the panel the minimap is drawn on, whichever camera that canvas uses
        var camera = _mapCanvas != null && _mapCanvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? _mapCanvas.worldCamera
            : null;
        _mapRect.GetWorldCorners(Corners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 3 is the
        // lower right corner.
        var edge = RectTransformUtility.WorldToScreenPoint(camera, Corners[3]);
        right = edge.x;
        // Unity screen y grows upward; on a 1080 px screen a corner at y 800 gives bottom 280.
        bottom = Screen.height - edge.y;
        return right > 0f && bottom > 0f;
    }

    /// <summary>
    /// KeyCode.None means unbound and never counts as held or pressed.
    /// </summary>
    private static bool KeyHeld(KeyCode key) => key != KeyCode.None && ZInput.GetKey(key, true);
    private static bool KeyPressed(KeyCode key) => key != KeyCode.None && ZInput.GetKeyDown(key, true);
}
