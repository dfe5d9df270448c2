namespace RearViewCamera.Logic
{
    using System;

    // Pure layout arithmetic, no Unity types.

    // The size of the full-screen rear view for one screen size. Width follows the real screen aspect
    // ratio (21:9, 16:9, 16:10, 4:3 ...); the height stays capped so the render texture stays cheap to
    // draw.
    internal static class FullScreenSize
    {
        internal const int DefaultMaxHeight = 1080;

        internal static void For(int screenWidth, int screenHeight, int maxHeight,
            out int width, out int height)
        {
            // Both screen sides are raised to at least 16 so the division below never divides by
            // zero.
            screenWidth = Math.Max(ScreenEdge, screenWidth);
            screenHeight = Math.Max(ScreenEdge, screenHeight);
            // For 2560x1080 with max 1080 the height is 1080 and the width 2560; for 3840x2160 the
            // height is 1080 and the width 1920.
            height = Math.Max(ScreenEdge, Math.Min(screenHeight, maxHeight));
            width = (int)Math.Round((double)screenWidth * height / screenHeight);
        }

        private const int ScreenEdge = 16;
    }

    internal static class KeyConflict
    {
        private const int NoKey = 0;

        // The key to use: the one configured when nothing else uses it, the backup when the configured
        // one is taken, none when both are. `taken` reports whether some other mod holds a key.
        internal static KeyState Resolve(int configured, int backup, Func<int, bool> taken, out int used)
        {
            // A zero configured key means unbound; in that case the backup is never tried.
            if (configured == NoKey)
            {
                used = NoKey;
                return KeyState.Unbound;
            }
            if (!taken(configured))
            {
                used = configured;
                return KeyState.Free;
            }
            // The backup is used only when the configured key is taken; when both are taken the
            // result is Off with no key.
            if (!taken(backup))
            {
                used = backup;
                return KeyState.Backup;
            }
            used = NoKey;
            return KeyState.Off;
        }
    }

    // The camera rising to clear an occluder's top, and easing back once there is nothing left to
    // clear, working only in the vertical plane.
    internal static class OccluderLift
    {
        // The height to raise the camera by to clear the occluder, capped at maxRaise, and the pitch
        // that looks down over it across lookAhead; 0 and no pitch when the eye is already higher.
        internal static void For(float eyeY, float occluderTopY, float clearance, float maxRaise,
            float lookAhead, out float raise, out float pitchDegrees)
        {
            // Eye at 1.5, top at 1.8, clearance 0.3 gives a raise of 0.6, capped at maxRaise; a
            // negative result becomes 0.
            raise = Math.Max(0.0f, Math.Min(maxRaise, occluderTopY + clearance - eyeY));
            // A raise of 1 across a lookAhead of 1 gives 45 degrees; the pitch is held below 90 so
            // the view never points straight down.
            pitchDegrees = raise > 0.0f && lookAhead > 0.0f
                ? (float)Math.Min(MaxPitchDegrees, Math.Atan2(raise, lookAhead) * DegreesPerRadian)
                : 0.0f;
        }

        // The raise moving toward its target by at most speed * seconds.
        internal static float Toward(float current, float target, float speed, float seconds)
        {
            // A negative speed or time counts as no movement.
            var step = Math.Max(0.0f, speed * seconds);
            // Snaps to the target when it is within one step, so the value never overshoots or
            // oscillates around it.
            if (Math.Abs(target - current) <= step) { return target; }
            return current + Math.Sign(target - current) * step;
        }

        private const float MaxPitchDegrees = 89.0f;

        private const double DegreesPerRadian = 180.0 / Math.PI;
    }

    // The key logic. No keys are read here: the caller samples the current key state every frame and
    // passes it in, which keeps the logic deterministic and testable.
    internal sealed class RearViewKeyLogic
    {
        private readonly Action<string> _log;
        private bool _toggleOn;
        private bool _suppressed;
        private bool _modeKnown;
        private SmallCameraMode _mode;
        private RearViewMode _current;

        internal RearViewKeyLogic(Action<string> log)
        {
            // A null log becomes a no-op, so the log calls never need a null check.
            _log = log ?? delegate { };
            _log("RearViewKeyLogic: created (toggle off, mode Off)");
        }

        internal RearViewMode Current
        {
            get { return _current; }
        }

        internal bool ToggleOn
        {
            get { return _toggleOn; }
        }

        internal bool Suppressed
        {
            get { return _suppressed; }
        }

        // Apply this frame's key state and return the state to show.
        //
        // The rule:
        //   Toggle mode: each press of the small-camera key flips the small camera on or off.
        //   Hold mode: the small camera is shown exactly while its key is held.
        //   The full-screen view is shown while its key is held and wins over the small camera.
        //
        // While text entry or a UI-opening key is active, input is suppressed entirely: no key
        // press is counted and no toggle changes - otherwise typing a letter the rear-view key is bound
        // to would flip that camera while the player is typing. After a block the keys must be released
        // once before input is accepted again, otherwise a block that started while a key was still held
        // would immediately re-trigger the toggle for a press of that key delivered later: the logic only
        // ever sees "currently pressed", so a key that is still held when the block ends looks exactly
        // like a fresh press.
        internal RearViewMode Step(RearViewKeys keys, SmallCameraMode mode)
        {
            // Done first so a mode switch resets the toggle before this frame's press can flip it.
            TrackModeChange(mode);

            RearViewMode desired;
            string why;
            if (keys.Blocked || keys.UiOpeningKey)
            {
                if (!_suppressed)
                {
                    _log("RearViewKeyLogic: keys suppressed ("
                        + (keys.Blocked ? "text entry open" : "UI-opening key pressed")
                        + "), toggle stays " + OnOff(_toggleOn));
                }
                _suppressed = true;
                desired = KeptMode();
                why = "keys suppressed";
            }
            else if (_suppressed && (keys.SmallHeld || keys.FullHeld))
            {
                desired = KeptMode();
                why = "waiting until both keys are released after a block";
            }
            else if (keys.ScreenHidden)
            {
                // An inventory, menu or loading screen is open: hide all rear views, as if no key were
                // held. Nothing else about their state changes - the toggle flag is untouched - so closing
                // the screen puts the rear view back without the player having to press its key again.
                desired = RearViewMode.Off;
                why = "inventory / menu / loading screen open (state kept: toggle " + OnOff(_toggleOn) + ")";
            }
            else
            {
                // Suppression ends here only; a hidden screen above does not clear it.
                if (_suppressed)
                {
                    _suppressed = false;
                    _log("RearViewKeyLogic: keys released after a block, input accepted again");
                }
                desired = keys.MapOpen ? DecideOnMap(keys, out why) : Decide(keys, out why);
            }

            if (desired != _current)
            {
                _log("RearViewKeyLogic: " + _current + " -> " + desired + " (" + why + "; " + keys + ", mode "
                    + _mode + ")");
                _current = desired;
            }
            return _current;
        }

        private RearViewMode Decide(RearViewKeys keys, out string why)
        {
            // The toggle flips even while the full-screen key is held, so it can already be on
            // when that key is released.
            if (_mode == SmallCameraMode.Toggle && keys.SmallPressed)
            {
                _toggleOn = !_toggleOn;
                _log("RearViewKeyLogic: small-camera key pressed, toggle now " + OnOff(_toggleOn));
            }
            if (keys.FullHeld)
            {
                why = "full-screen key held";
                return RearViewMode.FullScreen;
            }
            if (_mode == SmallCameraMode.Hold && keys.SmallHeld)
            {
                why = "small-camera key held (Hold mode)";
                return RearViewMode.Small;
            }
            if (_mode == SmallCameraMode.Toggle && _toggleOn)
            {
                why = "toggle on";
                return RearViewMode.Small;
            }
            why = _mode == SmallCameraMode.Toggle ? "toggle off, full-screen key not held" : "no key held";
            return RearViewMode.Off;
        }

        // While the large map is open nothing new is shown: the small-camera key can only turn the
        // toggle off, the full-screen key is ignored, and a small camera that was already shown (or a
        // toggle left on behind the full-screen view) stays as the small camera.
        private RearViewMode DecideOnMap(RearViewKeys keys, out string why)
        {
            // Read before anything changes, so it reflects what was shown on the previous frame.
            var wasOnOnMap = _current == RearViewMode.Small;
            if (_mode == SmallCameraMode.Toggle && keys.SmallPressed)
            {
                if (_toggleOn)
                {
                    _toggleOn = false;
                    _log("RearViewKeyLogic: small-camera key pressed on the large map, toggle now off");
                }
                else
                {
                    _log("RearViewKeyLogic: small-camera key pressed on the large map while off - ignored (the map may only hide it)");
                }
            }
            if (keys.FullHeld && _current != RearViewMode.FullScreen)
            {
                _log("RearViewKeyLogic: full-screen key held on the large map - ignored");
            }
            // Coming from the full-screen view with the toggle on falls back to the small camera,
            // not to nothing.
            if (_mode == SmallCameraMode.Toggle && _toggleOn && (wasOnOnMap || _current == RearViewMode.FullScreen))
            {
                why = "large map open, small camera was shown and stays";
                return RearViewMode.Small;
            }
            if (_mode == SmallCameraMode.Hold && keys.SmallHeld && wasOnOnMap)
            {
                why = "large map open, small-camera key still held";
                return RearViewMode.Small;
            }
            why = "large map open, nothing new is shown";
            return RearViewMode.Off;
        }

        // What a suppressed block leaves on: the small camera when its toggle is on, otherwise nothing.
        private RearViewMode KeptMode()
        {
            if (_mode == SmallCameraMode.Toggle && _toggleOn)
            {
                return RearViewMode.Small;
            }
            return RearViewMode.Off;
        }

        // The toggle is reset to off whenever the small-camera mode changes.
        private void TrackModeChange(SmallCameraMode mode)
        {
            // The first call only records the mode; the toggle is reset only on a real change
            // afterwards.
            if (_modeKnown && mode == _mode) { return; }
            if (_modeKnown)
            {
                _log("RearViewKeyLogic: small-camera mode " + _mode + " -> " + mode
                    + (_toggleOn ? ", toggle reset to off" : ""));
                _toggleOn = false;
            }
            else
            {
                _log("RearViewKeyLogic: small-camera mode " + mode);
            }
            _mode = mode;
            _modeKnown = true;
        }

        private static string OnOff(bool on)
        {
            return on ? "on" : "off";
        }
    }

    internal struct RearViewKeys
    {
        // The small camera's key is held or was pressed this frame.
        internal bool SmallHeld;
        internal bool SmallPressed;

        internal bool FullHeld;

        // Text entry (console, chat, text field) that must not toggle anything.
        internal bool Blocked;

        // A key that opens a UI was pressed - suppressed like text entry.
        internal bool UiOpeningKey;

        // The large map is open.
        internal bool MapOpen;

        // Inventory, pause or any other screen that hides every rear view while it is open.
        internal bool ScreenHidden;

        public override string ToString()
        {
            return "small held " + SmallHeld + ", small pressed " + SmallPressed
                + ", full held " + FullHeld + ", blocked " + Blocked
                + ", ui key " + UiOpeningKey + ", map " + MapOpen + ", screen hidden " + ScreenHidden;
        }
    }

    // A rectangle on screen, in screen pixels with (0,0) at the top left.
    internal struct HudRect
    {
        private const float SameTolerance = 0.5f;

        internal float X;
        internal float Y;
        internal float Width;
        internal float Height;
        internal bool Clamped;
        internal bool UnderMinimap;

        // True when the status icons were in the way and the rear view was dropped below them.
        internal bool UnderIcons;

        internal float Right
        {
            get { return X + Width; }
        }

        internal float Bottom
        {
            get { return Y + Height; }
        }

        internal bool SameAs(HudRect o)
        {
            // Two rectangles count as the same when every edge differs by less than half a pixel,
            // so sub-pixel jitter does not count as a move.
            return Math.Abs(X - o.X) < SameTolerance && Math.Abs(Y - o.Y) < SameTolerance
                && Math.Abs(Width - o.Width) < SameTolerance && Math.Abs(Height - o.Height) < SameTolerance;
        }

        public override string ToString()
        {
            return Width.ToString("F0") + "x" + Height.ToString("F0") + " px at ("
                + X.ToString("F0") + ", " + Y.ToString("F0") + ")"
                + (UnderMinimap ? " under the minimap" : " top-right (no minimap)")
                + (UnderIcons ? ", below the status icons" : "")
                + (Clamped ? ", pushed inside the screen" : "");
        }
    }

    // The small camera's rectangle, fitted in below the minimap so the minimap stays unobstructed.
    //
    // The rectangle's height is a setting of its own, 360 to 540 px; its width is 16:9 of the height.
    internal static class SmallCameraLayout
    {
        // The height range offered in the settings, px.
        internal const int MinHeight = 360;
        internal const int MaxHeight = 540;
        internal const int DefaultHeight = 450;

        private const float ClampTolerance = 0.01f;

        // The height held inside MinHeight..MaxHeight, whatever is asked for.
        internal static int ClampHeight(int height)
        {
            return Math.Max(MinHeight, Math.Min(MaxHeight, height));
        }

        // The width the height implies at 16:9, rounded.
        internal static int WidthFor(int height)
        {
            // 360 gives 640 and 540 gives 960; heights out of range are clamped first.
            return (int)Math.Round(ClampHeight(height) * 16.0 / 9.0);
        }

        // The rectangle for the given screen. `mapRight`/`mapBottom` are the right and bottom edges of
        // the visible minimap panel; null when it is hidden, in which case the camera sits in the
        // top-right corner. `icons` is the on-screen footprint of the status effect icons when that is
        // OnTop (otherwise null or unused), which would otherwise cover the camera outright - the camera
        // is then dropped below them rather than obscure the player's buff/debuff indicators.
        internal static HudRect Place(int screenWidth, int screenHeight, int height,
            float? mapRight, float? mapBottom, float gap, float margin,
            float offsetX, float offsetY, HudRect? icons = null,
            StatusIconPlacement placement = StatusIconPlacement.OnTop)
        {
            var h = ClampHeight(height);
            var width = WidthFor(h);
            var underMap = mapRight.HasValue && mapBottom.HasValue;
            var right = underMap ? mapRight.Value : screenWidth - margin;
            var top = underMap ? mapBottom.Value + gap : margin;

            var icons_under = false;
            // Only status icons drawn OnTop can cover the camera.
            if (placement == StatusIconPlacement.OnTop && icons.HasValue
                && icons.Value.Width > 0.0f && icons.Value.Height > 0.0f)
            {
                var i = icons.Value;
                var cameraLeft = right - width + offsetX;
                // The overlap test is horizontal plus "icons reach below the planned top"; icons
                // above the top with a gap to spare leave the camera where it was.
                if (i.X < right + offsetX && i.Right > cameraLeft && i.Bottom + gap > top)
                {
                    top = i.Bottom + gap;
                    icons_under = true;
                }
            }

            var x = right - width + offsetX;
            var y = top + offsetY;
            // Pushed back inside the screen after the offsets; when the rectangle is wider than
            // the screen it is pinned to 0.
            var px = Clamp(x, 0.0f, Math.Max(0.0f, screenWidth - width));
            var py = Clamp(y, 0.0f, Math.Max(0.0f, screenHeight - h));
            return new HudRect
            {
                X = px,
                Y = py,
                Width = width,
                Height = h,
                UnderMinimap = underMap,
                UnderIcons = icons_under,
                Clamped = Math.Abs(px - x) > ClampTolerance || Math.Abs(py - y) > ClampTolerance,
            };
        }

        private static float Clamp(float v, float min, float max)
        {
            return v < min ? min : (v > max ? max : v);
        }
    }
}
