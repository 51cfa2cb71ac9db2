/*
 * Holds the export layout: which data goes in each of up to ten columns, optional custom header
 * text per column, decimal places for pressure and temperature, the file type and column
 * separator, and the unit and date-time format objects. The constructor creates the unit objects
 * and fills the fixed-width table. It then applies the CSV defaults through the public setters,
 * which build the derived format and separator strings. Those setters set FileFormatIsModified,
 * and InitCsvFormat clears it again at the end. Headers are computed on each read by GetHeader
 * from a custom text or from the column content and unit titles. Any change in a watched unit or
 * format object re-notifies every property, so bound headers refresh.
 */
namespace MemToolApp {
    using Fenrivel.Mvvm;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    
    
    public class ExportSettings : ObservableProperties
    {
        /// <summary>
        /// Columns are numbered 1 to MAX_COLUMN_COUNT. The per-column arrays are sized
        /// MAX_COLUMN_COUNT + 1, so a column number is used directly as the index and slot 0 stays
        /// unused.
        /// </summary>
        public const int MAX_COLUMN_COUNT = 10;
        
        /// <summary>
        /// Shared application object, used in this class only for its log.
        /// </summary>
        private AppInfo Info = AppInfo.Instance;

        public ExportSettings()
        {
            // ForcePropertyChange is switched on only for the initialisation below and switched
            // off again before the unit handlers are attached.
            ForcePropertyChange = true;
            // The unit and format objects must exist before Init, which calls Init on each of
            // them, and before any header lookup that reads their titles.
            this.Temperature = new ScaledTemperature();
            this.Pressure = new ScaledPressure();
            this.Depth = new ScaledDepth();
            this.Formats = new DateTimeFormats(0, 0, 0, 0);
            this.TemperatureGradient = new ScaledTemperatureGradient();
            this.PressureGradient = new ScaledPressureGradient();
            // Created before Init, which adds one width per ExportProperty.
            this.ColumnFixedWidth = new Dictionary<ExportProperty, int>();
            this.Init();
            // Eleven slots for ten columns, with index 0 unused. It has to exist before
            // InitCsvFormat, whose ColumnContentN setters write into it.
            _ColumnContent = new ExportProperty[11];
            // Applies the default CSV layout through the setters, so PressureFormat,
            // TemperatureFormat, DefaultFileTypeStr and ColumnSeparatorStr are filled as a side
            // effect.
            this.InitCsvFormat();
            ForcePropertyChange = false;
            // The handlers are attached after initialisation, so the changes made by Init and
            // InitCsvFormat do not reach Units_PropertyChanged. Only these four objects are
            // watched; the two gradient objects are not.
            this.Pressure.PropertyChanged += Units_PropertyChanged;
            this.Temperature.PropertyChanged += Units_PropertyChanged;
            this.Depth.PropertyChanged += Units_PropertyChanged;
            this.Formats.PropertyChanged += Units_PropertyChanged;
        }
        
        /// <summary>
        /// Resets the four unit and format objects and fills ColumnFixedWidth. Dictionary.Add
        /// throws for a key that is already present, so Init can run only once on a given instance
        /// unless ColumnFixedWidth is cleared first.
        /// </summary>
        public void Init()
        {
            this.Temperature.Init();
            this.Pressure.Init();
            this.Depth.Init();
            this.Formats.Init();
            // One entry per ExportProperty value; None maps to width 0.
            ColumnFixedWidth.Add(ExportProperty.None, 0);
            ColumnFixedWidth.Add(ExportProperty.Index, 7);
            ColumnFixedWidth.Add(ExportProperty.ProgramStep, 7);
            ColumnFixedWidth.Add(ExportProperty.RunNumber, 7);
            ColumnFixedWidth.Add(ExportProperty.Date, 14);
            ColumnFixedWidth.Add(ExportProperty.Time, 9);
            ColumnFixedWidth.Add(ExportProperty.DateTime, 15);
            ColumnFixedWidth.Add(ExportProperty.TimeStamp, 15);
            ColumnFixedWidth.Add(ExportProperty.Pressure, 15);
            ColumnFixedWidth.Add(ExportProperty.Temperature, 15);
            ColumnFixedWidth.Add(ExportProperty.PCounts, 15);
            ColumnFixedWidth.Add(ExportProperty.TCounts, 15);
            ColumnFixedWidth.Add(ExportProperty.Depth, 15);
            ColumnFixedWidth.Add(ExportProperty.EventNumber, 7);
            ColumnFixedWidth.Add(ExportProperty.EventType, 15);
            ColumnFixedWidth.Add(ExportProperty.EventDescription, 63);
            // Guards against an ExportProperty value added without a width. The enum must have
            // exactly as many names as the sixteen entries above, otherwise construction fails
            // here.
            if (Enum.GetNames(typeof(ExportProperty)).Length != ColumnFixedWidth.Count) {
                throw new Exception("ColumnFixedWidth must contain a width for every ExportProperty.");
            }
        }

        /// <summary>
        /// Restores the default layout: three decimals for pressure and temperature, header and
        /// recording info on, comma-separated CSV, and nine columns from Index to EventDescription
        /// with column 10 left empty.
        /// </summary>
        public void InitCsvFormat()
        {
            // Setting 3 passes the 0..6 clamp unchanged and builds the format string #0.000.
            this.PressureDecimalPlaces = 3;
            this.TemperatureDecimalPlaces = 3;
            this.IncludeHeader = true;
            this.IncludeRecordingInfo = true;
            // DefaultFileType is set before ColumnSeparator because its setter picks a separator
            // itself. The explicit comma assigned afterwards then wins.
            this.DefaultFileType = ExportFileType.CSV;
            this.ColumnSeparator = ExportDelimiter.Comma;
            this.ColumnContent1 = ExportProperty.Index;
            this.ColumnContent2 = ExportProperty.Date;
            this.ColumnContent3 = ExportProperty.Time;
            this.ColumnContent4 = ExportProperty.TimeStamp;
            this.ColumnContent5 = ExportProperty.Pressure;
            this.ColumnContent6 = ExportProperty.Temperature;
            this.ColumnContent7 = ExportProperty.Depth;
            this.ColumnContent8 = ExportProperty.EventType;
            this.ColumnContent9 = ExportProperty.EventDescription;
            this.ColumnContent10 = ExportProperty.None;

            // A fresh all-null array drops every custom header, so each column falls back to the
            // header derived from its content. Replacing the array raises no notification by
            // itself, hence the loop below.
            this._ColumnHeaders = new string[MAX_COLUMN_COUNT + 1];
            for (int column = 1; column <= MAX_COLUMN_COUNT; column++) {
                OnPropertyChanged("ColumnHeader" + column);
            }
            // Every setter above set FileFormatIsModified to true when it changed a value, so it
            // is cleared last to mark the defaults as unmodified.
            this.FileFormatIsModified = false;
        }

        /// <summary>
        /// Which data goes into column 1. It is stored in _ColumnContent[1] and written to JSON as
        /// the enum name because of StringEnumConverter. ColumnContent2 to ColumnContent10 follow
        /// the same pattern with their own index.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent1 {
            get { return _ColumnContent[1]; }
            set {
                // Only a change that SetValue reports notifies the header and marks the format
                // modified. The default header of this column depends on its content, so
                // ColumnHeader1 must be refreshed as well.
                if (SetValue(ref this._ColumnContent[1], value, "ColumnContent1")) {
                    OnPropertyChanged("ColumnHeader1"); // so subscribers get notified when ColumnContent1 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent2 {
            get { return _ColumnContent[2]; }
            set {
                if (SetValue(ref this._ColumnContent[2], value, "ColumnContent2")) {
                    OnPropertyChanged("ColumnHeader2"); // so subscribers get notified when ColumnContent2 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent3 {
            get { return _ColumnContent[3]; }
            set {
                if (SetValue(ref this._ColumnContent[3], value, "ColumnContent3")) {
                    OnPropertyChanged("ColumnHeader3"); // so subscribers get notified when ColumnContent3 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent4 {
            get { return _ColumnContent[4]; }
            set {
                if (SetValue(ref this._ColumnContent[4], value, "ColumnContent4")) {
                    OnPropertyChanged("ColumnHeader4"); // so subscribers get notified when ColumnContent4 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent5 {
            get { return _ColumnContent[5]; }
            set {
                if (SetValue(ref this._ColumnContent[5], value, "ColumnContent5")) {
                    OnPropertyChanged("ColumnHeader5"); // so subscribers get notified when ColumnContent5 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent6 {
            get { return _ColumnContent[6]; }
            set {
                if (SetValue(ref this._ColumnContent[6], value, "ColumnContent6")) {
                    OnPropertyChanged("ColumnHeader6"); // so subscribers get notified when ColumnContent6 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent7 {
            get { return _ColumnContent[7]; }
            set {
                if (SetValue(ref this._ColumnContent[7], value, "ColumnContent7")) {
                    OnPropertyChanged("ColumnHeader7"); // so subscribers get notified when ColumnContent7 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent8 {
            get { return _ColumnContent[8]; }
            set {
                if (SetValue(ref this._ColumnContent[8], value, "ColumnContent8")) {
                    OnPropertyChanged("ColumnHeader8"); // so subscribers get notified when ColumnContent8 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent9 {
            get { return _ColumnContent[9]; }
            set {
                if (SetValue(ref this._ColumnContent[9], value, "ColumnContent9")) {
                    OnPropertyChanged("ColumnHeader9"); // so subscribers get notified when ColumnContent9 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportProperty ColumnContent10 {
            // Column 10 is None in the CSV defaults, so it is the one empty column there.
            get { return _ColumnContent[10]; }
            set {
                if (SetValue(ref this._ColumnContent[10], value, "ColumnContent10")) {
                    OnPropertyChanged("ColumnHeader10"); // so subscribers get notified when ColumnContent10 changes
                    this.FileFormatIsModified = true;
                }
            }
        }

        /// <summary>
        /// Backing store for ColumnContent1 to ColumnContent10, indexed by column number. JSON
        /// persists the ten properties rather than this array.
        /// </summary>
        [JsonIgnore]
        private ExportProperty[] _ColumnContent;

        /// <summary>
        /// Returns the live array, not a copy. Writes through it bypass SetValue, so they raise no
        /// ColumnHeader notification and do not set FileFormatIsModified.
        /// </summary>
        [JsonIgnore]
        public ExportProperty[] ColumnContent {
            get { return this._ColumnContent; }
        }

        
        /// <summary>
        /// Width per ExportProperty, filled by Init. It is not serialised, so it is rebuilt on
        /// every construction.
        /// </summary>
        [JsonIgnore]
        public Dictionary<ExportProperty, int> ColumnFixedWidth { get; private set; }

        /// <summary>
        /// Custom header text per column, indexed by column number; null means the header is
        /// derived from the column content. It is serialised under the name ColumnHeaders even
        /// though the field is private.
        /// </summary>
        [JsonPropertyAttribute(PropertyName = "ColumnHeaders")]
        private string[] _ColumnHeaders;
        
        /// <summary>
        /// The value is clamped to 0..6 before it is stored; for example, 9 becomes 6 and -2
        /// becomes 0.
        /// </summary>
        [JsonProperty]
        public int PressureDecimalPlaces {
            get {
                return _PressureDecimalPlaces;
            }
            set {
                if (value < 0) {
                    value = 0;
                }
                else if (value > 6) {
                    value = 6;
                }
                if (this.SetValue(ref this._PressureDecimalPlaces, value, "PressureDecimalPlaces")) {
                    // Builds a .NET custom numeric format with one mandatory integer digit and the
                    // chosen number of decimals. With 3 decimals, 12.3456 prints as 12.346 and 0.5
                    // as 0.500.
                    switch (value) {
                        case 0:
                            this.PressureFormat = "#0";
                            break;
                        case 1:
                            this.PressureFormat = "#0.0";
                            break;
                        case 2:
                            this.PressureFormat = "#0.00";
                            break;
                        case 3:
                            this.PressureFormat = "#0.000";
                            break;
                        case 4:
                            this.PressureFormat = "#0.0000";
                            break;
                        case 5:
                            this.PressureFormat = "#0.00000";
                            break;
                        default:
                            this.PressureFormat = "#0.000000";
                            break;
                    }
                    // Logged and marked modified only when the clamped value differs from the
                    // stored one.
                    Info.Log.LogInfo("Export.PressureFormat=" + this.PressureFormat);
                    this.FileFormatIsModified = true;
                }
            }
        }
        private int _PressureDecimalPlaces;
        
        /// <summary>
        /// Not serialised. It is rebuilt whenever PressureDecimalPlaces changes through its setter,
        /// including when that value is read back from JSON.
        /// </summary>
        [JsonIgnore]
        public string PressureFormat {
            get {
                return _PressureFormat;
            }
            set {
                this.SetValue(ref this._PressureFormat, value, "PressureFormat");
            }
        }
        private string _PressureFormat;
        
        /// <summary>
        /// Uses the same clamping to 0..6 and the same format building as PressureDecimalPlaces,
        /// but writes TemperatureFormat.
        /// </summary>
        [JsonProperty]
        public int TemperatureDecimalPlaces {
            get {
                return _TemperatureDecimalPlaces;
            }
            set {
                if (value < 0) {
                    value = 0;
                }
                else if (value > 6) {
                    value = 6;
                }
                if (this.SetValue(ref this._TemperatureDecimalPlaces, value, "TemperatureDecimalPlaces")) {
                    switch (value) {
                        case 0:
                            this.TemperatureFormat = "#0";
                            break;
                        case 1:
                            this.TemperatureFormat = "#0.0";
                            break;
                        case 2:
                            this.TemperatureFormat = "#0.00";
                            break;
                        case 3:
                            this.TemperatureFormat = "#0.000";
                            break;
                        case 4:
                            this.TemperatureFormat = "#0.0000";
                            break;
                        case 5:
                            this.TemperatureFormat = "#0.00000";
                            break;
                        default:
                            this.TemperatureFormat = "#0.000000";
                            break;
                    }
                    Info.Log.LogInfo("Export.TemperatureFormat=" + this.TemperatureFormat);
                    this.FileFormatIsModified = true;
                }
            }
        }
        private int _TemperatureDecimalPlaces;
        
        /// <summary>
        /// Derived from TemperatureDecimalPlaces and not serialised.
        /// </summary>
        [JsonIgnore]
        public string TemperatureFormat {
            get {
                return _TemperatureFormat;
            }
            set {
                this.SetValue(ref this._TemperatureFormat, value, "TemperatureFormat");
            }
        }
        private string _TemperatureFormat;
        
        /// <summary>
        /// The constructor subscribes Units_PropertyChanged to the instance it creates. Assigning a
        /// new instance here adds no subscription for it, and the same holds for Pressure, Depth
        /// and Formats.
        /// </summary>
        [JsonProperty]
        public ScaledTemperature Temperature {
            get {
                return _Temperature;
            }
            set {
                this.SetValue(ref this._Temperature, value, "Temperature");
            }
        }
        private ScaledTemperature _Temperature;
        
        [JsonProperty]
        public ScaledPressure Pressure {
            get {
                return _Pressure;
            }
            set {
                this.SetValue(ref this._Pressure, value, "Pressure");
            }
        }
        private ScaledPressure _Pressure;
        
        [JsonProperty]
        public ScaledDepth Depth {
            get {
                return _Depth;
            }
            set {
                this.SetValue(ref this._Depth, value, "Depth");
            }
        }
        private ScaledDepth _Depth;
        
        /// <summary>
        /// Date and time format settings, which are also the source of the TimeStamp header title
        /// and units.
        /// </summary>
        [JsonProperty]
        public DateTimeFormats Formats {
            get {
                return _Formats;
            }
            set {
                this.SetValue(ref this._Formats, value, "Formats");
            }
        }
        private DateTimeFormats _Formats;
        
        /// <summary>
        /// The getter returns the custom text if one is set, otherwise the content-derived default
        /// (see GetHeader). Setting null clears the custom text and makes ColumnIsDefault1 true
        /// again. The setter does not touch FileFormatIsModified itself. ColumnHeader2 to
        /// ColumnHeader10 repeat this for their own column.
        /// </summary>
        [JsonIgnore]
        public string ColumnHeader1 {
            get {
                return this.GetHeader(1);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[1], value, "ColumnHeader1");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader2 {
            get {
                return this.GetHeader(2);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[2], value, "ColumnHeader2");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader3 {
            get {
                return this.GetHeader(3);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[3], value, "ColumnHeader3");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader4 {
            get {
                return this.GetHeader(4);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[4], value, "ColumnHeader4");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader5 {
            get {
                return this.GetHeader(5);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[5], value, "ColumnHeader5");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader6 {
            get {
                return this.GetHeader(6);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[6], value, "ColumnHeader6");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader7 {
            get {
                return this.GetHeader(7);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[7], value, "ColumnHeader7");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader8 {
            get {
                return this.GetHeader(8);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[8], value, "ColumnHeader8");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader9 {
            get {
                return this.GetHeader(9);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[9], value, "ColumnHeader9");
            }
        }
        
        [JsonIgnore]
        public string ColumnHeader10 {
            get {
                return this.GetHeader(10);
            }
            set {
                this.SetValue(ref this._ColumnHeaders[10], value, "ColumnHeader10");
            }
        }
        
        /// <summary>
        /// True when column 1 has no custom header and so shows the derived default. GetHeader
        /// raises this notification every time the header is read. ColumnIsDefault2 to
        /// ColumnIsDefault10 do the same for their own column.
        /// </summary>
        [JsonIgnore]
        public bool ColumnIsDefault1 {
            get {
                return _ColumnHeaders[1] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault2 {
            get {
                return _ColumnHeaders[2] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault3 {
            get {
                return _ColumnHeaders[3] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault4 {
            get {
                return _ColumnHeaders[4] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault5 {
            get {
                return _ColumnHeaders[5] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault6 {
            get {
                return _ColumnHeaders[6] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault7 {
            get {
                return _ColumnHeaders[7] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault8 {
            get {
                return _ColumnHeaders[8] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault9 {
            get {
                return _ColumnHeaders[9] == null;
            }
        }
        
        [JsonIgnore]
        public bool ColumnIsDefault10 {
            get {
                return _ColumnHeaders[10] == null;
            }
        }
        
        /// <summary>
        /// Persisted switch that marks the format modified when it changes; IncludeHeader below
        /// works the same way.
        /// </summary>
        [JsonProperty]
        public bool IncludeRecordingInfo {
            get {
                return _IncludeRecordingInfo;
            }
            set {
                if (this.SetValue(ref this._IncludeRecordingInfo, value, "IncludeRecordingInfo")) {
                    this.FileFormatIsModified = true;
                }
            }
        }
        private bool _IncludeRecordingInfo;
        
        [JsonProperty]
        public bool IncludeHeader {
            get {
                return _IncludeHeader;
            }
            set {
                if (this.SetValue(ref this._IncludeHeader, value, "IncludeHeader")) {
                    this.FileFormatIsModified = true;
                }
            }
        }
        private bool _IncludeHeader;
        
        /// <summary>
        /// Changing the file type also rewrites DefaultFileTypeStr and resets ColumnSeparator: CSV
        /// gives a comma, anything else a tab. A separator must therefore be set after the file
        /// type for it to take effect.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportFileType DefaultFileType {
            get {
                return this._DefaultFileType;
            }
            set {
                if (this.SetValue(ref this._DefaultFileType, value, "DefaultFileType")) {
                    this.SetDefaultFileTypeStr();
                    this.FileFormatIsModified = true;
                }
            }
        }
        private ExportFileType _DefaultFileType;

        /// <summary>
        /// Lowercase type text, csv or txt, derived in SetDefaultFileTypeStr and not serialised.
        /// </summary>
        [JsonIgnore]
        public string DefaultFileTypeStr { get; private set; }

        /// <summary>
        /// A change recomputes ColumnSeparatorStr, the separator text derived from this value.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExportDelimiter ColumnSeparator {
            get {
                return this._ColumnSeparator;
            }
            set {
                if (this.SetValue(ref this._ColumnSeparator, value, "ColumnSeparator")) {
                    this.SetColumnSeparatorStr();
                    this.FileFormatIsModified = true;
                }
            }
        }
        private ExportDelimiter _ColumnSeparator;

        /// <summary>
        /// Text for ColumnSeparator, set by SetColumnSeparatorStr and not serialised.
        /// </summary>
        [JsonIgnore]
        public string ColumnSeparatorStr { get; private set; }

        [JsonProperty]
        public ScaledTemperatureGradient TemperatureGradient {
            get { return _TemperatureGradient; }
            set {
                this.SetValue(ref this._TemperatureGradient, value, "TemperatureGradient");
            }
        }
        private ScaledTemperatureGradient _TemperatureGradient;

        [JsonProperty]
        public ScaledPressureGradient PressureGradient {
            get { return _PressureGradient; }
            set {
                this.SetValue(ref this._PressureGradient, value, "PressureGradient");
            }
        }
        private ScaledPressureGradient _PressureGradient;


        /// <summary>
        /// Tracks layout changes since the last InitCsvFormat. It is set by the format setters and
        /// by GetHeader when it reads a custom header, and it is never written to JSON.
        /// </summary>
        [JsonIgnore]
        public bool FileFormatIsModified {
            get {
                return this._FileFormatIsModified;
            }
            set {
                this.SetValue(ref this._FileFormatIsModified, value, "FileFormatIsModified");
            }
        }
        private bool _FileFormatIsModified;

        /// <summary>
        /// Passing null as the property name means, under the INotifyPropertyChanged convention,
        /// that all properties changed. Bound ColumnHeaderN values are then read again and pick up
        /// the new unit and time-stamp titles.
        /// </summary>
        private void Units_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            this.OnPropertyChanged(null);
        }

        /// <summary>
        /// Returns the header text for columns 1..10; any other number returns an empty string and
        /// raises nothing. A custom header wins and also sets FileFormatIsModified. Otherwise the
        /// text comes from the column content, using the unit objects' titles for TimeStamp,
        /// Pressure, Temperature and Depth so the header follows the chosen units. For example,
        /// column 5 holding Pressure with no custom text returns Pressure.DefaultTitle.
        /// </summary>
        public string GetHeader(int column) {
            string result = "";
            if (column >= 1 && column <= MAX_COLUMN_COUNT) {
                if (_ColumnHeaders[column] != null) {
                    result = _ColumnHeaders[column];
                    FileFormatIsModified = true;
                }
                else {
                    // None yields an empty header, and a content value not listed here also leaves
                    // the result empty.
                    switch (_ColumnContent[column]) {
                        case ExportProperty.None:
                            result = "";
                            break;
                        case ExportProperty.Index:
                            result = Resx.Main.ExportSettings_Header_Index;
                            break;
                        case ExportProperty.ProgramStep:
                            result = Resx.Main.ExportSettings_Header_ProgramStep;
                            break;
                        case ExportProperty.RunNumber:
                            result = Resx.Main.ExportSettings_Header_RunNumber;
                            break;
                        case ExportProperty.Date:
                            result = Resx.Main.ExportSettings_Header_Date;
                            break;
                        case ExportProperty.Time:
                            result = Resx.Main.ExportSettings_Header_Time;
                            break;
                        case ExportProperty.DateTime:
                            result = Resx.Main.ExportSettings_Header_DateTime;
                            break;
                        case ExportProperty.TimeStamp:
                            result = this.Formats.TimeStampTitle;
                            break;
                        case ExportProperty.Pressure:
                            result = this.Pressure.DefaultTitle;
                            break;
                        case ExportProperty.Temperature:
                            result = this.Temperature.DefaultTitle;
                            break;
                        case ExportProperty.PCounts:
                            result = Resx.Main.ExportSettings_Header_PCounts;
                            break;
                        case ExportProperty.TCounts:
                            result = Resx.Main.ExportSettings_Header_TCounts;
                            break;
                        case ExportProperty.Depth:
                            result = this.Depth.DefaultTitle;
                            break;
                        case ExportProperty.EventNumber:
                            result = Resx.Main.ExportSettings_Header_EventNumber;
                            break;
                        case ExportProperty.EventType:
                            result = Resx.Main.ExportSettings_Header_EventType;
                            break;
                        case ExportProperty.EventDescription:
                            result = Resx.Main.ExportSettings_Header_EventDescription;
                            break;
                    }
                }
                // Raised on every read of an in-range column, so calling the getter has a
                // notification side effect.
                OnPropertyChanged("ColumnIsDefault" + column);  // so subscribers get notified when the header for the column is set (which updates its selection in the header list)
            }
            return result;
        }

        /// <summary>
        /// Returns a units-free name for the column content and ignores any custom header.
        /// Pressure, temperature, depth and time stamp use plain parameter names rather than the
        /// unit objects' titles. Out-of-range columns and None give an empty string.
        /// </summary>
        public string GetHeaderName(int column) {
            string result = string.Empty;
            if (column >= 1 && column <= MAX_COLUMN_COUNT) {
                switch (_ColumnContent[column]) {
                    case ExportProperty.Index:
                        result = Resx.Main.ExportSettings_Header_Index;
                        break;
                    case ExportProperty.ProgramStep:
                        result = Resx.Main.ExportSettings_Header_ProgramStep;
                        break;
                    case ExportProperty.RunNumber:
                        result = Resx.Main.ExportSettings_Header_RunNumber;
                        break;
                    case ExportProperty.Date:
                        result = Resx.Main.ExportSettings_Header_Date;
                        break;
                    case ExportProperty.Time:
                        result = Resx.Main.ExportSettings_Header_Time;
                        break;
                    case ExportProperty.DateTime:
                        result = Resx.Main.ExportSettings_Header_DateTime;
                        break;
                    case ExportProperty.TimeStamp:
                        result = Resx.Main.Parameter_TimeStamp;
                        break;
                    case ExportProperty.Pressure:
                        result = Resx.Main.Parameter_Pressure;
                        break;
                    case ExportProperty.Temperature:
                        result = Resx.Main.Parameter_Temperature;
                        break;
                    case ExportProperty.PCounts:
                        result = Resx.Main.ExportSettings_Header_PCounts;
                        break;
                    case ExportProperty.TCounts:
                        result = Resx.Main.ExportSettings_Header_TCounts;
                        break;
                    case ExportProperty.Depth:
                        result = Resx.Main.Parameter_Depth;
                        break;
                    case ExportProperty.EventNumber:
                        result = Resx.Main.ExportSettings_Header_EventNumber;
                        break;
                    case ExportProperty.EventType:
                        result = Resx.Main.ExportSettings_Header_EventType;
                        break;
                    case ExportProperty.EventDescription:
                        result = Resx.Main.ExportSettings_Header_EventDescription;
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the units text for a column holding TimeStamp, Pressure, Temperature or Depth,
        /// taken from the current unit objects. Any other content, and any column outside 1..10,
        /// gives an empty string. Together with GetHeaderName, it gives a name and units pair for a
        /// column.
        /// </summary>
        public string GetHeaderUnits(int column) {
            string result = string.Empty;
            if (column >= 1 && column <= MAX_COLUMN_COUNT) {
                switch (_ColumnContent[column]) {
                    case ExportProperty.TimeStamp:
                        result = this.Formats.TimeStampUnits;
                        break;
                    case ExportProperty.Pressure:
                        result = this.Pressure.UnitsStr;
                        break;
                    case ExportProperty.Temperature:
                        result = this.Temperature.UnitsStr;
                        break;
                    case ExportProperty.Depth:
                        result = this.Depth.UnitsStr;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps the delimiter to its text. Any value other than Space or Tab, including Comma,
        /// falls to the comma default.
        /// </summary>
        private void SetColumnSeparatorStr() {
            switch (ColumnSeparator) {
                case ExportDelimiter.Space:
                    ColumnSeparatorStr = " ";
                    break;
                case ExportDelimiter.Tab:
                    ColumnSeparatorStr = "\t"; // tab (char 9)
                    break;
                default:
                    ColumnSeparatorStr = ",";
                    break;
            }
        }

        /// <summary>
        /// Sets the type text and the matching separator. Because it assigns ColumnSeparator, that
        /// setter runs too and updates ColumnSeparatorStr and FileFormatIsModified. Text and any
        /// unlisted type fall to txt with a tab.
        /// </summary>
        private void SetDefaultFileTypeStr() {
            switch (DefaultFileType) {
                case ExportFileType.CSV:
                    DefaultFileTypeStr = "csv";
                    ColumnSeparator = ExportDelimiter.Comma;
                    break;
                case ExportFileType.Text:
                default:
                    DefaultFileTypeStr = "txt";
                    ColumnSeparator = ExportDelimiter.Tab;
                    break;
            }
        }
    }
}
