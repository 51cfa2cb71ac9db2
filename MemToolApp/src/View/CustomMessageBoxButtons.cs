/*
 * Button sets a custom message box can show, with None first.
 */
namespace MemToolApp.View
{
    public enum CustomMessageBoxButtons
    {
        None,
        Ok,
        YesNo,
        OkCancel,
        YesNoCancel
    }
}
