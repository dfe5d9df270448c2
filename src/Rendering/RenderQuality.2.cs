namespace RearViewCamera.Rendering
{
    /// <summary>
    /// Rendering quality rung for the camera.
    /// </summary>
    internal enum RenderQuality
    {
        /// <summary>
        /// Rungs run from richest to plainest.
        /// </summary>
        Full,
        NoGrading,
        Plain,
    }
}
