namespace RearViewCamera.Rendering
{
    /// <summary>
    /// How much of the rendering pipeline the rear view camera spends.
    /// </summary>
    internal enum RenderQuality
    {
        /// <summary>The full pipeline, including the colour grading.</summary>
        Full,
        /// <summary>Everything of the pipeline except the colour grading.</summary>
        NoGrading,
        /// <summary>No imaging effects at all.</summary>
        Plain
    }
}
