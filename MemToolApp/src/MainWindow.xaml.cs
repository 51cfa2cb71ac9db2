/*
 * Code-behind for the main window, together with a paginator that reprints a page range. The
 * constructor fetches the shared singletons (configuration, recordings, memory tool manager,
 * active gauge, language and final report managers) and copies the configured plot colors into
 * application resources, keeping them current as screen settings change. When the window has
 * loaded it checks for updates, queues the opening of any file passed at start-up and starts the
 * memory tool manager. Closing runs OkToExit, a chain of confirmation dialogs that can cancel the
 * close; otherwise settings are saved and the manager is shut down. MultiPageDocumentPaginator
 * serves one contiguous slice of another paginator's pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using System.IO;
using Lorvarix.MemoryToolLib;
using MemToolApp.Model;
using MemToolApp.Common;
using CustomChromeLibrary;
using System.Windows.Media.Animation;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Printing;
using static Lorvarix.MemoryToolLib.MemoryToolRecording;
using MCP2221_i2cBridge;
using IntelHexFormatReader.Model;
using IntelHexFormatReader;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;
using System.Drawing.Printing;
using Xceed.Wpf.Toolkit;

namespace MemToolApp
{
    public partial class MainWindow : CustomChromeWindow
    {
        /// <summary>
        /// initialFile is a recording path to open once the window has loaded; null or empty means
        /// nothing is opened.
        /// </summary>
        public MainWindow(string initialFile = null)
        {
            Info = AppInfo.Instance;
            InitialFile = initialFile;

            Cfg = AppConfig.Instance;
            // Subscribing before the first UpdateDynamicResources call means any later change to
            // screen settings rewrites the plot color resources too.
            Cfg.Screen.PropertyChanged += Screen_PropertyChanged;
            UpdateDynamicResources();

            // The color resources were written just above, so the keys already exist when the XAML
            // is built.
            InitializeComponent();

            // Recording and program classes get the application's save folder and logger here,
            // before the window is loaded and before any recording is opened.
            MemoryToolRecording.SetDefaultSavePath(Info.UserRecordingsDir);
            MemoryToolRecording.SetLogger(Info.Log);
            MemoryToolProgram.SetLogger(Info.Log);

            Recordings = RecordingManager.Instance;

            // MtManager is only configured here; it is not started until MainWindow_Loaded and is
            // shut down in MainWindow_Closing.
            MtManager = MemoryToolManager.Instance;
            MtManager.SetBackupPath(Info.AppRecordingsBackupDir);

            ActiveGauge = Model.ActiveGauge.Instance;
            // ActiveRecording is set once here from Recordings.ActiveRecording and is what the
            // Close Recording menu item acts on.
            ActiveRecording = Recordings.ActiveRecording;

            LanguageMgr = Cfg.Language;

            FinalReportManager = MemToolApp.Model.FinalReportManager.Instance;
            


            // FlowDirection is read once in MainWindow_Loaded; this handler keeps it in step when
            // the language manager later reports a change.
            LanguageMgr.PropertyChanged += LanguageMgr_PropertyChanged;
            ActiveGauge.DisconnectedEvent += ActiveGauge_DisconnectedEvent;

            // Load and close handling are wired to events rather than done in the constructor.
            this.Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;

            

        }

       

        /// <summary>
        /// Every change to screen settings, whatever the property, rebuilds the full set of plot
        /// color resources.
        /// </summary>
        private void Screen_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateDynamicResources();
        }

        /// <summary>
        /// Each plot series gets both a Color key and a SolidColorBrush key built from the same
        /// value, so XAML can bind to whichever it needs.
        /// </summary>
        private void UpdateDynamicResources()
        {
            // Pressure Plot Color Resources
            Application.Current.Resources["Pressure1PlotColor"] = Cfg.Screen.Pressure1Color;
            // A new brush is created on each update instead of changing an existing one, so every
            // consumer of the key picks up a fresh resource.
            Application.Current.Resources["Pressure1PlotBrush"] = new SolidColorBrush(Cfg.Screen.Pressure1Color);
            Application.Current.Resources["Pressure2PlotColor"] = Cfg.Screen.Pressure2Color;
            Application.Current.Resources["Pressure2PlotBrush"] = new SolidColorBrush(Cfg.Screen.Pressure2Color);

            // Temperature Plot Color Resources
            Application.Current.Resources["Temperature1PlotColor"] = Cfg.Screen.Temperature1Color;
            Application.Current.Resources["Temperature1PlotBrush"] = new SolidColorBrush(Cfg.Screen.Temperature1Color);
            Application.Current.Resources["Temperature2PlotColor"] = Cfg.Screen.Temperature2Color;
            Application.Current.Resources["Temperature2PlotBrush"] = new SolidColorBrush(Cfg.Screen.Temperature2Color);

            // Depth Plot Color Resources
            Application.Current.Resources["DepthPlotColor"] = Cfg.Screen.DepthColor;
            Application.Current.Resources["DepthPlotBrush"] = new SolidColorBrush(Cfg.Screen.DepthColor);
        }

        /// <summary>
        /// Runs once the visual tree exists, so dialogs opened from here have a window to attach
        /// to.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("MainWindow_Loaded()");
            
            FlowDirection = LanguageMgr.FlowDirection;

            UpdateManager um = new UpdateManager();
            um.CheckForUpdate(false, true);

            // showError is true here, so a file given at start-up that cannot be read produces an
            // error dialog rather than only a log entry.
            OpenFile(InitialFile, true);

            

            // OpenFile only queues its work on the dispatcher, so the manager is started before
            // the initial file is actually read.
            MtManager.Start();
        }

        /// <summary>
        /// The file is read later, on the window's dispatcher at Loaded priority, and not inside
        /// this call; the ok variable is set only by that queued action.
        /// </summary>
        public bool OpenFile(string filepath, bool showError = false)
        {
            Info.Log.LogTrace("OpenFile('" + filepath + "')");

            bool ok = false;

            // A null or empty path is only logged; no dialog is shown even when showError is true.
            if (string.IsNullOrEmpty(filepath))
            {
                Info.Log.LogInfo("OpenFile: null filepath");
            }
            else
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                {
                    // A null result from DeserializeFromFile is the only failure case handled
                    // here.
                    MemoryToolRecording mtr = MemoryToolRecording.DeserializeFromFile(filepath);
                    if (mtr != null)
                    {
                        // The recording is tagged as coming from a file and made active, then
                        // DataDialogSelected is set so the configuration can switch to the data
                        // view.
                        Recording rec = new Recording(mtr, Recording.RecordingType.File);
                        Recordings.AddRecording(rec, makeActive: true);
                        Cfg.DataDialogSelected = true;
                        ok = true;
                    }
                    else
                    {
                        Info.Log.LogWarn("Cannot open file: " + filepath);
                        if (showError)
                        {
                            string msgCaption = Resx.Main.OpenFile_Error_Caption;

                            // Resource strings carry the two characters backslash and n; Replace
                            // turns them into real line breaks before display.
                            MemToolApp.View.CustomMessageBox cmb = new View.CustomMessageBox(string.Format(Resx.Main.OpenFile_Error_Message, filepath).Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.ERROR, View.CustomMessageBoxButtons.Ok);
                            cmb.Show(Window.GetWindow(this));
                        }
                    }
                }));
            }

            return ok;
        }

        /// <summary>
        /// Setting e.Cancel keeps the window open; configuration is saved and the manager shut down
        /// only after every exit check passes.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Info.Log.LogInfo("MainWindow_Closing()");

            if (!OkToExit())
            {
                e.Cancel = true;
                return;
            }

            // Settings are saved before MtManager.Shutdown, so they are stored even if shutdown
            // does not complete.
            Cfg.SaveToSettings();
            MtManager.Shutdown();
        }

        /// <summary>
        /// These properties are assigned in the constructor from singleton Instance members and are
        /// public for use from XAML bindings.
        /// </summary>
        public AppInfo Info { get; protected set; }
        public AppConfig Cfg { get; protected set; }
        public MemoryToolManager MtManager { get; protected set; }
        public ActiveGauge ActiveGauge { get; protected set; }
        public RecordingManager Recordings { get; protected set; }
        public Recording ActiveRecording { get; private set; }
        public LanguageManager LanguageMgr { get; private set; }
        public FinalReportManager FinalReportManager { get; protected set; }
        public string InitialFile { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            Info.Log.LogTrace("MainWindow.OnClosed()");
            
            base.OnClosed(e);
        }

        private void SaveOnExit()
        {
            Info.Log.LogTrace("SaveOnExit()");

            List<Recording> unsaved = new List<Recording>();
            foreach (Recording rec in Recordings.Recordings)
            {
                if (rec.SaveEnabled && rec.IsDirty)
                {
                    Info.Log.LogInfo("OkToExit(): Saving unsaved data in recording " + rec.Summary);
                    rec.SaveChanges();
                    return;
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order: unsaved recordings, the modified active program, the
        /// unsaved final report, a data download in progress, then a connected gauge that is not
        /// recording. Each check after the first is skipped once ok is false, so one cancel stops
        /// the remaining prompts. Returns true only if every prompt shown allowed the exit.
        /// </summary>
        private bool OkToExit()
        {
            Info.Log.LogTrace("OkToExit()");

            bool ok = true;
            // Only recordings with both SaveEnabled and IsDirty set are collected.
            List<Recording> unsaved = new List<Recording>();
            foreach (Recording rec in Recordings.Recordings)
            {
                if (rec.SaveEnabled && rec.IsDirty)
                {
                    Info.Log.LogInfo("OkToExit(): Unsaved data in recording " + rec.Summary);
                    unsaved.Add(rec);
                }
            }

            // With no dirty recordings this block and its dialog are skipped entirely.
            if (ok && unsaved.Count > 0)
            {
                string msgCaption = Resx.Main.OnExit_Unsaved_Changes_Caption;

                string msgContent;
                // One dirty recording is named by its Summary; two or more are reported by count,
                // for example 3.
                if (unsaved.Count == 1)
                {
                    msgContent = string.Format(Resx.Main.OnExit_Unsaved_Changes_Message1, unsaved[0].Summary);
                }
                else
                {
                    msgContent = string.Format(Resx.Main.OnExit_Unsaved_Changes_Message2, unsaved.Count);
                }

                // Fixed to display newlines instead of '\n'
                msgContent = msgContent.Replace("\\n", "\n");

                // YesNoCancel: No exits without saving, Yes saves every collected recording, and
                // any other result cancels the exit.
                View.CustomMessageBox cmb = new View.CustomMessageBox(msgContent, msgCaption, View.CustomMessageBoxType.ERROR, View.CustomMessageBoxButtons.YesNoCancel);
                View.CustomMessageBoxResult result = cmb.Show(Window.GetWindow(this));

                if (result == View.CustomMessageBoxResult.No)
                {
                    Info.Log.LogInfo("OkToExit(): Exiting with unsaved recording changes");
                }
                else if (result == View.CustomMessageBoxResult.Yes)
                {
                    Info.Log.LogInfo("OkToExit(): Saving recording changes before exiting");
                    foreach (Recording rec in unsaved)
                    {
                        rec.SaveChanges();
                    }
                }
                else // Cancel
                {
                    Info.Log.LogInfo("OkToExit(): Exit canceled by user : unsaved recording changes");
                    ok = false;
                }
            }

            // The program check depends on a resource keyed Locator; if it is not a
            // ViewModelLocator the program check is skipped.
            ViewModel.ViewModelLocator vml = Application.Current.FindResource("Locator") as ViewModel.ViewModelLocator;
            if (vml != null)
            {
                ViewModel.ProgramViewModel pvm = vml.ProgramViewModel;
                // Only an active program with IsDirty set triggers the prompt.
                if (ok && pvm != null && pvm.ActiveProgram != null && pvm.ActiveProgram.IsDirty)
                {
                    string msgContent;
                    // Basic and Advanced user modes get different wording for the same question.
                    if (Cfg.CurrentUserMode == UserMode.Basic)
                    {
                        msgContent = Resx.Main.OnProgramCreate_Modified_Program_Message_Basic;
                    }
                    else
                    {
                        msgContent = Resx.Main.OnProgramCreate_Modified_Program_Message_Advanced;
                    }

                    // Fixed to display newlines instead of '\n'
                    msgContent = msgContent.Replace("\\n", Environment.NewLine);

                    // Changes found to active program, ask whether to discard them before exit
                    View.CustomMessageBox cmb = new View.CustomMessageBox(msgContent, Resx.Main.OnProgramCreate_Modified_Program_Caption, View.CustomMessageBoxType.ERROR, View.CustomMessageBoxButtons.YesNo);
                    // Yes discards the program changes and continues; any other answer cancels the
                    // exit and selects the program dialog.
                    if (cmb.Show(Window.GetWindow(this)) == View.CustomMessageBoxResult.Yes)
                    {
                        Info.Log.LogInfo("OkToExit(): Discarding program changes");
                    }
                    else
                    {
                        Info.Log.LogInfo("OkToExit(): Exit canceled by user : unsaved program changes");
                        Cfg.ProgramDialogSelected = true;
                        ok = false;
                    }
                }
            }

            // Same Yes, No and Cancel pattern as for recordings, applied to the final report.
            if (ok && FinalReportManager.FinalReport.IsDirty)
            {
                Info.Log.LogWarn("OkToExit() : Final report has unsaved changes");

                string msgCaption = Resx.Main.OnExit_Unsaved_Final_Report_Changes_Caption;

                // Fixed to display newlines instead of '\n'
                View.CustomMessageBox cmbReport = new View.CustomMessageBox(Resx.Main.OnExit_Unsaved_Final_Report_Changes_Message.Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.ERROR, View.CustomMessageBoxButtons.YesNoCancel);

                View.CustomMessageBoxResult resultReport = cmbReport.Show(Window.GetWindow(this));

                if (resultReport == View.CustomMessageBoxResult.No)
                {
                    Info.Log.LogInfo("OkToExit(): Exiting with unsaved final report changes");
                }
                else if (resultReport == View.CustomMessageBoxResult.Yes)
                {
                    Info.Log.LogInfo("OkToExit(): Saving final report changes before exiting");

                    // SaveFinalReportMethod is called when SourceFilePath is non-empty; otherwise
                    // SaveFinalReportCopyMethod is used. Both go through the MainViewModel held in
                    // DataContext.
                    if (FinalReportManager.FinalReport.SourceFilePath != "")
                    {
                        ((ViewModel.MainViewModel)this.DataContext).SaveFinalReportMethod();
                    }
                    else
                    {
                        ((ViewModel.MainViewModel)this.DataContext).SaveFinalReportCopyMethod();
                    }

                }
                else // Cancel
                {
                    Info.Log.LogInfo("OkToExit(): Exit canceled by user : unsaved final report changes");
                    ok = false;
                }
            }

            // While the gauge is transferring data only Yes lets the exit continue.
            if (ok && ActiveGauge.TransferingData)
            {
                Info.Log.LogInfo("OkToExit(): Data download in process");

                string msgCaption = Resx.Main.OnExit_Downloading_Caption;

                // Fixed to display newlines instead of '\n'
                View.CustomMessageBox cmb = new View.CustomMessageBox(string.Format(Resx.Main.OnExit_Downloading_Message, ActiveGauge.SerialNumber).Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.QUESTION, View.CustomMessageBoxButtons.YesNo);
                // This dialog is YesNo, so any result other than Yes cancels.
                if (cmb.Show(Window.GetWindow(this)) == View.CustomMessageBoxResult.Yes)
                {
                    Info.Log.LogInfo("OkToExit(): Exiting with data download in progress");
                }
                else
                {
                    Info.Log.LogInfo("OkToExit(): Exit canceled by user : data download is in progress");
                    ok = false;
                }
            }

            // !TransferingData keeps this prompt from following the download prompt above for the
            // same gauge.
            if (ok && ActiveGauge.IsConnected && !ActiveGauge.IsRecording && !ActiveGauge.TransferingData)
            {
                Info.Log.LogWarn("OkToExit() : ActiveGauge is not recording");

                string msgCaption = Resx.Main.OnExit_NotRecording_Caption;
                View.CustomMessageBox cmb = new View.CustomMessageBox(string.Format(Resx.Main.OnExit_NotRecording_Message, ActiveGauge.SerialNumber).Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.WARN, View.CustomMessageBoxButtons.YesNo);
                if (cmb.Show(Window.GetWindow(this)) == View.CustomMessageBoxResult.Yes)
                {
                    Info.Log.LogInfo("OkToExit(): exiting with gauge not recording");
                }
                else
                {
                    Info.Log.LogInfo("OkToExit(): Exit canceled by user : gauge not recording");
                    // On No the home dialog is selected before the exit is canceled.
                    Cfg.HomeDialogSelected = true;
                    ok = false;
                }
            }

            return ok;
        }
        /// <summary>
        /// Prompts only for a recording with SaveEnabled and IsDirty; any other recording may close
        /// without a dialog.
        /// </summary>
        private bool OkToClose(Recording recording)
        {
            Info.Log.LogTrace("OkToClose");

            bool ok = true;
            if (recording.SaveEnabled && recording.IsDirty)
            {
                Info.Log.LogInfo("OkToClose(): Unsaved data in recording " + recording.Summary);

                string msgCaption = Resx.Main.OnClose_Unsaved_Changes_Caption;
                
                View.CustomMessageBox cmb = new View.CustomMessageBox(string.Format(Resx.Main.OnClose_Unsaved_Changes_Message, recording.Summary).Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.ERROR, View.CustomMessageBoxButtons.YesNoCancel);
                View.CustomMessageBoxResult result = cmb.Show(Window.GetWindow(this));

                // No closes without saving, Yes saves first, and any other result keeps the
                // recording open.
                if (result == View.CustomMessageBoxResult.No)
                {
                    Info.Log.LogInfo("OkToClose(): Closing with unsaved data");
                }
                else if (result == View.CustomMessageBoxResult.Yes)
                {
                    Info.Log.LogInfo("OkToClose(): Saving changes before closing");
                    recording.SaveChanges();
                }
                else // Cancel
                {
                    Info.Log.LogInfo("OkToClose(): Close canceled by user : unsaved changes");
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Only the FlowDirection property is acted on; other language property changes are ignored
        /// here.
        /// </summary>
        private void LanguageMgr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;

            if (propName == "FlowDirection")
            {
                this.FlowDirection = LanguageMgr.FlowDirection;
            }
        }

        /// <summary>
        /// Each language menu item's Tag holds its index as a string; int.Parse turns it into the
        /// ActiveLanguageIndex value.
        /// </summary>
        private void LanguageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            int idx = int.Parse((sender as MenuItem).Tag as string);
            LanguageMgr.ActiveLanguageIndex = idx;
        }

        /// <summary>
        /// Opens the button's own context menu directly below the button; PlacementTarget is set on
        /// each click before IsOpen.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.ContextMenu.IsEnabled = true;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The menu item's Tag must hold a boxed UserMode value for this cast to succeed.
        /// </summary>
        private void UserModeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            Cfg.CurrentUserMode = (UserMode)mnu.Tag;
        }

        private void HelpMenu_About_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("Help About requested from help menu");
            AboutBox about = new AboutBox(this);
            about.ShowDialog();
        }

        /// <summary>
        /// The same update check as at load, called with a true first argument instead of false.
        /// </summary>
        private void HelpMenu_Update_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("Check for Update requested from Help menu");
            UpdateManager um = new UpdateManager();
            um.CheckForUpdate(true, true);
        }

        /// <summary>
        /// Close raises Closing, so menu exit goes through the same OkToExit checks as closing the
        /// window.
        /// </summary>
        private void Filemenu_Exit_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogInfo("Application exit requested from menu");
            this.Close();
        }

        /// <summary>
        /// The recording is closed through the MainViewModel only if OkToClose allows it.
        /// </summary>
        private void Filemenu_CloseRecording_Click(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("Filemenu_CloseRecording_Click()");

            if (this.OkToClose(ActiveRecording))
            {
                Info.Log.LogInfo("Filemenu_CloseRecording_Click(): Closing " + ActiveRecording.Summary);
                ((ViewModel.MainViewModel)this.DataContext).CloseRecordingMethod();
            }
        }

        /// <summary>
        /// Handled off the UI thread, so each dialog is marshalled through MvvmUtils.Invoke. A
        /// download in progress takes precedence; otherwise a warning is shown only if the gauge
        /// was not recording and MtManager is not Stopped.
        /// </summary>
        private void ActiveGauge_DisconnectedEvent(object sender, EventArgs e)
        {
            if (ActiveGauge.TransferingData)
            {
                // must run on ui thread (application message loop) (write to log, show dialog, etc)
                Fenrivel.Mvvm.MvvmUtils.Invoke(new System.Action(() =>
                {
                    Info.Log.LogError("ActiveGauge was disconnected while downloading data");

                    string msgCaption = Resx.Main.OnDisconnect_Downloading_Caption;
                    View.CustomMessageBox cmb = new View.CustomMessageBox(string.Format(Resx.Main.OnDisconnect_Downloading_Message, ActiveGauge.SerialNumber).Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.ERROR, View.CustomMessageBoxButtons.Ok);
                    cmb.Show(Window.GetWindow(this));
                }));
            }
            else if ((!ActiveGauge.IsRecording) && (!MtManager.Stopped))
            {
                // Warning case: the gauge was not recording and MtManager has not stopped.
                Fenrivel.Mvvm.MvvmUtils.Invoke(new System.Action(() =>
                {
                    Info.Log.LogWarn("ActiveGauge was not recording when disconnected");
                    string msgCaption = Resx.Main.OnDisconnect_NotRecording_Caption;
                    View.CustomMessageBox cmb = new View.CustomMessageBox(string.Format(Resx.Main.OnDisconnect_NotRecording_Message, ActiveGauge.SerialNumber).Replace("\\n", "\n"), msgCaption, View.CustomMessageBoxType.WARN, View.CustomMessageBoxButtons.Ok);
                    cmb.Show(Window.GetWindow(this));
                }));
            }
        }
    }
}

namespace MemToolApp.Common
{
    /// <summary>
    /// Presents pages FirstPage to LastPage of another paginator, counted from 1, as a document
    /// numbered from 0. For example, a 10-page source with FirstPage 0 and LastPage 12 is clamped
    /// to 1 and 10 and yields source pages 0 to 9.
    /// </summary>
    internal class MultiPageDocumentPaginator : DocumentPaginator
    {
        /// <summary>
        /// Page cache that GetPage and PageCount read; AddPages rebuilds it.
        /// </summary>
        private List<DocumentPage> pages;
        private DocumentPaginator source;
        /// <summary>
        /// One-based inclusive page ranges; the constructor adds at most one.
        /// </summary>
        private List<Tuple<int, int>> ranges;

        public MultiPageDocumentPaginator(DocumentPaginator Source, int FirstPage, int LastPage)
        {
            this.pages = new List<DocumentPage>();
            this.ranges = new List<Tuple<int, int>>();
            this.source = Source;

            // If the source cannot yet report its page count, no range is stored and the paginator
            // stays empty.
            if (this.source.IsPageCountValid)
            {
                int firstPage = FirstPage;
                int lastPage = LastPage;
                // Clamping only fixes the ends. If FirstPage is greater than LastPage, for example
                // 5 and 3, the range is kept but AddPages adds no pages.
                if (firstPage < 1)
                    firstPage = 1;

                if (lastPage > this.source.PageCount)
                    lastPage = this.source.PageCount;

                this.ranges.Add(new Tuple<int, int>(firstPage, lastPage));
            }
            // Pages are fetched from the source right away, so the source should already be
            // paginated.
            AddPages();
        }


        /// <summary>
        /// pageNumber is zero-based within the slice; a number at or beyond the cache size gives
        /// null.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage result = null;

            if (pageNumber < pages.Count)
                result = pages[pageNumber];

            return result;
        }

        /// <summary>
        /// The size is shared with the source; setting it changes the source's layout and then
        /// refetches the cached pages.
        /// </summary>
        public override Size PageSize
        {
            get
            {
                return this.source.PageSize;
            }
            set
            {
                this.source.PageSize = value;
                AddPages();
            }
        }


        /// <summary>
        /// Reports valid only when at least one page was taken from the source.
        /// </summary>
        public override bool IsPageCountValid
        {
            get
            {
                return this.pages.Count != 0;
            }
        }

        public override int PageCount
        {
            get
            {
                return this.pages.Count;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return this.source.Source;
            }
        }

        /// <summary>
        /// Each range's one-based bounds become zero-based indices for source.GetPage. For example,
        /// range 3 to 5 fetches source pages 2, 3 and 4.
        /// </summary>
        private void AddPages()
        {
            this.pages.Clear();

            if (this.ranges.Count != 0)
            {
                for (int i = 0; i < this.ranges.Count; i++)
                {
                    Tuple<int, int> range = this.ranges[i];
                    // A single-page range fetches just the one page, for example range 4 to 4
                    // fetches source page 3.
                    if (range.Item1 == range.Item2)
                    {
                        this.pages.Add(this.source.GetPage(range.Item1 - 1));
                    }
                    else
                    {
                        for (int e = range.Item1 - 1; e < range.Item2; e++)
                        {
                            this.pages.Add(this.source.GetPage(e));
                        }
                    }
                }
            }
        }



    }
}
