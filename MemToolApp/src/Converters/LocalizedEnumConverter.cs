using System;
using Infralution.Localization.Wpf;

namespace MemToolApp.Converters
{
    /// <summary>
    /// Converts the enum value into a localized string for the control.
    /// </summary>
    internal class LocalizedEnumConverter : ResourceEnumConverter
    {
        /// <summary>
        /// Enum display names are looked up in the Enums resource manager.
        /// </summary>
        public LocalizedEnumConverter(Type type)
            : base(type, Enums.ResourceManager)
        {
        }
    }
}
