namespace MemToolApp.View
{
    /// <summary>
    /// Message Box types.
    /// This enum is similar to MessageType but is only for controlling the Icon and Colors of the Custom Message Box.
    /// </summary>
    public enum CustomMessageBoxType
    {
        /// <summary>
        /// Selects only the icon and colours of the custom message box.
        /// </summary>
        NONE,
        OK,
        ERROR,
        INFO,
        QUESTION,
        WARN
    }
}
