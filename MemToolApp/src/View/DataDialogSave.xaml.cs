/*
 * Builds a new recording from either the visible time range or the whole of the active recording
 * and saves it as a file. The constructor binds the layout to this object, subscribes to changes
 * on the active recording and the configuration, and seeds the range text, start time and
 * description. The Loaded handler then fills in the default folder and a proposed name. Setters go
 * through SetValue, and where SetValue reports a change, dependent values such as EnableSaveButton
 * are recomputed. BtnSave_Click builds the copy, asks before overwriting an existing file and
 * hands the write to SaveToFileAsync, which serializes off the UI thread and reports the outcome
 * through the status fields.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using Lorvarix.RepositoryLib;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for DataDialogSave.xaml
    /// </summary>
    public partial class DataDialogSave : ObservableUserControl
    {
        /// <summary>
        /// Backing fields for the status area and for the in-progress flag that, with NameIsOK,
        /// decides whether the save button is enabled.
        /// </summary>
        private StatusMessageType _FileSaveStatusType;
        private String _FileSaveStatusMessage;
        private string _SaveFilePath;
        private bool _IsSaving;

        /// <summary>
        /// SubRangeStr is the bare "start - end" text, while VisibleRangeStr adds the localized
        /// range label in front of it. SetVisibleRangeStr keeps the two mode flags opposite.
        /// </summary>
        private string _VisibleRangeStr;
        private string _SubRangeStr;
        private bool _SaveDataModeAll;
        private bool _SaveDataModeRange;

        /// <summary>
        /// Values the user can edit before saving; BtnSave_Click copies them onto the new
        /// recording.
        /// </summary>
        private Recording _NewRecording;
        private DateTime _NewStartTime;
        private String _NewName;
        private String _NewDescription;
        private String _NewPath;

        private bool _ShowResetButton;
        private bool _NameIsOK;
        private bool _EnableSaveButton;

        public DataDialogSave()
        {
            InitializeComponent();
            // Bindings inside the layout resolve against this control's own properties, not
            // against an outside view model.
            LayoutRoot.DataContext = this;
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            Recordings = RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;
            // ActiveRecording is assigned only here, so this control keeps working with the
            // recording that was active when it was constructed.
            ActiveRecording.PropertyChanged += ActiveRecordingChangeHandler;
            Cfg.PropertyChanged += Cfg_PropertyChangeHandler;
            ClearSaveStatus();
            // This is only a starting value. SetVisibleRangeStr overwrites both mode flags from
            // the visible sample indices right after.
            SaveDataModeRange = true;
            SetVisibleRangeStr();
            // These run after SetVisibleRangeStr because SetDescription uses SubRangeStr, which is
            // still unset before that call.
            SetNewStartTime();
            SetDescription();

            Loaded += DataDialogSave_Loaded;
        }

        private void DataDialogSave_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("DataDialogSave_Loaded()");
            // The default folder comes from the recording. SetName also validates the proposed
            // name, which sets NameIsOK and so the save button state.
            NewPath = ActiveRecording.DefaultSavePath;
            SetName();
        }

        public AppInfo Info
        {
            get;
            private set;
        }

        public AppConfig Cfg
        {
            get;
            private set;
        }

        public RecordingManager Recordings
        {
            get;
            private set;
        }

        public Recording ActiveRecording
        {
            get;
            private set;
        }

        /// <summary>
        /// Status type indicator for the status area of the dialog box
        /// </summary>
        public StatusMessageType FileSaveStatusType
        {
            get
            {
                return _FileSaveStatusType;
            }
            set
            {
                SetValue<StatusMessageType>(ref _FileSaveStatusType, value, "FileSaveStatusType");
            }
        }

        /// <summary>
        /// Status message for the status area of the dialog box
        /// </summary>
        public String FileSaveStatusMessage
        {
            get { return _FileSaveStatusMessage; }
            protected set
            {
                SetValue<String>(ref _FileSaveStatusMessage, value, "FileSaveStatusMessage");
            }
        }

        public string SaveFilePath
        {
            get => _SaveFilePath;
            // BtnSave_Click sets this before SaveToFileAsync reads it as the target file.
            protected set => SetValue(ref _SaveFilePath, value);
        }

        public bool IsSaving
        {
            get => _IsSaving;
            protected set
            {
                // Setting IsSaving true during a write disables the save button, and clearing it
                // re-enables the button if the name is still valid.
                if (SetValue(ref _IsSaving, value))
                {
                    UpdateEnableSaveButton();
                }
            }
        }

        public string VisibleRangeStr
        {
            get => _VisibleRangeStr;
            set => SetValue(ref _VisibleRangeStr, value);
        }

        public string SubRangeStr
        {
            get => _SubRangeStr;
            set => SetValue(ref _SubRangeStr, value);
        }
        public bool SaveDataModeAll
        {
            get => _SaveDataModeAll;
            set => SetValue(ref _SaveDataModeAll, value);
        }
        /// <summary>
        /// Start time and description both depend on the mode, so a change here recomputes them.
        /// Setting SaveDataModeAll on its own recomputes nothing.
        /// </summary>
        public bool SaveDataModeRange
        {
            get => _SaveDataModeRange;
            set
            {
                if (SetValue(ref _SaveDataModeRange, value))
                {
                    SetNewStartTime();
                    SetDescription();
                }
            }
        }

        public Recording NewRecording
        {
            get => _NewRecording;
            private set => SetValue(ref _NewRecording, value);
        }
        public DateTime NewStartTime
        {
            get => GetDateTimeValue(_NewStartTime);
            set => SetDateTimeValue(ref _NewStartTime, value);
        }
        public String NewName
        {
            get => _NewName;
            set => SetValue(ref _NewName, value);
        }
        public String NewDescription
        {
            get => _NewDescription;
            set => SetValue(ref _NewDescription, value);
        }
        public String NewPath
        {
            get => _NewPath;
            set => SetValue(ref _NewPath, value);
        }

        public bool ShowResetButton
        {
            get => _ShowResetButton;
            protected set => SetValue(ref _ShowResetButton, value);
        }

        /// <summary>
        /// Recomputing here keeps EnableSaveButton in step with each validation result from
        /// UpdateNameStatus.
        /// </summary>
        public bool NameIsOK
        {
            get => _NameIsOK;
            set
            {
                if(SetValue(ref _NameIsOK, value))
                {
                    UpdateEnableSaveButton();
                }
            }
        }

        public bool EnableSaveButton
        {
            get => _EnableSaveButton;
            set => SetValue(ref _EnableSaveButton, value);
        }



        /// <summary>
        /// Clears the file save indicators
        /// When complete: 'Row 3 - Status' is not visible and IsRecordingFileSaving is false. Save button is not drawn dim
        /// </summary>
        private void ClearSaveStatus()
        {
            IsSaving = false;
            SetStatusNone();
        }

        /// <summary>
        /// Only the type changes. The previous message text stays in FileSaveStatusMessage.
        /// </summary>
        private void SetStatusNone()
        {
            FileSaveStatusType = StatusMessageType.NONE;
        }
        private void SetStatusOk(string message)
        {
            FileSaveStatusType = StatusMessageType.OK;
            FileSaveStatusMessage = message;
        }
        private void SetStatusWait(string message)
        {
            FileSaveStatusType = StatusMessageType.WAIT;
            FileSaveStatusMessage = message;
        }
        private void SetStatusError(string message)
        {
            FileSaveStatusType = StatusMessageType.ERROR;
            FileSaveStatusMessage = message;
        }

        private void SetVisibleRangeStr()
        {
            // The visible bounds are offsets from the recording start. Example: a start of 10:00
            // with offsets 00:05 and 01:00 gives t0 = 10:05 and t1 = 11:00 on the same day.
            DateTime t0 = ActiveRecording.RecordingStartTime + ActiveRecording.MinVisibleTimeStamp1;
            DateTime t1 = ActiveRecording.RecordingStartTime + ActiveRecording.MaxVisibleTimeStamp1;
            
            string format0 = Cfg.Screen.Formats.DateTimeFormat;
            string format1;

            // When both ends fall on the same calendar date, the end is shown with the time format
            // only, e.g. "<date> 10:05 - 11:00".
            if(t1.Date == t0.Date)
            {
                format1 = Cfg.Screen.Formats.TimeFormat;
            }
            else
            {
                format1 = Cfg.Screen.Formats.DateTimeFormat;
            }
            SubRangeStr = t0.ToString(format0) + " - " + t1.ToString(format1);
            VisibleRangeStr = Resx.Main.DataDialog_Save_Mode_Range + " " + SubRangeStr;

            // All is chosen only when the view starts at the first sample and reaches the last
            // one. Example: with 1000 samples available, i0 = 0 and i1 = 999 gives All, while i0 =
            // 3 gives Range.
            int i0 = ActiveRecording.GetSampleIndex(ActiveRecording.MinVisibleTimeStamp1, 0, int.MaxValue);
            int i1 = ActiveRecording.GetSampleIndex(ActiveRecording.MaxVisibleTimeStamp1, 0, int.MaxValue);
            SaveDataModeAll = (i0 == 0) && (i1 >= (ActiveRecording.SamplesAvailable - 1));
            // A change to this flag also refreshes the start time and description through the
            // SaveDataModeRange setter.
            SaveDataModeRange = !SaveDataModeAll;
        }

        private void SetNewStartTime()
        {
            // In All mode the copy starts when the source does. In Range mode the minimum visible
            // offset is added, so the start is the beginning of the visible range.
            NewStartTime = ActiveRecording.RecordingStartTime;
            if(SaveDataModeRange)
            {
                NewStartTime += ActiveRecording.MinVisibleTimeStamp1;
            }
        }
        private void SetDescription()
        {
            // In Range mode the serial number and range text replace the source description. In
            // All mode the source description is copied unchanged.
            if(SaveDataModeRange)
            {
                NewDescription = ActiveRecording.SerialNumber + ", " + SubRangeStr;
            }
            else
            {
                NewDescription = ActiveRecording.Description;
            }
        }
        private void SetName()
        {
            // The proposed name is validated at once, so the status area and save button reflect
            // whether it can be used.
            NewName = "Copy of " + ActiveRecording.Name;
            UpdateNameStatus(NewName);
        }
        /// <summary>
        /// The checks run in order: blank, characters not allowed in file names, then a name
        /// already held by an existing recording. The first failing check clears NameIsOK and sets
        /// its message. Only when all pass is NameIsOK set true and the status cleared to NOICON
        /// with an empty message. Both SetName and the name text box call this.
        /// </summary>
        public void UpdateNameStatus(string name)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                NameIsOK = false;
                FileSaveStatusType = StatusMessageType.INFO;
                FileSaveStatusMessage = Resx.Main.RecordingPrompt_Request_Recording_Name;
            }
            else if(name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                NameIsOK = false;
                FileSaveStatusType = StatusMessageType.ERROR;
                FileSaveStatusMessage = Resx.Main.RecordingPrompt_Invalid_Name;
            }
            else if(FileSystemRepository.Instance.RecordingExists(name))
            {
                NameIsOK = false;
                FileSaveStatusType = StatusMessageType.ERROR;
                FileSaveStatusMessage = Resx.Main.RecordingPrompt_Name_In_Use;
            }
            else
            {
                NameIsOK = true;
                FileSaveStatusType = StatusMessageType.NOICON;
                FileSaveStatusMessage = String.Empty;
            }
        }

        private void UpdateEnableSaveButton()
        {
            // The button is enabled only when the name passed validation and no write is in
            // progress.
            EnableSaveButton = NameIsOK && !IsSaving;
        }

        private async Task<bool> SaveToFileAsync()
        {
            // ok turns true only if serialization and the recent-list update finish without
            // throwing. Any exception is absorbed and reported through the error status below.
            bool ok = false;
            IsSaving = true;
            SetStatusWait(Resx.Main.DataDialog_Save_WritingData);

            try
            {
                RecordingMetaData metadata = null;
                // Serialization runs on the thread pool so the UI stays responsive. metadata is
                // assigned inside the lambda and read after the await, back on the UI context.
                await Task.Run(() => metadata = NewRecording.SerializeToFile(SaveFilePath, false));

                // A null result still counts as a successful save. It only skips adding the file
                // to the recent recordings.
                if(metadata != null)
                {
                    AppConfig.Instance.AddToRecentRecordings(metadata);
                }
                ok = true;
            }
            catch
            {
                // do nothing.  Handled in routine below
            }
            // This is reset on both success and failure, so the save button becomes usable again
            // either way.
            IsSaving = false;

            if (ok)
            {
                SetStatusOk(Resx.Main.DataDialog_Save_SaveOK);
            }
            else
            {
                SetStatusError(Resx.Main.DataDialog_Save_SaveError);
            }
            return ok;
        }
        /// <summary>
        /// The handler is async void, so an exception escaping it would not be seen by any caller.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            Recording src = ActiveRecording;

            // The source's dirty flag is captured now and restored after the save, so the source
            // ends with the value it had before, whatever copying or saving does to it.
            bool isDirty = src.IsDirty;
            if (SaveDataModeRange)
            {

                NewRecording = new Recording(src, src.MinVisibleTimeStamp1, src.MaxVisibleTimeStamp1);
            }
            else
            {
                // Zero and TimeSpan.MaxValue as bounds cover the whole recording.
                NewRecording = new Recording(src, TimeSpan.Zero, TimeSpan.MaxValue); 
            }
            // The dialog fields override the values the copy took from its source, so edits made
            // by the user end up in the saved file.
            NewRecording.RecordingStartTime = NewStartTime;
            NewRecording.Description = NewDescription;
            NewRecording.Name = NewName;

            // The file name comes from the new recording's CreateFileName, so it follows the name
            // and start time set just above.
            SaveFilePath = NewPath + @"\" + NewRecording.CreateFileName();

            bool checkOk = true;
            // If the file exists, Yes deletes it before writing. An IOException from the delete,
            // or a No answer, stops the save without writing.
            if (File.Exists(SaveFilePath))
            {
                string message = Resx.Main.DataDialogSave_FileExists_Message;
                string title = Resx.Main.DataDialogSave_FileExists_Caption;
                CustomMessageBox messageBox = new CustomMessageBox(message, title, CustomMessageBoxType.QUESTION, CustomMessageBoxButtons.YesNo);
                CustomMessageBoxResult answer = messageBox.Show(Window.GetWindow(this));
                if (answer == CustomMessageBoxResult.Yes)
                {
                    try
                    {
                        File.Delete(SaveFilePath);
                    }
                    catch (IOException)
                    {
                        SetStatusError(Resx.Main.DataDialog_Save_SaveError);
                        checkOk = false;
                    }
                }
                else
                {
                    checkOk = false;
                }
            }

            // The dirty flag is restored only when a save was attempted, and only after the await
            // has finished.
            if (checkOk)
            {
                await SaveToFileAsync();
                src.SetDirty(isDirty);
            }
        }

        /// <summary>
        /// Every configuration change, whatever its name, rebuilds the range text because the date
        /// and time formats come from the configuration. It also re-derives the All/Range choice.
        /// </summary>
        private void Cfg_PropertyChangeHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string name = e.PropertyName;
            SetVisibleRangeStr();
        }

        private void ActiveRecordingChangeHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string name = e.PropertyName;

            // Changes to the start time or the visible bounds affect the range text, the start
            // time and the description, so all three are refreshed. A Description change refreshes
            // only the description, and a path or name change re-proposes the name.
            if (name == "RecordingStartTime" ||
                    name == "MinVisibleTimeStamp1" ||
                    name == "MaxVisibleTimeStamp1")
            {
                SetVisibleRangeStr();
                SetNewStartTime();
                SetDescription();
            }
            else if (name == "Description")
            {
                SetDescription();
            }
            else if(name == "SourceDataFilePath" || name == "Name")
            {
                SetName();
            }
        }

        /// <summary>
        /// This discards any edit to the start time and recomputes it from the current mode.
        /// </summary>
        private void BtnResetStartTime_Click(object sender, RoutedEventArgs e)
        {
            SetNewStartTime();
        }

        /// <summary>
        /// The folder browser reopens until the user picks a writable folder or gives up.
        /// Dismissing the browser ends the loop and leaves NewPath unchanged.
        /// </summary>
        private void SavePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = NewPath;
            dlg.ShowNewFolderButton = true;

            bool ok = false;
            while (!ok)
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // Writability is tested by creating and deleting a file with a random
                        // name, which avoids touching an existing file.
                        string path2 = dlg.SelectedPath + @"\" + Path.GetRandomFileName();
                        File.Create(path2).Dispose();
                        File.Delete(path2);

                        NewPath = dlg.SelectedPath;
                        ok = true;
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        string message = Resx.Main.RecordingPrompt_Bad_Folder_Message;
                        string title = Resx.Main.RecordingPrompt_Bad_Folder_Caption;
                        CustomMessageBox messageBox = new CustomMessageBox(message, title, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.OkCancel);
                        CustomMessageBoxResult result = messageBox.Show(Window.GetWindow(this));
                        // Only Cancel ends the loop and keeps the previous path. Any other answer,
                        // including OK, reopens the folder browser.
                        ok = result == CustomMessageBoxResult.Cancel;
                    }
                }
                else
                {
                    ok = true;
                }
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is read straight from the text box rather than from NewName.
            TextBox box = sender as TextBox;
            UpdateNameStatus(box.Text);
        }
    }

}
