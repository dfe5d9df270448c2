namespace RearViewCamera.Logic
{
    /// <summary>
    /// Resolution of one camera key against the other bound keys.
    /// </summary>
    internal enum KeyState
    {
        /// <summary>Not taken: registered as configured.</summary>
        Free,
        /// <summary>Taken: registered as the backup key.</summary>
        Backup,
        /// <summary>Both taken: not registered, warning only.</summary>
        Off,
        /// <summary>Not registered.</summary>
        Unbound,
    }
}
