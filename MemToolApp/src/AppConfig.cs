/*
 * Holds the application's settings as one lazily created shared instance that is read from a JSON
 * settings file, saved back to one, and exposed as observable properties for UI binding. Instance
 * loads the per-user file, else the application file, else builds defaults through the private
 * constructor, then copies the stored initial user mode and language index into their current
 * counterparts. Unit and format changes in the Screen, Export and Report sub-objects are relayed
 * as change notifications on this object, including a ConfigChanged notification. The user-mode
 * setters keep the mode flags, icon and description in step, and demote the current and initial
 * modes when a mode is disabled. Two most-recent lists, one of program files and one of
 * recordings, are each capped at ten entries.
 */
using Fenrivel.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Lorvarix.MemoryToolLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;

namespace MemToolApp
{
    /// <summary>
    /// Only one instance is meant to exist: the constructor is private and callers reach the object
    /// through Instance, which is backed by LoadFromSettings.
    /// </summary>
    public sealed class AppConfig : Fenrivel.Mvvm.ObservableProperties
    {
        #region Constants

        /// <summary>
        /// Bounds for MinPressureRange: its setter clamps any value into
        /// MIN_MIN_PRESSURE_RANGE..MAX_MIN_PRESSURE_RANGE, and the default of 10 lies inside that
        /// range, so the default is stored unchanged.
        /// </summary>
        private const double DEFAULT_MIN_PRESSURE_RANGE = 10.0;
        private const double MIN_MIN_PRESSURE_RANGE = 1.0;
        private const double MAX_MIN_PRESSURE_RANGE = 100.0;
        private const double PRESSURE_INCREMENT = 1.0;

        /// <summary>
        /// Default for MaxPressureRange; unlike the minimum, that property has no clamp, so any
        /// value assigned later is kept as given.
        /// </summary>
        private const double DEFAULT_MAX_PRESSURE_RANGE = 100000.0;

        /// <summary>
        /// Bounds for MinTemperatureRange, clamped by its setter the same way as the pressure
        /// minimum; the default of 5 lies inside 1..50.
        /// </summary>
        private const double DEFAULT_MIN_TEMPERATURE_RANGE = 5.0;
        private const double MIN_MIN_TEMPERATURE_RANGE = 1.0;
        private const double MAX_MIN_TEMPERATURE_RANGE = 50.0;
        private const double TEMPERATURE_INCREMENT = 1.0;

        private const double DEFAULT_MAX_TEMPERATURE_RANGE = 1000.0;

        /// <summary>
        /// The setter of DisplayPressureThreshold clamps into -2000..5000; the increment is only
        /// reported through DisplayPressureThresholdIncrement and is never applied to the stored
        /// value here.
        /// </summary>
        private const double DEFAULT_DISPLAY_PRESSURE_THRESHOLD = 0.0;
        private const double MAX_DISPLAY_PRESSURE_THRESHOLD = 5000.0;
        private const double MIN_DISPLAY_PRESSURE_THRESHOLD = -2000.0;
        private const double DISPLAY_PRESSURE_THRESHOLD_INCREMENT = 5.0;
        private const bool DEFAULT_ENABLE_DISPLAY_PRESSURE_THRESHOLD = false;

        #endregion

        #region Fields

        /// <summary>
        /// The shared AppInfo is captured per instance and used for logging and for the settings
        /// file paths.
        /// </summary>
        private AppInfo Info = AppInfo.Instance;

        /// <summary>
        /// Marked volatile so that the unlocked first check in Instance sees a reference that
        /// another thread has fully assigned.
        /// </summary>
        private static volatile AppConfig _Instance;
        /// <summary>
        /// Lock object used only by Instance, so that two threads racing on first access do not
        /// both load settings.
        /// </summary>
        private static object _SyncRoot = new Object();

        private ScreenSettings _Screen;
        private ExportSettings _Export;
        private ReportSettings _Report;
        private ProgramSettings _Program;

        /// <summary>
        /// InitialUserMode is persisted and is the mode applied at start; CurrentUserMode is the
        /// live mode and is not saved.
        /// </summary>
        private UserMode _InitialUserMode;
        private UserMode _CurrentUserMode;
        private Bitmap _CurrentUserIcon;
        private string _CurrentUserDescription;
        /// <summary>
        /// These four flags are derived from CurrentUserMode by its setter and have private
        /// setters, so bindings can read them but cannot set them out of step with the mode.
        /// </summary>
        private bool _BasicMode;
        private bool _AdvancedMode;
        private bool _EngineerMode;
        private bool _AdvancedModeOrHigher;
        private bool _EnableAdvancedMode;
        private bool _EnableEngineerMode;

        private LanguageManager _Language;

        private bool _HomeDialogSelected;
        private bool _ProgramDialogSelected;
        private bool _ProgramCreateDialogSelected;
        private bool _DataDialogSelected;
        private bool _AnalyzeDialogSelected;
        private bool _ReportDialogSelected;
        private bool _SettingsDialogSelected;
        private bool _BatteryDialogSelected;

        private bool _SafeToExit;

        /// <summary>
        /// Read and written through the base class's date-time helpers instead of plain SetValue.
        /// </summary>
        private DateTime _DifferenceStartTime;

        // Pressure Range Config Options

        private double _MinPressureRange;
        private double _MaxPressureRange;

        // Temperature Range Config Options

        private double _MaxTemperatureRange;
        private double _MinTemperatureRange;

        // Time Range Config Options

        private TimeSpan _MinTimeRange;
        private TimeSpan _MaxTimeRange;

        // Pressure Threshold Config Options

        private bool _EnableDisplayPressureThreshold;
        private double _DisplayPressureThreshold;

        /// <summary>
        /// Has no property setter, so this field is created directly in the constructor and only
        /// its contents change afterwards.
        /// </summary>
        private ObservableCollection<string> _PreviousProgramFiles;
        /// <summary>
        /// Replaced with a new collection on every add, so code that keeps a reference to the old
        /// collection will not see later additions.
        /// </summary>
        private ObservableCollection<RecentRecordingMetaData> _RecentRecordings;

        private string _IgnoredUpdateVersion;

        private bool _AutoUpdateEnabled;

        #endregion

        #region Constructor

        /// <summary>
        /// Newtonsoft falls back to this non-public default constructor when deserializing, so a
        /// loaded instance starts from these defaults before the file's values are applied.
        /// </summary>
        private AppConfig()
        {
            // Set for the duration of the setup below and cleared once the initial values are
            // assigned; its effect lives in the base class.
            ForcePropertyChange = true;

            // Exiting is allowed by default until other code clears this flag.
            SafeToExit = true;

            // Language has to exist before InitStartupSettings, which calls Language.Init.
            Language = new LanguageManager();

            Screen = new ScreenSettings();
            Export = new ExportSettings();
            Report = new ReportSettings();
            Program = new ProgramSettings();

            // The common settings come before the startup settings, and both come before
            // CurrentUserMode is assigned, because that assignment reads InitialUserMode set in
            // InitStartupSettings.
            InitCommonSettings();

            InitStartupSettings();

            // Going through the setter fills in the mode flags, icon and description for Basic,
            // which InitStartupSettings has just chosen.
            CurrentUserMode = InitialUserMode;

            _PreviousProgramFiles = new ObservableCollection<string>();
            RecentRecordings = new ObservableCollection<RecentRecordingMetaData>();

            ForcePropertyChange = false;

            // Subscriptions are made last, so creating the sub-objects above does not run the
            // relay handlers; later changes, including those from InitSettings, do.
            Screen.Pressure.PropertyChanged += Screen_Units_PropertyChanged;
            Screen.Temperature.PropertyChanged += Screen_Units_PropertyChanged;
            Screen.Depth.PropertyChanged += Screen_Units_PropertyChanged;
            Screen.Formats.PropertyChanged += Screen_Units_PropertyChanged;

            Export.Pressure.PropertyChanged += Export_Units_PropertyChanged;
            Export.Temperature.PropertyChanged += Export_Units_PropertyChanged;
            Export.Depth.PropertyChanged += Export_Units_PropertyChanged;
            Export.Formats.PropertyChanged += Export_Units_PropertyChanged;

            Report.Pressure.PropertyChanged += Report_Units_PropertyChanged;
            Report.Temperature.PropertyChanged += Report_Units_PropertyChanged;
            Report.Depth.PropertyChanged += Report_Units_PropertyChanged;
            Report.Elevation.PropertyChanged += Report_Units_PropertyChanged;
            Report.Diameter.PropertyChanged += Report_Units_PropertyChanged;
            Report.Paper.PropertyChanged += Report_Units_PropertyChanged;
        }

        /// <summary>
        /// Resets every setting group to its defaults; the initial user mode, update preferences
        /// and language are reset only when include_startup is true, so a plain reset keeps them.
        /// </summary>
        public void InitSettings(bool include_startup = false)
        {
            Screen.Init();
            Export.Init();
            Report.Init();
            Program.Init();
            InitCommonSettings();
            if (include_startup)
                InitStartupSettings();
        }

        /// <summary>
        /// Assigns through the properties, so the clamping setters run and each value is logged and
        /// raised as a change.
        /// </summary>
        public void InitCommonSettings()
        {
            MinPressureRange = DEFAULT_MIN_PRESSURE_RANGE;
            MaxPressureRange = DEFAULT_MAX_PRESSURE_RANGE;

            MinTemperatureRange = DEFAULT_MIN_TEMPERATURE_RANGE;
            MaxTemperatureRange = DEFAULT_MAX_TEMPERATURE_RANGE;

            // Time range defaults: five seconds at the short end and one year at the long end.
            MinTimeRange = TimeSpan.FromSeconds(5);
            MaxTimeRange = TimeSpan.FromDays(365);

            DisplayPressureThreshold = DEFAULT_DISPLAY_PRESSURE_THRESHOLD;
            EnableDisplayPressureThreshold = DEFAULT_ENABLE_DISPLAY_PRESSURE_THRESHOLD;
        }

        private void InitStartupSettings()
        {
            InitialUserMode = UserMode.Basic;

            IgnoredUpdateVersion = new Version(0, 0, 0, 0).ToString();
            AutoUpdateEnabled = true;

            Language.Init();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Double-checked locking: the outer check avoids taking the lock once the instance exists,
        /// and the inner check stops a second load when two threads both passed the outer check.
        /// </summary>
        public static AppConfig Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_SyncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = LoadFromSettings();
                        }
                    }
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Rebuilt on each read from the enable flags, with Basic always first; for example, with
        /// only EnableEngineerMode true the list is Basic, Engineer.
        /// </summary>
        [JsonIgnore]
        public List<UserMode> UserModeList
        {
            get
            {
                var userModeList = new List<UserMode>();

                userModeList.Add(UserMode.Basic);

                if (EnableAdvancedMode)
                {
                    userModeList.Add(UserMode.Advanced);
                }

                if (EnableEngineerMode)
                {
                    userModeList.Add(UserMode.Engineer);
                }

                return userModeList;
            }
        }

        /// <summary>
        /// Passes through to the language manager.
        /// </summary>
        [JsonIgnore]
        public List<LanguageEntry> LanguageList
        {
            get { return Language.LanguageList; }
        }

        [JsonProperty]
        public ScreenSettings Screen
        {
            get { return _Screen; }
            private set
            {
                SetValue(ref _Screen, value, "Screen");
            }
        }

        [JsonProperty]
        public ExportSettings Export
        {
            get { return _Export; }
            private set
            {
                SetValue(ref _Export, value, "Export");
            }
        }

        [JsonProperty]
        public ReportSettings Report
        {
            get { return _Report; }
            private set
            {
                SetValue(ref _Report, value, "Report");
            }
        }

        [JsonProperty]
        public ProgramSettings Program
        {
            get { return _Program; }
            private set
            {
                SetValue(ref _Program, value, "Program");
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserMode InitialUserMode
        {
            get { return _InitialUserMode; }
            set
            {
                SetValue(ref _InitialUserMode, value, "InitialUserMode");
            }
        }

        /// <summary>
        /// Indicated the current user mode, this value is not maintend in the Settings file
        /// </summary>
        [JsonIgnore]
        public UserMode CurrentUserMode
        {
            get { return _CurrentUserMode; }
            // All four flags are cleared first and then only those for the new mode are set, so at
            // most one of BasicMode, AdvancedMode and EngineerMode is true and
            // AdvancedModeOrHigher is true for Advanced or Engineer; nothing runs when the value
            // is unchanged, because SetValue returns false then.
            set
            {
                if (SetValue(ref _CurrentUserMode, value, "CurrentUserMode"))
                {
                    // Logs the new mode before the flags, icon and description are updated.
                    Info.Log.LogInfo("User mode set to " + _CurrentUserMode.ToString());
                    BasicMode = false;
                    AdvancedMode = false;
                    EngineerMode = false;
                    AdvancedModeOrHigher = false;
                    switch (_CurrentUserMode)
                    {
                        case UserMode.Basic:
                            BasicMode = true;
                            CurrentUserIcon = Resx.Main.BasicUserIcon;
                            CurrentUserDescription = Resx.Main.TitleBar_BasicUserIcon_ToolTip;
                            break;
                        case UserMode.Advanced:
                            AdvancedMode = true;
                            AdvancedModeOrHigher = true;
                            CurrentUserIcon = Resx.Main.AdvancedIcon;
                            CurrentUserDescription = Resx.Main.TitleBar_AdvancedIcon_ToolTip;
                            break;
                        case UserMode.Engineer:
                            EngineerMode = true;
                            AdvancedModeOrHigher = true;
                            CurrentUserIcon = Resx.Main.EngineerIcon;
                            CurrentUserDescription = Resx.Main.TitleBar_EngineerIcon_ToolTip;
                            break;
                        // A mode outside these three leaves every flag false and keeps the
                        // previous icon and description.
                        default:
                            break;
                    }
                }
            }
        }

        [JsonIgnore]
        public Bitmap CurrentUserIcon
        {
            get { return _CurrentUserIcon; }
            set
            {
                SetValue(ref _CurrentUserIcon, value, "CurrentUserIcon");
            }
        }

        [JsonIgnore]
        public string CurrentUserDescription
        {
            get { return _CurrentUserDescription; }
            set
            {
                SetValue(ref _CurrentUserDescription, value, "CurrentUserDescription");
            }
        }

        [JsonIgnore]
        public bool BasicMode
        {
            get { return _BasicMode; }
            private set
            {
                SetValue(ref _BasicMode, value, "BasicMode");
            }
        }

        [JsonIgnore]
        public bool AdvancedMode
        {
            get { return _AdvancedMode; }
            private set
            {
                SetValue(ref _AdvancedMode, value, "AdvancedMode");
            }
        }

        [JsonIgnore]
        public bool EngineerMode
        {
            get { return _EngineerMode; }
            private set
            {
                SetValue(ref _EngineerMode, value, "EngineerMode");
            }
        }

        [JsonIgnore]
        public bool AdvancedModeOrHigher
        {
            get { return _AdvancedModeOrHigher; }
            private set
            {
                SetValue(ref _AdvancedModeOrHigher, value, "AdvancedModeOrHigher");
            }
        }

        [JsonIgnore]
        public bool EnableAdvancedMode
        {
            get { return _EnableAdvancedMode; }
            // Disabling only acts when Advanced is the current mode; both the current and initial
            // modes then drop to Basic. If only InitialUserMode is Advanced, it is left as it is.
            set
            {
                if (SetValue(ref _EnableAdvancedMode, value, "EnableAdvancedMode"))
                {
                    Info.Log.LogInfo("Advanced user mode " + (value ? "enabled" : "disabled"));
                    if (false == value)
                    {
                        if (CurrentUserMode == UserMode.Advanced)
                        {
                            CurrentUserMode = UserMode.Basic;
                            InitialUserMode = UserMode.Basic;
                        }
                    }
                }
            }
        }

        [JsonIgnore]
        public bool EnableEngineerMode
        {
            get { return _EnableEngineerMode; }
            // When Engineer is disabled while current, the mode drops to Advanced if that is still
            // enabled, and InitialUserMode is demoted only if it was Engineer; otherwise both drop
            // to Basic. Example: Advanced enabled, initial Engineer, then the current mode and the
            // initial mode both become Advanced.
            set
            {
                if (SetValue(ref _EnableEngineerMode, value, "EnableEngineerMode"))
                {
                    Info.Log.LogInfo("Engineer mode " + (value ? "enabled" : "disabled"));
                    if (false == value)
                    {
                        if (CurrentUserMode == UserMode.Engineer)
                        {
                            if (EnableAdvancedMode)
                            {
                                CurrentUserMode = UserMode.Advanced;
                                if (InitialUserMode == UserMode.Engineer)
                                {
                                    InitialUserMode = UserMode.Advanced;
                                }
                            }
                            else
                            {
                                CurrentUserMode = UserMode.Basic;
                                InitialUserMode = UserMode.Basic;
                            }
                        }
                    }
                }
            }
        }

        public LanguageManager Language
        {
            get { return _Language; }
            private set
            {
                SetValue(ref _Language, value, "Language");
            }
        }

        [JsonIgnore]
        public CultureInfo CurrentCulture
        {
            get { return Language.CurrentCulture; }
        }

        [JsonIgnore]
        public bool HomeDialogSelected
        {
            get { return _HomeDialogSelected; }
            // Raises the derived ShowActiveGauge and ShowGaugeStatus notifications as well, since
            // both are computed from this flag and have no setters of their own.
            set
            {
                if (SetValue(ref _HomeDialogSelected, value, "HomeDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("HomeDialog");
                    }
                    OnPropertyChanged("ShowActiveGauge");
                    OnPropertyChanged("ShowGaugeStatus");
                }
            }
        }

        [JsonIgnore]
        public bool ProgramDialogSelected
        {
            get { return _ProgramDialogSelected; }
            // Also raises ShowActiveGauge, which reads this flag.
            set
            {
                if (SetValue(ref _ProgramDialogSelected, value, "ProgramDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("ProgramDialog");
                    }
                    OnPropertyChanged("ShowActiveGauge");
                }
            }
        }

        [JsonIgnore]
        public bool ProgramCreateDialogSelected
        {
            get { return _ProgramCreateDialogSelected; }
            // Also raises ShowActiveGauge so bindings read it again, although ShowActiveGauge
            // reads only the Program and Home flags.
            set
            {
                if (SetValue(ref _ProgramCreateDialogSelected, value, "ProgramCreateDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("ProgramCreateDialog");
                    }
                    OnPropertyChanged("ShowActiveGauge");
                }
            }
        }

        [JsonIgnore]
        public bool DataDialogSelected
        {
            get { return _DataDialogSelected; }
            // The dialog flags from here on only log on selection and raise their own change.
            set
            {
                if (SetValue(ref _DataDialogSelected, value, "DataDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("DataDialog");
                    }
                }
            }
        }

        [JsonIgnore]
        public bool AnalyzeDialogSelected
        {
            get { return _AnalyzeDialogSelected; }
            set
            {
                if (SetValue(ref _AnalyzeDialogSelected, value, "AnalyzeDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("AnalyzeDialog");
                    }
                }
            }
        }

        [JsonIgnore]
        public bool ReportDialogSelected
        {
            get { return _ReportDialogSelected; }
            set
            {
                if (SetValue(ref _ReportDialogSelected, value, "ReportDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("ReportDialog");
                    }
                }
            }
        }

        [JsonIgnore]
        public bool SettingsDialogSelected
        {
            get { return _SettingsDialogSelected; }
            set
            {
                if (SetValue(ref _SettingsDialogSelected, value, "SettingsDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("SettingsDialog");
                    }
                }
            }
        }

        public bool BatteryDialogSelected
        {
            get { return _BatteryDialogSelected; }
            set
            {
                if (SetValue(ref _BatteryDialogSelected, value, "BatteryDialogSelected"))
                {
                    if (value)
                    {
                        Info.Log.LogTrace("BatteryDialog");
                    }
                }
            }
        }

        /// <summary>
        /// Computed on read; kept current through the notifications raised by the dialog flag
        /// setters above.
        /// </summary>
        [JsonIgnore]
        public bool ShowActiveGauge
        {
            get { return (_ProgramDialogSelected || _HomeDialogSelected); }
        }

        /// <summary>
        /// True whenever the home dialog is not selected.
        /// </summary>
        [JsonIgnore]
        public bool ShowGaugeStatus
        {
            get { return !(_HomeDialogSelected); }
        }

        [JsonIgnore]
        public bool SafeToExit
        {
            get { return _SafeToExit; }
            set
            {
                SetValue(ref _SafeToExit, value, "SafeToExit");
            }
        }

        #region Properties > DeltaT

        /// <summary>
        /// Kept out of the settings file, so it does not carry over between runs.
        /// </summary>
        [JsonIgnore]
        public DateTime DifferenceStartTime
        {
            get { return GetDateTimeValue(_DifferenceStartTime); }
            set { SetDateTimeValue(ref _DifferenceStartTime, value, "DifferenceStartTime"); }
        }

        #endregion

        #region Properties > Pressure Range

        /// <summary>
        /// Capable of holding value between 1.0 PSI - 100.0 PSI
        /// </summary>
        [JsonProperty]
        public double MinPressureRange
        {
            get { return _MinPressureRange; }
            // Clamps before storing and logs the clamped value; for example, 150 is stored as 100
            // and 0.5 as 1.
            set
            {
                if (value > MAX_MIN_PRESSURE_RANGE)
                {
                    value = MAX_MIN_PRESSURE_RANGE;
                }
                else if (value < MIN_MIN_PRESSURE_RANGE)
                {
                    value = MIN_MIN_PRESSURE_RANGE;
                }
                Info.Log.LogInfo("MinPressureRange = " + value);
                SetValue(ref _MinPressureRange, value, "MinPressureRange");
            }
        }

        [JsonProperty]
        public double MaxPressureRange
        {
            get { return _MaxPressureRange; }
            set
            {
                SetValue(ref _MaxPressureRange, value, "MaxPressureRange");
            }
        }

        [JsonIgnore]
        public double PressureRangeIncrement
        {
            get { return PRESSURE_INCREMENT; }
        }
        #endregion

        #region Properties > Temperature Range

        [JsonProperty]
        public double MaxTemperatureRange
        {
            get { return _MaxTemperatureRange; }
            set
            {
                SetValue(ref _MaxTemperatureRange, value, "MaxTemperatureRange");
            }
        }

        [JsonProperty]
        public double MinTemperatureRange
        {
            get { return _MinTemperatureRange; }
            // Clamped to 1..50 the same way; for example, 75 is stored as 50.
            set
            {
                if (value > MAX_MIN_TEMPERATURE_RANGE)
                {
                    value = MAX_MIN_TEMPERATURE_RANGE;
                }
                else if (value < MIN_MIN_TEMPERATURE_RANGE)
                {
                    value = MIN_MIN_TEMPERATURE_RANGE;
                }
                Info.Log.LogInfo("MinTemperatureRange = " + value);
                SetValue(ref _MinTemperatureRange, value, "MinTemperatureRange");
            }
        }

        [JsonIgnore]
        public double TemperatureRangeIncrement
        {
            get { return TEMPERATURE_INCREMENT; }
        }
        #endregion

        #region Properties > Time Range

        [JsonProperty]
        public TimeSpan MinTimeRange
        {
            get { return _MinTimeRange; }
            set
            {
                SetValue(ref _MinTimeRange, value, "MinTimeRange");
            }
        }

        [JsonProperty]
        public TimeSpan MaxTimeRange
        {
            get { return _MaxTimeRange; }
            set
            {
                SetValue(ref _MaxTimeRange, value, "MaxTimeRange");
            }
        }
        #endregion

        #region Properties > Pressure Threshold

        [JsonProperty]
        public bool EnableDisplayPressureThreshold
        {
            get { return _EnableDisplayPressureThreshold; }
            set
            {
                SetValue(ref _EnableDisplayPressureThreshold, value, "EnableDisplayPressureThreshold");
            }
        }

        /// <summary>
        /// Capable of holding value between -2000 PSI - 5000 PSI
        /// </summary>
        [JsonProperty]
        public double DisplayPressureThreshold
        {
            get { return _DisplayPressureThreshold; }
            // Clamped before storing; for example, -2500 is stored as -2000 and 6000 as 5000.
            set
            {
                if (value > MAX_DISPLAY_PRESSURE_THRESHOLD)
                {
                    value = MAX_DISPLAY_PRESSURE_THRESHOLD;
                }
                else if (value < MIN_DISPLAY_PRESSURE_THRESHOLD)
                {
                    value = MIN_DISPLAY_PRESSURE_THRESHOLD;
                }
                Info.Log.LogInfo("DisplayPressureThreshold = " + value);
                SetValue(ref _DisplayPressureThreshold, value, "DisplayPressureThreshold");
            }
        }

        [JsonIgnore]
        public double DisplayPressureThresholdIncrement
        {
            get { return DISPLAY_PRESSURE_THRESHOLD_INCREMENT; }
        }
        #endregion

        /// <summary>
        /// The list can only be changed through AddFileToPreviousProgramFiles and
        /// DeletePreviousProgramFile, or by editing the returned collection directly.
        /// </summary>
        public ObservableCollection<string> PreviousProgramFiles
        {
            get { return _PreviousProgramFiles; }
        }

        public ObservableCollection<RecentRecordingMetaData> RecentRecordings
        {
            get { return _RecentRecordings; }
            private set
            {
                SetValue(ref _RecentRecordings, value, "RecentRecordings");
            }
        }

        [JsonProperty]
        public string IgnoredUpdateVersion
        {
            get { return _IgnoredUpdateVersion; }
            set
            {
                SetValue(ref _IgnoredUpdateVersion, value, "IgnoredUpdateVersion");
            }
        }

        [JsonProperty]
        public bool AutoUpdateEnabled
        {
            get { return _AutoUpdateEnabled; }
            set
            {
                if (SetValue(ref _AutoUpdateEnabled, value, "AutoUpdateEnabled"))
                {
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Writes to the per-user file, which LoadFromSettings reads ahead of the application file;
        /// failures are logged inside SerializeToFile and the result is discarded here.
        /// </summary>
        public void SaveToSettings()
        {
            SerializeToFile(Info.UserSettingsFile);
        }

        /// <summary>
        /// If the user file exists but cannot be read, DeserializeFromFile returns null and
        /// defaults are built; the application file is not tried in that case because of the
        /// else-if.
        /// </summary>
        public static AppConfig LoadFromSettings()
        {
            var info = AppInfo.Instance;
            AppConfig appConfig = null;

            if (File.Exists(info.UserSettingsFile))
            {
                appConfig = DeserializeFromFile(info.UserSettingsFile);
            }
            else if(File.Exists(info.AppSettingsFile))
            {
                appConfig = DeserializeFromFile(info.AppSettingsFile);
            }

            if(null == appConfig)
            {
                appConfig = new AppConfig();
            }

            // CurrentUserMode and the active language index are not stored in the file, so they
            // are set from their persisted initial values after every load path, including the
            // default one.
            appConfig.CurrentUserMode = appConfig.InitialUserMode;
            appConfig.Language.ActiveLanguageIndex = appConfig.Language.InitialLanguageIndex;

            return appConfig;
        }

        /// <summary>
        /// Moves an entry to the front of a list of at most ten paths: a new path is inserted at
        /// index 0, an existing one is moved there, and one already first is left in place.
        /// Matching uses case-sensitive string equality, so paths differing only in case count as
        /// different entries.
        /// </summary>
        public void AddFileToPreviousProgramFiles(string filepath)
        {
            int index = _PreviousProgramFiles.IndexOf(filepath);
            if (-1 == index)
            {
                _PreviousProgramFiles.Insert(0, filepath);
            }
            else if (0 != index)
            {
                _PreviousProgramFiles.Move(index, 0);
            }

            // The list grows by at most one per call, so this usually drops only the oldest, last
            // entry; for example, ten entries plus a new path gives eleven, and the eleventh is
            // removed.
            while (_PreviousProgramFiles.Count > 10)
            {
                _PreviousProgramFiles.RemoveAt(_PreviousProgramFiles.Count - 1);
            }
        }

        /// <summary>
        /// Removing a path that is not in the list does nothing.
        /// </summary>
        public void DeletePreviousProgramFile(string filepath)
        {
            _PreviousProgramFiles.Remove(filepath);
        }

        /// <summary>
        /// Drops the first entry with the same full path, adds a fresh entry stamped with the
        /// current time, then keeps the ten most recently accessed, newest first. Example: ten
        /// entries plus a new path makes eleven, and the oldest is dropped.
        /// </summary>
        public void AddToRecentRecordings(RecordingMetaData metaData)
        {
            // Where is lazy; Any and First each run the query before the collection is changed, so
            // removing the match does not disturb the enumeration.
            var metaDatas = _RecentRecordings.Where(m => m.FullPath.Equals(metaData.FullPath));
            if (metaDatas.Any())
            {
                _RecentRecordings.Remove(metaDatas.First());
            }

            // This changes the caller's metaData object as well as recording the access time.
            metaData.LastModified = DateTime.Now;

            _RecentRecordings.Add(new RecentRecordingMetaData { FullPath = metaData.FullPath, TimeLastAccessed = DateTime.Now });

            // Assigning through the setter installs a new collection and raises a RecentRecordings
            // change, so bindings switch to the re-sorted list.
            RecentRecordings = new ObservableCollection<RecentRecordingMetaData>(_RecentRecordings.OrderByDescending(m => m.TimeLastAccessed).Take(10));
        }

        /// <summary>
        /// Wraps a recording and its path in a RecordingMetaData and passes it on to the overload
        /// above.
        /// </summary>
        public void AddToRecentRecordings(MemoryToolRecording recording, string fullPath)
        {
            var metaData = new RecordingMetaData(recording, fullPath);
            AddToRecentRecordings(metaData);
        }

        /// <summary>
        /// Removes only the first entry whose path matches; the collection itself is kept, so its
        /// own change events tell bindings about the removal.
        /// </summary>
        public void DeleteFromRecentRecordings(RecentRecordingMetaData metaData)
        {
            var metaDatas = _RecentRecordings.Where(m => m.FullPath.Equals(metaData.FullPath));
            if (metaDatas.Any())
            {
                _RecentRecordings.Remove(metaDatas.First());
            }
        }

        /// <summary>
        /// Serializes the whole object as indented JSON into a file in a new random temp directory,
        /// then moves it over the target. Returns true only when the move completes; any exception
        /// is logged and false is returned.
        /// </summary>
        public bool SerializeToFile(string filepath)
        {
            Info.Log.LogTrace("Saving settings to " + filepath);
            var b = false;
            try
            {
                string dir = Path.GetTempPath() + Path.GetRandomFileName();
                string filename = dir + "\\settings.jsn";
                Directory.CreateDirectory(dir);

                var serializer = new JsonSerializer { Formatting = Formatting.Indented };

                using (StreamWriter sw = new StreamWriter(filename))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, this);
                }

                if (File.Exists(filename))
                {
                    // The existing target is deleted first because File.Move throws when the
                    // destination already exists.
                    if(File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }

                    File.Move(filename, filepath);

                    b = true;
                }
            }
            catch (Exception ex)
            {
                Info.Log.LogEx(ex, "Unable to save settings");
            }

            return b;
        }

        /// <summary>
        /// Returns null on any failure, such as a missing file, unreadable JSON or an exception
        /// thrown by a setter, so callers can fall back to defaults; a file holding only a JSON
        /// null also gives null.
        /// </summary>
        public static AppConfig DeserializeFromFile(string filepath)
        {
            AppInfo.Instance.Log.LogTrace("Restoring settings from " + filepath);
            AppConfig appConfig = null;

            var serializer = new JsonSerializer();
            try
            {
                using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                using (StreamReader streamReader = new StreamReader(fileStream))
                using (JsonReader reader = new JsonTextReader(streamReader))
                {
                    appConfig = serializer.Deserialize<AppConfig>(reader);
                }
            }
            catch (Exception ex)
            {
                AppInfo.Instance.Log.LogEx(ex, "Unable to restore settings");
                appConfig = null;
            }

            return appConfig;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Event Handler for Screen Units PropertyChanged
        /// </summary>
        void Screen_Units_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Info.Log.LogInfo("Screen Settings Change: " + e.PropertyName);
            switch (e.PropertyName)
            {
                case null:
                case "Units":
                    OnPropertyChanged("MinPressureRange");
                    OnPropertyChanged("PressureRangeIncrement");
                    OnPropertyChanged("MinTemperatureRange");
                    OnPropertyChanged("TemperatureRangeIncrement");
                    OnPropertyChanged("DisplayPressureThreshold");
                    OnPropertyChanged("DisplayPressureThresholdIncrement");
                    OnPropertyChanged("ConfigChanged");
                    break;
                case "DateFormat":
                case "TimeFormat":
                case "DateTimeFormat":
                case "TimeStampFormat":
                    OnPropertyChanged("ConfigChanged");
                    break;
            }
        }

        /// <summary>
        /// Event Handler for Report Units PropertyChanged
        /// </summary>
        void Report_Units_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Info.Log.LogInfo("Report Settings Change: " + e.PropertyName);
            switch (e.PropertyName)
            {
                case null:
                case "Units":
                case "DateFormat":
                case "TimeFormat":
                case "DateTimeFormat":
                case "TimeStampFormat":
                    OnPropertyChanged("ConfigChanged");
                    break;
            }
        }

        /// <summary>
        /// Event Handler for Export Units PropertyChanged
        /// </summary>
        void Export_Units_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Info.Log.LogInfo("Export Settings Change: " + e.PropertyName);
            switch (e.PropertyName)
            {
                case null:
                case "Units":
                case "DateFormat":
                case "TimeFormat":
                case "DateTimeFormat":
                case "TimeStampFormat":
                case "DefaultFileType":
                    OnPropertyChanged("ConfigChanged");
                    break;
            }
        }
        #endregion
    }
}
