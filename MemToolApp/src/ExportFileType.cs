using System.ComponentModel;
using MemToolApp.Converters;

namespace MemToolApp
{
    /// <summary>
    /// Export file types
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ExportFileType
    {
        /// <summary>
        /// Display names come from the Enums resources via LocalizedEnumConverter.
        /// </summary>
        CSV,
        Text
    }
}
