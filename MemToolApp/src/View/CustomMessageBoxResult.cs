/*
 * Outcomes a custom message box can report, including Close and None.
 */
namespace MemToolApp.View
{
    public enum CustomMessageBoxResult
    {
        None,
        Close,
        Ok,
        Yes,
        No,
        Cancel
    }
}
