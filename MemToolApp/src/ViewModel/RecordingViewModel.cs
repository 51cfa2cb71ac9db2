/*
 * Holds a recording and checks whether its name can be used for saving. The result is exposed as a
 * flag, a status kind and a status message for display. Both constructors build or wrap the
 * Recording and check its name once. UpdateStatus is public so the check can be rerun with another
 * name.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using MemToolApp.View;
using Lorvarix.MemoryToolLib;
using MemToolApp.Resx;
using System;
using System.IO;

namespace MemToolApp.ViewModel
{
    public class RecordingViewModel : ObservableProperties
    {
        private RecordingViewModel.NameStatusType _NameStatus;
        private bool _NameIsOK;
        private StatusMessageType _StatusType;
        private string _StatusMessage;
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public Recording Recording { get; protected set; }
        public RecordingViewModel.NameStatusType NameStatus
        {
            get
            {
                return this._NameStatus;
            }
            set
            {
                this.SetValue<RecordingViewModel.NameStatusType>(ref this._NameStatus, value, () => this.NameStatus);
            }
        }
        public bool NameIsOK
        {
            get
            {
                return this._NameIsOK;
            }
            set
            {
                this.SetValue<bool>(ref this._NameIsOK, value, () => this.NameIsOK);
            }
        }
        public StatusMessageType StatusType
        {
            get
            {
                return this._StatusType;
            }
            set
            {
                this.SetValue<StatusMessageType>(ref this._StatusType, value, () => this.StatusType);
            }
        }
        public string StatusMessage
        {
            get
            {
                return this._StatusMessage;
            }
            set
            {
                this.SetValue<string>(ref this._StatusMessage, value, () => this.StatusMessage);
            }
        }
        /// <summary>
        /// Fills a blank name with the tool recording's default base file name before wrapping it,
        /// so the first check sees that name rather than an empty one.
        /// </summary>
        public RecordingViewModel(MemoryToolRecording mtRecording, Recording.RecordingType type)
        {
            this.Info = AppInfo.Instance;
            this.Cfg = AppConfig.Instance;
            if (string.IsNullOrWhiteSpace(mtRecording.Name))
            {
                mtRecording.Name = mtRecording.GetDefaultBaseFileName(true);
            }
            this.Recording = new Recording(mtRecording, type);
            this.UpdateStatus(this.Recording.Name);
        }
        /// <summary>
        /// Wraps an existing recording and checks its name unchanged.
        /// </summary>
        public RecordingViewModel(Recording recording)
        {
            this.Info = AppInfo.Instance;
            this.Cfg = AppConfig.Instance;
            this.Recording = recording;
            this.UpdateStatus(this.Recording.Name);
        }
        /// <summary>
        /// Runs the checks in a fixed order: empty, then invalid characters, then already stored.
        /// The first failure sets all four outputs and returns, so later checks are skipped.
        /// Example: "Run?" on Windows ends as NameInvalid and is never looked up in the repository.
        /// </summary>
        public void UpdateStatus(string name)
        {
            // A whitespace-only name counts as empty and gets an INFO prompt rather than an error.
            if (string.IsNullOrWhiteSpace(name))
            {
                this.NameIsOK = false;
                this.NameStatus = RecordingViewModel.NameStatusType.NameEmpty;
                this.StatusType = StatusMessageType.INFO;
                this.StatusMessage = Resx.Main.RecordingPrompt_Request_Recording_Name;
                return;
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                this.NameIsOK = false;
                this.NameStatus = RecordingViewModel.NameStatusType.NameInvalid;
                this.StatusType = StatusMessageType.ERROR;
                this.StatusMessage = Resx.Main.RecordingPrompt_Invalid_Name;
                return;
            }
            // Asks the file-system repository whether a recording with this name already exists.
            if (Lorvarix.RepositoryLib.FileSystemRepository.Instance.RecordingExists(name))
            {
                this.NameIsOK = false;
                this.NameStatus = RecordingViewModel.NameStatusType.NameInUse;
                this.StatusType = StatusMessageType.ERROR;
                this.StatusMessage = Resx.Main.RecordingPrompt_Name_In_Use;
                return;
            }
            // Only reached after every check passes; the message is cleared and no icon is shown.
            this.NameIsOK = true;
            this.NameStatus = RecordingViewModel.NameStatusType.NameIsOK;
            this.StatusType = StatusMessageType.NOICON;
            this.StatusMessage = string.Empty;
        }
        
        /// <summary>
        /// One value for each outcome of UpdateStatus.
        /// </summary>
        public enum NameStatusType
        {
            NameEmpty,
            NameInUse,
            NameInvalid,
            NameIsOK
        }
    }
}
