// Stand-in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing): a camera behaviour
// holding a profile of effect models, each with an on/off switch.
namespace UnityEngine.PostProcessing
{
    /// <summary>Applies a post-processing profile to the camera it sits on.</summary>
    public sealed class PostProcessingBehaviour : MonoBehaviour
    {
        /// <summary>The profile in use.</summary>
        public PostProcessingProfile profile;
    }

    /// <summary>A set of effect models; Instantiate copies the models too.</summary>
    public class PostProcessingProfile : ScriptableObject
    {
        /// <summary>Debug views.</summary>
        public BuiltinDebugViewsModel debugViews = new BuiltinDebugViewsModel();
        /// <summary>Fog.</summary>
        public FogModel fog = new FogModel();
        /// <summary>Anti-aliasing.</summary>
        public AntialiasingModel antialiasing = new AntialiasingModel();
        /// <summary>Ambient occlusion.</summary>
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        /// <summary>Screen-space reflections.</summary>
        public ScreenSpaceReflectionModel screenSpaceReflection = new ScreenSpaceReflectionModel();
        /// <summary>Depth of field.</summary>
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        /// <summary>Motion blur.</summary>
        public MotionBlurModel motionBlur = new MotionBlurModel();
        /// <summary>Eye adaptation.</summary>
        public EyeAdaptationModel eyeAdaptation = new EyeAdaptationModel();
        /// <summary>Bloom.</summary>
        public BloomModel bloom = new BloomModel();
        /// <summary>Colour grading.</summary>
        public ColorGradingModel colorGrading = new ColorGradingModel();
        /// <summary>User lookup texture.</summary>
        public UserLutModel userLut = new UserLutModel();
        /// <summary>Chromatic aberration.</summary>
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
        /// <summary>Film grain.</summary>
        public GrainModel grain = new GrainModel();
        /// <summary>Vignette.</summary>
        public VignetteModel vignette = new VignetteModel();
        /// <summary>Dithering.</summary>
        public DitheringModel dithering = new DitheringModel();

        /// <summary>Copies the profile and each of its models, so the copy can change alone.</summary>
        protected internal override Object CloneForInstantiate()
        {
            var copy = (PostProcessingProfile)base.CloneForInstantiate();
            copy.debugViews = Copy(debugViews);
            copy.fog = Copy(fog);
            copy.antialiasing = Copy(antialiasing);
            copy.ambientOcclusion = Copy(ambientOcclusion);
            copy.screenSpaceReflection = Copy(screenSpaceReflection);
            copy.depthOfField = Copy(depthOfField);
            copy.motionBlur = Copy(motionBlur);
            copy.eyeAdaptation = Copy(eyeAdaptation);
            copy.bloom = Copy(bloom);
            copy.colorGrading = Copy(colorGrading);
            copy.userLut = Copy(userLut);
            copy.chromaticAberration = Copy(chromaticAberration);
            copy.grain = Copy(grain);
            copy.vignette = Copy(vignette);
            copy.dithering = Copy(dithering);
            return copy;
        }

        private static T Copy<T>(T model) where T : PostProcessingModel
        {
            return (T)model.Clone();
        }
    }

    /// <summary>Base of the effect models.</summary>
    public abstract class PostProcessingModel
    {
        /// <summary>Whether the effect is on.</summary>
        public bool enabled { get; set; }

        /// <summary>A member-wise copy of the model (its settings are value types).</summary>
        internal PostProcessingModel Clone()
        {
            return (PostProcessingModel)MemberwiseClone();
        }
    }

    /// <summary>Debug views.</summary>
    public class BuiltinDebugViewsModel : PostProcessingModel { }
    /// <summary>Fog.</summary>
    public class FogModel : PostProcessingModel { }
    /// <summary>Anti-aliasing.</summary>
    public class AntialiasingModel : PostProcessingModel { }
    /// <summary>Ambient occlusion.</summary>
    public class AmbientOcclusionModel : PostProcessingModel { }
    /// <summary>Screen-space reflections.</summary>
    public class ScreenSpaceReflectionModel : PostProcessingModel { }
    /// <summary>Depth of field.</summary>
    public class DepthOfFieldModel : PostProcessingModel { }
    /// <summary>Motion blur.</summary>
    public class MotionBlurModel : PostProcessingModel { }
    /// <summary>Eye adaptation.</summary>
    public class EyeAdaptationModel : PostProcessingModel { }
    /// <summary>Bloom.</summary>
    public class BloomModel : PostProcessingModel { }
    /// <summary>User lookup texture.</summary>
    public class UserLutModel : PostProcessingModel { }
    /// <summary>Chromatic aberration.</summary>
    public class ChromaticAberrationModel : PostProcessingModel { }
    /// <summary>Film grain.</summary>
    public class GrainModel : PostProcessingModel { }
    /// <summary>Vignette.</summary>
    public class VignetteModel : PostProcessingModel { }
    /// <summary>Dithering.</summary>
    public class DitheringModel : PostProcessingModel { }

    /// <summary>Colour grading: tonemapping and the basic grade.</summary>
    public class ColorGradingModel : PostProcessingModel
    {
        /// <summary>The grading settings; starts as a neutral grade.</summary>
        public Settings settings { get; set; } = new Settings
        {
            basic = new BasicSettings { saturation = 1f, contrast = 1f },
        };

        /// <summary>Tonemapping curves.</summary>
        public enum Tonemapper
        {
            None,
            ACES,
            Neutral,
        }

        /// <summary>All grading settings.</summary>
        public struct Settings
        {
            /// <summary>Tonemapping.</summary>
            public TonemappingSettings tonemapping;
            /// <summary>Basic grade.</summary>
            public BasicSettings basic;
        }

        /// <summary>Tonemapping settings.</summary>
        public struct TonemappingSettings
        {
            /// <summary>The tonemapping curve.</summary>
            public Tonemapper tonemapper;
        }

        /// <summary>Basic grade values.</summary>
        public struct BasicSettings
        {
            /// <summary>Exposure in EV.</summary>
            public float postExposure;
            /// <summary>White balance temperature.</summary>
            public float temperature;
            /// <summary>White balance tint.</summary>
            public float tint;
            /// <summary>Hue shift in degrees.</summary>
            public float hueShift;
            /// <summary>Saturation (1 = unchanged).</summary>
            public float saturation;
            /// <summary>Contrast (1 = unchanged).</summary>
            public float contrast;
        }
    }
}
