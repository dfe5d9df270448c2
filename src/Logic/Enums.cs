namespace RearViewCamera.Logic
{
    /// <summary>The rear view mode this frame's key state and the toggle ask for.</summary>
    internal enum RearViewMode
    {
        /// <summary>Nothing is shown.</summary>
        Off,
        /// <summary>The small camera is shown.</summary>
        Small,
        /// <summary>The enlarged view is shown.</summary>
        FullScreen
    }

    /// <summary>How the small camera reacts to its key.</summary>
    internal enum SmallCameraMode
    {
        /// <summary>The key switches the small camera on and off, one press at a time.</summary>
        Toggle,
        /// <summary>The small camera is shown only while the key is pressed and held.</summary>
        Hold
    }

    /// <summary>How the small camera's picture relates to the status icon plate in its corner.</summary>
    internal enum StatusIconPlacement
    {
        /// <summary>The picture moves below the status icon plate when the two overlap.</summary>
        Under,
        /// <summary>The picture keeps its place, behind the status icons.</summary>
        Behind,
        /// <summary>The picture keeps its place, on top of the status icons.</summary>
        OnTop
    }
}
