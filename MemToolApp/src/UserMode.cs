/*
 * Three user modes, whose display names are localized by LocalizedEnumConverter.
 */
namespace MemToolApp
{
    [System.ComponentModel.TypeConverter(typeof(Converters.LocalizedEnumConverter))]
    public enum UserMode
    {
        Basic,
        Advanced,
        Engineer
    }
}
