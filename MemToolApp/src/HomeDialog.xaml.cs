/*
 * Code-behind for the home screen. It exposes the application-wide singletons as read-only
 * properties for binding. Its navigation buttons switch screens by setting selection flags on the
 * shared configuration rather than by opening windows. Help opens a modal about box, and erasing
 * the gauge error log asks for confirmation before calling the gauge view model held in the
 * DataContext.
 */
namespace MemToolApp
{
    using Fenrivel.Mvvm;
    using View;
    using System;
    using System.Windows;

    /// <summary>
    /// Interaction logic for HomeDialog.xaml
    /// </summary>
    public partial class HomeDialog : ObservableUserControl
    {
        public HomeDialog()
        {
            InitializeComponent();

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            ActiveGauge = Model.ActiveGauge.Instance;
            Recordings = Model.RecordingManager.Instance;
            // The active recording is read once here, so this property keeps whatever the manager
            // held at construction.
            ActiveRecording = Recordings.ActiveRecording;
            // The DataContext is read right after InitializeComponent; the as-cast yields null
            // when it is not a MainViewModel.
            Main = (this.DataContext as ViewModel.MainViewModel);

            Loaded += HomeDialog_Loaded;
        }

        private void HomeDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("HomeDialog_loaded()");
        }

        public AppInfo Info { get; private set; }

        public AppConfig Cfg { get; private set; }

        public Model.ActiveGauge ActiveGauge { get; private set; }

        public Model.RecordingManager Recordings { get; private set; }

        public Model.Recording ActiveRecording { get; private set; }

        public ViewModel.MainViewModel Main { get; private set; }

        private void NavProgramGauge_Click(object sender, RoutedEventArgs e)
        {
            Cfg.ProgramDialogSelected = true;
        }

        private void NavCreateProgram_Click(object sender, RoutedEventArgs e)
        {
            Cfg.ProgramDialogSelected = true;
        }

        private void NavAnalyzeData_Click(object sender, RoutedEventArgs e)
        {
            Cfg.AnalyzeDialogSelected = true;
        }

        private void NavFinalReport_Click(object sender, RoutedEventArgs e)
        {
            Cfg.ReportDialogSelected = true;
        }

        private void NavSettings_Click(object sender, RoutedEventArgs e)
        {
            Cfg.SettingsDialogSelected = true;
        }

        private void NavHelp_Click(object sender, RoutedEventArgs e)
        {
            AboutBox AB = new AboutBox(Application.Current.MainWindow);
            AB.ShowDialog();
        }

        private void EraseErrorLogButton_Click(object sender, RoutedEventArgs e)
        {
            string Caption = Resx.Main.GaugeInfo_Erase_Error_Log_Caption;
            // The resource text stores line breaks as a backslash followed by n, so they are
            // turned into real newlines before display.
            var MBOX = new CustomMessageBox(Resx.Main.GaugeInfo_Erase_Error_Log_Message.Replace("\\n","\n"), Caption, CustomMessageBoxType.WARN, CustomMessageBoxButtons.YesNo);
            // The box is owned by the window hosting this control, and only a Yes answer proceeds
            // to the erase.
            if (MBOX.Show(Window.GetWindow(this)) == CustomMessageBoxResult.Yes)
            {
                Info.Log.LogInfo("Erasing Gauge Error Log");
                (this.DataContext as ViewModel.GaugeViewModel).GaugeInfoEraseErrorLogMethod();
            }
        }
    }
}
