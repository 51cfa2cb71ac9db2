using Fenrivel.Mvvm;
using GalaSoft.MvvmLight.CommandWpf;
using MemToolApp.Model;
using MemToolApp.View;
using Lorvarix.MemoryToolLib;
using Lorvarix.SmartBattery;
using Lorvarix.SmartBattery.Model;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace MemToolApp.ViewModel
{
    /// <summary>
    /// View model of the program screen: the program being edited and its selected step, where it
    /// comes from (new, file, gauge), programming the connected gauge, its calibration, its
    /// firmware, the smart battery, and the battery-life estimate of the program.
    /// </summary>
    public class ProgramViewModel : ObservableProperties
    {
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public ActiveGauge ActiveGauge { get; private set; }
        public MemoryToolManager MtManager { get; private set; }

        /// <summary>
        /// Programs are read from the gauge or files only once the program screen is used, since
        /// this model is created before the library's logger is set.
        /// </summary>
        public ProgramViewModel()
        {
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            ActiveGauge = ActiveGauge.Instance;
            MtManager = MemoryToolManager.Instance;

            StartModeList = Enum.GetValues(typeof(ProgramStep.PressureStartModeType));
            BatteryPNList = new ObservableCollection<string>();
            BatteryMFGDateToWrite = DateTime.Today;

            NewProgramCommand = new RelayCommand(NewProgramMethod);
            LoadFromGaugeCommand = new RelayCommand(LoadFromGaugeMethod, () => ActiveGauge.IsConnected);
            ResetSourceFileCommand = new RelayCommand(() => SourceFilePath = "");
            SelectSourceFileCommand = new RelayCommand(SelectSourceFileMethod);
            BrowseSourceFileCommand = new RelayCommand(() => { SourceFilePath = ""; SelectSourceFileMethod(); });
            SaveProgramCommand = new RelayCommand(SaveProgramMethod, () => ActiveProgram != null);
            InsertAfterSelectedStepCommand = new RelayCommand(() => InsertStep(ActiveProgramStep.StepNumber), () => CanInsertStep);
            InsertBeforeSelectedStepCommand = new RelayCommand(() => InsertStep(ActiveProgramStep.StepNumber - 1), () => CanInsertStep);
            DeleteSelectedStepCommand = new RelayCommand(DeleteSelectedStepMethod, () => ActiveProgramStep != null && ActiveProgram.StepCount > 1);
            ProgramGaugeCommand = new RelayCommand(ProgramGaugeMethod,
                () => !DisableProgramButtons && ActiveGauge.IsConnected && ActiveProgram != null && ActiveProgram.IsValid);
            WriteCalibrationCommand = new RelayCommand(WriteCalibrationMethod, () => ActiveGauge.IsConnected);
        }

        #region Bindable Properties

        private MemoryToolProgram _ActiveProgram;
        public MemoryToolProgram ActiveProgram
        {
            get { return _ActiveProgram; }
            set
            {
                if (SetValue(ref _ActiveProgram, value))
                {
                    ActiveProgramStep = (value != null) ? value.Steps.FirstOrDefault() : null;
                    BatteryLife = (ActiveProgramStep != null) ? new BatteryLifeViewModel(Cfg, ActiveGauge, value) : null;
                    // Cleared first, so the new estimate is given its battery type's capacity.
                    _BatteryType = null;
                    BatteryType = (BatteryLife != null) ? BatteryLife.BatteryType : null;
                }
            }
        }

        private ProgramStep _ActiveProgramStep;
        public ProgramStep ActiveProgramStep
        {
            get { return _ActiveProgramStep; }
            set { SetValue(ref _ActiveProgramStep, value); OnPropertyChanged(nameof(CanInsertStep)); }
        }

        private BatteryLifeViewModel _BatteryLife;
        public BatteryLifeViewModel BatteryLife
        {
            get { return _BatteryLife; }
            private set { SetValue(ref _BatteryLife, value); }
        }

        /// <summary>
        /// The battery type of the estimate, which then uses the nominal capacity of that type.
        /// </summary>
        private string _BatteryType;
        public string BatteryType
        {
            get { return _BatteryType; }
            set
            {
                if (SetValue(ref _BatteryType, value) && value != null)
                {
                    BatteryLife.BatteryType = value;
                    BatteryLife.SelectBatteryType(value);
                }
            }
        }

        /// <summary>
        /// A physical battery for the estimate, which then uses its remaining capacity.
        /// </summary>
        private BatteryViewRow _SelectedBattery;
        public BatteryViewRow SelectedBattery
        {
            get { return _SelectedBattery; }
            set
            {
                if (SetValue(ref _SelectedBattery, value) && value != null)
                {
                    BatteryLife.SelectBattery(value);
                }
            }
        }

        public Array StartModeList { get; private set; }

        private string _SourceFilePath = "";
        public string SourceFilePath
        {
            get { return _SourceFilePath; }
            set { SetValue(ref _SourceFilePath, value); }
        }

        private bool _DisableProgramButtons;
        public bool DisableProgramButtons
        {
            get { return _DisableProgramButtons; }
            set { SetValue(ref _DisableProgramButtons, value); }
        }

        private string _CalibrationFilePath = "";
        public string CalibrationFilePath
        {
            get { return _CalibrationFilePath; }
            set { SetValue(ref _CalibrationFilePath, value); }
        }

        private string _CurrentFirmwarePath = "";
        public string CurrentFirmwarePath
        {
            get { return _CurrentFirmwarePath; }
            set { SetValue(ref _CurrentFirmwarePath, value); }
        }

        private string _NewFirmwarePath = "";
        public string NewFirmwarePath
        {
            get { return _NewFirmwarePath; }
            set { SetValue(ref _NewFirmwarePath, value); }
        }

        /// <summary>
        /// True programs a blank device found through its bootloader instead of updating the
        /// connected gauge.
        /// </summary>
        private bool _EnableVirginDeviceProgramming;
        public bool EnableVirginDeviceProgramming
        {
            get { return _EnableVirginDeviceProgramming; }
            set { SetValue(ref _EnableVirginDeviceProgramming, value); }
        }

        private bool? _FirmwareUpdateSucceeded;
        /// <summary>
        /// Null while an update runs, then its outcome.
        /// </summary>
        public bool? FirmwareUpdateSucceeded
        {
            get { return _FirmwareUpdateSucceeded; }
            private set { SetValue(ref _FirmwareUpdateSucceeded, value); }
        }

        public ObservableCollection<string> BatteryPNList { get; private set; }

        private string _BatterySNToWrite = "";
        public string BatterySNToWrite
        {
            get { return _BatterySNToWrite; }
            set { SetValue(ref _BatterySNToWrite, value); }
        }

        private string _BatteryPNToWrite = "";
        public string BatteryPNToWrite
        {
            get { return _BatteryPNToWrite; }
            set { SetValue(ref _BatteryPNToWrite, value); }
        }

        private DateTime _BatteryMFGDateToWrite;
        public DateTime BatteryMFGDateToWrite
        {
            get { return _BatteryMFGDateToWrite; }
            set { SetValue(ref _BatteryMFGDateToWrite, value); }
        }

        #endregion

        #region Commands

        public ICommand NewProgramCommand { get; private set; }
        private void NewProgramMethod()
        {
            Info.Log.LogTrace("NewProgramMethod()");
            var program = MemoryToolProgram.CreateSimpleProgram();
            program.StartMode = Cfg.Program.StartModeDefault;
            // Nothing has been entered yet, so there is nothing to lose.
            program.IsDirty = false;
            SourceFilePath = "";
            ActiveProgram = program;
        }

        public ICommand LoadFromGaugeCommand { get; private set; }
        private void LoadFromGaugeMethod()
        {
            Info.Log.LogTrace("LoadFromGaugeMethod() : " + ActiveGauge.Summary);
            SourceFilePath = "";
            ActiveProgram = new MemoryToolProgram(ActiveGauge.MemTool);
        }

        public ICommand ResetSourceFileCommand { get; private set; }

        public ICommand BrowseSourceFileCommand { get; private set; }

        public ICommand SelectSourceFileCommand { get; private set; }
        /// <summary>
        /// Opens SourceFilePath, after asking for a file when none is chosen.
        /// </summary>
        private void SelectSourceFileMethod()
        {
            if (string.IsNullOrEmpty(SourceFilePath))
            {
                var dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "Program files (*.json)|*.json|All Files (*.*)|*.*";
                dlg.InitialDirectory = Info.UserBaseDir;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                SourceFilePath = dlg.FileName;
            }

            Info.Log.LogInfo("SelectSourceFileMethod() : " + SourceFilePath);
            var program = MemoryToolProgram.ReadFromFile(SourceFilePath);
            if (program != null)
            {
                Cfg.AddFileToPreviousProgramFiles(SourceFilePath);
                ActiveProgram = program;
            }
        }

        public ICommand SaveProgramCommand { get; private set; }
        private void SaveProgramMethod()
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "Program files (*.json)|*.json|All Files (*.*)|*.*";
            dlg.OverwritePrompt = true;
            dlg.InitialDirectory = Info.UserBaseDir;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && ActiveProgram.SaveToFile(dlg.FileName))
            {
                Info.Log.LogInfo("SaveProgramMethod() : " + dlg.FileName);
                SourceFilePath = dlg.FileName;
                Cfg.AddFileToPreviousProgramFiles(dlg.FileName);
            }
        }

        public ICommand InsertAfterSelectedStepCommand { get; private set; }
        public ICommand InsertBeforeSelectedStepCommand { get; private set; }

        /// <summary>
        /// The rule of the insert commands and of the Insert button. Its change is raised with each
        /// change of the selected step, which every insert and delete makes.
        /// </summary>
        public bool CanInsertStep
        {
            get { return ActiveProgramStep != null && ActiveProgram.CanInsert; }
        }

        /// <summary>
        /// index is the zero-based place of the new step, which then becomes the selected step.
        /// </summary>
        private void InsertStep(int index)
        {
            if (ActiveProgram.InsertStep(index))
            {
                ActiveProgramStep = ActiveProgram.Steps[Math.Max(0, Math.Min(index, ActiveProgram.StepCount - 1))];
            }
        }

        public ICommand DeleteSelectedStepCommand { get; private set; }
        private void DeleteSelectedStepMethod()
        {
            int index = ActiveProgramStep.StepNumber - 1;
            if (ActiveProgram.DeleteStep(ActiveProgramStep.StepNumber))
            {
                ActiveProgramStep = ActiveProgram.Steps[Math.Min(index, ActiveProgram.StepCount - 1)];
            }
        }

        public ICommand ProgramGaugeCommand { get; private set; }
        /// <summary>
        /// Writes the program to the connected gauge, which then starts recording, and shows the
        /// programming report when the report settings ask for it.
        /// </summary>
        private void ProgramGaugeMethod()
        {
            Info.Log.LogInfo("ProgramGaugeMethod() : " + ActiveGauge.Summary + ", " + ActiveProgram);
            try
            {
                MtManager.ProgramTool(ActiveGauge.ID, ActiveProgram);
            }
            catch (Exception ex)
            {
                Info.Log.LogEx(ex, "ProgramGaugeMethod:", false);
                return;
            }

            if (Cfg.Report.GenerateProgrammingReport)
            {
                ReportPreview preview = new ReportPreview(new ProgramReportGenerator(ActiveProgram, ActiveGauge))
                {
                    Width = Application.Current.MainWindow.ActualWidth,
                    Height = Application.Current.MainWindow.ActualHeight,
                    Top = Application.Current.MainWindow.Top,
                    Left = Application.Current.MainWindow.Left,
                };
                preview.ShowDialog();
            }
        }

        public ICommand WriteCalibrationCommand { get; private set; }
        /// <summary>
        /// Writes a calibration file (the gauge's 512-byte calibration encoding) to the gauge.
        /// </summary>
        private void WriteCalibrationMethod()
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "All Files (*.*)|*.*";
            dlg.InitialDirectory = Info.UserBaseDir;
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            CalibrationFilePath = dlg.FileName;
            CalibrationFile calibration = CalibrationFile.CreateFromFirmwareEncoding(new MemoryStream(File.ReadAllBytes(dlg.FileName)));
            if (calibration == null)
            {
                Info.Log.LogWarn("WriteCalibrationMethod() : not a calibration file, " + dlg.FileName);
                CalibrationFilePath = "";
                return;
            }
            Info.Log.LogInfo("WriteCalibrationMethod() : " + ActiveGauge.Summary + ", " + dlg.FileName);
            MtManager.WriteCalibration(ActiveGauge.ID, calibration);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the connected gauge from the current to the new firmware, or programs a blank
        /// device with the new firmware. The progress is MtManager.FWUpdatePercentComplete.
        /// </summary>
        public async void UpdateFirmwareMethod()
        {
            Info.Log.LogInfo("UpdateFirmwareMethod() : " + NewFirmwarePath);
            FirmwareUpdateSucceeded = null;
            bool success = false;
            try
            {
                var newFirmware = new Lorvarix.MemoryToolLib.Utils.FirmwareImage(NewFirmwarePath);
                if (EnableVirginDeviceProgramming)
                {
                    success = await MtManager.ProgramFirmware(newFirmware.HexFile);
                }
                else
                {
                    var currentFirmware = new Lorvarix.MemoryToolLib.Utils.FirmwareImage(CurrentFirmwarePath);
                    success = await MtManager.UpdateFirmware(ActiveGauge.ID, currentFirmware.HexFile, newFirmware.HexFile);
                }
            }
            catch (Exception ex)
            {
                Info.Log.LogEx(ex, "UpdateFirmwareMethod:", false);
            }
            Info.Log.LogInfo("UpdateFirmwareMethod() : " + (success ? "done" : "failed"));
            FirmwareUpdateSucceeded = success;
        }

        public void PopulateBatteryPNList()
        {
            // Only part numbers not yet listed are added: emptying the list would drop the one picked.
            foreach (string pn in new BatteryRepository().BatterySpecifications().Select(bs => bs.PartNumber).Distinct().Except(BatteryPNList))
            {
                BatteryPNList.Add(pn);
            }
        }

        /// <summary>
        /// The smart battery's memory image: serial number, first-use date (zero, never used),
        /// manufacturing date in seconds since MemoryTool.TimeZeroReference, and part number, at
        /// the offsets of Lorvarix.SmartBattery.Model.Battery.
        /// </summary>
        public byte[] BuildSmartBatteryData()
        {
            byte[] data = new byte[Battery._SMART_BATTERY_FRAM_OFFSET_PN + Battery._SMART_BATTERY_PN_LEN];

            byte[] sn = Encoding.ASCII.GetBytes(BatterySNToWrite ?? "");
            Array.Copy(sn, 0, data, Battery._SMART_BATTERY_FRAM_OFFSET_SN, Math.Min(sn.Length, Battery._SMART_BATTERY_SN_MAX_LEN));

            uint mfgSeconds = (uint)(BatteryMFGDateToWrite - MemoryTool.TimeZeroReference).TotalSeconds;
            Array.Copy(BitConverter.GetBytes(mfgSeconds), 0, data, Battery._SMART_BATTERY_FRAM_OFFSET_DATE_MFG, Battery._SMART_BATTERY_DATE_MFG_LEN);

            byte[] pn = Encoding.ASCII.GetBytes(BatteryPNToWrite ?? "");
            Array.Copy(pn, 0, data, Battery._SMART_BATTERY_FRAM_OFFSET_PN, Math.Min(pn.Length, Battery._SMART_BATTERY_PN_LEN));

            return data;
        }

        #endregion
    }
}
