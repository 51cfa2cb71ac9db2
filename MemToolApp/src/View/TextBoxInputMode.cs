/*
 * Text box input modes: None, DecimalInput and DigitInput.
 */
namespace MemToolApp.View
{
    public enum TextBoxInputMode
    {
        None,
        DecimalInput,
        DigitInput
    }
}
