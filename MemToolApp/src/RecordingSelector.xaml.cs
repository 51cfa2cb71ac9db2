/*
 * Drives a recording drop-down whose visual state follows the connected gauge. Changes to a fixed
 * set of gauge properties go through one handler into updateStates. That method turns the gauge
 * readings into five flags for the XAML to bind to, and at most one of them is true. The control
 * also closes the drop-down after a pick and shows file paths as tooltips.
 */
namespace MemToolApp
{
    using Fenrivel.Mvvm;
    using MemToolApp.Model;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RecordingSelector.xaml
    /// </summary>
    public partial class RecordingSelector : ObservableUserControl
    {
        public RecordingSelector()
        {
            InitializeComponent();
            // Only LayoutRoot binds to this control, so inner bindings reach these properties
            // while the control's own DataContext is left to its parent.
            LayoutRoot.DataContext = this;

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            ActiveGauge = Model.ActiveGauge.Instance;
            Recordings = Model.RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;

            // ForcePropertyChange is held true only for this initial reset of the five flags, and
            // the gauge events are hooked up only after it is cleared.
            ForcePropertyChange = true;
            IsRecording = Downloading = DataAvailable = IsStopped = DownloadComplete = false;
            ForcePropertyChange = false;

            ActiveGauge.PropertyChanged += ActiveGauge_PropertyChanged;
            ActiveGauge.DisconnectedEvent += ActiveGauge_DisconnectedEvent;
        }

        public AppInfo Info { get; private set; }

        public AppConfig Cfg { get; private set; }

        public ActiveGauge ActiveGauge { get; private set; }

        public RecordingManager Recordings { get; private set; }

        public Recording ActiveRecording { get; private set; }

        private bool _IsRecording = false;
        public bool IsRecording
        {
            get { return _IsRecording; }
            set { SetValue<bool>(ref _IsRecording, value); }
        }

        private bool _Downloading = false;
        public bool Downloading
        {
            get { return _Downloading; }
            set { SetValue<bool>(ref _Downloading, value); }
        }

        private bool _IsStopped = false;
        public bool IsStopped
        {
            get { return _IsStopped; }
            set { SetValue<bool>(ref _IsStopped, value); }
        }

        private bool _DownloadComplete = false;
        public bool DownloadComplete
        {
            get { return _DownloadComplete; }
            set { SetValue<bool>(ref _DownloadComplete, value); }
        }

        private bool _DataAvailable = false;
        public bool DataAvailable
        {
            get { return _DataAvailable; }
            set { SetValue<bool>(ref _DataAvailable, value); }
        }

        /// <summary>
        /// The states are checked in priority order, and each later state requires every earlier
        /// one to be false; a disconnected gauge clears all five. Example: not recording,
        /// transferring, unsynchronized, 50 percent gives Downloading. At 99.999 percent the same
        /// gauge gives DownloadComplete, or IsStopped if TotalSamplesOnTool is 0.
        /// </summary>
        private void updateStates()
        {
            if (ActiveGauge.IsConnected)
            {
                IsRecording = ActiveGauge.IsRecording;
                Downloading = !IsRecording && ActiveGauge.TransferingData && !ActiveGauge.Synchronized && (ActiveGauge.TransferPercentComplete < 99.999);
                IsStopped = !IsRecording && !Downloading && (ActiveGauge.TotalSamplesOnTool == 0);
                DownloadComplete = !IsRecording && !Downloading && !IsStopped && (ActiveGauge.Synchronized || (ActiveGauge.TransferPercentComplete >= 99.999));
                // This state needs more new samples on the tool than have been read, for example
                // 120 against 100.
                DataAvailable = !IsRecording && !Downloading && !IsStopped && !DownloadComplete && ActiveGauge.NewSamplesOnTool > ActiveGauge.NewSamplesRead;
            }
            else IsRecording = Downloading = DataAvailable = IsStopped = DownloadComplete = false;
        }

        //Close the dropdown when we open it by selecting a recording
        private void AvailableRecordingsLB_CloseSelector(object sender, SelectionChangedEventArgs e)
        {
            DropDownBtn.IsOpen = false;
        }

        //Close the dropdown when we open it by mouse down on a recording
        private void AvailableRecordingsLB_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DropDownBtn.IsOpen = false;
        }

        /// <summary>
        /// A null name, which conventionally means all properties changed, also refreshes the
        /// states; any name not listed returns without work.
        /// </summary>
        private void ActiveGauge_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case null:
                case "IsConnected":
                case "IsRecording":
                case "TransferingData":
                case "Synchronized":
                case "TransferPercentComplete":
                case "TotalSamplesOnTool":
                case "NewSamplesOnTool":
                case "NewSamplesRead":
                    break;

                default:
                    return;
            }
            updateStates();
        }

        private void ActiveGauge_DisconnectedEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs for each list item's panel as it loads; only file-based recordings get their source
        /// path as a tooltip.
        /// </summary>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            StackPanel SP = sender as StackPanel;
            Recording R = SP.DataContext as Recording;
            if (R.Type == Recording.RecordingType.File)
            {
                SP.ToolTip = R.SourceDataFilePath;
            }
        }

        /// <summary>
        /// The tooltip is recomputed on every mouse entry and set to null for non-file recordings,
        /// so no earlier path stays shown.
        /// </summary>
        private void ActiveRecording_StackPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            StackPanel SP = sender as StackPanel;
            if (ActiveRecording.Type == Recording.RecordingType.File)
            {
                SP.ToolTip = ActiveRecording.SourceDataFilePath;
            }
            else
            {
                SP.ToolTip = null;
            }
        }
    }
}
