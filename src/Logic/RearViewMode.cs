namespace RearViewCamera.Logic
{
    /// <summary>
    /// Which camera view is shown: none, the small preview, or full screen.
    /// </summary>
    internal enum RearViewMode
    {
        Off,
        Small,
        FullScreen,
    }

    internal enum SmallCameraMode
    {
        /// <summary>Press toggles the small camera until pressed again.</summary>
        Toggle,
        /// <summary>Camera is shown while the key is held.</summary>
        Hold,
    }

    /// <summary>
    /// Where the small camera's status icon sits relative to the preview.
    /// </summary>
    internal enum StatusIconPlacement
    {
        /// <summary>
        /// Under, behind or on top of the preview.
        /// </summary>
        Under,
        Behind,
        OnTop,
    }
}
