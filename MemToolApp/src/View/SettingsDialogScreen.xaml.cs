/*
 * Lets the user edit the screen settings by binding its controls to this page. The page exposes
 * the shared AppConfig singleton and fixed lists of the values each unit and mode combo box may
 * offer. After the XAML is built, the default series colors from the application resources are put
 * at the front of the colour picker's standard colours. A confirmed restore resets the screen
 * settings and the common settings.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using SciChart.Charting;
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace MemToolApp.View
{
    public partial class SettingsDialogScreen : ObservableUserControl
    {
        public SettingsDialogScreen()
        {
            this.Info = AppInfo.Instance;
            this.Cfg = AppConfig.Instance;
            this.Recordings = RecordingManager.Instance;
            this.ActiveRecording = this.Recordings.ActiveRecording;
            // The unit and mode arrays are set before InitializeComponent, so combo boxes bound to
            // them find them filled.
            this.PressureUnitList = (ScaledPressure.PressureUnits[])Enum.GetValues(typeof(ScaledPressure.PressureUnits));
            this.TemperatureUnitList = (ScaledTemperature.TemperatureUnits[])Enum.GetValues(typeof(ScaledTemperature.TemperatureUnits));
            // Depth units are limited to the valid-unit list of the screen depth setting, and
            // ToArray takes a snapshot at construction time.
            this.DepthUnitList = Cfg.Screen.Depth.ValidDistanceUnits.ToArray();
            this.UserModeList = (UserMode[])Enum.GetValues(typeof(UserMode));
            this.PressureGradientUnitList = (ScaledPressureGradient.PressureGradientUnits[])Enum.GetValues(typeof(ScaledPressureGradient.PressureGradientUnits));
            this.TemperatureGradientUnitList = (ScaledTemperatureGradient.TemperatureGradientUnits[])Enum.GetValues(typeof(ScaledTemperatureGradient.TemperatureGradientUnits));

            InitializeComponent();

            // The first standard colour is removed, and then five defaults are each inserted at
            // index 0. The final order is Pressure1, Temperature1, Pressure2, Temperature2, Depth,
            // followed by the remaining standard colours. Unboxing a missing resource key into
            // Color throws, so all five keys must exist in the application resources.
            ColorP1.StandardColors.RemoveAt(0);
            ColorP1.StandardColors.Insert(0, new ColorItem((System.Windows.Media.Color)System.Windows.Application.Current.Resources["DepthScreenColorDefault"], "DepthScreenColorDefault"));
            ColorP1.StandardColors.Insert(0, new ColorItem((System.Windows.Media.Color)System.Windows.Application.Current.Resources["Temperature2ScreenColorDefault"], "Temperature2ScreenColorDefault"));
            ColorP1.StandardColors.Insert(0, new ColorItem((System.Windows.Media.Color)System.Windows.Application.Current.Resources["Pressure2ScreenColorDefault"], "Pressure2ScreenColorDefault"));
            ColorP1.StandardColors.Insert(0, new ColorItem((System.Windows.Media.Color)System.Windows.Application.Current.Resources["Temperature1ScreenColorDefault"], "Temperature1ScreenColorDefault"));
            ColorP1.StandardColors.Insert(0, new ColorItem((System.Windows.Media.Color)System.Windows.Application.Current.Resources["Pressure1ScreenColorDefault"], "Pressure1ScreenColorDefault"));

            // The DataContext is set after the colour list is adjusted. OnPropertyChanged(null)
            // then makes all bindings re-read every property at once.
            LayoutRoot.DataContext = this;

            OnPropertyChanged(null);

            this.Loaded += new RoutedEventHandler(SettingsDialogScreen_Loaded);
        }

        private void SettingsDialogScreen_Loaded(object sender, RoutedEventArgs e)
        {
            this.Info.Log.LogTrace("SettingsDialogScreen_Loaded()");
        }

        #region properties

        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }
        public ScaledPressure.PressureUnits[] PressureUnitList { get; private set; }
        public ScaledTemperature.TemperatureUnits[] TemperatureUnitList { get; private set; }
        public ScaledDistance.DistanceUnits[] DepthUnitList { get; private set; }
        public UserMode[] UserModeList { get; private set; }
        public ScaledPressureGradient.PressureGradientUnits[] PressureGradientUnitList { get; private set; }
        public ScaledTemperatureGradient.TemperatureGradientUnits[] TemperatureGradientUnitList { get; private set; }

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
            this.Info.Log.LogTrace("SettingsDialogScreen.RestoreBtn_Click()");

            CustomMessageBox cmb = new CustomMessageBox(Resx.Main.SettingsDialog_Screen_Restore_Message,
                                                        Resx.Main.SettingsDialog_Restore_Title,
                                                        CustomMessageBoxType.QUESTION,
                                                        CustomMessageBoxButtons.YesNo);
            if (cmb.Show() == CustomMessageBoxResult.Yes)
            {
                Info.Log.LogInfo("SettingsDialogScreen.RestoreBtn_Click() Restoring settings to defaults");
                // The screen settings are reset first, and then the common settings. Both are
                // reset only after the user answers Yes.
                Cfg.Screen.Init();
                Cfg.InitCommonSettings();
            }
            else
            {
                Info.Log.LogInfo("SettingsDialogScreen.RestoreBtn_Click() Restore canceled by user");
            }
        }

        #endregion

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
        }
    }
}
