/*
 * Turns the memory tool manager's changing set of tools into one bindable object for the views.
 * The manager's added and removed events are moved onto the UI thread through MvvmUtils.Invoke,
 * and there they switch MemTool. The MemTool setter moves the PropertyChanged subscription to the
 * new tool and asks bindings to read everything again. Each read-through property checks for a
 * null tool first and returns a fixed default in that case. So a binding made before any tool
 * connects reads defaults, not a null reference, and it picks up real values once a tool is set.
 */
using Fenrivel.Mvvm;
using Lorvarix.MemoryToolLib;
using System;
using System.ComponentModel;
using System.Linq;

namespace MemToolApp.Model
{
    /// <summary>
    /// The gauge the views show: the last connected memory tool. Its properties read through to
    /// that MemoryTool, and its property changes are raised again here, on the UI thread. With no
    /// tool every flag is false and every value empty. When the tool goes, DisconnectedEvent is
    /// raised while the properties still describe it; then another connected tool, if any, takes
    /// its place.
    /// </summary>
    public sealed class ActiveGauge : ObservableProperties
    {
        /// <summary>
        /// Volatile, so the unlocked check in Instance sees a fully built gauge.
        /// </summary>
        private static volatile ActiveGauge _instance;
        private static object syncRoot = new Object();

        private MemoryToolManager MtManager;
        private MemoryTool _MemTool;

        public event EventHandler DisconnectedEvent;

        private ActiveGauge()
        {
            MtManager = MemoryToolManager.Instance;
            MtManager.MemoryToolAdded += MtManager_MemoryToolAdded;
            MtManager.MemoryToolRemoved += MtManager_MemoryToolRemoved;
            // This goes through the setter, so the starting tool, which may be null, is subscribed
            // in the same way as any later one.
            MemTool = MtManager.LastConnectedTool;
        }

        public static ActiveGauge Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The inner check stops two threads that both saw null from each building a
                    // gauge. Each gauge would subscribe to the manager's events.
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ActiveGauge();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Changing the tool raises a change of every property, and IsConnected by name for the
        /// listeners that switch on it.
        /// </summary>
        public MemoryTool MemTool
        {
            get { return _MemTool; }
            private set
            {
                // Unsubscribing the old tool first stops its late property changes from being
                // raised here as if the new tool had made them.
                if (_MemTool != null) _MemTool.PropertyChanged -= MemTool_PropertyChanged;
                _MemTool = value;
                if (_MemTool != null) _MemTool.PropertyChanged += MemTool_PropertyChanged;
                // A null property name tells WPF bindings that every property changed, so all the
                // read-through values are read again from the new tool.
                OnPropertyChanged(null);
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public long ID { get { return (MemTool == null) ? 0 : MemTool.ID; } }
        public string SerialNumber { get { return (MemTool == null) ? string.Empty : MemTool.SerialNumber; } }
        public string PartNumber { get { return (MemTool == null) ? string.Empty : MemTool.PartNumber; } }
        public string Summary { get { return (MemTool == null) ? "no gauge" : MemTool.Summary; } }
        public bool IsConnected { get { return (MemTool != null) && MemTool.IsConnected; } }
        public bool IsRecording { get { return (MemTool != null) && MemTool.IsRecording; } }
        public bool TransferingData { get { return (MemTool != null) && MemTool.TransferingData; } }
        public bool Synchronized { get { return (MemTool != null) && MemTool.Synchronized; } }
        public bool InvalidData { get { return (MemTool != null) && MemTool.InvalidData; } }
        public bool OperationPending { get { return (MemTool != null) && MemTool.OperationPending; } }
        public double TransferPercentComplete { get { return (MemTool == null) ? 0.0 : MemTool.TransferPercentComplete; } }
        public int TotalSamplesOnTool { get { return (MemTool == null) ? 0 : MemTool.TotalSamplesOnTool; } }
        public int NewSamplesOnTool { get { return (MemTool == null) ? 0 : MemTool.NewSamplesOnTool; } }
        public int NewSamplesRead { get { return (MemTool == null) ? 0 : MemTool.NewSamplesRead; } }
        public byte[] LatestRecordingHash { get { return (MemTool == null) ? null : MemTool.LatestRecordingHash; } }
        /// <summary>
        /// A new empty ToolVersion is made on each read when there is no tool. RecentSample does
        /// the same with DataSample.
        /// </summary>
        public MemoryTool.ToolVersion FWVersion { get { return (MemTool == null) ? new MemoryTool.ToolVersion() : MemTool.FWVersion; } }
        public MemoryTool.MemoryToolType ToolType { get { return (MemTool == null) ? default(MemoryTool.MemoryToolType) : MemTool.ToolType; } }
        public string ToolGen { get { return (MemTool == null) ? string.Empty : MemTool.ToolGen; } }
        /// <summary>
        /// ZoneTable and Calibration return null when there is no tool, unlike most values here, so
        /// code that reads them must check for null.
        /// </summary>
        public MemoryZoneTable ZoneTable { get { return (MemTool == null) ? null : MemTool.ZoneTable; } }
        public Calibration Calibration { get { return (MemTool == null) ? null : MemTool.Calibration; } }
        public long SampleCapacity { get { return (MemTool == null) ? 0 : MemTool.SampleCapacity; } }
        public DataSample RecentSample { get { return (MemTool == null) ? new DataSample() : MemTool.RecentSample; } }
        public TimeSpan TransferTimeEstimate { get { return (MemTool == null) ? TimeSpan.Zero : MemTool.TransferTimeEstimate; } }

        private void MemTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The tool's property name is passed on unchanged. A change of IsRecording on the tool
            // therefore reaches bindings to IsRecording here, and a change is only seen if this
            // class has a property of the same name.
            MvvmUtils.Invoke(() => OnPropertyChanged(e.PropertyName));
        }

        private void MtManager_MemoryToolAdded(object sender, ToolArgs e)
        {
            // Each newly added tool becomes the active one, even if the current tool is still
            // connected.
            MvvmUtils.Invoke(() => { MemTool = e.Tool; });
        }

        private void MtManager_MemoryToolRemoved(object sender, ToolArgs e)
        {
            MvvmUtils.Invoke(() =>
            {
                // Removing any tool other than the active one changes nothing here.
                if (e.Tool == MemTool)
                {
                    // Raised before MemTool changes, so handlers still read the leaving tool's
                    // serial number and values.
                    DisconnectedEvent?.Invoke(this, EventArgs.Empty);
                    MemoryTool next;
                    // The manager object serves as the lock while ConnectedTools is read. The last
                    // entry, or null when the list is empty, becomes the new tool. With null the
                    // gauge shows no tool.
                    lock (MtManager)
                    {
                        next = MtManager.ConnectedTools.LastOrDefault();
                    }
                    MemTool = next;
                }
            });
        }
    }
}
