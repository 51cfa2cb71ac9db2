namespace MemToolApp
{
    /// <summary>
    /// User access levels.
    /// </summary>
    public enum UserMode
    {
        Basic,
        Advanced,
        Engineer
    }
}
