/*
 * Turns one frame's key snapshot into the rear view mode to show, keeping the small camera toggle,
 * the block suppression and the last answer between frames. Step is the only entry point: it first
 * records the small camera mode, then checks in order a block or UI-opening key, rear view keys
 * still held after a block, a hidden screen, and finally the large map rule or the normal rule.
 * Decide and DecideOnMap may flip or clear the toggle. KeptMode supplies the answer while input is
 * suppressed. RearViewKeys carries one frame's booleans and prints them for the log.
 */
using System;
using RearViewCamera.Core;

namespace RearViewCamera.Logic
{
    /// <summary>
    /// The per-frame decision of the rear-view mod: reads the key state and
    /// answers which mode the rear view must be in right now. Holds the small
    /// camera toggle and the mode it was toggled for.
    /// </summary>
    /// <remarks>
    /// Covers the hidden screens, the text-entry input block, the UI-opening
    /// keys, the toggle, hold keys, and a mode change with its hold suppression.
    /// A pure class: every input enters through calls and the answer is
    /// returned. The mod's log reaches it as a delegate.
    /// </remarks>
    internal sealed class RearViewKeyLogic
    {
        /// <summary>
        /// Never null after construction: a missing delegate becomes a no-op, so every _log call
        /// below can skip a null check.
        /// </summary>
        readonly Action<string> _log;
        bool _toggleOn;
        /// <summary>
        /// Set on any frame with a block or UI-opening key and cleared only on a later frame that
        /// has no block, no rear view key held and no hidden screen, so a key that was down during
        /// a block cannot start a view.
        /// </summary>
        bool _suppressed;
        /// <summary>
        /// False until the first Step, so the first mode seen is recorded without resetting the
        /// toggle.
        /// </summary>
        bool _modeKnown;
        SmallCameraMode _mode;
        /// <summary>
        /// The last answer returned; DecideOnMap reads it to tell what was already on screen, and
        /// Step compares against it to log only changes. Off before the first Step.
        /// </summary>
        RearViewMode _current;

        internal RearViewKeyLogic(Action<string> log)
        {
            if (RuleLog.IsOn()) RuleLog.Verbose(string.Format("RearViewKeyLogic.RearViewKeyLogic(log={0})", log));
            _log = log ?? (_ => {});
            _log("RearViewKeyLogic: created (toggle off, mode Off)");
        }

        internal RearViewMode Current { get { return _current; } }
        internal bool ToggleOn { get { return _toggleOn; } }
        internal bool Suppressed { get { return _suppressed; } }

        /// <summary>
        /// Called once per frame with the key state and the effective small
        /// camera mode; answers the mode the rear view must be in right now.
        /// </summary>
        internal RearViewMode Step(RearViewKeys keys, SmallCameraMode mode)
        {
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Step", 2.0, string.Format("RearViewKeyLogic.Step(keys={0}, mode={1})", keys, mode));
            // Runs before any decision, so a mode change clears the toggle in the same frame that
            // first sees the new mode.
            TrackModeChange(mode);
            string why;
            RearViewMode want;
            // A block outranks the key rules, so the toggled small camera is kept, not switched
            // off, while chat or a UI key is active; a hiding screen still hides it.
            if (keys.Blocked || keys.UiOpeningKey)
            {
                if (!_suppressed)
                {
                    _log("RearViewKeyLogic: keys suppressed (" +
                        (keys.Blocked ? "text entry open" : "UI-opening key pressed") +
                        "), toggle stays " + OnOff(_toggleOn));
                }
                _suppressed = true;
                // Example: Toggle mode, toggle on, chat opened: KeptMode answers Small and the
                // picture stays. In Hold mode it answers Off, even with the key held.
                want = keys.ScreenHidden ? RearViewMode.Off : KeptMode();
                why = "keys suppressed";
            }
            else
            {
                // Example: the small key is held while chat closes: the block ends, but this
                // branch keeps the kept mode every frame until the key goes up, so the held key
                // neither toggles nor shows the Hold picture.
                if (_suppressed && (keys.SmallHeld || keys.FullHeld) && !keys.ScreenHidden)
                {
                    want = KeptMode();
                    why = "waiting until both keys are released after a block";
                }
                else if (keys.ScreenHidden)
                {
                    // The toggle is left as it is, so the small camera comes back by itself when
                    // the screen closes with the toggle still on. Suppression is not cleared here
                    // either.
                    want = RearViewMode.Off;
                    why = "inventory / menu / loading screen open (state kept: toggle " + OnOff(_toggleOn) + ")";
                }
                else
                {
                    if (_suppressed)
                    {
                        _suppressed = false;
                        _log("RearViewKeyLogic: keys released after a block, input accepted again");
                    }
                    // The map rule and the normal rule both read and may change _toggleOn; only
                    // one of them runs per frame.
                    want = keys.MapOpen ? DecideOnMap(keys, out why) : Decide(keys, out why);
                }
            }
            // The log records transitions only, so a steady state writes nothing each frame.
            if (want != _current)
            {
                _log("RearViewKeyLogic: " + _current + " -> " + want + " (" + why + "; " + keys + ", mode " + _mode + ")");
                _current = want;
            }
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Step:78", 2.0, string.Format("RearViewKeyLogic.Step: returns {0} (line 78)", _current));
            return _current;
        }

        RearViewMode Decide(RearViewKeys keys, out string why)
        {
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Decide", 2.0, string.Format("RearViewKeyLogic.Decide(keys={0})", keys));
            // The toggle flips before the full-screen check: pressing the small key while holding
            // the full-screen key still flips it, and the picture shows Small once the full-screen
            // key is released.
            if (_mode == SmallCameraMode.Toggle && keys.SmallPressed)
            {
                _toggleOn = !_toggleOn;
                _log("RearViewKeyLogic: small-camera key pressed, toggle now " + OnOff(_toggleOn));
            }
            // The full-screen key wins over both small camera modes and over the toggle.
            if (keys.FullHeld)
            {
                why = "full-screen key held";
                if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Decide:90", 2.0, string.Format("RearViewKeyLogic.Decide: returns {0} (line 90)", RearViewMode.FullScreen));
                return RearViewMode.FullScreen;
            }
            // In Hold mode the toggle never flips, because only Toggle mode flips it and a change
            // into Hold resets it, so this held key is the only way to show Small.
            if (_mode == SmallCameraMode.Hold && keys.SmallHeld)
            {
                why = "small-camera key held (Hold mode)";
                if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Decide:91", 2.0, string.Format("RearViewKeyLogic.Decide: returns {0} (line 91)", RearViewMode.Small));
                return RearViewMode.Small;
            }
            if (_mode == SmallCameraMode.Toggle && _toggleOn)
            {
                why = "toggle on";
                if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Decide:92", 2.0, string.Format("RearViewKeyLogic.Decide: returns {0} (line 92)", RearViewMode.Small));
                return RearViewMode.Small;
            }
            why = _mode == SmallCameraMode.Toggle ? "toggle off, full-screen key not held" : "no key held";
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.Decide:94", 2.0, string.Format("RearViewKeyLogic.Decide: returns {0} (line 94)", RearViewMode.Off));
            return RearViewMode.Off;
        }

        RearViewMode DecideOnMap(RearViewKeys keys, out string why)
        {
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.DecideOnMap", 2.0, string.Format("RearViewKeyLogic.DecideOnMap(keys={0})", keys));
            // Taken before any change below, so it reflects what was on screen in the previous
            // frame.
            bool smallShown = _current == RearViewMode.Small;
            // On the map a press can only turn the toggle off; a press while off changes nothing.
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
            // Only logged; FullHeld changes no state here.
            if (keys.FullHeld && _current != RearViewMode.FullScreen)
            {
                // Starting the enlarged view on the big map would hide it at
                // once and confuse; it starts when the map is closed again.
                _log("RearViewKeyLogic: full-screen key held on the large map - ignored");
            }
            // The small camera already shown stays on; the large map may only
            // hide it. The enlarged view is never shown on top of the map -
            // opening the map out of it drops to the small camera, which the
            // player can keep; the enlarged view starts again on the next key
            // press outside the map.
            if (_mode == SmallCameraMode.Toggle && _toggleOn && (smallShown || _current == RearViewMode.FullScreen))
            {
                // Reached with the toggle on when Small or FullScreen was on screen: FullScreen
                // with the toggle on drops to Small. With the toggle off, FullScreen drops to Off.
                why = "large map open, small camera was shown and stays";
                if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.DecideOnMap:119", 2.0, string.Format("RearViewKeyLogic.DecideOnMap: returns {0} (line 119)", RearViewMode.Small));
                return RearViewMode.Small;
            }
            // Hold mode keeps Small only if it was already shown when the map opened; pressing and
            // holding the key on the map gives Off because smallShown is false.
            if (_mode == SmallCameraMode.Hold && keys.SmallHeld && smallShown)
            {
                why = "large map open, small-camera key still held";
                if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.DecideOnMap:125", 2.0, string.Format("RearViewKeyLogic.DecideOnMap: returns {0} (line 125)", RearViewMode.Small));
                return RearViewMode.Small;
            }
            why = "large map open, nothing new is shown";
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.DecideOnMap:128", 2.0, string.Format("RearViewKeyLogic.DecideOnMap: returns {0} (line 128)", RearViewMode.Off));
            // Covers the toggle off, a Hold key pressed only on the map, and FullScreen in Hold
            // mode.
            return RearViewMode.Off;
        }

        /// <summary>The mode to keep while blocked or hidden: the toggled small camera.</summary>
        RearViewMode KeptMode()
        {
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.KeptMode", 2.0, string.Format("RearViewKeyLogic.KeptMode() - mode={0}, toggle on={1}", _mode, _toggleOn));
            // Only Toggle mode with the toggle on keeps a picture; every other case keeps nothing.
            RearViewMode kept = _mode == SmallCameraMode.Toggle && _toggleOn ? RearViewMode.Small : RearViewMode.Off;
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.KeptMode:135", 2.0, string.Format("RearViewKeyLogic.KeptMode: returns {0} (line 135)", kept));
            return kept;
        }

        /// <summary>
        /// A mode change drops the toggle, so no leftover toggle state produces
        /// a stray switch.
        /// </summary>
        void TrackModeChange(SmallCameraMode mode)
        {
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.TrackModeChange", 2.0, string.Format("RearViewKeyLogic.TrackModeChange(mode={0})", mode));
            // Same mode as the last frame: nothing to do, and the toggle is kept.
            if (_modeKnown && mode == _mode)
            {
                if (RuleLog.IsOn()) RuleLog.Every("RearViewKeyLogic.TrackModeChange:141", 2.0, string.Format("RearViewKeyLogic.TrackModeChange: returns (line 141) - inputs (mode={0})", mode));
                return;
            }
            if (_modeKnown)
            {
                _log("RearViewKeyLogic: small-camera mode " + _mode + " -> " + mode + (_toggleOn ? ", toggle reset to off" : ""));
                // Any change of mode after the first clears the toggle, so switching Toggle to
                // Hold and back starts with the small camera off.
                _toggleOn = false;
            }
            else
            {
                _log("RearViewKeyLogic: small-camera mode " + mode);
            }
            _mode = mode;
            _modeKnown = true;
        }

        static string OnOff(bool on)
        {
            // Shared by the log lines to print the toggle as on or off.
            return on ? "on" : "off";
        }
    }

    /// <summary>
    /// One frame's key state, as the game reports it:
    /// the two rear view keys (held and just-pressed) and the situation around them.
    /// </summary>
    internal struct RearViewKeys
    {
        /// <summary>The small-camera key is held down.</summary>
        internal bool SmallHeld;
        /// <summary>The small-camera key was just pressed.</summary>
        internal bool SmallPressed;
        /// <summary>The full-screen key is held down.</summary>
        internal bool FullHeld;
        /// <summary>
        /// Text entry is open somewhere, so the rear view keys are ignored.
        /// </summary>
        internal bool Blocked;
        /// <summary>
        /// A UI-opening key is pressed this frame, so the rear view keys are ignored.
        /// </summary>
        internal bool UiOpeningKey;
        /// <summary>
        /// The large map is open: nothing new is shown, and the enlarged view
        /// drops to the small camera.
        /// </summary>
        internal bool MapOpen;
        /// <summary>
        /// An inventory, menu or loading screen is open, and the rear view is
        /// shut down while one of them is open.
        /// </summary>
        internal bool ScreenHidden;

        public override string ToString()
        {
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeys.ToString", 2.0, string.Format("RearViewKeys.ToString() - small held={0}, full held={1}", SmallHeld, FullHeld));
            string text = "small held " + SmallHeld + ", small pressed " + SmallPressed +
                ", full held " + FullHeld + ", blocked " + Blocked +
                ", ui key " + UiOpeningKey + ", map " + MapOpen +
                ", screen hidden " + ScreenHidden;
            if (RuleLog.IsOn()) RuleLog.Every("RearViewKeys.ToString:25", 2.0, "RearViewKeys.ToString: returns " + text + " (line 25)");
            return text;
        }
    }
}
