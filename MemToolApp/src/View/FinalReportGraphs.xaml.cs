/*
 * A user control that lets the user pick image files, copies each one into memory and appends it
 * as a ReportGraph to the bound GraphFiles collection. Each new graph uses the current
 * DefaultTitle. A missing or unreadable file is logged, recorded in the GraphFileOpenStatus
 * properties and shown in the modal FileStatus popup. The OK button or a delete clears that status
 * again. Delete buttons remove graphs by the index stored in their Tag, and dragging near the
 * horizontal edges of ImageScroll scrolls it. GraphFiles has no default collection, so it must be
 * set or bound before a graph is added.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Xceed.Wpf.Toolkit;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for FinalReportGraphs.xaml
    /// </summary>
    public partial class FinalReportGraphs : ObservableUserControl
    {
        /// <summary>
        /// Shared application singleton, used here only for its logger.
        /// </summary>
        AppInfo Info = null;

        public static readonly DependencyProperty _GraphFiles =
            DependencyProperty.Register("GraphFiles", typeof(ObservableCollection<ReportGraph>), typeof(FinalReportGraphs), new PropertyMetadata(null));
        public ObservableCollection<ReportGraph> GraphFiles
        {
            get { return (ObservableCollection<ReportGraph>)GetValue(_GraphFiles); }
            set { SetValue(_GraphFiles, value); }
        }

        /// <summary>
        /// ERROR also acts as a stop flag for the file loop in AddGraphButton_Clicked.
        /// </summary>
        private StatusMessageType _GraphFileOpenStatusType = StatusMessageType.NONE;
        public StatusMessageType GraphFileOpenStatusType
        {
            get { return _GraphFileOpenStatusType; }
            set { this.SetValue(ref _GraphFileOpenStatusType, value, nameof(GraphFileOpenStatusType)); }
        }

        private string _GraphFileOpenStatusMessage = "";
        public string GraphFileOpenStatusMessage
        {
            get { return _GraphFileOpenStatusMessage; }
            set { this.SetValue(ref _GraphFileOpenStatusMessage, value, nameof(GraphFileOpenStatusMessage)); }
        }
        public static readonly DependencyProperty _DefaultTitle =
            DependencyProperty.Register("DefaultTitle", typeof(string), typeof(FinalReportGraphs), new PropertyMetadata(""));
        public string DefaultTitle
        {
            get { return (string)GetValue(_DefaultTitle); }
            set { SetValue(_DefaultTitle, value); }
        }

        public static readonly DependencyProperty _DefaultDirectory =
            DependencyProperty.Register("DefaultDirectory", typeof(string), typeof(FinalReportGraphs), new PropertyMetadata(""));
        public string DefaultDirectory
        {
            get { return (string)GetValue(_DefaultDirectory); }
            set { SetValue(_DefaultDirectory, value); }
        }

        public FinalReportGraphs() : base()
        {
            Info = AppInfo.Instance;

            InitializeComponent();

            ForcePropertyChange = true;
            GraphFileOpenStatusMessage = "";
            GraphFileOpenStatusType = StatusMessageType.OK;
            ForcePropertyChange = false;

            // Points the XAML bindings under LayoutRoot at this control's own properties rather
            // than an inherited data context.
            LayoutRoot.DataContext = this;

            FileStatus.IsModal = true;
        }
    

        public void AddGraphButton_Clicked(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            dlg.Title = Resx.Main.ReportDialog_Select_OpenGraphFile;
            dlg.DefaultExt = ".png";
            dlg.Filter = "All Graphics Types|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
            dlg.AutoUpgradeEnabled = true;
            dlg.Multiselect = true;
            dlg.InitialDirectory = DefaultDirectory;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Clearing first lets a new selection start processing even if an earlier error
                // was never acknowledged.
                ClearGraphOpenStatus();

                foreach (string filename in dlg.FileNames)
                {
                    // After the first failure the remaining selected files are skipped, so only
                    // one error is shown. For example, with a.png, bad.png and c.png selected
                    // where bad.png fails, a.png is added and c.png is not.
                    if (GraphFileOpenStatusType != StatusMessageType.ERROR)
                    {
                        if (!File.Exists(filename))
                        {
                            Info.Log.LogWarn("Graph File not found: " + filename);
                            GraphFileOpenStatusType = StatusMessageType.ERROR;
                            GraphFileOpenStatusMessage = Resx.Main.ReportDialog_Select_LogoFileNotFound;
                            FileStatus.Show();
                        }
                        else
                        {
                            try
                            {
                                // The image is re-saved in its original format into a
                                // MemoryStream, so the file is only read here. Disposing the Image
                                // at the end of the using block does not affect the stream handed
                                // to ReportGraph.
                                using (System.Drawing.Image img = System.Drawing.Image.FromFile(filename))
                                {
                                    MemoryStream m = new MemoryStream();
                                    img.Save(m, img.RawFormat);

                                    ReportGraph rg = new ReportGraph(DefaultTitle, m);
                                    GraphFiles.Add(rg);
                                }
                            }
                            catch
                            {
                                Info.Log.LogWarn("Invalid Graph File: " + filename);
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
        /// Acknowledging the popup resets the status to NONE before closing it.
        /// </summary>
        public void FileStatus_OkButton_Clicked(object sender, EventArgs e)
        {
            ClearGraphOpenStatus();
            FileStatus.Close();
        }


        /// <summary>
        /// Auto-scrolls while dragging. Within 50 units of either side of the right edge it scrolls
        /// right by 5 per event, and within 50 units of the left edge (or past it) it scrolls left
        /// by 5. With a width of 400, p.X = 370 gives |370 - 400| = 30, so the offset grows by 5.
        /// </summary>
        private void graphs_DragOver(object sender, DragEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(ImageScroll);
            if (Math.Abs(p.X - ImageScroll.ActualWidth) <= 50)
            {
                ImageScroll.ScrollToHorizontalOffset(ImageScroll.HorizontalOffset + 5);
            }
            if (p.X <= 50)
            {
                ImageScroll.ScrollToHorizontalOffset(ImageScroll.HorizontalOffset - 5);
            }
        }

        /// <summary>
        /// Resets to NONE, unlike the constructor's initial OK.
        /// </summary>
        public void ClearGraphOpenStatus()
        {
            GraphFileOpenStatusType = StatusMessageType.NONE;
            GraphFileOpenStatusMessage = "";
        }

        private void DeleteGraphButton_Clicked(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("DeleteGraphButton_Clicked()");
            // The button's Tag must hold a boxed int index. An index at or beyond Count removes
            // nothing, but the status is still cleared.
            int index = (int)((Button)sender).Tag;

            if (index < GraphFiles.Count)
            {
                GraphFiles.RemoveAt(index);
            }
            ClearGraphOpenStatus();
        }
    }
}
