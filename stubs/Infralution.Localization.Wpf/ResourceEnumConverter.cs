// Stand-in for Infralution.Localization.Wpf's ResourceEnumConverter (a library no registry serves): shows an
// enum value as the string "{EnumType}_{value}" of a ResourceManager in the current UI culture, and back.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Infralution.Localization.Wpf
{
    public class ResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager _resourceManager;

        public ResourceEnumConverter(Type type, ResourceManager resourceManager)
            : base(type)
        {
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// The resource text of the value, in CultureManager.UICulture (the culture argument is WPF's
        /// Language, not the chosen UI language); the value's name when there is no such resource.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return _resourceManager.GetString(ResourceName(value), CultureManager.UICulture) ?? value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>The enum value whose resource text is the given string; else the base (name) parse.</summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                foreach (object enumValue in Enum.GetValues(EnumType))
                {
                    if (_resourceManager.GetString(ResourceName(enumValue), CultureManager.UICulture) == text)
                    {
                        return enumValue;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private string ResourceName(object value)
        {
            return EnumType.Name + "_" + value;
        }
    }
}
