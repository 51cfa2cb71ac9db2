/*
 * Lists the data items that can be exported, with None first. The attribute routes display text
 * through LocalizedEnumConverter, which reads the names from the Enums resources.
 */
using System.ComponentModel;
using MemToolApp.Converters;

namespace MemToolApp
{
    /// <summary>
    /// Export data items
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ExportProperty
    {
        None,
        Index,
        ProgramStep,
        RunNumber,
        Date,
        Time,
        DateTime,
        TimeStamp,
        Pressure,
        Temperature,
        PCounts,
        TCounts,
        Depth,
        EventNumber,
        EventType,
        EventDescription
    }
}
