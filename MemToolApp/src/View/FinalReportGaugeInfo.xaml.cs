/*
 * Backs a user control that edits one gauge recording within a final report: the bound
 * GaugeRecording supplies the report start and end times shown in two date-time pickers, plus a
 * list of graph images. Setting GaugeRecording triggers UpdateDTPickers, which loads the pickers
 * while their change handlers are detached. After that, an edit in either picker writes back to
 * the recording and narrows the other picker's range. Graph images are added from a multi-select
 * file dialog or removed by index. Load failures are reported through a modal status box bound to
 * GraphFileOpenStatusType and GraphFileOpenStatusMessage.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Forms = System.Windows.Forms;

namespace MemToolApp.View
{
    public partial class FinalReportGaugeInfo : ObservableUserControl
    {
        /// <summary>
        /// Shared application info, used here for the log and the user images folder.
        /// </summary>
        private AppInfo Info;

        #region Item 5 - Graph Files and Drag-Drop
        /// <summary>
        /// Backing field for GraphFileOpenStatusType; once it holds ERROR, AddGraphButton_Clicked
        /// skips the remaining selected files.
        /// </summary>
        private StatusMessageType _GraphFileOpenStatusType;

        private string _GraphFileOpenStatusMessage;
        #endregion

        public FinalReportGaugeInfo()
        {
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;

            InitializeComponent();

            #region Item 5 - Graph File Names and Drag-Drop
            // Each backing field is first given a value that differs from the one assigned through
            // its property below, so SetValue sees a change on those property assignments.
            _GraphFileOpenStatusMessage = "-";
            GraphFileOpenStatusMessage = "";
            _GraphFileOpenStatusType = StatusMessageType.ERROR;
            GraphFileOpenStatusType = StatusMessageType.OK;
            #endregion

            // Bindings inside LayoutRoot resolve against this control, so the status properties
            // and GaugeRecording are reachable by path.
            LayoutRoot.DataContext = this;
            // FileStatus is shown as a modal box whenever a graph file cannot be added.
            FileStatus.IsModal = true;
        }

        /// <summary>
        /// for binding as custom control property
        /// </summary>
        public static readonly DependencyProperty _GaugeRecording = DependencyProperty.Register("GaugeRecording", typeof(FinalReportRecording), typeof(FinalReportGaugeInfo), new PropertyMetadata(null, GaugeRecordingPropertyChangedCallback));

        /// <summary>
        /// for binding as normal property
        /// </summary>
        public FinalReportRecording GaugeRecording
        {
            get { return (FinalReportRecording)GetValue(_GaugeRecording); }
            set { SetValue(_GaugeRecording, value); }
        }

        /// <summary>
        /// Implements a DependencyPropertyChangedCallback as a static delegate.
        /// </summary>
        private static void GaugeRecordingPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // Runs whenever a new recording is bound, so the pickers are reloaded from that
            // recording's times rather than keeping values from the previous one.
            FinalReportGaugeInfo control = (FinalReportGaugeInfo)dependencyObject;
            control.UpdateDTPickers();
        }

        /// <summary>
        /// Application configuration; assigned once in the constructor and readable from outside.
        /// </summary>
        public AppConfig Cfg { get; private set; }


        /// <summary>
        /// Updates the ReportStart, ReportEnd datetimepicker settings
        /// </summary>
        public void UpdateDTPickers()
        {
            // With no recording bound, the pickers are left untouched.
            if (GaugeRecording != null)
            {
                // The handlers are detached while values and bounds are assigned, so these
                // programmatic changes are not written back into GaugeRecording or used to move
                // the other picker's bound mid-update.
                ReportStart.ValueChanged -= RecordingStartEnd_ValueChanged;
                ReportEnd.ValueChanged -= RecordingStartEnd_ValueChanged;
                DateTime startTime = GaugeRecording.ReportStartTime;
                // The order of the bound and value assignments depends on which way the value
                // moves. When the new start is not later than the picker's current value, Minimum
                // is lowered first; otherwise Maximum is raised first, so the new value is not
                // held back by a bound that is about to change. For example, with the picker at
                // 10:00 and Maximum 10:30, a new start of 11:00 needs Maximum moved before Value.
                // If the picker's Value is null, the lifted comparison is false and the else
                // branch runs.
                if (startTime <= ReportStart.Value)
                {
                    ReportStart.Minimum = GaugeRecording.Recording.RecordingStartTime;
                    ReportStart.Value = GaugeRecording.ReportStartTime;
                    ReportStart.Maximum = GaugeRecording.ReportEndTime;
                }
                else
                {
                    ReportStart.Maximum = GaugeRecording.ReportEndTime;
                    ReportStart.Value = GaugeRecording.ReportStartTime;
                    ReportStart.Minimum = GaugeRecording.Recording.RecordingStartTime;
                }

                DateTime endTime = GaugeRecording.ReportEndTime;
                // Same ordering for the end picker, whose range runs from the report start to the
                // end of the recording.
                if (endTime <= ReportEnd.Value)
                {
                    ReportEnd.Minimum = GaugeRecording.ReportStartTime;
                    ReportEnd.Value = GaugeRecording.ReportEndTime;
                    ReportEnd.Maximum = GaugeRecording.RecordingEndTime;
                }
                else
                {
                    ReportEnd.Maximum = GaugeRecording.RecordingEndTime;
                    ReportEnd.Value = GaugeRecording.ReportEndTime;
                    ReportEnd.Minimum = GaugeRecording.ReportStartTime;
                }
                // Reattached only after both pickers hold their new values and bounds.
                ReportStart.ValueChanged += RecordingStartEnd_ValueChanged;
                ReportEnd.ValueChanged += RecordingStartEnd_ValueChanged;
            }
        }

        // Helper function to loop datetimepicker value changes and modify gauge recording data
        private void RecordingStartEnd_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Writes the picked time into the recording and keeps start no later than end by
            // making each picker's value the other picker's bound; a cleared (null) value changes
            // nothing.
            Xceed.Wpf.Toolkit.DateTimePicker dtpicker = sender as Xceed.Wpf.Toolkit.DateTimePicker;
            if (dtpicker == ReportStart && ReportStart.Value.HasValue)
            {
                GaugeRecording.ReportStartTime = ReportStart.Value.Value;
                ReportEnd.Minimum = ReportStart.Value;
            }
            else if (dtpicker == ReportEnd && ReportEnd.Value.HasValue)
            {
                GaugeRecording.ReportEndTime = ReportEnd.Value.Value;
                ReportStart.Maximum = ReportEnd.Value;
            }
        }

        #region Keyboard Handlers
        /// <summary>
        /// Pressing Enter in a focused TextBox moves focus to the next control.
        /// </summary>
        private void OnKeyDownCheckForEnter(object sender, KeyEventArgs e)
        {
            var control = sender as TextBox;
            if (control != null)
            {
                if (control.IsFocused)
                {
                    if (e.Key == Key.Return && e.Key == Key.Return)
                    {
                        control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            }
        }
        #endregion

        #region Item 5 - Graph Files / Drag-Drop

        public StatusMessageType GraphFileOpenStatusType
        {
            get { return _GraphFileOpenStatusType; }
            set
            {
                SetValue(ref _GraphFileOpenStatusType, value);
            }
        }

        public string GraphFileOpenStatusMessage
        {
            get
            {
                return _GraphFileOpenStatusMessage;
            }
            set
            {
                SetValue(ref _GraphFileOpenStatusMessage, value);
            }
        }
        #region Graph File List User Controls

        /// <summary>
        /// Each selected file is checked in turn. A missing file or one that fails to load sets the
        /// status to ERROR and shows FileStatus, and the rest of the selection is then skipped;
        /// files added before the failure stay in GraphFiles.
        /// </summary>
        public void AddGraphButton_Clicked(object sender, EventArgs e)
        {
            Forms.OpenFileDialog fileDialog = new Forms.OpenFileDialog();

            fileDialog.Title = Resx.Main.ReportDialog_Select_OpenGraphFile;
            fileDialog.DefaultExt = ".png";
            fileDialog.Filter = "All Graphics Types|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.Multiselect = true;
            // The dialog opens in the Gauge subfolder of the user images directory.
            fileDialog.InitialDirectory = Info.UserImagesDir + "\\Gauge";

            if (fileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                // Clears any earlier error so the ERROR check in the loop does not skip the whole
                // new selection.
                ClearGraphOpenStatus();

                foreach (string file in fileDialog.FileNames)
                {
                    if (GraphFileOpenStatusType != StatusMessageType.ERROR)
                    {
                        if (!File.Exists(file))
                        {
                            Info.Log.LogWarn("Graph File not found: " + file);
                            GraphFileOpenStatusType = StatusMessageType.ERROR;
                            GraphFileOpenStatusMessage = Resx.Main.ReportDialog_Select_LogoFileNotFound;
                            FileStatus.Show();
                        }
                        else
                        {
                            try
                            {
                                // The image is decoded and re-encoded in its own format into
                                // memory; the using block disposes the loaded image, and the graph
                                // is built from the stream.
                                MemoryStream stream = new MemoryStream();
                                using (System.Drawing.Image img = System.Drawing.Image.FromFile(file))
                                {
                                    img.Save(stream, img.RawFormat);
                                }

                                // The graph is tied to the serial number of the recording it
                                // belongs to.
                                ReportGraph reportgraph = new ReportGraph(GaugeRecording.Recording.SerialNumber, stream);

                                GaugeRecording.GraphFiles.Add(reportgraph);
                            }
                            catch
                            {
                                // Any exception from loading, saving or adding the image lands
                                // here, including a file that is not a readable image.
                                Info.Log.LogWarn("Invalid Graph File: " + file);
                                GraphFileOpenStatusType = StatusMessageType.ERROR;
                                GraphFileOpenStatusMessage = Resx.Main.ReportDialog_Select_GraphFileNotValid;
                                FileStatus.Show();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the status resets its type to NONE, so the next add attempt processes every
        /// selected file.
        /// </summary>
        public void FileStatus_OkButton_Clicked(object sender, EventArgs e)
        {
            ClearGraphOpenStatus();
            FileStatus.Close();
        }

        /// <summary>
        /// Auto-scrolls the graph strip while dragging. Within 50 pixels of the right edge it
        /// scrolls 5 pixels right per DragOver event, and within 50 pixels of the left edge it
        /// scrolls 5 pixels left.
        /// </summary>
        private void graphs_DragOver(object sender, DragEventArgs e)
        {
            System.Windows.Point dragPoint = e.GetPosition(ImageScroll);

            if (Math.Abs(dragPoint.X - ImageScroll.ActualWidth) <= 50)
            {
                ImageScroll.ScrollToHorizontalOffset(ImageScroll.HorizontalOffset + 5);
            }
            if (dragPoint.X <= 50)
            {
                ImageScroll.ScrollToHorizontalOffset(ImageScroll.HorizontalOffset - 5);
            }
        }

        public void ClearGraphOpenStatus()
        {
            GraphFileOpenStatusType = StatusMessageType.NONE;
            GraphFileOpenStatusMessage = "";
        }

        private void DeleteGraphButton_Clicked(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the graph's int index; the cast fails for any other Tag.
            int graphIndex = (int)(sender as Button).Tag;
            GaugeRecording.DeleteGraph(graphIndex);

            ClearGraphOpenStatus();
        }
        #endregion
        #endregion //End Item 5
    }
}
