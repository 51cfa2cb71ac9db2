using MemToolApp.Converters;
using System.ComponentModel;

namespace MemToolApp
{
    /// <summary>
    /// Text delimiters between line items providing readability with richness of data
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ExportDelimiter
    {
        /// <summary>
        /// Names are localized through LocalizedEnumConverter, so each member needs a matching
        /// resource entry.
        /// </summary>
        Comma,
        Space,
        Tab
    }
}
