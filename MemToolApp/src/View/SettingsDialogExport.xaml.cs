/*
 * Lets the user edit the export settings (units, date and time formats, number formats, column
 * headers and CSV file format) by binding its controls to this page, which exposes the shared
 * AppConfig singleton. An optional tracking mode keeps the export units and formats equal to the
 * screen settings: it is switched on at construction only if they already match, switching it on
 * copies them once, and listeners on the screen configuration objects copy them again whenever a
 * screen unit or format changes. Listeners on the export configuration refresh the sample pressure
 * and temperature strings when their number formats change.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using SciChart.Charting.ViewportManagers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MemToolApp.View
{
    public partial class SettingsDialogExport : ObservableUserControl
    {
        public SettingsDialogExport()
        {
            this.Info = AppInfo.Instance;
            this.Cfg = AppConfig.Instance;
            this.Recordings = RecordingManager.Instance;
            this.ActiveRecording = this.Recordings.ActiveRecording;
            // The export property list is filled before InitializeComponent so it is already set
            // when the XAML creates its bindings.
            this.ExportPropertyList = (ExportProperty[])Enum.GetValues(typeof(ExportProperty));

            InitializeComponent();
            // Only LayoutRoot gets this page as its DataContext, so bindings inside it resolve
            // against the properties below.
            LayoutRoot.DataContext = this;

            this.PressureUnitsCB.ItemsSource = Enum.GetValues(typeof(ScaledPressure.PressureUnits));
            this.TemperatureUnitsCB.ItemsSource = Enum.GetValues(typeof(ScaledTemperature.TemperatureUnits));
            // Depth units come from the valid-unit list of the export depth setting rather than
            // from the whole enum, and ToArray takes a snapshot at construction time.
            this.DepthUnitsCB.ItemsSource = Cfg.Export.Depth.ValidDistanceUnits.ToArray();

            this.ColumnSeparatorCB.ItemsSource = Enum.GetValues(typeof(ExportDelimiter));
            this.FileTypeCB.ItemsSource = Enum.GetValues(typeof(ExportFileType));

            // Set before the handlers below are attached. The backing field is set directly so
            // the export units and formats chosen earlier are kept when this page is created;
            // tracking starts on only when they already match the screen settings.
            this._TrackScreenSettings = Cfg.Export.Pressure.Units == Cfg.Screen.Pressure.Units
                && Cfg.Export.Temperature.Units == Cfg.Screen.Temperature.Units
                && Cfg.Export.Depth.Units == Cfg.Screen.Depth.Units
                && Cfg.Export.Formats.DateFormatIndex == Cfg.Screen.Formats.DateFormatIndex
                && Cfg.Export.Formats.TimeFormatIndex == Cfg.Screen.Formats.TimeFormatIndex
                && Cfg.Export.Formats.TimeStampFormatIndex == Cfg.Screen.Formats.TimeStampFormatIndex;

            // A null property name tells WPF bindings that every property has changed, so all
            // controls re-read their values now that the fields and tracking flag are set.
            OnPropertyChanged(null);

            this.Loaded += new RoutedEventHandler(SettingsDialogExport_Loaded);

            // The export listener drives the sample strings, and the four screen listeners drive
            // tracking. They are attached last so that neither copying nor sample refreshes can
            // run while the page is still being built.
            this.Cfg.Export.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Export_PropertyChanged);
            this.Cfg.Screen.Pressure.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Screen_Units_PropertyChanged);
            this.Cfg.Screen.Temperature.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Screen_Units_PropertyChanged);
            this.Cfg.Screen.Depth.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Screen_Units_PropertyChanged);
            this.Cfg.Screen.Formats.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Screen_Units_PropertyChanged);
        }

        private void SettingsDialogExport_Loaded(object sender, RoutedEventArgs e)
        {
            this.Info.Log.LogTrace("SettingsDialogExport_Loaded()");
        }

        #region properties

        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }
       
        /// <summary>
        /// This is a sample value formatted with the current export pressure format for display
        /// beside the setting. It is re-read when Export_PropertyChanged raises ExamplePressure
        /// after a PressureFormat change.
        /// </summary>
        public string ExamplePressure
        {
            get
            {
                double val = 123.123449D;
                // At six decimal places the sample shows the distinct digits 123456 instead of the
                // other sample value.
                if (Cfg.Export.PressureDecimalPlaces == 6)
                {
                    val = 123.123456D;
                }
                return val.ToString(Cfg.Export.PressureFormat);
            }
        }

        /// <summary>
        /// This works the same way as ExamplePressure, but uses the temperature format and decimal
        /// places and is refreshed after a TemperatureFormat change.
        /// </summary>
        public string ExampleTemperature
        {
            get
            {
                double val = 123.123449D;
                if (Cfg.Export.TemperatureDecimalPlaces == 6)
                {
                    val = 123.123456D;
                }
                return val.ToString(Cfg.Export.TemperatureFormat);
            }
        }

        public ExportProperty[] ExportPropertyList { get; private set; }

        /// <summary>
        /// The backing field is read and written directly by the constructor so that its start
        /// value does not trigger a copy.
        /// </summary>
        bool _TrackScreenSettings;
        public bool TrackScreenSettings
        {
            get
            {
                return this._TrackScreenSettings;
            }
            set
            {
                // A copy happens only when SetValue reports a change to true. Turning tracking off
                // leaves the export values as they are; they no longer follow the screen.
                if (this.SetValue(ref this._TrackScreenSettings, value, "TrackScreenSettings"))
                {
                    if (value) CopyScreenSettings();
                }
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Copies the three units and three format indexes from the screen settings to the export
        /// settings. This is the same set of six values that the constructor compares to decide the
        /// start state of tracking.
        /// </summary>
        private void CopyScreenSettings()
        {
            Cfg.Export.Pressure.Units = Cfg.Screen.Pressure.Units;
            Cfg.Export.Temperature.Units = Cfg.Screen.Temperature.Units;
            Cfg.Export.Depth.Units = Cfg.Screen.Depth.Units;

            Cfg.Export.Formats.DateFormatIndex = Cfg.Screen.Formats.DateFormatIndex;
            Cfg.Export.Formats.TimeFormatIndex = Cfg.Screen.Formats.TimeFormatIndex;
            Cfg.Export.Formats.TimeStampFormatIndex = Cfg.Screen.Formats.TimeStampFormatIndex;
        }

        #endregion

        #region events and handlers

        private void TimeFormatCB_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void DateFormatCB_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void TimeAxisFormatCB_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void RestoreBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Info.Log.LogTrace("SettingsDialogExport.RestoreBtn_Click()");

            CustomMessageBox cmb = new CustomMessageBox(Resx.Main.SettingsDialog_Export_Restore_Message, 
                                                        Resx.Main.SettingsDialog_Restore_Title, 
                                                        CustomMessageBoxType.QUESTION, 
                                                        CustomMessageBoxButtons.YesNo);
            if (cmb.Show() == CustomMessageBoxResult.Yes)
            {
                // While tracking is on, a restore copies the screen settings instead of loading
                // the defaults, so the export values keep matching the screen.
                if (this.TrackScreenSettings)
                {
                    Info.Log.LogInfo("SettingsDialogExport.RestoreBtn_Click() Copying display settings");
                    CopyScreenSettings();
                }
                else
                {
                    Info.Log.LogInfo("SettingsDialogExport.RestoreBtn_Click() Restoringing settings to defaults");
                    Cfg.Export.Init();
                }
            }
            else
            {
                Info.Log.LogInfo("SettingsDialogExport.RestoreBtn_Click() Restore canceled by user");
            }
        }
        private void CSVBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Info.Log.LogTrace("SettingsDialogExport.CSVBtn_Click()");

            CustomMessageBox cmb = new CustomMessageBox(Resx.Main.SettingsDialog_Export_CSV_Message,
                                                        Resx.Main.SettingsDialog_Export_CSV_Title,
                                                        CustomMessageBoxType.QUESTION,
                                                        CustomMessageBoxButtons.YesNo);
            // Only the file format part is reset here, through InitCsvFormat. Units and column
            // headers are left unchanged.
            if (cmb.Show() == CustomMessageBoxResult.Yes)
            {
                Info.Log.LogInfo("SettingsDialogExport.CSVBtn_Click() Restoring file format to defaults");
                Cfg.Export.InitCsvFormat();
            }
            else
            {
                Info.Log.LogInfo("SettingsDialogExport.CSVBtn_Click() Restore canceled by user");
            }
        }

        private void Column1RST_Click(object sender, RoutedEventArgs e)
        {
            // Each column reset button clears one header by assigning null. What a null header
            // turns into is up to the export configuration object.
            Cfg.Export.ColumnHeader1 = null;
        }

        private void Column2RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader2 = null;
        }

        private void Column3RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader3 = null;
        }

        private void Column4RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader4 = null;
        }

        private void Column5RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader5 = null;
        }

        private void Column6RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader6 = null;
        }

        private void Column7RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader7 = null;
        }

        private void Column8RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader8 = null;
        }

        private void Column9RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader9 = null;
        }

        private void Column10RST_Click(object sender, RoutedEventArgs e)
        {
            Cfg.Export.ColumnHeader10 = null;
        }

        private void Export_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these two format names trigger a refresh; any other export property change is
            // ignored here.
            switch (e.PropertyName)
            {
                case "PressureFormat": this.OnPropertyChanged("ExamplePressure"); break;
                case "TemperatureFormat": this.OnPropertyChanged("ExampleTemperature"); break;
            }
        }

        /// <summary>
        /// This listener is attached to the screen pressure, temperature, depth and formats
        /// objects. It copies all six values whenever any one of them reports a change, no matter
        /// which object raised the event.
        /// </summary>
        private void Screen_Units_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Units":
                case "ConfigChanged":
                    if (this.TrackScreenSettings)
                    {
                        this.CopyScreenSettings();
                    }
                    break;
            }
        }

        #endregion
    }
}
