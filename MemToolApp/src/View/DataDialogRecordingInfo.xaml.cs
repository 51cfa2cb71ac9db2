/*
 * Shows information about the active recording and offers two buttons that set its start time back
 * to the saved or the original value. The constructor caches the shared singletons, binds the
 * layout root to itself and listens to the active recording. Whenever the source file path,
 * "Recording" or any of the three start times change, the visibility flags for the two buttons are
 * recomputed. On load, the inherited data context is kept as the owning DataDialog.
 */
using Fenrivel.Mvvm;
using System.Windows.Markup;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for DataDialogRecordingInfo.xaml
    /// </summary>
    public partial class DataDialogRecordingInfo : ObservableUserControl
    {
        public DataDialogRecordingInfo()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            Recordings = MemToolApp.Model.RecordingManager.Instance;
           
            ActiveRecording = Recordings.ActiveRecording;
            // The recording is captured once, so this handler stays on that object even if the
            // manager's active recording changes later.
            ActiveRecording.PropertyChanged += ActiveRecordingChangeHandler;

            UpdateButtonStates();
            this.Loaded += DataDialogRecordingInfo_Loaded;
        }
        void DataDialogRecordingInfo_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("DataDialogRecordingInfo_Loaded()");
            // The inherited DataContext must be a DataDialog or null, otherwise this cast throws.
            Base = (DataDialog)DataContext;
        }

        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public Model.RecordingManager Recordings { get; private set; }
        public Model.Recording ActiveRecording { get; private set; }
        DataDialog Base { get; set; }


        /// <summary>
        /// Backing field for ShowRestoreStartTime.
        /// </summary>
        bool _ShowSavedStartTime;
        public bool ShowRestoreStartTime
        {
            get { return _ShowSavedStartTime; }
            set { SetValue(ref _ShowSavedStartTime, value); }
        }

        /// <summary>
        /// Backing field for ShowResetStartTime.
        /// </summary>
        bool _ShowOriginalStartTime;
        public bool ShowResetStartTime
        {
            get { return _ShowOriginalStartTime; }
            set { SetValue(ref _ShowOriginalStartTime, value); }
        }

        void UpdateButtonStates()
        {
            // A button is shown only when its time is set (not DateTime.MinValue) and differs from
            // the current start. For example, an original start of 10:00 with a current start of
            // 10:05 shows reset, while equal times hide it.
            ShowResetStartTime = (ActiveRecording.OriginalStartTime != DateTime.MinValue)
                                 && (ActiveRecording.OriginalStartTime != ActiveRecording.RecordingStartTime);

            ShowRestoreStartTime = (ActiveRecording.SavedStartTime != DateTime.MinValue)
                                 && (ActiveRecording.SavedStartTime != ActiveRecording.RecordingStartTime);
        }

        private void BtnRestoreStartTime_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("Recording start time restored to " + ActiveRecording.SavedStartTime.ToString());
            // If the recording raises a change for RecordingStartTime, the handler below
            // recomputes the flags and the button just used hides itself.
            ActiveRecording.RecordingStartTime = ActiveRecording.SavedStartTime;
        }

        private void BtnResetStartTime_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("Recording start time reset to " + ActiveRecording.OriginalStartTime.ToString());
            ActiveRecording.RecordingStartTime = ActiveRecording.OriginalStartTime;
        }
        void ActiveRecordingChangeHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A change in event count does not affect the start times, so nothing is updated.
                case nameof(Model.Recording.TotalEvents):
                    break;

                case nameof(Model.Recording.SourceDataFilePath):
                case "Recording":
                case nameof(Model.Recording.OriginalStartTime):
                case nameof(Model.Recording.RecordingStartTime):
                case nameof(Model.Recording.SavedStartTime):
                    UpdateButtonStates();
                    break;

                default: break;
            }
        }
    }
}
