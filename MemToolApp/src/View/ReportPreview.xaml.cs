/*
 * Shows a preview of a report built by the supplied ReportGenerator, and lets the user print it,
 * save it as PDF or abort. Once the window has rendered, it estimates the report length and may
 * ask for confirmation. It then runs generation on a background STA thread and uses the Dispatcher
 * to return to the UI thread, where the resulting FlowDocument is finished and shown in
 * ReportReader. Printing and PDF export both read that same document. The PDF route converts it to
 * an in-memory XPS package first. The background thread and all handlers share one generator
 * instance.
 */
using CustomChromeLibrary;
using MemToolApp.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using Amyuni.PDFCreator;
using System.IO.Packaging;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Infralution.Localization.Wpf;
using Resx = MemToolApp.Resx;
using myForms = System.Windows.Forms;
using WPFSL = System.Windows;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for ReportPreview.xaml
    /// </summary>
    public partial class ReportPreview : CustomChromeWindow
    {
        /// <summary>
        /// Created only when the user agrees to generate in ReportWindow_ContentRendered, so it
        /// stays null if generation is declined.
        /// </summary>
        System.Threading.Thread _backgroundThread;
        public AppInfo Info { get; private set; }

        /// <summary>
        /// Set once by the constructor; the UI handlers and the background thread all use this one
        /// instance.
        /// </summary>
        ReportGenerator _TheReportGenerator = null;
        public ReportPreview(ReportGenerator ReportGenerator)
        {
            Info = AppInfo.Instance;
            _TheReportGenerator = ReportGenerator;
            InitializeComponent();

            // Mirrors the current UI culture, so right-to-left languages lay out the whole window
            // mirrored.
            if (CultureManager.UICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
        }
        #region Event Handlers
        /// <summary>
        /// Runs after the window is first displayed, so the confirmation box and generation start
        /// with the preview already visible.
        /// </summary>
        private void ReportWindow_ContentRendered(object sender, EventArgs e)
        {
            int estimatedReportLength = _TheReportGenerator.EstimateReportLength();
            var resm = Resx.Main.ResourceManager;
            CustomMessageBoxResult result = CustomMessageBoxResult.Yes;
            // An estimate of 49 pages skips the prompt and generates at once. An estimate of 50
            // asks first, and answering No sets DialogResult, which closes the window without
            // generating.
            if (estimatedReportLength >= 50)
            {
                var customMessageBox = new CustomMessageBox(
                    String.Format(Resx.Main.ReportPreview_Warning_EstimatedPages, estimatedReportLength) + Environment.NewLine + Environment.NewLine +
                    Resx.Main.ReportPreview_Warning_Continue,
                    Resx.Main.ReportPreview_Warning,
                    CustomMessageBoxType.INFO,
                    CustomMessageBoxButtons.YesNo)
                { Owner = Window.GetWindow(this) };
                customMessageBox.ShowDialog();
                result = customMessageBox.Result;
            }

            // Closing the message box counts as consent, the same as Yes.
            if (result == CustomMessageBoxResult.Yes || result == CustomMessageBoxResult.Close)
            {
                this._backgroundThread = new System.Threading.Thread(DoGenerateDocument);
                // WPF document objects require an STA thread, so the generation thread is set to
                // STA before it starts.
                _backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);
                this._backgroundThread.Name = "GenDoc";
                this._backgroundThread.Start();
            }
            else
            {
                this.DialogResult = true;
            }
        }
        void DoGenerateDocument()
        {
            // Blocks this background thread until generation ends; FinishedGenerating is then
            // queued on the window's dispatcher, so later UI work runs on the UI thread.
            TheReportGenerator.GenerateReport();
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(FinishedGenerating));
        }
        void FinishedGenerating()
        {
            // After Abort_Clicked, the preview closes instead of showing a partial document.
            if (_TheReportGenerator.WasAborted())
            {
                this.DialogResult = true;
                return;
            }

            // Called on the UI thread before images and the context menu are added and before
            // ReportReader receives the document.
            ReportGenerator.AttachToCurrentThread(_TheReportGenerator.document);
            _TheReportGenerator.AddImages();
            _TheReportGenerator.AddContextMenu();
            ReportReader.Document = _TheReportGenerator.document;
        }

        private void PPR_Clicked(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("ReportPreview.PPR_Clicked()");
            PrintDialog printDialog = new PrintDialog();
            // ComputePageCount forces full pagination, so PageCount is final before it caps the
            // dialog's range. For example, 12 pages gives a selectable range of 1 to 12.
            DocumentPaginator paginator = ((IDocumentPaginatorSource)ReportReader.Document).DocumentPaginator;
            paginator.ComputePageCount();
            printDialog.UserPageRangeEnabled = true;
            printDialog.MinPage = 1;
            printDialog.MaxPage = (uint)paginator.PageCount;

            var dialogResult = printDialog.ShowDialog();
            if (dialogResult == true)
            {
                this.DialogResult = true;
                // Only a user page range wraps the paginator; otherwise every page is printed.
                if (printDialog.PageRangeSelection == PageRangeSelection.UserPages)
                {
                    paginator = new MultiPageDocumentPaginator(paginator, printDialog.PageRange.PageFrom, printDialog.PageRange.PageTo);
                }
                printDialog.PrintDocument(paginator, "Programming Report");
                Info.Log.LogInfo("ReportPreview: report printed");
            }

        }

        public ReportGenerator TheReportGenerator { get => _TheReportGenerator; }

        private void SaPDF_Clicked(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("ReportPreview..SaPDF_Clicked()");

            // Initialize here is paired with Terminate at the end of the method, which also runs
            // when the user cancels the dialog.
            acPDFCreatorLib.Initialize();
            acPDFCreatorLib.SetLicenseKey("AlviTix LLC", "YOUR_PDF_CREATOR_LICENSE_KEY");

            myForms.SaveFileDialog saveFileDialog = new myForms.SaveFileDialog();
            saveFileDialog.Title = Resx.Main.ReportPreview_Save_As_PDF;
            saveFileDialog.Filter = "PDF files (*.pdf)|*.pdf";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.AutoUpgradeEnabled = true;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.InitialDirectory = Info.UserReportsDir;
            saveFileDialog.FileName = _TheReportGenerator.GetDefaultPdfFilename(".pdf");
            // Show save file dialog box
            if (saveFileDialog.ShowDialog() == myForms.DialogResult.OK)
            {
                // The FlowDocument becomes an XPS stream, which IacDocument opens and then saves
                // as PDF into the chosen file.
                MemoryStream ms = FlowDocumentToXPS(_TheReportGenerator.document);

                File.Delete(saveFileDialog.FileName);
                FileStream fs = new FileStream(saveFileDialog.FileName,FileMode.Create, FileAccess.Write, FileShare.Read);

                IacDocument document = new IacDocument(null);
                document.OpenEx((Stream)ms, "");
                // A save failure is shown to the user and logged; the file stream is closed after
                // the try in both cases.
                try
                {
                    document.Save((Stream)fs, IacFileSaveOption.iacSaveOverwrite);
                    Info.Log.LogInfo("Report saved to " + saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    Info.Log.LogEx(ex, "Unable to save report", false);
                }
                fs.Close();
            }

            acPDFCreatorLib.Terminate();
            // The preview closes after this button whether the user saved or cancelled.
            this.DialogResult = true;
        }

        /// <summary>
        /// Builds the XPS package in memory, then rewinds the stream to 0 so a caller can read it
        /// from the start.
        /// </summary>
        public static MemoryStream FlowDocumentToXPS(System.Windows.Documents.FlowDocument flowDocument)
        {
            AppInfo.Instance.Log.LogTrace("ReportPreview.FlowDocumentToXPS()");
            MemoryStream xpsStream = new MemoryStream();
            using (Package package = Package.Open(xpsStream, FileMode.Create, FileAccess.ReadWrite))
            using (XpsDocument doc = new XpsDocument(package, System.IO.Packaging.CompressionOption.Maximum))
            {
                XpsSerializationManager mgr = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                System.Windows.Documents.DocumentPaginator paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
                // Paginating at the document's own PageWidth and PageHeight makes the XPS pages
                // the same size as the document's pages.
                paginator.PageSize = new System.Windows.Size(flowDocument.PageWidth, flowDocument.PageHeight);
                mgr.SaveAsXaml(paginator);
                // Commit writes the serialized pages, and disposing the package afterwards
                // completes the stream before it is returned.
                mgr.Commit();
            }
            xpsStream.Position = 0;
            return xpsStream;
        }

        private void Abort_Clicked(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("ReportPreview.Abort_Clicked()");
            // Abort only sets a flag on the generator; the background thread keeps running until
            // the generator stops. FinishedGenerating then sees WasAborted and closes the window.
            _TheReportGenerator.Abort();
            GeneratingPercentage.Text = "";
            // The red, indeterminate bar and the disabled button show that abort is pending and
            // stop it from being requested twice.
            pbStatus.IsIndeterminate = true;
            pbStatus.Foreground =  System.Windows.Media.Brushes.Red;
            StatusMessage.Text = Resx.Main.ReportPreview_Aborting;
            Abort.IsEnabled = false;
        }

        private void ReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Center the window on main window every time the window is shown
            Window mainWnd = WPFSL.Application.Current.MainWindow;
            var mainWndHandle = new System.Windows.Interop.WindowInteropHelper(mainWnd);
            Point mainBounds = new Point(mainWnd.Left, mainWnd.Top);
            var mainScr = myForms.Screen.FromHandle(mainWndHandle.Handle);
            // Centers on the main window. For example, with the main window at Left 100 and Width
            // 1000 and this window 600 wide, Left becomes 100 + (1000 - 600) / 2 = 300.
            this.Left = mainBounds.X + (mainWnd.Width - this.ActualWidth) / 2;
            this.Top = mainBounds.Y + (mainWnd.Height - this.ActualHeight) / 2;

            // If window goes off screen, put it in the center of screen
            if (this.Left + this.ActualWidth > mainScr.Bounds.Width || this.Top + this.ActualHeight > mainScr.Bounds.Height)
            {
                this.Left = (mainScr.Bounds.Width - this.ActualWidth) / 2;
                this.Top = (mainScr.Bounds.Height - this.ActualHeight) / 2;
            }
        }

        private void ReportWindow_LocationChanged(object sender, EventArgs e)
        {
            var scr = myForms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            // On the primary screen the height is capped at the maximized height, which stays
            // inside the work area; on other screens there is no cap.
            if (scr.Primary)
            {
                this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            }
            else
            {
                this.MaxHeight = double.PositiveInfinity;
            }
        }
        #endregion
    }
}
