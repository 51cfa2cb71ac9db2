/*
 * Shows the state of the one active gauge in the UI and turns user commands into calls on the
 * memory tool manager. The constructor takes the shared singleton instances and subscribes to the
 * manager's tool-added event and to the gauge's property changes. It then builds the commands and
 * computes the first button flags and status text. Each command sets a WAIT status, calls the
 * manager with the gauge ID, and on any exception sets an ERROR status with a resource message and
 * logs the exception. When a tool is added or any gauge property changes, the button flags and the
 * status line are recomputed from the gauge flags and the repository.
 */
using Fenrivel.Mvvm;
using GalaSoft.MvvmLight.Command;
using MemToolApp.Model;
using MemToolApp.View;
using Lorvarix.MemoryToolLib;
using Lorvarix.RepositoryLib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace MemToolApp.ViewModel
{
    /// <summary>
    /// Bound to the gauge view: the three Enable flags drive button states, and the status type and
    /// message pair drives the status line.
    /// </summary>
    public class GaugeViewModel : ObservableProperties
    {
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public ActiveGauge ActiveGauge { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public IMemoryToolRepository Repository { get; private set; }
        public MemoryToolManager MtManager { get; private set; }
        /// <summary>
        /// Read from the recording manager once in the constructor and not reassigned anywhere in
        /// this class.
        /// </summary>
        public Recording ActiveRecording { get; private set; }

        #region Bindable Properties


        /// <summary>
        /// Written only by UpdateButtons through the protected setter, so the view can read this
        /// flag but never set it.
        /// </summary>
        private bool _enableStartRecording;
        public bool EnableStartRecording
        {
            get { return _enableStartRecording; }
            protected set { SetValue(ref _enableStartRecording, value, "EnableStartRecording"); }
        }


        /// <summary>
        /// True only while the gauge records and no operation is pending, as computed in
        /// UpdateButtons.
        /// </summary>
        private bool _enableStopRecording;
        public bool EnableStopRecording
        {
            get { return _enableStopRecording; }
            protected set { SetValue(ref _enableStopRecording, value, "EnableStopRecording"); }
        }


        /// <summary>
        /// The strictest flag, because it also asks the repository whether the latest recording is
        /// already stored.
        /// </summary>
        private bool _enableStartTransfer;
        public bool EnableStartTransfer
        {
            get { return _enableStartTransfer; }
            protected set { SetValue(ref _enableStartTransfer, value, "EnableStartTransfer"); }
        }

        /// <summary>
        /// Written from two places: by the commands when an operation starts or fails, and by
        /// UpdateStatusMessage when the gauge state changes.
        /// </summary>
        private StatusMessageType _gaugeStatusType;
        public StatusMessageType GaugeStatusType
        {
            get { return _gaugeStatusType; }
            set { SetValue(ref _gaugeStatusType, value, "GaugeStatusType"); }
        }

        /// <summary>
        /// Starts empty so the status line shows nothing until the constructor's
        /// UpdateStatusMessage call fills it.
        /// </summary>
        private string _gaugeStatusMessage = "";
        public string GaugeStatusMessage
        {
            get { return _gaugeStatusMessage; }
            set { SetValue(ref _gaugeStatusMessage, value, "GaugeStatusMessage"); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Every field must be assigned before the two Update calls at the end, because those calls
        /// read ActiveGauge and Repository.
        /// </summary>
        public GaugeViewModel()
        {
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            ActiveGauge = ActiveGauge.Instance;
            Repository = FileSystemRepository.Instance;
            MtManager = MemoryToolManager.Instance;
            Recordings = RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;
            // Adding a memory tool can change which gauge data is available, so the buttons and
            // status are refreshed through this handler.
            MtManager.MemoryToolAdded += new System.EventHandler<ToolArgs>(MemoryToolProxy_ToolConnectedEvent);
            ActiveGauge.PropertyChanged += ActiveGauge_PropertyChanged;

            DisplayGaugeInfoReportCommand = new RelayCommand(DisplayGaugeInfoReportMethod);
            GaugeInfoStartRecordingCommand = new RelayCommand(GaugeInfoStartRecordingMethod);
            GaugeInfoStopRecordingCommand = new RelayCommand(GaugeInfoStopRecordingMethod);
            GaugeInfoStartTransferCommand = new RelayCommand(GaugeInfoStartTransferMethod);
            GaugeInfoStopTransferCommand = new RelayCommand(GaugeInfoStopTransferMethod);
            // Brings the flags and status in line with the gauge's current state, so the view is
            // correct before any change event arrives.
            UpdateButtons();
            UpdateStatusMessage();
        }
        #endregion

        #region Commands

        public ICommand DisplayGaugeInfoReportCommand { get; private set; }
        /// <summary>
        /// Opens a modal report preview with the same size and position as the main window.
        /// ShowDialog blocks until the user closes it.
        /// </summary>
        private void DisplayGaugeInfoReportMethod()
        {
            Info.Log.LogTrace("DisplayGaugeInfoReportMethod() : " + ActiveGauge.SerialNumber);
            ReportPreview preview = new ReportPreview(new GaugeInfoReportGenerator())
            {
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight,
                Top = Application.Current.MainWindow.Top,
                Left = Application.Current.MainWindow.Left,
            };
            preview.ShowDialog();
        }

        public ICommand GaugeInfoStartRecordingCommand { get; private set; }
        /// <summary>
        /// The WAIT state set here stays until a gauge property change arrives while
        /// OperationPending is false, because UpdateStatusMessage returns early during a pending
        /// operation.
        /// </summary>
        private void GaugeInfoStartRecordingMethod()
        {
            Info.Log.LogInfo("GaugeInfoStartRecordingMethod() : " + ActiveGauge.Summary);
            try
            {
                // The status is set before the manager call, so a synchronous failure replaces
                // WAIT with ERROR in the catch block.
                GaugeStatusType = StatusMessageType.WAIT;
                GaugeStatusMessage = string.Empty;
                MtManager.StartRecording(ActiveGauge.ID);
            }
            catch (System.Exception ex)
            {
                GaugeStatusType = StatusMessageType.ERROR;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Start_Failed;
                Info.Log.LogEx(ex, "GaugeInfoStartRecordingMethod:", false);
            }
        }

        public ICommand GaugeInfoStopRecordingCommand { get; private set; }
        /// <summary>
        /// Unlike start recording, the WAIT status and the Stopping text are set before the try
        /// block, so they show even if the call throws at once.
        /// </summary>
        private void GaugeInfoStopRecordingMethod()
        {
            Info.Log.LogInfo("GaugeInfoStopRecordingMethod() : " + ActiveGauge.Summary);
            GaugeStatusType = StatusMessageType.WAIT;
            GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Stopping;
            try
            {
                MtManager.StopRecording(ActiveGauge.ID);
            }
            catch (System.Exception ex)
            {
                GaugeStatusType = StatusMessageType.ERROR;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Stop_Failed;
                Info.Log.LogEx(ex, "GaugeInfoStopRecordingMethod:", false);
            }
        }

        public ICommand GaugeInfoStartTransferCommand { get; private set; }
        /// <summary>
        /// Shows the transferring text at once. When the gauge later reports TransferingData,
        /// UpdateStatusMessage shows the same text.
        /// </summary>
        private void GaugeInfoStartTransferMethod()
        {
            Info.Log.LogInfo("GaugeInfoStartTransferMethod() : " + ActiveGauge.Summary);
            try
            {
                GaugeStatusType = StatusMessageType.WAIT;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Transfering;
                MtManager.TransferSampleData(ActiveGauge.ID);
            }
            catch (System.Exception ex)
            {
                GaugeStatusType = StatusMessageType.ERROR;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Download_Failed;
                Info.Log.LogEx(ex, "GaugeInfoStartTransferMethod:", false);
            }
        }

        public ICommand GaugeInfoStopTransferCommand { get; private set; }
        /// <summary>
        /// Clears the text but keeps WAIT until the gauge's transfer flag changes and triggers a
        /// refresh.
        /// </summary>
        private void GaugeInfoStopTransferMethod()
        {
            Info.Log.LogInfo("GaugeInfoStopTransferMethod() : " + ActiveGauge.Summary);
            try
            {
                GaugeStatusType = StatusMessageType.WAIT;
                GaugeStatusMessage = string.Empty;
                MtManager.AbortDataTransfer(ActiveGauge.ID);
            }
            catch (System.Exception ex)
            {
                GaugeStatusType = StatusMessageType.ERROR;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Abort_Failed;
                Info.Log.LogEx(ex, "GaugeInfoStopTransferMethod:", false);
            }
        }

        /// <summary>
        /// Public and called directly, because no command is built for it in the constructor.
        /// Otherwise it follows the same WAIT, call and ERROR pattern.
        /// </summary>
        public void GaugeInfoEraseErrorLogMethod()
        {
            Info.Log.LogInfo("GaugeInfoEraseErrorLogMethod() : " + ActiveGauge.Summary);
            try
            {
                GaugeStatusType = StatusMessageType.WAIT;
                GaugeStatusMessage = string.Empty;
                MtManager.EraseErrorLog(ActiveGauge.ID);
            }
            catch (System.Exception ex)
            {
                GaugeStatusType = StatusMessageType.ERROR;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Erase_Error_Log_Failed;
                Info.Log.LogEx(ex, "GaugeInfoEraseErrorLogMethod:", false);
            }
        }
        #endregion

        /// <summary>
        /// Refreshes both derived outputs in the same order as the constructor: buttons first, then
        /// status.
        /// </summary>
        private void MemoryToolProxy_ToolConnectedEvent(object sender, ToolArgs e)
        {
            Info.Log.LogTrace("MemoryToolProxy_ToolConnectedEvent()");
            UpdateButtons();
            UpdateStatusMessage();
        }

        /// <summary>
        /// Recomputes buttons and status for every property change, whatever its name, so any gauge
        /// flag can enable or disable the buttons.
        /// </summary>
        private void ActiveGauge_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateButtons();
            UpdateStatusMessage();
            string msg = "Active Gauge " + ActiveGauge.Summary + " : ";
            switch (e.PropertyName)
            {
                case "InvalidData":
                    msg += ActiveGauge.InvalidData ? "data invalid" : "data valid";
                    break;

                case "IsConnected":
                    msg += ActiveGauge.IsConnected ? "connected" : "not connected";
                    break;

                case "IsRecording":
                    msg += ActiveGauge.IsRecording ? "recording" : "not recording";
                    break;

                case "TransferingData":
                    msg += ActiveGauge.TransferingData ? "transferring" : "not transferring";
                    break;

                case "Synchronized":
                    msg += ActiveGauge.Synchronized ? "synchronized" : "not synchronized";
                    break;
            }
        }

        /// <summary>
        /// Each flag is a conjunction of gauge states. For example, if the gauge is stopped,
        /// nothing is pending, it is not transferring, not synchronized, its data is valid and the
        /// repository has no recording for its serial number and latest hash, then Start Recording
        /// and Start Transfer are true and Stop Recording is false.
        /// </summary>
        private void UpdateButtons()
        {
            EnableStartRecording = !ActiveGauge.IsRecording && !ActiveGauge.OperationPending && !ActiveGauge.TransferingData;
            EnableStopRecording = ActiveGauge.IsRecording && !ActiveGauge.OperationPending;
            // Start Transfer turns false once the repository reports a recording with the gauge's
            // serial number and latest recording hash, even when the gauge itself is not marked
            // synchronized.
            EnableStartTransfer = !ActiveGauge.IsRecording && !ActiveGauge.TransferingData && !ActiveGauge.Synchronized && !ActiveGauge.InvalidData && !ActiveGauge.OperationPending && !Repository.RecordingExists(ActiveGauge.SerialNumber, ActiveGauge.LatestRecordingHash);
        }

        /// <summary>
        /// The checks run in priority order and the first match wins. For example, a gauge that is
        /// recording and also has invalid data shows the recording text, not the invalid-data
        /// error.
        /// </summary>
        private void UpdateStatusMessage()
        {
            // While an operation is pending, the WAIT or ERROR status set by a command is left in
            // place.
            if (ActiveGauge.OperationPending) return;
            if (ActiveGauge.IsRecording)
            {
                GaugeStatusType = StatusMessageType.INFO;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Recording;
            }
            else if (ActiveGauge.TransferingData)
            {
                GaugeStatusType = StatusMessageType.WAIT;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Transfering;
            }
            else if (ActiveGauge.InvalidData)
            {
                GaugeStatusType = StatusMessageType.ERROR;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Stopped_InvalidData;
            }
            else if (!ActiveGauge.Synchronized && !Repository.RecordingExists(ActiveGauge.SerialNumber, ActiveGauge.LatestRecordingHash))
            {
                GaugeStatusType = StatusMessageType.INFO;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Stopped_NewData;
            }
            else
            {
                GaugeStatusType = StatusMessageType.INFO;
                GaugeStatusMessage = Resx.Main.GaugeInfo_Status_Stopped_Synchronized;
            }
        }
    }
}
