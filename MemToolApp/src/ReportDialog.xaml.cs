/*
 * A user control for the final report. The constructor takes the shared app info, report manager,
 * report and recording manager, and builds a report generator from that report. Its handlers add
 * the active recording to an empty report when the control's visibility changes. They also send
 * the tab control back to the add-gauge tab while the report has no recordings or the view model
 * shows an error or info status. They give each file-based recording's tab header its source path
 * as a tooltip.
 */
namespace MemToolApp
{
    using MemToolApp.View;
    using MemToolApp.ViewModel;
    using Model;
    using System.Windows;
    using GalaSoft.MvvmLight.Command;
    using System.Windows.Controls;
    using System.IO;
    using System.Windows.Controls.Primitives;
    using System.Diagnostics;
    using Fenrivel.Logger;
    using Fenrivel.Mvvm;

    /// <summary>
    /// Interaction logic for ReportDialog.xaml
    /// </summary>
    public partial class ReportDialog : ObservableUserControl
    {
        #region MEMBERS

        private FinalReportGenerator Generator;
        private AppInfo Info;

        #endregion MEMBERS

        public ReportDialog()
        {
            this.Info = AppInfo.Instance;
            this.FinalReportManager = FinalReportManager.Instance;
            // The report is read once here, so this dialog keeps working with this same instance
            // for its whole life.
            this.FinalReport = FinalReportManager.FinalReport;

            this.Generator = new FinalReportGenerator(FinalReport, false);

            this.Recordings = RecordingManager.Instance;
            this.ActiveRecording = Recordings.ActiveRecording;

            // The properties are assigned before InitializeComponent, so they already hold values
            // when the XAML content is created.
            InitializeComponent();
        }

        ~ReportDialog()
        {
        }

        public RecordingManager Recordings { get; set; }

        public Recording ActiveRecording { get; set; }

        public FinalReportManager FinalReportManager { get; protected set; }

        public FinalReport FinalReport { get; private set; }

        public string DiffFilesDirectory
        {
            // The subfolder name is appended with a backslash, so a UserImagesDir of C:\img gives
            // C:\img\Difference.
            get { return this.Info.UserImagesDir + @"\Difference"; }
        }

        public string GradientFilesDirectory
        {
            get { return this.Info.UserImagesDir + @"\Gradient"; }
        }

        private void ReportInformation_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs on every visibility change, showing or hiding. It adds only while the
            // report is still empty, so the active recording is added once. An
            // ActiveRecordingIndex of -1 means there is nothing to add.
            if (FinalReport.Recordings.Count == 0 && Recordings.HasRecordings && Recordings.ActiveRecordingIndex != -1)
            {
                FinalReport.AddRecording(Recordings.Recordings[Recordings.ActiveRecordingIndex]);
            }
        }

        private void RecordingTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as MainViewModel;
            if (vm != null)
            {
                // An error or info status counts the same as an empty report, so the user stays on
                // the add-gauge tab.
                if (FinalReport.Recordings.Count == 0 || vm.FinalReportRecordingOpenStatusType == StatusMessageType.ERROR ||
                    vm.FinalReportRecordingOpenStatusType == StatusMessageType.INFO)
                {
                    // No recordings loaded. Switch to the add gauge tab
                    RecordingTabControl.SelectedItem = AddGaugeTab;
                }
            }
        }

        private void RecordingTabs_TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            FinalReportRecording rec = tb.DataContext as FinalReportRecording;
            // Only file recordings get a tooltip. Recordings of any other type keep their header
            // without one.
            if (rec.Recording.Type == MemToolApp.Model.Recording.RecordingType.File)
            {
                // Set tooltip to full path
                tb.ToolTip = rec.Recording.SourceDataFilePath;
            }
        }
    }
}
