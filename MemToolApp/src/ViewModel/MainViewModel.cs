/*
 * Drives the main window: it opens recordings into the shared recording manager, builds, opens and
 * saves the final report, shows report previews and exports log files. The constructor takes the
 * shared singleton instances, creates a recording browser view model, builds the commands,
 * subscribes to gauge property changes and selects the home dialog. Recording commands use the
 * browser dialog and then RecordingManager.AddRecording, and most final report commands work on
 * the FinalReport read in the constructor. Commands that replace the report first call
 * CheckFinalReportForUnsavedChanges, which may save through SaveFinalReportMethod or
 * SaveFinalReportCopyMethod. Failures to add a recording to the report are reported through the
 * FinalReportRecordingOpen status pair, while file failures open a message box.
 */
using Fenrivel.Mvvm;
using GalaSoft.MvvmLight.Command;
using MemToolApp.Model;
using MemToolApp.View;
using Lorvarix.RepositoryLib;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace MemToolApp.ViewModel
{
    public class MainViewModel : ObservableProperties
    {
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public ActiveGauge ActiveGauge { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public IMemoryToolRepository Repository { get; private set; }
        /// <summary>
        /// Read once in the constructor. The close, save and quick report commands all use this
        /// value.
        /// </summary>
        public Recording ActiveRecording { get; private set; }
        public FinalReportManager FinalReportManager { get; private set; }
        /// <summary>
        /// Read from the manager once in the constructor. The save paths and the unsaved-changes
        /// check read FinalReportManager.FinalReport instead.
        /// </summary>
        public FinalReport FinalReport { get; private set; }
        public RecordingBrowserViewModel RecordingBrowserModel { get; private set; }
        /// <summary>
        /// Must be set before DisplayQuickReportMethod runs on a recording with data, because that
        /// method saves the chart image through it and only catches ArgumentException.
        /// </summary>
        public DataDialog DataModel { get; set; }

        #region Bindable Properties

        /// <summary>
        /// Reset to NONE by ClearFinalReportRecordingOpenStatus at the start of each add, so an
        /// earlier error does not linger.
        /// </summary>
        private StatusMessageType _FinalReportRecordingOpenStatusType;
        public StatusMessageType FinalReportRecordingOpenStatusType
        {
            get { return _FinalReportRecordingOpenStatusType; }
            set { SetValue(ref _FinalReportRecordingOpenStatusType, value, "FinalReportRecordingOpenStatusType"); }
        }

        private string _FinalReportRecordingOpenStatusMessage = "";
        public string FinalReportRecordingOpenStatusMessage
        {
            get { return _FinalReportRecordingOpenStatusMessage; }
            set { SetValue(ref _FinalReportRecordingOpenStatusMessage, value, "FinalReportRecordingOpenStatusMessage"); }
        }

        #endregion

        #region Constructor

        public MainViewModel()
        {
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            ActiveGauge = ActiveGauge.Instance;
            Repository = FileSystemRepository.Instance;
            Recordings = RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;
            FinalReportManager = FinalReportManager.Instance;
            // The flag is raised only for the FinalReport assignment and lowered right after it.
            ForcePropertyChange = true;
            FinalReport = FinalReportManager.FinalReport;
            ForcePropertyChange = false;
            // The browser view model is shared by all three browse commands. Its ErrorState after
            // a dialog explains why no recording came back.
            RecordingBrowserModel = new RecordingBrowserViewModel(Info);

            BrowseRecordingCommand = new RelayCommand(BrowseRecordingMethod);
            BrowseRecording2Command = new RelayCommand(BrowseRecording2Method);
            CloseRecordingCommand = new RelayCommand(CloseRecordingMethod);
            SaveRecordingCommand = new RelayCommand(SaveRecordingMethod);
            OpenFinalReportRecordingCommand = new RelayCommand(OpenFinalReportRecordingMethod);
            AddFinalReportRecordingCommand = new RelayCommand<Recording>(AddFinalReportRecordingMethod);
            NewFinalReportCommand = new RelayCommand(NewFinalReportMethod);
            OpenFinalReportCommand = new RelayCommand(OpenFinalReportMethod);
            SaveFinalReportCommand = new RelayCommand(SaveFinalReportMethod);
            SaveFinalReportCopyCommand = new RelayCommand(SaveFinalReportCopyMethod);
            RemoveFinalReportRecordingCommand = new RelayCommand<Recording>(RemoveFinalReportRecordingMethod);
            DisplayFinalReportCommand = new RelayCommand(DisplayFinalReportMethod);
            DisplayQuickReportCommand = new RelayCommand(DisplayQuickReportMethod);
            SaveLogFilesCommand = new RelayCommand(SaveLogFilesMethod);

            ActiveGauge.PropertyChanged += ActiveGauge_PropertyChanged;
            // Starts the UI on the home dialog. A gauge connecting later selects the home dialog
            // again through ActiveGauge_PropertyChanged.
            Cfg.HomeDialogSelected = true;
        }
        #endregion

        #region Commands

        public ICommand BrowseRecordingCommand { get; private set; }
        /// <summary>
        /// Adds the chosen recording as the active one. The view switches to the data dialog unless
        /// the analyze dialog is already selected, so an open analysis stays in view.
        /// </summary>
        public void BrowseRecordingMethod()
        {
            Info.Log.LogTrace("BrowseRecordingMethod()");
            var rec = RecordingBrowserModel.ShowBrowserDialog(Application.Current.MainWindow);
            if (rec != null)
            {
                Info.Log.LogInfo("BrowseRecordingMethod(): Opened: " + rec.Summary);
                Recordings.AddRecording(rec, true);
                if (!Cfg.AnalyzeDialogSelected)
                {
                    Cfg.DataDialogSelected = true;
                }
            }
            else
            {
                Info.Log.LogInfo("BrowseRecordingMethod(): No recording opened");
            }
        }

        public ICommand BrowseRecording2Command { get; private set; }
        /// <summary>
        /// Adds the recording without making it active and without changing the selected dialog, so
        /// the current view is unaffected.
        /// </summary>
        public void BrowseRecording2Method()
        {
            Info.Log.LogTrace("BrowseRecording2Method()");
            var rec = RecordingBrowserModel.ShowBrowserDialog(Application.Current.MainWindow);
            if (rec != null)
            {
                Info.Log.LogInfo("BrowseRecording2Method(): Opened: " + rec.Summary);
                Recordings.AddRecording(rec, false);
            }
            else
            {
                Info.Log.LogInfo("BrowseRecording2Method(): No recording opened");
            }
    }

        public ICommand CloseRecordingCommand { get; private set; }
        /// <summary>
        /// Logs the active recording's summary before asking the manager to delete the active
        /// recording.
        /// </summary>
        public void CloseRecordingMethod()
        {
            Info.Log.LogTrace("CloseRecordingMethod(), " + ActiveRecording.Summary);
            Recordings.DeleteActiveRecording();
        }

        public ICommand SaveRecordingCommand { get; private set; }
        /// <summary>
        /// Does nothing unless SaveEnabled is true. SaveChanges returns the path that was written,
        /// and that path builds the metadata entry for the recent recordings list.
        /// </summary>
        public void SaveRecordingMethod()
        {
            Info.Log.LogTrace("SaveRecordingMethod(), " + ActiveRecording.Summary);
            if (ActiveRecording.SaveEnabled)
            {
                string path = ActiveRecording.SaveChanges();
                Cfg.AddToRecentRecordings(ActiveRecording.GetMetaData(path));
            }
        }

        public ICommand OpenFinalReportRecordingCommand { get; private set; }
        /// <summary>
        /// Adds the chosen recording to the final report first, and also to the recording manager
        /// as active only if that add succeeds. An ArgumentException from the report is treated as
        /// a duplicate.
        /// </summary>
        public void OpenFinalReportRecordingMethod()
        {
            Info.Log.LogTrace("OpenFinalReportRecordingMethod()");
            // Cleared before the dialog opens, so the status shows only the outcome of this
            // attempt.
            ClearFinalReportRecordingOpenStatus();
            Recording rec = RecordingBrowserModel.ShowBrowserDialog(Application.Current.MainWindow);
            if (rec != null)
            {
                try
                {
                    FinalReport.AddRecording(rec);
                    Info.Log.LogInfo("OpenFinalReportRecordingMethod: Recording added, " + rec.Summary);
                    Recordings.AddRecording(rec, true);
                }
                catch (ArgumentException)
                {
                    FinalReportRecordingOpenStatusType = StatusMessageType.ERROR;
                    FinalReportRecordingOpenStatusMessage = Resx.Main.ReportDialog_Recording_Already_Added;
                    Info.Log.LogInfo("OpenFinalReportRecordingMethod: Recording already added, " + rec.Summary);
                }
            }
            else if (RecordingBrowserModel.ErrorState != RecordingBrowserViewModel.OpenError.None)
            {
                if (RecordingBrowserModel.ErrorState == RecordingBrowserViewModel.OpenError.InvalidFile)
                {
                    FinalReportRecordingOpenStatusType = StatusMessageType.ERROR;
                    FinalReportRecordingOpenStatusMessage = Resx.Main.ReportDialog_Recording_Invalid;
                    Info.Log.LogInfo("OpenFinalReportRecordingMethod: Selected recording invalid");
                }
                else
                {
                    FinalReportRecordingOpenStatusType = StatusMessageType.ERROR;
                    FinalReportRecordingOpenStatusMessage = Resx.Main.ReportDialog_Recording_Retrieval_Error;
                    Info.Log.LogInfo("OpenFinalReportRecordingMethod: Error retrieving recording from database");
                }
            }
        }

        public ICommand AddFinalReportRecordingCommand { get; private set; }
        /// <summary>
        /// Same duplicate handling as OpenFinalReportRecordingMethod, but the recording comes from
        /// the command parameter and is not added to the recording manager. A null parameter does
        /// nothing beyond clearing the status.
        /// </summary>
        public void AddFinalReportRecordingMethod(Recording recording)
        {
            Info.Log.LogTrace("AddFinalReportRecordingCommand()");
            ClearFinalReportRecordingOpenStatus();
            if (recording != null)
            {
                try
                {
                    FinalReport.AddRecording(recording);
                    Info.Log.LogInfo("AddFinalReportRecordingCommand: Recording added, " + recording.Summary);
                }
                catch (ArgumentException)
                {
                    FinalReportRecordingOpenStatusType = StatusMessageType.ERROR;
                    FinalReportRecordingOpenStatusMessage = Resx.Main.ReportDialog_Recording_Already_Added;
                    Info.Log.LogInfo("OpenFinalReportRecordingMethod: Recording already added, " + recording.Summary);
                }
            }
        }

        public ICommand RemoveFinalReportRecordingCommand { get; private set; }
        /// <summary>
        /// The command parameter is passed straight to the report's DeleteRecording.
        /// </summary>
        public void RemoveFinalReportRecordingMethod(Recording recording)
        {
            Info.Log.LogTrace("RemoveFinalReportRecordingMethod()");
            FinalReport.DeleteRecording(recording);
        }

        public ICommand DisplayQuickReportCommand { get; private set; }
        /// <summary>
        /// Builds a throwaway report that holds only the active recording, with header fields
        /// copied from the current final report. The current final report itself is not changed,
        /// and nothing happens when the active recording has no data.
        /// </summary>
        private void DisplayQuickReportMethod()
        {
            Info.Log.LogTrace("DisplayQuickReportMethod()");
            if (ActiveRecording.HasData)
            {
                FinalReport tmpReport = new FinalReport();
                // Copy Final Report header data from the current Final Report
                tmpReport.Customer = FinalReport.Customer;
                tmpReport.CustomerAddress1 = FinalReport.CustomerAddress1;
                tmpReport.CustomerAddress2 = FinalReport.CustomerAddress2;
                tmpReport.CustomerAddress3 = FinalReport.CustomerAddress3;
                tmpReport.CustomerAddress4 = FinalReport.CustomerAddress4;
                tmpReport.Summary = FinalReport.Summary;

                try
                {
                    // The temporary report starts empty, so index 0 below is the recording just
                    // added.
                    tmpReport.AddRecording(ActiveRecording);
                    Info.Log.LogInfo("DisplayQuickReportMethod: Recording added, " + ActiveRecording.Summary);
                    // The chart is written to a temporary PNG through DataModel and then read back
                    // into a memory stream that the report graph keeps.
                    string filePath = Info.GetTempFilePath(".png");
                    DataModel.SaveImageFile(filePath);
                    MemoryStream strm = new MemoryStream();
                    // The using block disposes the image, which releases its hold on the temporary
                    // file once the bytes are copied into the stream.
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(filePath))
                    {
                        img.Save(strm, img.RawFormat);
                    }
                    FinalReportRecording recW = tmpReport.Recordings[0];
                    ReportGraph gridGraph = new ReportGraph(recW.Recording.SerialNumber, strm);
                    recW.GraphFiles.Add(gridGraph);
                }
                catch (ArgumentException)
                {
                    FinalReportRecordingOpenStatusType = StatusMessageType.ERROR;
                    FinalReportRecordingOpenStatusMessage = Resx.Main.ReportDialog_Recording_Already_Added;
                    Info.Log.LogInfo("DisplayQuickReportMethod: Recording already added, " + ActiveRecording.Summary);
                }
                // Runs even after the catch, so the preview still opens, just without the graph
                // attached.
                ReportPreview preview = new ReportPreview(new FinalReportGenerator(tmpReport, true))
                {
                    Width = Application.Current.MainWindow.ActualWidth,
                    Height = Application.Current.MainWindow.ActualHeight,
                    Top = Application.Current.MainWindow.Top,
                    Left = Application.Current.MainWindow.Left,
                };
                preview.ShowDialog();
            }
        }

        public ICommand DisplayFinalReportCommand { get; private set; }
        private void DisplayFinalReportMethod()
        {
            Info.Log.LogTrace("DisplayFinalReportMethod()");
            // Previews the full final report, sized and placed over the main window like the other
            // previews.
            ReportPreview preview = new ReportPreview(new FinalReportGenerator(FinalReport, false))
            {
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight,
                Top = Application.Current.MainWindow.Top,
                Left = Application.Current.MainWindow.Left,
            };
            preview.ShowDialog();
        }

        public ICommand SaveFinalReportCommand { get; private set; }
        /// <summary>
        /// Updates the report in place at its source file, and only when SaveEnabled is true.
        /// Otherwise nothing is written and the report stays dirty.
        /// </summary>
        public void SaveFinalReportMethod()
        {
            if (FinalReportManager.FinalReport.SaveEnabled)
            {
                Info.Log.LogInfo("Updating saved Final Report: " + FinalReportManager.FinalReport.SourceFilePath);
                if (!FinalReportManager.UpdateSavedFinalReport())
                {
                    Info.Log.LogWarn("SaveFinalReportMethod() : Error updating the final report");
                    string caption = Resx.Main.OnFinalReportSave_Fail_To_Save_Caption;
                    // The resource text contains literal backslash-n pairs, which are turned into
                    // real line breaks for the message box.
                    CustomMessageBox msg = new CustomMessageBox(Resx.Main.OnFinalReportSave_Fail_To_Save_Message.Replace("\\n", "\n"), caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
                    msg.Show(Application.Current.MainWindow);
                }
            }
        }

        public ICommand SaveFinalReportCopyCommand { get; private set; }
        /// <summary>
        /// Writes the report to a new .qrpt file chosen by the user. Cancelling the dialog writes
        /// nothing and shows no message.
        /// </summary>
        public void SaveFinalReportCopyMethod()
        {
            Info.Log.LogTrace("SaveFinalReportCopyCommand()");
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Title = Resx.Main.ReportDialog_SaveFile;
            saveFileDialog.Filter = "Final Report files (*.qrpt)|*.qrpt|All Files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.AutoUpgradeEnabled = true;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.InitialDirectory = Info.UserReportsDir;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Info.Log.LogInfo("Saving Final Report to " + saveFileDialog.FileName);
                if (!FinalReportManager.SaveFinalReport(saveFileDialog.FileName))
                {
                    Info.Log.LogWarn("SaveFinalReportCopyCommand() : Error saving a copy of the final report");
                    string caption = Resx.Main.OnFinalReportSave_Fail_To_Save_Caption;
                    CustomMessageBox msg = new CustomMessageBox(Resx.Main.OnFinalReportSave_Fail_To_Save_Message.Replace("\\n", "\n"), caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
                    msg.Show(Application.Current.MainWindow);
                }
            }
        }

        public ICommand NewFinalReportCommand { get; private set; }
        /// <summary>
        /// Creates a new report only if the unsaved-changes check lets the caller continue, and
        /// then switches to the report dialog.
        /// </summary>
        private void NewFinalReportMethod()
        {
            Info.Log.LogTrace("NewFinalReportMethod()");
            if (CheckFinalReportForUnsavedChanges())
            {
                FinalReportManager.NewFinalReport();
                Cfg.ReportDialogSelected = true;
            }
        }

        public ICommand OpenFinalReportCommand { get; private set; }
        /// <summary>
        /// After a successful open, every recording in the report is added to the recording
        /// manager. For example, with three recordings the first is added as active and the other
        /// two as inactive.
        /// </summary>
        private void OpenFinalReportMethod()
        {
            Info.Log.LogTrace("OpenFinalReportMethod()");
            if (CheckFinalReportForUnsavedChanges())
            {
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Title = Resx.Main.ReportDialog_OpenFile;
                openFileDialog.Filter = "Final Report files (*.qrpt)|*.qrpt|All Files (*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.AutoUpgradeEnabled = true;
                openFileDialog.InitialDirectory = Info.UserReportsDir;
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Info.Log.LogInfo("Open recording from" + openFileDialog.FileName);
                    if (FinalReportManager.OpenFinalReport(openFileDialog.FileName))
                    {
                        bool active = true;
                        Cfg.ReportDialogSelected = true;
                        foreach (FinalReportRecording rec in FinalReport.Recordings)
                        {
                            Recordings.AddRecording(rec.Recording, active);
                            // Cleared after the first pass, so only the report's first recording
                            // becomes the active one.
                            active = false;
                        }
                    }
                    else
                    {
                        Info.Log.LogWarn("OpenFinalReportMethod() : Error opening the final report");
                        string caption = Resx.Main.OnFinalReportOpen_Fail_To_Open_Caption;
                        CustomMessageBox msg = new CustomMessageBox(Resx.Main.OnFinalReportOpen_Fail_To_Open_Message.Replace("\\n", "\n"), caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
                        msg.Show(Application.Current.MainWindow);
                    }
                }
            }
        }

        public ICommand SaveLogFilesCommand { get; private set; }
        /// <summary>
        /// The default file name is the application name, then _Logs_, then the current local time
        /// as yyyyMMdd_HHmmss with a .zip extension, so repeated exports get different names.
        /// </summary>
        public void SaveLogFilesMethod()
        {
            Info.Log.LogTrace("SaveLogFilesMethod()");
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = Resx.Main.DataDialog_SaveFile,
                Filter = "Zip files (*.zip)|*.zip|All Files (*.*)|*.*",
                FilterIndex = 1,
                AutoUpgradeEnabled = true,
                OverwritePrompt = true,
                InitialDirectory = Info.UserLogDir,
                FileName = $"{Info.AppName}_Logs_{DateTime.Now:yyyyMMdd_HHmmss}.zip"
            };

            // Launch the Save dialog.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Info.Log.LogInfo("Saving log files to " + saveFileDialog.FileName);
                Info.Log.ZipLogFile(saveFileDialog.FileName);
            }
        }

        #endregion

        /// <summary>
        /// Resets the open-status pair to no message. Both add methods call it before trying the
        /// add.
        /// </summary>
        private void ClearFinalReportRecordingOpenStatus()
        {
            FinalReportRecordingOpenStatusType = StatusMessageType.NONE;
            FinalReportRecordingOpenStatusMessage = "";
        }

        /// <summary>
        /// Only a change to IsConnected is handled, and only the true case acts. A disconnect
        /// leaves the selected dialog as it is.
        /// </summary>
        private void ActiveGauge_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsConnected":
                    if (ActiveGauge.IsConnected)
                    {
                        Info.Log.LogInfo("Gauge Connected, opening home dialog: " + ActiveGauge.SerialNumber);
                        Cfg.HomeDialogSelected = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when the caller may continue: there were no unsaved changes, the user chose
        /// No (discard), or the user chose Yes and the save left no unsaved changes. Cancel or
        /// closing the box returns false.
        /// </summary>
        private bool CheckFinalReportForUnsavedChanges()
        {
            // Starts as true, so a report with no unsaved changes passes without a prompt.
            bool okToContinue = true;
            if (FinalReport.IsDirty)
            {
                Info.Log.LogWarn("CheckFinalReportForUnsavedChanges() : Final report has unsaved changes");
                string caption = Resx.Main.OnOverwrite_Unsaved_Final_Report_Changes_Caption;
                CustomMessageBox msg = new CustomMessageBox(Resx.Main.OnOverwrite_Unsaved_Final_Report_Changes_Message.Replace("\\n", "\n"), caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.YesNoCancel);
                CustomMessageBoxResult result = msg.Show(Application.Current.MainWindow);
                if (result == CustomMessageBoxResult.No)
                {
                    Info.Log.LogInfo("CheckFinalReportForUnsavedChanges(): Discarding unsaved final report changes");
                }
                else if (result == CustomMessageBoxResult.Yes)
                {
                    Info.Log.LogInfo("CheckFinalReportForUnsavedChanges(): Saving final report changes before continuing");
                    // A report with a source file is updated in place, while a new report needs a
                    // target file. The caller continues only if the report has no unsaved changes
                    // left afterwards.
                    if (FinalReportManager.FinalReport.SourceFilePath != "")
                    {
                        SaveFinalReportMethod();
                    }
                    else
                    {
                        SaveFinalReportCopyMethod();
                    }
                    // If the report was not save-enabled, the update failed or the copy dialog was
                    // cancelled, the report is still dirty, so the check returns false and the
                    // caller stops.
                    okToContinue = !FinalReportManager.FinalReport.IsDirty;
                }
                else
                {
                    Info.Log.LogInfo("CheckFinalReportForUnsavedChanges(): Operation canceled by user : unsaved final report changes");
                    okToContinue = false;
                }
            }
            return okToContinue;
        }

    }
}
