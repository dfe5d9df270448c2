/*
 * Gives the rear camera the game camera's colour grading by cloning the game's post-processing
 * profile, stripping the clone to grading and user LUT, and attaching it through a new
 * PostProcessingBehaviour on the rear camera. Attach must succeed first, because Refresh does
 * nothing until Active is true. Refresh then polls at most once per RefreshSeconds and re-copies
 * when the game swaps profile objects or changes a signed grading value. CopyProfile updates
 * _source, _sourceName, _signature and _copy together, so later comparisons and logs always
 * describe the live copy. Detach destroys the added behaviour and the clone.
 */
using System.Text;
using KydlCore.Common;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace RearViewCamera.Rendering
{
    /// <summary>
    /// Shares the game camera's graded look with the rear-view camera.
    ///
    /// The game camera's post-processing profile is COPIED onto the rear
    /// camera and every effect except colour grading and the user LUT is
    /// switched off on the copy, so the game's own profile is never changed.
    /// </summary>
    internal sealed class RearColorGrading
    {
        /// <summary>
        /// Measured against Time.unscaledTime, so the check keeps running when Time.timeScale is
        /// zero.
        /// </summary>
        private const float RefreshSeconds = 1f;

        /// <summary>
        /// The component added to the rear camera's object; this class owns it and Detach destroys
        /// it.
        /// </summary>
        private PostProcessingBehaviour _behaviour;
        /// <summary>
        /// The clone this class owns; the game's profile in _source is never destroyed here.
        /// </summary>
        private PostProcessingProfile _copy;
        /// <summary>
        /// Compared by reference in Refresh to spot a swapped profile object.
        /// </summary>
        private PostProcessingProfile _source;
        private string _sourceName = "";
        private string _signature = "";
        /// <summary>
        /// Starts at zero, so the first Refresh after Attach checks at once.
        /// </summary>
        private float _nextRefresh;

        internal bool Active => _behaviour != null && _behaviour.enabled && _copy != null;

        /// <summary>
        /// Adds the grading behaviour to the rear camera, using a copy of the
        /// game camera's profile. Returns whether grading is active.
        /// </summary>
        internal bool Attach(Camera rear, Camera game)
        {
            if (rear == null) return Active;
            // Already attached to this same object, so no second behaviour is added and no second
            // clone is made.
            if (Active && _behaviour.gameObject == rear.gameObject) return Active;
            var behaviour = game != null ? game.GetComponent<PostProcessingBehaviour>() : null;
            // Needs both the behaviour and a profile on it; otherwise it warns and leaves the
            // current state as it is.
            if (behaviour == null || behaviour.profile == null)
            {
                ModLog.Warn("ColorGrading: the game camera has no post-processing profile (" +
                            (game != null ? game.name : "no game camera") + ") - rear view stays ungraded");
                return Active;
            }
            Detach();
            CopyProfile(behaviour.profile);
            _behaviour = rear.gameObject.AddComponent<PostProcessingBehaviour>();
            _behaviour.profile = _copy;
            return Active;
        }

        /// <summary>
        /// Periodic upkeep: re-finds the game camera's profile and re-copies
        /// only when it has new values. Returns whether grading is active.
        /// </summary>
        internal bool Refresh(Camera game)
        {
            if (!Active || Time.unscaledTime < _nextRefresh) return Active;
            // Scheduled before the lookup, so a missing game profile also waits a full interval
            // before the next try.
            _nextRefresh = Time.unscaledTime + RefreshSeconds;
            var behaviour = game != null ? game.GetComponent<PostProcessingBehaviour>() : null;
            var profile = behaviour != null ? behaviour.profile : null;
            if (profile == null) return Active;
            var signature = Signature(profile);
            // Either a different profile object or a changed signed value forces a re-copy. For
            // example, saturation going from 1 to 1.2 changes the signature string.
            if (profile == _source && signature == _signature) return Active;
            ModLog.Verbose("ColorGrading: game profile changed ('" + _sourceName + "' -> '" + profile.name + "', " +
                           _signature + " -> " + signature + "), copying again");
            // The old clone is destroyed before it is replaced; the behaviour is kept and only its
            // profile is reassigned.
            Object.Destroy(_copy);
            CopyProfile(profile);
            _behaviour.profile = _copy;
            return Active && _signature == signature;
        }

        private void CopyProfile(PostProcessingProfile profile)
        {
            _source = profile;
            _sourceName = profile.name;
            _signature = Signature(profile);
            // Instantiate makes a separate profile asset, so the stripping below touches only the
            // clone.
            _copy = Object.Instantiate(profile);
            _copy.name = "RearViewCamera_" + _sourceName;

            // On the copy only: colour grading and the user LUT stay,
            // everything else goes.
            string gameOn = Enabled(_copy), kept;
            KeepColourOnly(_copy);
            kept = Enabled(_copy);
            ModLog.Verbose("ColorGrading: profile '" + _sourceName + "' copied; game has [" + gameOn + "], rear keeps [" + kept + "]" +
                           (_copy.colorGrading.enabled
                               ? ", tonemapper " + _copy.colorGrading.settings.tonemapping.tonemapper +
                                 ", post exposure " + _copy.colorGrading.settings.basic.postExposure +
                                 ", saturation " + _copy.colorGrading.settings.basic.saturation +
                                 ", contrast " + _copy.colorGrading.settings.basic.contrast +
                                 ", temperature " + _copy.colorGrading.settings.basic.temperature
                               : ""));
            // The clone stays attached even with grading off; only the user LUT can then still
            // apply.
            if (!_copy.colorGrading.enabled)
                ModLog.Verbose("ColorGrading: colour grading is OFF in the game profile '" + _sourceName +
                               "' - rear view ungraded too");
        }

        /// <summary>
        /// Joins grading enabled, user LUT enabled, tonemapper and the basic grading values with
        /// slashes. Refresh re-copies only when one of these values or the source object changes.
        /// </summary>
        private static string Signature(PostProcessingProfile p)
        {
            var b = p.colorGrading.settings.basic;
            return p.colorGrading.enabled + "/" + p.userLut.enabled + "/" +
                   p.colorGrading.settings.tonemapping.tonemapper + "/" +
                   b.postExposure + "/" + b.temperature + "/" + b.tint + "/" + b.hueShift + "/" +
                   b.saturation + "/" + b.contrast;
        }

        internal bool Detach()
        {
            if (_behaviour != null) Object.Destroy(_behaviour);
            if (_copy != null) Object.Destroy(_copy);
            // Checked before the fields are cleared, so the log line appears only when something
            // was attached.
            bool hadWork = _behaviour != null || _copy != null;
            _behaviour = null;
            _copy = null;
            if (hadWork) ModLog.Verbose("ColorGrading: removed (profile copy of '" + _sourceName + "' destroyed)");
            // Always true, since both fields were just set to null.
            return _behaviour == null && _copy == null;
        }

        /// <summary>
        /// Switches every effect except colour grading and the user LUT OFF.
        /// </summary>
        private static void KeepColourOnly(PostProcessingProfile p)
        {
            // Colour grading and user LUT are not touched here, so they keep whatever state the
            // game profile had.
            p.debugViews.enabled = false;
            p.fog.enabled = false;
            p.antialiasing.enabled = false;
            p.ambientOcclusion.enabled = false;
            p.screenSpaceReflection.enabled = false;
            p.depthOfField.enabled = false;
            p.motionBlur.enabled = false;
            p.eyeAdaptation.enabled = false;
            p.bloom.enabled = false;
            p.chromaticAberration.enabled = false;
            p.grain.enabled = false;
            p.vignette.enabled = false;
            p.dithering.enabled = false;
        }

        /// <summary>Which effects are on in a profile - logged for both profiles.</summary>
        private static string Enabled(PostProcessingProfile p)
        {
            var sb = new StringBuilder();
            // Adds ", " only before entries after the first; with fog and bloom on, the result is
            // "fog, bloom".
            void Add(string n, bool on) { if (on) { sb.Append(sb.Length > 0 ? ", " : "").Append(n); } }
            Add("fog", p.fog.enabled);
            Add("AA", p.antialiasing.enabled);
            Add("AO", p.ambientOcclusion.enabled);
            Add("SSR", p.screenSpaceReflection.enabled);
            Add("DoF", p.depthOfField.enabled);
            Add("motion blur", p.motionBlur.enabled);
            Add("eye adaptation", p.eyeAdaptation.enabled);
            Add("bloom", p.bloom.enabled);
            Add("colour grading", p.colorGrading.enabled);
            Add("user LUT", p.userLut.enabled);
            Add("chromatic aberration", p.chromaticAberration.enabled);
            Add("grain", p.grain.enabled);
            Add("vignette", p.vignette.enabled);
            Add("dithering", p.dithering.enabled);
            // An empty result becomes "nothing", so the log never shows empty brackets.
            return sb.Length > 0 ? sb.ToString() : "nothing";
        }
    }
}
