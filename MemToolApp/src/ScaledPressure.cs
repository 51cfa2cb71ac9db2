using Fenrivel.Mvvm;
using MemToolApp.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;

namespace MemToolApp
{
    /// <summary>
    /// Pressure display units. Values are held in absolute psi (psiA) and converted only for
    /// display. Gauge units (..G) read 1 atm less than the absolute ones.
    /// </summary>
    public class ScaledPressure : ObservableProperties
    {
        public const double atm_in_psi = 14.6959488;

        /// <summary>
        /// Factors from psi, indexed by PressureDeltaUnits. For example, 1 psi is 6.8948 kPa and
        /// 0.068948 bar.
        /// </summary>
        private static readonly double[] psi_to_units =
        {
            1.0,                // psi
            6.894757293168,     // kPa
            0.06894757293168,   // bar
            68.94757293168,     // mbar
            1.0 / atm_in_psi,   // atm
            0.0703069578296,    // at
            0.0703069578296,    // kgf/cm2
            51.71493257157,     // mmHg
            51.71493257157,     // torr
        };

        private AppInfo Info = AppInfo.Instance;

        /// <summary>
        /// As in ScaledTemperature, ForcePropertyChange stays set while Init assigns Units, so the
        /// unit strings are filled during construction.
        /// </summary>
        public ScaledPressure()
        {
            ForcePropertyChange = true;
            Init();
            Infralution.Localization.Wpf.CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            ForcePropertyChange = false;
            OnPropertyChanged(null);
        }

        public void Init()
        {
            Units = PressureUnits.psiA;
        }

        /// <summary>
        /// Absolute and gauge units alternate, so the delta unit of a pressure unit is its value
        /// divided by two.
        /// </summary>
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum PressureUnits
        {
            psiA, psiG,
            kPaA, kPaG,
            barA, barG,
            mbarA, mbarG,
            atmA, atmG,
            atA, atG,
            kgf_cm2A, kgf_cm2G,
            mmHgA, mmHgG,
            torrA, torrG
        }

        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum PressureDeltaUnits
        {
            psi,
            kPa,
            bar,
            mbar,
            atm,
            at,
            kgf_cm2,
            mmHg,
            torr
        }

        private PressureUnits _Units;
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        public PressureUnits Units
        {
            get
            {
                return _Units;
            }
            set
            {
                Info.Log.LogInfo("Setting Pressure Units = " + value);
                if (SetValue(ref _Units, value))
                {
                    UpdateStrings();
                }
            }
        }

        private PressureDeltaUnits DeltaUnits
        {
            get { return (PressureDeltaUnits)((int)Units / 2); }
        }

        private bool IsGauge
        {
            get { return ((int)Units % 2) == 1; }
        }

        [JsonIgnore]
        public string UnitsStr { get; private set; }

        [JsonIgnore]
        public string DefaultTitle { get; private set; }

        private void UpdateStrings()
        {
            UnitsStr = TypeDescriptor.GetConverter(Units).ConvertToString(Units);
            DefaultTitle = Resx.Main.Parameter_Pressure + " : " + UnitsStr;
            OnPropertyChanged(nameof(UnitsStr));
            OnPropertyChanged(nameof(DefaultTitle));
        }

        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            UpdateStrings();
        }

        /// <summary>
        /// Absolute psi to the current units. Example: 14.6959 psiA is 0 psiG and 101.325 kPaA.
        /// </summary>
        public double FromPSIA(double psia)
        {
            if (IsGauge) psia -= atm_in_psi;
            return psia * psi_to_units[(int)DeltaUnits];
        }

        /// <summary>
        /// The reverse of FromPSIA.
        /// </summary>
        public double ToPSIA(double value)
        {
            double psia = value / psi_to_units[(int)DeltaUnits];
            if (IsGauge) psia += atm_in_psi;
            return psia;
        }

        /// <summary>
        /// A difference only scales, because the gauge offset cancels. Example: 1 psi is 6.8948
        /// kPa in both kPaA and kPaG.
        /// </summary>
        private double DeltaFromPSI(double psi)
        {
            return psi * psi_to_units[(int)DeltaUnits];
        }

        public double PSIFromDelta(double delta)
        {
            return delta / psi_to_units[(int)DeltaUnits];
        }

        /// <summary>
        /// The value is absolute psi, displayed in the current units without them.
        /// </summary>
        public string ToString(double psia, string format = "#0.0")
        {
            return FromPSIA(psia).ToString(format);
        }

        public string DeltaToString(double psi, string format = "#0.0")
        {
            return DeltaFromPSI(psi).ToString(format);
        }

        public string ToStringWithUnits(double psia, string format = "#0.0")
        {
            return ToString(psia, format) + " " + UnitsStr;
        }
    }
}
