/*
 * Status message kinds; StatusMessageTypeNoneFalseOthersTrueExtension treats only NONE as false.
 */
namespace MemToolApp.View
{
    public enum StatusMessageType
    {
        NONE,
        NOICON,
        OK,
        WAIT,
        ERROR,
        INFO
    }
}
