using System;
using Fensaro.Common;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace RearViewCamera.Rendering
{
    /// <summary>
    /// Gives the rear view the game world's colour grading: the game camera's PostProcessingProfile is
    /// copied, every effect but colour grading is switched off in the copy, and the copy is handed to a
    /// PostProcessingBehaviour on the rear camera. The game's own profile is never touched. The copy is
    /// rebuilt whenever the game's profile object or its grading values change.
    /// </summary>
    internal sealed class RearColorGrading
    {
        // Re-asking the game's behaviour every frame would be wasted GetComponent traffic.
        private const float RefreshSeconds = 1f;

        private PostProcessingBehaviour _behaviour;
        private PostProcessingProfile _copy;
        private PostProcessingProfile _source;
        private string _sourceName = "";
        private string _signature = "";
        private float _nextRefresh;

        /// <summary>
        /// Grading counts as active only while the component exists, is enabled and holds a copy.
        /// </summary>
        internal bool Active { get { return _behaviour != null && _behaviour.enabled && _copy != null; } }

        /// <summary>
        /// Puts a graded copy of the game camera's profile on the rear camera, or leaves the rear view
        /// ungraded when the game camera has no profile.
        /// </summary>
        internal bool Attach(Camera rear, Camera game)
        {
            if (rear == null) return Active;
            // When the rear camera already has the component, Attach returns without adding a
            // second one.
            if (Active && _behaviour.gameObject == rear.gameObject) return Active;

            PostProcessingBehaviour gameBehaviour = game != null ? game.GetComponent<PostProcessingBehaviour>() : null;
            PostProcessingProfile profile = gameBehaviour != null ? gameBehaviour.profile : null;

            // A game camera with no profile adds nothing, so the rear view renders without grading
            // and Attach can be tried again later.
            if (profile == null)
            {
                ModLog.Warn("ColorGrading: the game camera has no post-processing profile (" + (game != null ? game.name : "no game camera") + ") - rear view stays ungraded");

                return Active;
            }

            CopyProfile(profile);

            _behaviour = rear.gameObject.AddComponent<PostProcessingBehaviour>();
            _behaviour.profile = _copy;

            return Active;
        }

        /// <summary>
        /// Copies the game's profile again when it was swapped or its grading values changed.
        /// </summary>
        internal bool Refresh(Camera game)
        {
            // Checks run at most once per RefreshSeconds, and never while grading is not active.
            if (!Active || Time.unscaledTime < _nextRefresh) return Active;

            _nextRefresh = Time.unscaledTime + RefreshSeconds;

            PostProcessingBehaviour gameBehaviour = game != null ? game.GetComponent<PostProcessingBehaviour>() : null;
            PostProcessingProfile profile = gameBehaviour != null ? gameBehaviour.profile : null;

            // If the game drops its profile, the last copy is kept.
            if (profile == null) return Active;

            // The game may change values inside the same profile object, so the values are compared
            // as well as the reference.
            string signature = Signature(profile);

            if (profile == _source && signature == _signature) return Active;

            ModLog.Verbose("ColorGrading: game profile changed ('" + _sourceName + "' -> '" + profile.name + "', " + _signature + " -> " + signature + "), copying again");

            // The old copy is destroyed before it is replaced, so copies do not pile up across
            // changes.
            UnityEngine.Object.Destroy(_copy);
            CopyProfile(profile);
            _behaviour.profile = _copy;

            // Right after copying, the new signature equals the stored one, so this is true
            // whenever grading is still active.
            return Active && _signature == signature;
        }

        /// <summary>
        /// Copies the game's profile and trims the copy to colour grading.
        /// </summary>
        private void CopyProfile(PostProcessingProfile profile)
        {
            _source = profile;
            _sourceName = profile.name;
            _signature = Signature(profile);
            // The change applies to a new instance; the game's own profile object keeps its
            // settings.
            _copy = UnityEngine.Object.Instantiate<PostProcessingProfile>(profile);
            _copy.name = "RearViewCamera_" + _sourceName;

            // The enabled list is taken before trimming so the log shows what the game uses next
            // to what the rear view keeps.
            string before = Enabled(_copy);

            KeepColourOnly(_copy);

            ModLog.Verbose("ColorGrading: profile '" + _sourceName + "' copied; game has [" + before + "], rear keeps [" + Enabled(_copy) + "]"
                + (!_copy.colorGrading.enabled ? "" : ", tonemapper " + _copy.colorGrading.settings.tonemapping.tonemapper
                    + ", post exposure " + _copy.colorGrading.settings.basic.postExposure
                    + ", saturation " + _copy.colorGrading.settings.basic.saturation
                    + ", contrast " + _copy.colorGrading.settings.basic.contrast
                    + ", temperature " + _copy.colorGrading.settings.basic.temperature));

            if (!_copy.colorGrading.enabled) ModLog.Verbose("ColorGrading: colour grading is OFF in the game profile '" + _sourceName + "' - rear view ungraded too");
        }

        // The grading values the copy is taken from; a change means the copy is rebuilt.
        private static string Signature(PostProcessingProfile p)
        {
            ColorGradingModel.BasicSettings b = p.colorGrading.settings.basic;

            // A change in any of these fields, such as saturation or tonemapper, rebuilds the
            // copy; changes to other fields go unseen.
            return p.colorGrading.enabled + "/" + p.userLut.enabled + "/" + p.colorGrading.settings.tonemapping.tonemapper
                + "/" + b.postExposure + "/" + b.temperature + "/" + b.tint + "/" + b.hueShift + "/" + b.saturation + "/" + b.contrast;
        }

        internal bool Detach()
        {
            if (_behaviour != null) UnityEngine.Object.Destroy(_behaviour);
            if (_copy != null) UnityEngine.Object.Destroy(_copy);

            // This is read before the fields are cleared; Destroy runs at the end of the frame, so
            // the references are still non-null here.
            bool wasOn = _behaviour != null || _copy != null;

            _behaviour = null;
            _copy = null;

            if (wasOn) ModLog.Verbose("ColorGrading: removed (profile copy of '" + _sourceName + "' destroyed)");

            return _behaviour == null && _copy == null;
        }

        // Every effect but colour grading (and the user LUT) OFF: the copy is the only thing the
        // borrowed component ever sees.
        private static void KeepColourOnly(PostProcessingProfile p)
        {
            // Every effect except colour grading and the user LUT is turned off, so the rear view
            // matches the game's colours without the game's other effects.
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
        private static string Enabled(PostProcessingProfile p)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            void Add(string n, bool on) { if (on) sb.Append(sb.Length > 0 ? ", " : "").Append(n); }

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

            return sb.Length > 0 ? sb.ToString() : "nothing";
        }
    }
}
