namespace RearViewCamera.Game
{
    /// <summary>The reason the block gate answered the way it did.</summary>
    internal enum BlockReason
    {
        /// <summary>No block reason: text entry is not open.</summary>
        None,
        /// <summary>A chat field has focus.</summary>
        Chat,
        /// <summary>The developer console has focus.</summary>
        Console,
        /// <summary>The configuration manager window is open.</summary>
        ConfigurationManager,
        /// <summary>A settings text field has focus.</summary>
        TextField
    }
}
