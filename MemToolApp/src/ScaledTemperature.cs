/*
 * Holds the chosen temperature units as an observable, JSON-serializable setting and converts
 * values between Celsius and those units. Setting Units also picks the matching delta units and
 * rebuilds the localized unit labels and titles. The labels are rebuilt again whenever the UI
 * culture changes. Absolute conversions apply both scale and offset, while delta conversions apply
 * only the scale, because a temperature difference does not depend on the zero point. The
 * formatting helpers expect Celsius input.
 */
using Fenrivel.Mvvm;
using MemToolApp.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;

namespace MemToolApp
{
    public class ScaledTemperature : ObservableProperties
    {
        /// <summary>
        /// Fahrenheit is C * 1.8 + 32, so 100 C gives 212 F.
        /// </summary>
        public const double c_to_f_scale = 1.8;
        public const double c_to_f_offset = 32.0;

        /// <summary>
        /// The Kelvin scale is 1.0, so the conversion methods apply only the Kelvin offset: 0 C
        /// gives 273.15 K.
        /// </summary>
        public const double c_to_k_scale = 1.0;
        public const double c_to_k_offset = 273.15;

        public const double c_to_r_scale = 1.8;
        /// <summary>
        /// Rankine is C * 1.8 + 491.67, so 0 C gives 491.67 R.
        /// </summary>
        public const double c_to_r_offset = 491.67;
        /// <summary>
        /// Used here only for logging unit changes.
        /// </summary>
        private AppInfo Info = AppInfo.Instance;

        public ScaledTemperature()
        {
            // Init runs while ForcePropertyChange is set, and the flag is cleared afterwards;
            // passing a null name to OnPropertyChanged follows the INotifyPropertyChanged
            // convention for "all properties changed".
            ForcePropertyChange = true;
            Init();
            Infralution.Localization.Wpf.CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            ForcePropertyChange = false;
            OnPropertyChanged(null);
        }

        /// <summary>
        /// The default enum value is Kelvin, so setting Celsius here counts as a change and,
        /// through the Units setter, also sets DeltaUnits and fills the string properties.
        /// </summary>
        public void Init()
        {
            Units = TemperatureUnits.Celsius;
        }
        
        /// <summary>
        /// UpdateStrings reaches this converter through TypeDescriptor to get the localized label
        /// for each member.
        /// </summary>
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum TemperatureUnits
        {
            Kelvin,
            Celsius,
            Fahrenheit,
            Rankine
        }

        /// <summary>
        /// This enum has the same members as TemperatureUnits, and the Units setter maps each unit
        /// to its namesake here.
        /// </summary>
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum TemperatureDeltaUnits
        {
            Kelvin,
            Celsius,
            Fahrenheit,
            Rankine
        }

        private TemperatureUnits _Units;
        /// <summary>
        /// Units is the only serialized member; deserializing goes through this setter, so
        /// DeltaUnits and the strings are rebuilt from it.
        /// </summary>
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        public TemperatureUnits Units
        {
            get
            {
                return _Units;
            }
            set
            {
                // Every assignment is logged, including ones that do not change the value.
                Info.Log.LogInfo("Setting Temperature Units = " + value);
                if (SetValue(ref _Units, value))
                {
                    // DeltaUnits must be set before UpdateStrings, which reads it; Celsius falls
                    // to the default branch.
                    switch (value)
                    {
                        case TemperatureUnits.Fahrenheit:
                            DeltaUnits = TemperatureDeltaUnits.Fahrenheit;                            
                            break;
                        case TemperatureUnits.Rankine:
                            DeltaUnits = TemperatureDeltaUnits.Rankine;
                            break;
                        case TemperatureUnits.Kelvin:
                            DeltaUnits = TemperatureDeltaUnits.Kelvin;
                            break;
                        default:
                            DeltaUnits = TemperatureDeltaUnits.Celsius;
                            break;
                    }
                    UpdateStrings();
                }
            }
        }

        private TemperatureDeltaUnits _DeltaUnits;
        [JsonIgnore]
        public TemperatureDeltaUnits DeltaUnits
        {
            get
            {
                return _DeltaUnits;
            }
            // The private setter means DeltaUnits changes only through the Units setter.
            private set
            {
                SetValue(ref _DeltaUnits, value);
            }
        }

        /// <summary>
        /// These strings are filled only by UpdateStrings and follow Units and the UI culture.
        /// </summary>
        [JsonIgnore]
        public string UnitsStr { get; private set; }

        [JsonIgnore]
        public string DefaultTitle { get; private set; }

        [JsonIgnore]
        public string DefaultHeader { get; private set; }

        [JsonIgnore]
        public string DeltaUnitsStr { get; private set; }

        [JsonIgnore]
        public string DeltaDefaultTitle { get; private set; }

        /// <summary>
        /// The auto-property setters raise no notifications, so each change is announced here; with
        /// Fahrenheit the title is the localized temperature label plus " : " plus the unit label,
        /// and the header puts the unit label in parentheses.
        /// </summary>
        private void UpdateStrings()
        {
            Info.Log.LogInfo("Temperature Units = " + Units);
            UnitsStr = TypeDescriptor.GetConverter(Units).ConvertToString(Units);
            DefaultTitle = Resx.Main.Parameter_Temperature + " : " + UnitsStr;
            DefaultHeader = Resx.Main.Parameter_Temperature + "(" + UnitsStr + ")";

            DeltaUnitsStr = TypeDescriptor.GetConverter(DeltaUnits).ConvertToString(DeltaUnits);
            DeltaDefaultTitle = Resx.Main.Parameter_Temperature + " : " + DeltaUnitsStr;

            OnPropertyChanged(nameof(UnitsStr));
            OnPropertyChanged(nameof(DefaultTitle));
            OnPropertyChanged(nameof(DefaultHeader));
            OnPropertyChanged(nameof(DeltaUnitsStr));
            OnPropertyChanged(nameof(DeltaDefaultTitle));
        }

        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            UpdateStrings();
        }


        /// <summary>
        /// Celsius passes through unchanged; the offset is removed before dividing, the reverse of
        /// FromCelsius, so 212 F becomes (212 - 32) / 1.8 = 100 and 491.67 R becomes 0.
        /// </summary>
        public double ToCelsius(double value, TemperatureUnits fromUnits)
        {
            switch (fromUnits)
            {
                case TemperatureUnits.Fahrenheit:
                    value -= c_to_f_offset;
                    value /= c_to_f_scale;
                    break;
                case TemperatureUnits.Kelvin:
                    value -= c_to_k_offset;
                    break;
                case TemperatureUnits.Rankine:
                    value -= c_to_r_offset;
                    value /= c_to_r_scale;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Converts from the currently selected Units.
        /// </summary>
        public double ToCelsius(double value)
        {
            return ToCelsius(value, Units);
        }

        /// <summary>
        /// The value is multiplied before the offset is added, so 100 C in Kelvin is 373.15 and 37
        /// C in Fahrenheit is 98.6.
        /// </summary>
        public double FromCelsius(double celsius, TemperatureUnits toUnits)
        {
            double value = celsius;
            switch (toUnits)
            {
                case TemperatureUnits.Fahrenheit:
                    value *= c_to_f_scale;
                    value += c_to_f_offset;
                    break;
                case TemperatureUnits.Kelvin:
                    value += c_to_k_offset;
                    break;
                case TemperatureUnits.Rankine:
                    value *= c_to_r_scale;
                    value += c_to_r_offset;
                    break;
            }
            return value;
        }

        public double FromCelsius(double celsius)
        {
            return FromCelsius(celsius, Units);
        }

        /// <summary>
        /// The delta is taken as expressed in toUnits, and the Celsius-sized difference is
        /// returned; an 18-degree Fahrenheit or Rankine difference gives 10, and Kelvin and Celsius
        /// differences are unchanged.
        /// </summary>
        public double CelsiusFromDelta(double delta, TemperatureUnits toUnits)
        {
            double value = delta;
            switch (toUnits)
            {
                case TemperatureUnits.Fahrenheit:
                    value /= c_to_f_scale;
                    break;
                case TemperatureUnits.Rankine:
                    value /= c_to_r_scale;
                    break;
                case TemperatureUnits.Kelvin:
                    break;
                case TemperatureUnits.Celsius:
                    // keep as is;
                    break;
            }
            return value;
        }

        public double CelsiusFromDelta(double delta)
        {
            return CelsiusFromDelta(delta, Units);
        }

        /// <summary>
        /// A 10-degree Celsius difference becomes 18 in Fahrenheit or Rankine, with no offset.
        /// </summary>
        public double DeltaFromCelsius(double deltacelsius, TemperatureUnits toUnits)
        {
            double value = deltacelsius;
            switch (toUnits)
            {
                case TemperatureUnits.Fahrenheit:
                    value *= c_to_f_scale;
                    break;
                case TemperatureUnits.Rankine:
                    value *= c_to_r_scale;
                    break;
                case TemperatureUnits.Kelvin:
                    break;
                case TemperatureUnits.Celsius:
                    // keep as is;
                    break;
            }
            return value;
        }

        public double DeltaFromCelsius(double deltacelsius)
        {
            return DeltaFromCelsius(deltacelsius, Units);
        }

        /// <summary>
        /// The input must be Celsius, and it is shown in Units; the default "#0" format rounds to a
        /// whole number, so 37.6 C in Fahrenheit (99.68) shows as "100" using the current culture.
        /// </summary>
        public string ToString(double value, string format = "#0")
        {
            value = FromCelsius(value);
            return value.ToString(format);
        }

        /// <summary>
        /// The input is a Celsius difference, scaled without an offset before formatting.
        /// </summary>
        public string DeltaToString(double value, string format = "#0")
        {
            value = DeltaFromCelsius(value);
            return value.ToString(format);
        }

        /// <summary>
        /// The label appended is UnitsStr, so this formats absolute temperatures only.
        /// </summary>
        public string ToStringWithUnits(double value, string format = "#0")
        {
            return ToString(value, format) + " " + UnitsStr;
        }
    }
}
