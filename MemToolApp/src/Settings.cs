/*
 * Holds the user-selectable display and report settings: the units shown for depth, elevation,
 * diameter and temperature and pressure gradients, the report paper size, the screen plot colours,
 * the service company details and the entries of a language list. Each unit class keeps one chosen
 * unit. It converts values held in a fixed base unit (metres, psi/m or °C/m) into that unit and
 * formats them with a localized unit label. The label is rebuilt whenever the unit changes or
 * CultureManager raises UICultureChanged. ReportSettings and ScreenSettings build one instance of
 * each child in their constructors, and their Init methods reset those same instances in place
 * rather than replacing them. Properties marked JsonProperty form the persisted shape, while the
 * derived strings, sizes and valid-unit lists are JsonIgnore and get rebuilt from the stored
 * units.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Fenrivel.Mvvm;
using Infralution.Localization.Wpf;
using MemToolApp.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MemToolApp.Resx;

namespace MemToolApp
{
    /// <summary>
    /// One selectable language: the CultureInfo it maps to, a lower-cased Id, a display Name and a
    /// position Index, plus an IsSelected flag that callers are free to toggle.
    /// </summary>
    public class LanguageEntry : ObservableProperties
    {
        #region Constructors
        public LanguageEntry(System.Globalization.CultureInfo culture = null, string id = "", string name = "", int index = 0)
        {
            Culture = culture;
            Name = name;
            // Id is lower-cased once, so comparisons against it can assume lower case; the default
            // "" stays "", but passing a null id throws a NullReferenceException here.
            Id = id.ToLower();
            Index = index;
            IsSelected = false;
        }
        #endregion
        #region methods
        /// <summary>
        /// Returns only Name, so any code that formats the entry as text shows its display name
        /// rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Properties
        public System.Globalization.CultureInfo Culture { get; private set; }
        public string Id { get; private set; }
        public string Name { get; private set; }
        public int Index { get; private set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Reads the direction from the culture's TextInfo; an entry built without a culture (the
        /// default null) reports false instead of throwing.
        /// </summary>
        public bool IsRightToLeft { get { return Culture != null && Culture.TextInfo.IsRightToLeft; } }
        #endregion

    }

    /// <summary>
    /// Report paper specification
    /// </summary>
    public class ReportPaper : ObservableProperties
    {
        /// <summary>
        /// The LocalizedEnumConverter attribute is what TypeDescriptor.GetConverter finds in
        /// UpdateStrings, so SizeStr becomes localized text for the enum value rather than its raw
        /// name.
        /// </summary>
        [TypeConverter(typeof (LocalizedEnumConverter))]
        public enum PaperSizes
        {
            /// <summary>
            /// Letter 8.50" x 11.00"
            /// </summary>
            Letter,
            /// <summary>
            /// A4 8.27" x 11.69"
            /// </summary>
            A4,
        }

        /// <summary>
        /// Backing fields: _Size is the only persisted state; _Width and _Height in inches are
        /// derived from it by UpdatePaperSize.
        /// </summary>
        private PaperSizes _Size;
        private double _Width;
        private double _Height;

        /// <summary>
        /// Runs Init while ForcePropertyChange is true and clears the flag before the final
        /// parameterless OnPropertyChanged call. Init assigns Letter, the enum's zero value, which
        /// _Size already holds, so whether SizeStr, Title, Width and Height get filled on
        /// construction depends on SetValue's result for an unchanged value while that flag is set.
        /// </summary>
        public ReportPaper()
        {
            ForcePropertyChange = true;
            Init();
            ForcePropertyChange = false;
            // The culture handler is attached only after Init, so the first strings come from the
            // Size setter path, and later culture switches re-run UpdateStrings on this instance.
            CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            OnPropertyChanged();
        }

        /// <summary>
        /// Resets the paper to Letter through the Size setter so the derived strings and dimensions
        /// follow the same path as a user change.
        /// </summary>
        public void Init()
        {
            Size = PaperSizes.Letter;
        }

        /// <summary>
        /// Paper size specification
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public PaperSizes Size
        {
            get { return _Size; }
            set
            {
                // Only when SetValue returns true are the text and the dimensions recomputed;
                // UpdateStrings runs first, then UpdatePaperSize, and both read the freshly stored
                // _Size.
                if (SetValue(ref _Size, value))
                {
                    UpdateStrings();
                    UpdatePaperSize();
                }
            }
        }

        /// <summary>
        /// Width in inches
        /// </summary>
        [JsonIgnore]
        public double Width
        {
            get { return _Width; }
            private set { SetValue(ref _Width, value); }
        }

        /// <summary>
        /// Height in inches
        /// </summary>
        [JsonIgnore]
        public double Height
        {
            get { return _Height; }
            private set { SetValue(ref _Height, value); }
        }

        [JsonIgnore]
        public string SizeStr { get; private set; }
        [JsonIgnore]
        public string Title { get; private set; }

        #region Private Functions

        /// <summary>
        /// Update property strings, i.e. units to be displayed
        /// </summary>
        private void UpdateStrings()
        {
            // Builds SizeStr from the enum converter and Title as the localized page-size label, "
            // : ", and SizeStr; both are auto-properties, so change notifications are raised by
            // hand for them.
            SizeStr = TypeDescriptor.GetConverter(_Size).ConvertToString(_Size);
            Title = Main.Parameter_Report_Page_Size + " : " + SizeStr;
            OnPropertyChanged(propertyName: "SizeStr");
            OnPropertyChanged(propertyName: "Title");
        }

        /// <summary>
        /// Maps the size to inches, for example A4 gives Width 8.27 and Height 11.69; an enum value
        /// without a case leaves the previous Width and Height untouched.
        /// </summary>
        private void UpdatePaperSize()
        {
            switch (_Size)
            {
                case PaperSizes.Letter:
                    Width = 8.5;
                    Height = 11;
                    break;
                case PaperSizes.A4:
                    Width = 8.27;
                    Height = 11.69;
                    break;
            }
        }
        // Update strings when the culture changes
        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            // A UI culture switch only rebuilds the text; Size, Width and Height are unaffected.
            UpdateStrings();
        }
        #endregion Private Functions
    }

    /// <summary>
    /// Report settings
    /// </summary>
    public class ReportSettings : ObservableProperties
    {
        /// <summary>
        /// Font size constant for events in reports; ScreenSettings has its own value of 12.
        /// </summary>
        public const double EVENT_FONT_SIZE = 28;

        private ScaledTemperature _Temperature;
        private ScaledPressure _Pressure;
        private ScaledDepth _Depth;
        private DateTimeFormats _Formats;
        private ScaledDiameter _Diameter;
        private ScaledElevation _Elevation;
        private ReportPaper _Paper;
        private ServiceCompanyInformation _ServiceCompanyInfo;
        private bool _GenerateProgrammingReport;
        private ScaledTemperatureGradient _TemperatureGradient;
        private ScaledPressureGradient _PressureGradient;


        #region Constructors and Destructors
        /// <summary>
        /// Creates every child object between ForcePropertyChange true and false, then raises one
        /// parameterless change notification; each child also runs its own Init in its constructor.
        /// </summary>
        public ReportSettings()
        {
            ForcePropertyChange = true;
            Temperature = new ScaledTemperature();
            Pressure = new ScaledPressure();
            Depth = new ScaledDepth();
            Diameter = new ScaledDiameter();
            Elevation = new ScaledElevation();
            Paper = new ReportPaper();
            Formats = new DateTimeFormats(0, 0, 0, 0);
            ServiceCompanyInfo = new ServiceCompanyInformation();
            TemperatureGradient = new ScaledTemperatureGradient();
            PressureGradient = new ScaledPressureGradient();
            GenerateProgrammingReport = true;
            ForcePropertyChange = false;
            OnPropertyChanged();
        }
        #endregion Constructors and Destructors

        #region Public Functions
        /// <summary>
        /// Resets each child in place by calling its Init, keeping the same instances so references
        /// held elsewhere stay valid; ServiceCompanyInfo is not reset here and keeps its contents.
        /// </summary>
        public void Init()
        {
            Temperature.Init();
            Pressure.Init();
            Depth.Init();
            Diameter.Init();
            Elevation.Init();
            Formats.Init();
            Paper.Init();
            TemperatureGradient.Init();
            PressureGradient.Init();
            GenerateProgrammingReport = true;
        }
        #endregion Public Functions

        #region Public Properties

        /// <summary>
        /// Each child object is serialized as a nested JSON object through its own JsonProperty
        /// members.
        /// </summary>
        [JsonProperty]
        public ScaledTemperature Temperature { get { return _Temperature; } set { SetValue(ref _Temperature, value); } }

        [JsonProperty]
        public ScaledPressure Pressure { get { return _Pressure; } set { SetValue(ref _Pressure, value); } }

        [JsonProperty]
        public ScaledDepth Depth { get { return _Depth; } set { SetValue(ref _Depth, value); } }

        [JsonProperty]
        public DateTimeFormats Formats { get { return _Formats; } set { SetValue(ref _Formats, value); } }

        [JsonProperty]
        public ScaledDiameter Diameter { get { return _Diameter; } set { SetValue(ref _Diameter, value); } }

        [JsonProperty]
        public ScaledElevation Elevation { get { return _Elevation; } set { SetValue(ref _Elevation, value); } }

        [JsonProperty]
        public ReportPaper Paper { get { return _Paper; } set { SetValue(ref _Paper, value); } }

        [JsonProperty]
        public ServiceCompanyInformation ServiceCompanyInfo { get { return _ServiceCompanyInfo; } set { SetValue(ref _ServiceCompanyInfo, value); } }

        [JsonProperty]
        public bool GenerateProgrammingReport { get { return _GenerateProgrammingReport; } set { SetValue(ref _GenerateProgrammingReport, value); } }

        [JsonProperty]
        public ScaledTemperatureGradient TemperatureGradient { get { return _TemperatureGradient; } set { SetValue(ref _TemperatureGradient, value); } }

        [JsonProperty]
        public ScaledPressureGradient PressureGradient { get { return _PressureGradient; } set { SetValue(ref _PressureGradient, value); } }
        #endregion Public Properties
    }

    /// <summary>
    /// Diameter units limited to inches, centimetres and millimetres, defaulting to centimetres;
    /// values are passed in and out in metres through the ScaledDistance conversions.
    /// </summary>
    public class ScaledDiameter : ScaledDistance
    {
        public ScaledDiameter()
        {
            ForcePropertyChange = true;
            // The allowed units must be added before Init, because the base Units setter rejects
            // any unit missing from ValidDistanceUnits and the list starts empty.
            ValidDistanceUnits.Add(DistanceUnits.Inches);
            ValidDistanceUnits.Add(DistanceUnits.Centimeters);
            ValidDistanceUnits.Add(DistanceUnits.Millimeters);
            Init();
            ForcePropertyChange = false;
            OnPropertyChanged();
        }
        /// <summary>
        /// Sets the default unit through the validating Units setter, which also rebuilds UnitsStr,
        /// DefaultTitle and DefaultHeader when the value changes.
        /// </summary>
        public override void Init()
        {
            Units = DistanceUnits.Centimeters;
        }

        /// <summary>
        /// Called from UpdateStrings after UnitsStr is set, so both strings use the current unit
        /// label, for example the diameter label followed by " : " and the centimetre label for the
        /// title.
        /// </summary>
        protected override void UpdateTitle()
        {
            Info.Log.LogInfo("Diameter Units = " + Units);
            DefaultTitle = Main.Parameter_Diameter + " : " + UnitsStr;
            DefaultHeader = Main.Parameter_Diameter + "(" + UnitsStr + ")";
        }
    }

    /// <summary>
    /// Shared base for distance settings: values are held in metres and converted to the selected
    /// unit, which must be one of the subclass's ValidDistanceUnits; it also keeps the localized
    /// unit label and title strings current.
    /// </summary>
    public abstract class ScaledDistance : ObservableProperties
    {
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum DistanceUnits
        {

            Inches,
            Feet,
            Millimeters,
            Centimeters,
            Meters,
        }

        /// <summary>
        /// Conversion factors; the ft_ values are derived from the inch ones, for example ft_to_m
        /// is 12.0 × 0.0254 = 0.3048.
        /// </summary>
        public const double in_to_mm = 25.4;
        public const double in_to_cm = 2.54;
        public const double in_to_ft = 0.083333333333;
        public const double in_to_m = 0.0254;
        public const double ft_to_mm = 12.0*in_to_mm;
        public const double ft_to_cm = 12.0*in_to_cm;
        public const double ft_to_in = 12.0;
        public const double ft_to_m = 12.0 * in_to_m;
        public const double m_to_mm = 1000.0;
        public const double m_to_cm = 100.0;
        public const double m_to_in = 39.37007874016;
        public const double m_to_ft = 3.280839895013;
        public const double m_to_yd = 1.093613298338;
        public const double m_to_km = 0.001;


        /// <summary>
        /// Shared AppInfo singleton, used by subclasses for logging in UpdateTitle.
        /// </summary>
        protected AppInfo Info = AppInfo.Instance;


        /// <summary>
        /// Allowed units for this instance, filled by each subclass constructor; it is JsonIgnore,
        /// so it always comes from the constructor and never from saved data.
        /// </summary>
        [JsonIgnore]
        public List<DistanceUnits> ValidDistanceUnits;

        #region class functions
        /// <summary>
        /// Attaches the culture handler and creates an empty list; subclass constructors run after
        /// this body and must populate the list before setting Units.
        /// </summary>
        public ScaledDistance()
        {
            CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            ValidDistanceUnits = new List<DistanceUnits>();
        }

        public virtual void Init()
        {
        }
        ~ScaledDistance()
        {
            CultureManager.UICultureChanged -= CultureManager_UICultureChanged;
        }
        /// <summary>
        /// Subclasses must set DefaultTitle and DefaultHeader from UnitsStr; UpdateStrings raises
        /// the notifications for both afterwards.
        /// </summary>
        protected abstract void UpdateTitle();
        #endregion class functions

        #region Public Functions

        //Convert to Metric
        public double ToMeters(double value, DistanceUnits fromUnits)
        {
            // Divides or multiplies by the metre factors, for example 150 Centimeters gives 150 /
            // 100 = 1.5, and 10 Feet gives 10 × 0.3048 = 3.048; Meters has no case and passes the
            // value through unchanged.
            switch (fromUnits)
            {
                case DistanceUnits.Centimeters:
                    value /= m_to_cm;
                    break;
                case DistanceUnits.Millimeters:
                    value /= m_to_mm;
                    break;
                case DistanceUnits.Feet:
                    value *= ft_to_m;
                    break;
                case DistanceUnits.Inches:
                    value /= m_to_in;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Converts a value given in the currently selected unit back to metres.
        /// </summary>
        public double ToMeters(double value)
        {
            return ToMeters(value, Units);
        }

        /// <summary>
        /// Inverse of ToMeters, for example 3.048 m to Feet gives 3.048 × 3.280839895013 ≈ 10.0;
        /// Meters falls through, leaving val equal to the input.
        /// </summary>
        public double FromMeters(double meters, DistanceUnits toUnits)
        {
            double val = meters;
            switch (toUnits)
            {
                case DistanceUnits.Millimeters:
                    val = meters * m_to_mm;
                    break;

                case DistanceUnits.Centimeters:
                    val = meters * m_to_cm;
                    break;

                case DistanceUnits.Feet:
                    val = meters * m_to_ft;
                    break;

                case DistanceUnits.Inches:
                    val = meters * m_to_in;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Convert to scaled units
        /// </summary>
        /// <param name="meters"></param>
        /// <returns></returns>
        public double FromMeters(double meters)
        {
            return FromMeters(meters, Units);
        }


        /// <summary>
        /// Convert to numeric string without units
        /// </summary>
        /// <returns></returns>
        public virtual string ToString(double value, string format = "#0")
        {
            // NaN marks a missing value and becomes an empty string instead of the text "NaN".
            if (double.IsNaN(value))
                return "";
            // The value is taken as metres, converted to Units and formatted, for example 0.0127 m
            // with Centimeters gives 1.27, which "#0" renders as "1".
            return FromMeters(value).ToString(format);
        }

        /// <summary>
        /// Convert to string with units
        /// </summary>
        /// <returns></returns>
        public virtual string ToStringWithUnits(double value, string format = "#0")
        {
            // Appends a space and the localized unit label to the plain number text from ToString.
            return ToString(value, format) + " " + UnitsStr;
        }

        #endregion Public Functions

        #region Public Properties

        /// <summary>
        /// Protected so subclasses can read the raw unit; writes go through the Units setter to
        /// keep the validity check and the label strings in step.
        /// </summary>
        protected DistanceUnits _Units;
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public DistanceUnits Units
        {
            get
            {
                return _Units;
            }
            set
            {
                // Linear scan of the allowed list; the loop stops as soon as a match is found.
                bool valid = false;
                for (int i = 0; !valid && i < ValidDistanceUnits.Count; i++)
                {
                    if (value == ValidDistanceUnits[i])
                    {
                        valid = true;
                    }
                }
                if (valid)
                {
                    // The strings are rebuilt only when SetValue returns true, but the Units
                    // notification below is raised for every valid assignment, even when the unit
                    // is unchanged.
                    if (SetValue(ref _Units, value))
                    {
                        UpdateStrings();
                    }
                    OnPropertyChanged(propertyName: "Units");
                }
                else
                {
                    // An unlisted unit throws rather than being ignored, for example setting
                    // Inches on a depth, which allows only Feet and Meters.
                    throw new ArgumentOutOfRangeException("Units", "Default units is not a valid selection");
                }

            }
        }

        /// <summary>
        /// Update property strings, i.e. units to be displayed
        /// </summary>
        protected virtual void UpdateStrings()
        {
            // Order matters: UnitsStr is set first because UpdateTitle reads it, and the three
            // notifications follow because these are auto-properties.
            UnitsStr = TypeDescriptor.GetConverter(_Units).ConvertToString(_Units);
            UpdateTitle();
            OnPropertyChanged(propertyName: "UnitsStr");
            OnPropertyChanged(propertyName: "DefaultTitle");
            OnPropertyChanged(propertyName: "DefaultHeader");
        }

        [JsonIgnore]
        public string UnitsStr { get; protected set; }
        [JsonIgnore]
        public string DefaultTitle { get; protected set; }
        [JsonIgnore]
        public string DefaultHeader { get; protected set; }

        // Update strings when the culture changes
        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            // A culture switch only re-localizes UnitsStr and the title strings; the selected unit
            // is kept.
            UpdateStrings();
        }

        #endregion Public Properties
    }

    /// <summary>
    /// Depth units limited to feet and metres, defaulting to metres; the list is filled before Init
    /// so the setter accepts the default.
    /// </summary>
    public class ScaledDepth : ScaledDistance
    {
        public ScaledDepth()
        {
            ForcePropertyChange = true;
            ValidDistanceUnits.Add(DistanceUnits.Feet);
            ValidDistanceUnits.Add(DistanceUnits.Meters);
            Init();
            ForcePropertyChange = false;
            OnPropertyChanged();
        }
        public override void Init()
        {
            Units = DistanceUnits.Meters;
        }

        protected override void UpdateTitle()
        {
            // Logs the unit, then builds the localized depth title and header from UnitsStr.
            Info.Log.LogInfo("Depth Units = " + Units);
            DefaultTitle = Main.Parameter_Depth + " : " + UnitsStr;
            DefaultHeader = Main.Parameter_Depth + "(" + UnitsStr + ")";
        }
    }

    /// <summary>
    /// Elevation units, also feet or metres with a metres default, set up the same way as depth.
    /// </summary>
    public class ScaledElevation : ScaledDistance
    {
        public ScaledElevation()
        {
            ForcePropertyChange = true;
            ValidDistanceUnits.Add(DistanceUnits.Feet);
            ValidDistanceUnits.Add(DistanceUnits.Meters);
            Init();
            ForcePropertyChange = false;
            OnPropertyChanged();
        }
        public override void Init()
        {
            Units = DistanceUnits.Meters;
        }

        protected override void UpdateTitle()
        {
            Info.Log.LogInfo("Elevation Units = " + Units);
            DefaultTitle = Main.Parameter_Elevation + " : " + UnitsStr;
            DefaultHeader = Main.Parameter_Elevation + "(" + UnitsStr + ")";
        }
    }

    /// <summary>
    /// Pressure gradient setting: values are held in psi/m and converted to specific gravity, kPa/m
    /// or psi/ft, with a localized unit label that follows the UI culture.
    /// </summary>
    public class ScaledPressureGradient : ObservableProperties
    {
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum PressureGradientUnits
        {
            sg,
            kPa_m,
            psi_ft,
            psi_m,
        }

        #region Local Constants
        /// <summary>
        /// Multipliers from psi/m to the target unit, used only by FromPSI_m.
        /// </summary>
        const double psi_m_to_kPa_m = 6.894757293178;
        const double psi_m_to_psi_ft = 0.3048;
        const double psi_m_to_sg = 0.68947572932;
        #endregion Local Constants

        private PressureGradientUnits _Units;

        #region class functions
        private AppInfo Info = AppInfo.Instance;
        public ScaledPressureGradient()
        {
            ForcePropertyChange = true;
            Init();
            // Init runs before the culture handler is attached, as in ReportPaper.
            CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            ForcePropertyChange = false;
            OnPropertyChanged();
        }

        /// <summary>
        /// Resets to sg, the enum's zero value, through the setter.
        /// </summary>
        public void Init()
        {
            Units = PressureGradientUnits.sg;
        }


        #endregion class functions

        #region Public Functions

        /// <summary>
        /// Convert to units
        /// </summary>
        /// <param name="psi_m">PSI/m</param>
        /// <returns></returns>
        public double FromPSI_m(double psi_m, PressureGradientUnits units)
        {
            // Multiplies by the matching factor, for example 2 psi/m in psi_ft gives 2 × 0.3048 =
            // 0.6096; psi_m has no case, so the input is returned unchanged.
            double val = psi_m;
            switch (units)
            {
                case PressureGradientUnits.sg:
                    val = psi_m*psi_m_to_sg;
                    break;
                case PressureGradientUnits.kPa_m:
                    val = psi_m*psi_m_to_kPa_m;
                    break;
                case PressureGradientUnits.psi_ft:
                    val = (psi_m * psi_m_to_psi_ft);
                    break;
            }
            return val;
        }

        /// <summary>
        /// Converts using the current Units; the argument is a gradient in psi/m despite its
        /// parameter name.
        /// </summary>
        public double FromPSI_m(double psia)
        {
            return FromPSI_m(psia, Units);
        }

        /// <summary>
        /// Convert to numeric string without units
        /// </summary>
        /// <returns></returns>
        public string ToString(double value, string format = "#0.0000")
        {
            // Formats the converted value with four decimals by default, for example 1 psi/m in sg
            // gives 0.68947572932, shown as "0.6895".
            return FromPSI_m(value).ToString(format);
        }

        /// <summary>
        /// Convert to string with units
        /// </summary>
        /// <returns></returns>
        public string ToStringWithUnits(double value, string format = "#0.0000")
        {
            // Units == 0 is sg, so specific gravity is shown as a bare number; every other unit
            // gets a space and UnitsStr appended, for example "6.8948" followed by the kPa/m
            // label.
            return (Units == 0) ? ToString(value, format) : ToString(value, format) + " " + UnitsStr;
        }

        #endregion Public Functions

        #region Public Properties

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public PressureGradientUnits Units
        {
            get
            {
                return _Units;
            }
            set
            {
                // Logs every assignment, including unchanged ones; the label strings are rebuilt
                // only when SetValue returns true.
                Info.Log.LogInfo("Setting Pressure Gradient Units = " + value);
                if (SetValue(ref _Units, value))
                {
                    UpdateStrings();
                }
            }
        }

        [JsonIgnore]
        public string UnitsStr { get; private set; }
        [JsonIgnore]
        public string DefaultTitle { get; private set; }
        [JsonIgnore]
        public string DefaultHeader { get; private set; }

        /// <summary>
        /// Update property strings, i.e. units to be displayed
        /// </summary>
        private void UpdateStrings()
        {
            // Builds the localized label, title and header, logs the label, then raises the
            // notifications because these are auto-properties.
            UnitsStr = TypeDescriptor.GetConverter(_Units).ConvertToString(_Units);
            DefaultTitle = Resx.Main.Parameter_PressureGradient + " : " + UnitsStr;
            DefaultHeader = Resx.Main.Parameter_PressureGradient + "(" + UnitsStr + ")";
            Info.Log.LogInfo("Pressure Gradient Units string = '" + UnitsStr + "'");
            OnPropertyChanged(propertyName: "UnitsStr");
            OnPropertyChanged(propertyName: "DefaultTitle");
            OnPropertyChanged(propertyName: "DefaultHeader");
        }


        // Update strings when the culture changes
        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            UpdateStrings();
        }



        #endregion Public Properties
    }
    
    /// <summary>
    /// Temperature gradient setting: values are held in °C/m and either shown as they are or
    /// converted to °F/ft, with a localized unit label.
    /// </summary>
    public class ScaledTemperatureGradient : ObservableProperties
    {
        [TypeConverter(typeof(LocalizedEnumConverter))]
        public enum TemperatureGradientUnits
        {
            DegC_m,
            DegF_ft
        }

        #region Local Constants
        /// <summary>
        /// Multiplier from °C/m to °F/ft used by FromDegC_m.
        /// </summary>
        const double DegC_m_to_DegF_ft = 0.548640000000020710;
        #endregion Local Constants

        #region class functions
        private AppInfo Info = AppInfo.Instance;
        public ScaledTemperatureGradient()
        {
            ForcePropertyChange = true;
            Init();
            CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            ForcePropertyChange = false;
            OnPropertyChanged();
        }

        public void Init()
        {
            Units = TemperatureGradientUnits.DegC_m;
        }

        #endregion class functions

        #region Public Functions

        /// <summary>
        /// Convert to units
        /// </summary>
        /// <param name="value">DegC/m</param>
        /// <returns></returns>
        public double FromDegC_m(double value, TemperatureGradientUnits units)
        {
            // Only DegF_ft converts, for example 2 °C/m gives 2 × 0.54864 = 1.09728, which
            // "#0.000" later shows as "1.097"; DegC_m returns the input unchanged.
            if (units == TemperatureGradientUnits.DegF_ft)
            {
                value *= DegC_m_to_DegF_ft;
            }
            return value;
        }

        public double FromDegC_m(double value)
        {
            return FromDegC_m(value, Units);
        }

        /// <summary>
        /// Convert to numeric string without units
        /// </summary>
        /// <returns></returns>
        public string ToString(double value, string format = "#0.000")
        {
            return FromDegC_m(value).ToString(format);
        }

        /// <summary>
        /// Convert to string with units
        /// </summary>
        /// <returns></returns>
        public string ToStringWithUnits(double value, string format = "#0.000")
        {
            // Unlike the pressure gradient, the unit label is always appended here.
            return ToString(value, format) + " " + UnitsStr;
        }

        #endregion Public Functions

        #region Public Properties
        private TemperatureGradientUnits _Units;
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public TemperatureGradientUnits Units
        {
            get
            {
                return _Units;
            }
            set
            {
                // Logs each assignment; the strings are rebuilt only when SetValue returns true.
                Info.Log.LogInfo("Setting Temperature Gradient Units = " + value);
                if (SetValue(ref _Units, value))
                {
                    UpdateStrings();
                }
            }
        }

        [JsonIgnore]
        public string UnitsStr { get; private set; }
        [JsonIgnore]
        public string DefaultTitle { get; private set; }
        [JsonIgnore]
        public string DefaultHeader { get; private set; }

        /// <summary>
        /// Update property strings, i.e. units to be displayed
        /// </summary>
        private void UpdateStrings()
        {
            // Same order as the other unit classes: label, then the title and header built from
            // it, then the notifications.
            Info.Log.LogInfo("Temperature Gradient Units = " + Units);
            UnitsStr = TypeDescriptor.GetConverter(_Units).ConvertToString(_Units);
            DefaultTitle = Main.Parameter_TemperatureGradient + " : " + UnitsStr;
            DefaultHeader = Main.Parameter_TemperatureGradient + "(" + UnitsStr + ")";
            OnPropertyChanged(propertyName: "UnitsStr");
            OnPropertyChanged(propertyName: "DefaultTitle");
            OnPropertyChanged(propertyName: "DefaultHeader");
        }


        // Update strings when the culture changes
        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            UpdateStrings();
        }

        #endregion Public Properties
    }

    /// <summary>
    /// Present screen settings
    /// </summary>
    public class ScreenSettings : ObservableProperties
    {
        /// <summary>
        /// Screen counterpart of the report event font size.
        /// </summary>
        public const double EVENT_FONT_SIZE = 12.0;

        #region Constructors and Destructors
        /// <summary>
        /// Builds the screen children like ReportSettings but without switching
        /// ForcePropertyChange; there is no paper or company info, and the plot colours are loaded
        /// from application resources.
        /// </summary>
        public ScreenSettings()
        {
            Temperature = new ScaledTemperature();
            Pressure = new ScaledPressure();
            Depth = new ScaledDepth();
            Diameter = new ScaledDiameter();
            Elevation = new ScaledElevation();
            Formats = new DateTimeFormats(0, 0, 0, 0);
            TemperatureGradient = new ScaledTemperatureGradient();
            PressureGradient = new ScaledPressureGradient();
            // Colours come from the running WPF Application's resources, so constructing
            // ScreenSettings requires Application.Current and the default colour keys to exist.
            InitColors();
        }
        #endregion Constructors and Destructors

        #region Public Functions
        /// <summary>
        /// Init all settings to default
        /// </summary>
        public void Init()
        {
            // Resets each child unit in place and reloads the default colours from resources.
            Temperature.Init();
            Pressure.Init();
            Depth.Init();
            Diameter.Init();
            Elevation.Init();
            Formats.Init();
            TemperatureGradient.Init();
            PressureGradient.Init();
            InitColors();
        }

        private void InitColors()
        {
            // Each key is looked up in the application resource dictionary and cast to Color; the
            // cast fails if a key holds anything other than a Color.
            Pressure1Color = (Color) System.Windows.Application.Current.Resources["Pressure1ScreenColorDefault"];
            Pressure2Color = (Color) System.Windows.Application.Current.Resources["Pressure2ScreenColorDefault"];
            Temperature1Color = (Color) System.Windows.Application.Current.Resources["Temperature1ScreenColorDefault"];
            Temperature2Color = (Color) System.Windows.Application.Current.Resources["Temperature2ScreenColorDefault"];
            DepthColor = (Color) System.Windows.Application.Current.Resources["DepthScreenColorDefault"];
        }
        #endregion Public Functions

        #region Public Properties

        private ScaledTemperature _Temperature;
        [JsonProperty]
        public ScaledTemperature Temperature
        {
            get { return _Temperature; }
            set { SetValue(ref _Temperature, value); }
        }

        private ScaledPressure _Pressure;
        [JsonProperty]
        public ScaledPressure Pressure
        {
            get { return _Pressure; }
            set { SetValue(ref _Pressure, value); }
        }

        private ScaledDepth _Depth;
        [JsonProperty]
        public ScaledDepth Depth
        {
            get { return _Depth; }
            set { SetValue(ref _Depth, value); }
        }

        private ScaledDiameter _Diameter;
        [JsonProperty]
        public ScaledDiameter Diameter
        {
            get { return _Diameter; }
            set { SetValue(ref _Diameter, value); }
        }

        private ScaledElevation _Elevation;
        [JsonProperty]
        public ScaledElevation Elevation
        {
            get { return _Elevation; }
            set { SetValue(ref _Elevation, value); }
        }

        private DateTimeFormats _Formats;
        [JsonProperty]
        public DateTimeFormats Formats
        {
            get { return _Formats; }
            set { SetValue(ref _Formats, value); }
        }

        private ScaledTemperatureGradient _TemperatureGradient;

        [JsonProperty]
        public ScaledTemperatureGradient TemperatureGradient
        {
            get { return _TemperatureGradient; }
            set { SetValue(ref _TemperatureGradient, value); }
        }

        private ScaledPressureGradient _PressureGradient;
        [JsonProperty]
        public ScaledPressureGradient PressureGradient
        {
            get { return _PressureGradient; }
            set { SetValue(ref _PressureGradient, value); }
        }

        /// <summary>
        /// Colour properties are persisted and replaced in memory by InitColors on construction and
        /// on Init.
        /// </summary>
        private Color _Pressure1Color;
        [JsonProperty]
        public Color Pressure1Color
        {
            get
            {
                return _Pressure1Color;
            }
            set
            {
                SetValue(ref _Pressure1Color, value);
            }
        }
        private Color _Pressure2Color;
        [JsonProperty]
        public Color Pressure2Color
        {
            get
            {
                return _Pressure2Color;
            }
            set
            {
                SetValue(ref _Pressure2Color, value);
            }
        }
        private Color _Temperature1Color;
        [JsonProperty]
        public Color Temperature1Color
        {
            get
            {
                return _Temperature1Color;
            }
            set
            {
                SetValue(ref _Temperature1Color, value);
            }
        }
        private Color _Temperature2Color;
        [JsonProperty]
        public Color Temperature2Color
        {
            get
            {
                return _Temperature2Color;
            }
            set
            {
                SetValue(ref _Temperature2Color, value);
            }
        }
        private Color _DepthColor;
        [JsonProperty]
        public Color DepthColor
        {
            get
            {
                return _DepthColor;
            }
            set
            {
                SetValue(ref _DepthColor, value);
            }
        }
        #endregion Public Properties
    }
    /// <summary>
    /// Service company information
    /// </summary>
    public class ServiceCompanyInformation: ObservableProperties
    {
        #region Constructors
        /// <summary>
        /// Company details for reports; the constructor clears all fields through Init while
        /// ForcePropertyChange is set.
        /// </summary>
        public ServiceCompanyInformation()
        {
            ForcePropertyChange = true;
            Init();
            ForcePropertyChange = false;
            OnPropertyChanged();
        }
        #endregion Constructors
        #region methods
        public void Init()
        {
            // Empty strings rather than null, so IsEmpty is true after Init; setting LogoFile to
            // "" also drives LogoValid to false.
            Name="";
            Address1 = "";
            Address2 = "";
            Address3 = "";
            Address4 = "";
            Phone = "";
            LogoFile = "";
            LogoValid = false;
        }
        #endregion methods

        #region Properties

        private string _Name;
        [JsonProperty]
        public string Name
        {
            get { return _Name; }
            set
            {
                SetValue(ref _Name, value);
                // Every text setter raises IsEmpty as well, because IsEmpty is computed from these
                // fields and has no setter of its own.
                OnPropertyChanged(propertyName: "IsEmpty");
            }
        }
        private string _Address1;
        [JsonProperty]
        public string Address1
        {
            get { return _Address1; }
            set
            {
                SetValue(ref _Address1, value);
                OnPropertyChanged(propertyName: "IsEmpty");
            }
        }
        private string _Address2;
        [JsonProperty]
        public string Address2
        {
            get { return _Address2; }
            set
            {
                SetValue(ref _Address2, value);
                OnPropertyChanged(propertyName: "IsEmpty");
            }
        }
        private string _Address3;
        [JsonProperty]
        public string Address3
        {
            get { return _Address3; }
            set
            {
                SetValue(ref _Address3, value);
                OnPropertyChanged(propertyName: "IsEmpty");
            }
        }
        private string _Address4;
        [JsonProperty]
        public string Address4
        {
            get { return _Address4; }
            set
            {
                SetValue(ref _Address4, value);
                OnPropertyChanged(propertyName: "IsEmpty");
            }
        }
        private string _Phone;
        [JsonProperty]
        public string Phone
        {
            get { return _Phone; }
            set
            {
                SetValue(ref _Phone, value);
                OnPropertyChanged(propertyName: "IsEmpty");
            }
        }

        private string _LogoFile;
        /// <summary>
        /// Logo PNG file path
        /// </summary>
        public string LogoFile
        {
            get { return _LogoFile; }
            set
            {
                // LogoValid and IsEmpty are updated only when SetValue returns true.
                if (SetValue(ref _LogoFile, value))
                {
                    // LogoValid is true for any path other than the empty string; the file itself
                    // is not checked here.
                    LogoValid = value != "";
                    OnPropertyChanged(propertyName: "IsEmpty");
                }
            }
        }
        private bool _LogoValid;
        /// <summary>
        /// The setter is private, so only LogoFile changes it in code; the JsonProperty attribute
        /// lets Json.NET still read and write it.
        /// </summary>
        [JsonProperty]
        public bool LogoValid { get { return _LogoValid; } private set { SetValue(ref _LogoValid, value); } }
        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                // True only when every text field and the logo path are null or empty; any single
                // filled field makes the company info non-empty.
                return string.IsNullOrEmpty(Name) &&
                       string.IsNullOrEmpty(Address1) &&
                       string.IsNullOrEmpty(Address2) &&
                       string.IsNullOrEmpty(Address3) &&
                       string.IsNullOrEmpty(Address4) &&
                       string.IsNullOrEmpty(Phone) &&
                       string.IsNullOrEmpty(LogoFile);

            }
        }
        #endregion Properties
    }

}
