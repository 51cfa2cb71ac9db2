/*
 * Builds a paginated WPF FlowDocument for a pressure survey report from a FinalReport. The report
 * has a cover sheet, then for each recording an event table, a thinned sample table and pages of
 * graph images, followed by gradient and difference sections. GenerateReport lays out the text and
 * leaves empty table cells where images go, recording them in per-section lists. AddImages must
 * run afterwards to fill those cells with the logos and decoded graph bitmaps in the same order.
 * Page counts and progress totals come from laying out small throwaway documents offscreen to
 * measure row heights. A quick report reorders each recording's sections, drops the field details
 * and gradient tables, and raises SamplesToSkip so the sample table fits a fixed page budget.
 */
using Microsoft.Win32;
using Lorvarix.MemoryToolLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MemToolApp.Converters;
using MemToolApp.Model;

namespace MemToolApp.View
{
	/// <summary>
	/// Inherits the document, page geometry, the abort flag and the progress counters from
	/// ReportGenerator. Each method that adds rows raises ElementsGenerated by one per counted
	/// item. CalculateElements predicts the same total up front into ElementsToGenerate, so a new
	/// counted row needs a matching change to that tally.
	/// </summary>
	class FinalReportGenerator : ReportGenerator
	{
		#region private constants
		/// <summary>
		/// Fraction of the cover sheet content width given to the service company logo column; the
		/// address column gets the rest. Through ScLogoMaxWidth it also caps the width of the logo
		/// image.
		/// </summary>
		private const double TITLE_PAGE_1ST_COLUMN_WIDTH_MULTIPLIER = 1.0 / 3.0;
		private const double TITLE_PAGE_2ND_COLUMN_WIDTH_MULTIPLIER = 2.0 / 3.0;
		/// <summary>
		/// Fixed widths in WPF units of the first four event table columns; the description column
		/// takes what is left of document.ColumnWidth after these 480 units.
		/// </summary>
		private const double EVENT_DATETIME_WIDTH = 200.0;
		private const double EVENT_PRESSURE_WIDTH = 100.0;
		private const double EVENT_TEMP_WIDTH = 100.0;
		private const double EVENT_DEPTH_WIDTH = 80.0;
		/// <summary>
		/// Page budget for each recording's sample table in a quick report; RestrictSamplePages
		/// sets SamplesToSkip so the table rows plus the event rows fit in this many pages.
		/// </summary>
		private const int MAX_QUICK_REPORT_SAMPLE_PAGES = 10;
		#endregion private constants



		#region private fields

		/// <summary>
		/// Report data supplied at construction. Every build and estimate method reads its
		/// recordings and graph lists, and quick mode writes SamplesToSkip back into its
		/// recordings.
		/// </summary>
		FinalReport theReport;

		/// <summary>
		/// One list per recording of empty cells waiting for graph images, kept at the recording's
		/// index. GenerateReport adds a list for each recording it processes, and AddImages fills
		/// that list by the same index.
		/// </summary>
		Collection<Collection<TableCell>> imageCells;
		/// <summary>
		/// Placeholder cells for the difference graphs, in file order, filled by AddImages.
		/// </summary>
		Collection<TableCell> diffImageCells;
		/// <summary>
		/// Placeholder cells for the gradient graphs, in file order, filled by AddImages.
		/// </summary>
		Collection<TableCell> gradImageCells;
		/// <summary>
		/// Footer cell for the product logo. CreateCoverSheet creates it and AddImages writes into
		/// it, so the cover sheet must be built first.
		/// </summary>
		TableCell qLogoCell;
		Image Logo;
		double LogoWidth;
		double LogoHeight;
		/// <summary>
		/// Width cap for the service logo. It is zero until CreateCoverSheet sets it to one third
		/// of the content width.
		/// </summary>
		double ScLogoMaxWidth;
		/// <summary>
		/// Header cell for the service company logo. It is set only when the configured logo is
		/// valid, so AddImages treats null as no logo.
		/// </summary>
		TableCell scLogoCell;
		AppConfig Cfg;

		// Data properties
		double graphSpacing;
		/// <summary>
		/// Caption font size and the small spacer-row font size. AddImageHolders and
		/// EstimateGraphSpacing both read them, so the estimated caption height matches what is
		/// laid out.
		/// </summary>
		double graphTitleFontSize;
		double graphTitleSpacingFontSize;
		/// <summary>
		/// Running figure number shared by all image sections. It continues across recordings,
		/// gradient graphs and difference graphs, and restarts at 1 on each GenerateReport.
		/// </summary>
		int currentFigure;
		bool isQuickReport;


		#endregion private fields



		#region public functions

		/// <summary>
		/// Only loads, measures and stores; no document content is built until GenerateReport. The
		/// logo comes from an application pack resource.
		/// </summary>
		public FinalReportGenerator(FinalReport report, bool quick = false) : base()
		{
			Cfg = AppConfig.Instance;
			qLogoCell = null;

			// Get logo image and dimensions
			Logo = new Image();
			Logo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/LorvarixLogo.ico"));
			// The Lorvarix logo is drawn at 40% of its source size in the cover sheet footer.
			LogoWidth = 0.4 * Logo.Source.Width;
			LogoHeight = 0.4 * Logo.Source.Height;

			// to maintain aspect ratio resize max width
			ScLogoMaxWidth = 0;

			// Save the report
			theReport = report;

			// Setup collections for the report
			imageCells = new Collection<Collection<TableCell>>();
			diffImageCells = new Collection<TableCell>();
			gradImageCells = new Collection<TableCell>();

			// Setup property defaults
			this.graphTitleFontSize = 14.0;
			// The two font sizes must be assigned before EstimateGraphSpacing runs below, because
			// it reads them to size its test rows.
			this.graphTitleSpacingFontSize = 4.0;
			this.currentFigure = 1;

			// Store off quick report setting
			isQuickReport = quick;

			// Calculate estimated graph title size
			graphSpacing = EstimateGraphSpacing();
		}

		/// <summary>
		/// Returns an empty name whatever extension is asked for.
		/// </summary>
		public override string GetDefaultPdfFilename(string extension)
		{
			return string.Empty;
		}

		/// <summary>
		/// Second pass, run after GenerateReport, that fills the cells the layout pass left empty.
		/// The footer logo goes into qLogoCell and the service logo into scLogoCell when that cell
		/// exists. Then come each recording's graphs, then the gradient graphs and the difference
		/// graphs, each list matched to its cells by position.
		/// </summary>
		public override void AddImages()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddImages() Enter");
			// Uniform stretch with both caps keeps the aspect ratio and holds the logo inside the
			// 40 percent box set in the constructor.
			Logo.Stretch = Stretch.Uniform;
			Logo.HorizontalAlignment = HorizontalAlignment.Right;
			Logo.MaxHeight = LogoHeight;
			Logo.MaxWidth = LogoWidth;
			BlockUIContainer LogoContainer = new BlockUIContainer(Logo);
			LogoContainer.Margin = new Thickness(0, 0, 0, 5);

			// append
			qLogoCell.Blocks.Add(LogoContainer);
			if (scLogoCell != null)
			{


				AppInfo.Log.LogTrace("Adding logo");
				// Lays out a one-line table in the document's font offscreen to learn the height
				// of one text row. The service logo is then capped at six such rows, the RowSpan
				// its header cell has on the cover sheet.
				FlowDocument myDoc = new FlowDocument();
				Table table = new Table();
				TableRow row;
				TableCell cell;
				Section section = new Section();

				// set style definitions
				myDoc.FontFamily = this.document.FontFamily;
				myDoc.FontSize = this.document.FontSize;
				myDoc.Background = Brushes.White;
				myDoc.Foreground = Brushes.Black;

				table.CellSpacing = 0;
				table.Columns.Add(new TableColumn());
				table.RowGroups.Add(new TableRowGroup());
				row = new TableRow();
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				cell.TextAlignment = System.Windows.TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);
				section.Blocks.Add(table);
				myDoc.Blocks.Add(section);
				// Measuring the Viewbox with unbounded size and then arranging it at its desired
				// size gives the RichTextBox a real layout, so ActualHeight reflects the rendered
				// row. The very large width keeps the text from wrapping.
				RichTextBox LimitTester = new RichTextBox
				{
					Width = Double.MaxValue,
					Document = myDoc,
				};
				LimitTester.BorderThickness = new Thickness(0.0);
				Viewbox vb = new Viewbox { Child = LimitTester };
				vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
				vb.Arrange(new Rect(vb.DesiredSize));
				// The logo path is read from the configuration as an absolute URI; the width cap
				// is the cover sheet's logo column width.
				BlockUIContainer ScLogoContainer = new BlockUIContainer(new Image()
				{
					Source = new BitmapImage(new Uri(Cfg.Report.ServiceCompanyInfo.LogoFile, UriKind.Absolute)),
					Stretch = Stretch.Uniform,
					HorizontalAlignment = HorizontalAlignment.Left,
					MaxHeight = 6 * vb.ActualHeight,
					MaxWidth = ScLogoMaxWidth
				});

				// append logo
				scLogoCell.Blocks.Add(ScLogoContainer);

				// Counts the service logo, matching the single element CalculateElements adds when
				// the logo is valid.
				ElementsGenerated++;

			}

			// add regular images if exists
			for (int i = 0; i < theReport.Recordings.Count; i++)
			{
				// Each recording's graph list pairs with the cell list created for it at the same
				// index in GenerateReport.
				if (theReport.Recordings[i].GraphFiles.Count != 0 && imageCells[i] != null)
				{

					AppInfo.Log.LogTrace("Adding images for recording " + i.ToString());
					AddActualImages(theReport.Recordings[i].GraphFiles, imageCells[i]);
				}
			}

			// add gradient images if exists
			if (theReport.GradientGraphFiles.Count != 0)
			{
				AppInfo.Log.LogTrace("Adding gradient graph images");
				AddActualImages(theReport.GradientGraphFiles, gradImageCells);
			}

			// add diff images if exists
			if (theReport.DiffGraphFiles.Count != 0)
			{
				AppInfo.Log.LogTrace("Adding diff graph images");
				AddActualImages(theReport.DiffGraphFiles, diffImageCells);
			}
			// Logs the real count, then sets the counter to the estimate so progress ends at the
			// full value even when the prediction and the real count differ.
			AppInfo.Log.LogInfo("FinalReportGenerator::AddImages() Generated " + ElementsGenerated.ToString() + " of " + ElementsToGenerate.ToString() + " elements");
			ElementsGenerated = ElementsToGenerate;
			AppInfo.Log.LogTrace("FinalReportGenerator::AddImages() Exit");
		}

		/// <summary>
		/// Layout pass. It resets per-build state so the generator can run again, fixes
		/// quick-report skip values before counting elements, then builds the sections in document
		/// order. Every step after the cover sheet checks abort and adds nothing once it is set.
		/// </summary>
		public override void GenerateReport()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::GenerateReport() Enter");
			// Cleared here so that an earlier cancelled run does not stop this one.
			abort = false;
			currentFigure = 1;
			// The placeholder lists are rebuilt on each run, so cells from an earlier document are
			// never filled.
			imageCells.Clear();
			diffImageCells.Clear();
			gradImageCells.Clear();

			// If a quick report, make sure to restrict the sample pages as needed
			if (isQuickReport)
			{
				// Must run before CalculateElements, because the element tally uses SamplesToSkip.
				foreach (var recording in theReport.Recordings)
					RestrictSamplePages(recording);
			}

			// create estimates for progress bar
			CalculateElements();

			// Create a blank document
			CreateBlankDocument();

			// Cover Sheet
			CreateCoverSheet(theReport);

			// do the gauge specific reports
			for (int i = 0; i < theReport.Recordings.Count && !abort; i++)
			{
				// This recording's cell list is added before any placeholders are made, so
				// AddImagePlaceHolders can index it by i.
				imageCells.Add(new Collection<TableCell>());

				// A full report gives events, samples, then graphs for each recording; a quick
				// report puts the graphs first.
				if (!isQuickReport)
				{
					// Add sequence of events report
					if (!abort)
						CreateSequenceOfEvents(theReport.Recordings[i]);

					// Add a page of sample data
					if (!abort)
						AddSamplePages(theReport.Recordings[i]);

					// Add max 2 images placholders per gauge
					if (!abort)
						AddImagePlaceHolders(theReport.Recordings[i], i);
				}
				else
				{
					// Add max 2 images placholders per gauge
					if (!abort)
						AddImagePlaceHolders(theReport.Recordings[i], i);

					// Add sequence of events report
					if (!abort)
						CreateSequenceOfEvents(theReport.Recordings[i]);

					// Add a page of sample data
					if (!abort)
						AddSamplePages(theReport.Recordings[i]);
				}
			}
			// The gradient section appears only in full reports, and only when there are gradient
			// graphs or depth events to tabulate.
			if (!abort && !isQuickReport)
			{
				// Add gradient report if necessary
				if (theReport.GradientGraphFiles.Count > 0 || theReport.RecordingsHaveDepthEvents)
					AddGradientReports();
			}
			// Difference graphs need at least two recordings; AddDiffReports repeats the same
			// test.
			if (!abort && theReport.Recordings.Count >= 2 && theReport.DiffGraphFiles.Count > 0)
			{
				// Add difference report if necessary
				AddDiffReports();
			}

			AppInfo.Log.LogTrace("FinalReportGenerator::GenerateReport() Exit");
		}

		/// <summary>
		/// Estimates the page count: one cover page, then per recording the event pages, the sample
		/// pages and one page per pair of graphs, an odd last graph taking its own page. Difference
		/// graph pages are added the same way. For 3 graphs, 3 / 2 = 1 with remainder 1, so 2
		/// pages. In a quick report it calls RestrictSamplePages first, so it changes SamplesToSkip
		/// just as GenerateReport does.
		/// </summary>
		public override int EstimateReportLength()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::EstimateReportLength() Enter");
			int NumPages = 1;

			for (int i = 0; i < theReport.Recordings.Count; i++)
			{
				// If a quick report, make sure to restrict the sample pages as needed
				if (isQuickReport)
					RestrictSamplePages(theReport.Recordings[i]);
				NumPages += EstimateNumberOfEventPages(theReport.Recordings[i]);
				NumPages += EstimateNumberOfSamplePages(theReport.Recordings[i]);
				// Add in image place holders
				NumPages += theReport.Recordings[i].GraphFiles.Count / 2;
				// And add in gradient pages - estimate for now
				if (!isQuickReport)
					NumPages += EstimateNumberOfGradientPages();
				if (theReport.Recordings[i].GraphFiles.Count % 2 != 0)
					NumPages++;
			}
			// And add diff pages if required
			if (!abort && theReport.Recordings.Count >= 2 && theReport.DiffGraphFiles.Count > 0)
			{
				NumPages += theReport.DiffGraphFiles.Count / 2;
				if (theReport.DiffGraphFiles.Count % 2 != 0)
					NumPages++;
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::EstimateReportLength() Exit");
			return NumPages;
		}

		/// <summary>
		/// Estimates the pages of one recording's sample table. It measures the header and one row,
		/// fits as many sample rows on the first page as the header leaves room for, and fills
		/// further full pages. Event rows then go into the space left on the last page and beyond.
		/// Returns zero when there is no recording or no samples in range.
		/// </summary>
		public static int EstimateNumberOfSamplePages(FinalReportRecording theGauge)
		{
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateNumberOfSamplePages() Enter");
			int NumPages = 0;
			AppConfig cfg = AppConfig.Instance;

			// Estimate the header size
			if (theGauge.Recording != null && theGauge.SamplesInRange != 0)
			{
				// calculate a best estimate
				double pageHeight = cfg.Report.Paper.Height * 96.0 - 96.0;
				double currentPageHeight = pageHeight - EstimateSampleHeaderSize(theGauge);
				double samplesHeight = EstimatedSampleRowHeight(theGauge);
				// Later pages use the full page height, since only the first page carries the
				// header.
				int samplesPerPage = (int)Math.Truncate(pageHeight / samplesHeight);
				int eventsToMake = theGauge.EventsInRange;

				// Number of rows printed when every (SamplesToSkip + 1)-th sample is kept,
				// counting the first. For example, 101 samples with a skip of 1 give 100 / 2 + 1 =
				// 51 rows.
				int sampleTableElements = (theGauge.SamplesInRange - 1) / (theGauge.SamplesToSkip + 1) + 1;

				// Add actual info to number of pages
				NumPages = 1;
				// Worked case: with a page of 960, a header of 200 and rows of 20, page one holds
				// 38 rows and each later page 48. With 51 rows, 13 remain, which add one partial
				// page and leave 960 - 260 = 700 units free.
				int samplesOnFirstPage = (int)Math.Truncate(currentPageHeight / samplesHeight);
				if (samplesOnFirstPage > sampleTableElements)
					samplesOnFirstPage = sampleTableElements;
				sampleTableElements -= samplesOnFirstPage;
				if (sampleTableElements > 0)
				{
					NumPages += sampleTableElements / samplesPerPage;
					if (sampleTableElements % samplesPerPage != 0)
					{
						// currentPageHeight now holds the free space on the last partial page,
						// which the event rows below use first.
						currentPageHeight = pageHeight - samplesHeight * (sampleTableElements % samplesPerPage);
						NumPages++;
					}
				}
				else
				{
					currentPageHeight -= samplesOnFirstPage * samplesHeight;
				}

				// Event rows fill that free space first. In the case above, 700 / 20 = 35 rows
				// fit, so 5 events add no pages. Any excess spills onto full pages, rounded up.
				eventsToMake -= (int)Math.Truncate(currentPageHeight / samplesHeight);
				if (eventsToMake > 0)
				{
					NumPages += eventsToMake / samplesPerPage;
					if (eventsToMake % samplesPerPage != 0)
						NumPages++;
				}
			}
			AppInfo.Instance.Log.LogInfo("Calculated pages: " + NumPages.ToString());
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateNumberOfSamplePages() Exit");
			return NumPages;
		}

		/// <summary>
		/// Rebuilds in the same fonts the header rows AddSamplePages writes, then measures their
		/// combined height offscreen. The rows are a 28-point bold title, the date range, a skip
		/// notice only when SamplesToSkip is non-zero, a blank row and two bold heading rows. One
		/// character per row is enough because only the height is used.
		/// </summary>
		static double EstimateSampleHeaderSize(FinalReportRecording theGauge)
		{
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateSampleHeaderSize() Enter");
			FlowDocument myDoc = new FlowDocument();
			Table table = new Table();
			TableRow row;
			TableCell cell;
			Section section = new Section();

			// Uses the ApplicationFont resource at 14 points, so Application.Current must exist
			// and define that resource.
			myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
			myDoc.FontSize = 14;
			myDoc.Background = Brushes.White;
			myDoc.Foreground = Brushes.Black;
			table.CellSpacing = 0;
			table.Columns.Add(new TableColumn());
			table.RowGroups.Add(new TableRowGroup());

			row = new TableRow();
			row.FontSize = 28;
			row.FontWeight = FontWeights.Bold;
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
			cell.TextAlignment = System.Windows.TextAlignment.Center;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
			cell.TextAlignment = System.Windows.TextAlignment.Center;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			if (theGauge.SamplesToSkip != 0)
			{
				row = new TableRow();
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				cell.TextAlignment = System.Windows.TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);
			}

			row = new TableRow();
			cell = new TableCell();
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			row.FontWeight = FontWeights.Bold;
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
			cell.TextAlignment = System.Windows.TextAlignment.Center;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			row.FontWeight = FontWeights.Bold;
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
			cell.TextAlignment = System.Windows.TextAlignment.Center;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			section.Blocks.Add(table);
			myDoc.Blocks.Add(section);
			RichTextBox LimitTester = new RichTextBox
			{
				Width = Double.MaxValue,
				Document = myDoc,
			};
			LimitTester.BorderThickness = new Thickness(0.0);
			Viewbox vb = new Viewbox { Child = LimitTester };
			vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
			vb.Arrange(new Rect(vb.DesiredSize));
			AppInfo.Instance.Log.LogInfo("Estimated sample header height: " + vb.ActualHeight.ToString() + " pixels");
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateSampleHeaderSize() Exit");
			return vb.ActualHeight;
		}

		/// <summary>
		/// Measures one 14-point table row. The text has both a capital and a descender, so the
		/// measured line height covers both.
		/// </summary>
		static double EstimatedSampleRowHeight(FinalReportRecording theGauge)
		{
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimatedSampleRowHeight() Enter");
			FlowDocument myDoc = new FlowDocument();
			Table table = new Table();
			TableRow row;
			TableCell cell;
			Section section = new Section();

			// lets just find the size of a typical row - use sample time
			myDoc = new FlowDocument();
			myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
			myDoc.FontSize = 14;
			myDoc.Background = Brushes.White;
			myDoc.Foreground = Brushes.Black;
			section = new Section();
			table = new Table();
			table.CellSpacing = 0;
			table.Columns.Add(new TableColumn());
			table.RowGroups.Add(new TableRowGroup());

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
			cell.TextAlignment = System.Windows.TextAlignment.Center;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			section.Blocks.Add(table);
			myDoc.Blocks.Add(section);
			RichTextBox LimitTester = new RichTextBox
			{
				Width = Double.MaxValue,
				Document = myDoc,
			};
			LimitTester.BorderThickness = new Thickness(0.0);
			Viewbox vb = new Viewbox { Child = LimitTester };
			vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
			vb.Arrange(new Rect(vb.DesiredSize));

			AppInfo.Instance.Log.LogInfo("Estimated sample height: " + vb.ActualHeight.ToString() + " pixels");
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimatedSampleRowHeight() Exit");
			return vb.ActualHeight;
		}

		/// <summary>
		/// Sets SamplesToSkip so the sample table plus its event rows fit in
		/// MAX_QUICK_REPORT_SAMPLE_PAGES pages. With a page of 960, a header of 200 and rows of 20,
		/// page one holds 38 rows and each of the nine others 48, 470 in all. Ten events leave 460.
		/// For 10001 samples the skip becomes 10000 / 460 = 21, which prints 10000 / 22 + 1 = 455
		/// rows.
		/// </summary>
		void RestrictSamplePages(FinalReportRecording theGauge)
		{
			// Let's get an estimate of where we are
			if (theGauge.Recording != null && theGauge.SamplesInRange != 0)
			{
				// calculate a best estimate
				double pageHeight = AppCfg.Report.Paper.Height * 96.0 - 96.0;
				double currentPageHeight = pageHeight - EstimateSampleHeaderSize(theGauge);
				double samplesHeight = EstimatedSampleRowHeight(theGauge);

				int sampleTableElements = 0;
				for (int i = 0; i < MAX_QUICK_REPORT_SAMPLE_PAGES; i++)
				{
					// The first pass fills the page below the header; the later passes each count
					// a full page.
					sampleTableElements += (int)Math.Truncate(currentPageHeight / samplesHeight);
					currentPageHeight = pageHeight;
				}
				sampleTableElements -= theGauge.EventsInRange;
				// Negative when the events outnumber the row budget. It is clamped to zero, which
				// sets the skip to the full sample count so only the first sample prints: (n - 1)
				// / (n + 1) + 1 = 1.
				if (sampleTableElements < 0)
					sampleTableElements = 0;

				// Change skip to reflect this
				if (sampleTableElements != 0)
					theGauge.SamplesToSkip = (theGauge.SamplesInRange - 1) / sampleTableElements;
				else
					theGauge.SamplesToSkip = theGauge.SamplesInRange;
			}

		}

		#endregion public functions



		#region private functions

		/// <summary>
		/// Predicts ElementsToGenerate by mirroring each place that raises ElementsGenerated, so
		/// progress can be shown as a fraction. The fixed base counts cover the cover sheet rows
		/// that are always produced, and each non-empty customer address line adds one.
		/// </summary>
		private void CalculateElements()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::CalculateElements() Enter");
			// First add some elements that should be generated on every report
			int NumElements = 0;
			if (isQuickReport)
				NumElements += 11;
			else
				NumElements += 18;
			if (theReport.CustomerAddress1 != "")
				NumElements++;
			if (theReport.CustomerAddress2 != "")
				NumElements++;
			if (theReport.CustomerAddress3 != "")
				NumElements++;
			if (theReport.CustomerAddress4 != "")
				NumElements++;
			// Covers the gauge rows and data file rows on the cover sheet: one per recording in
			// each list, plus the blank row before the data files. A full report also adds the
			// blank row before the gauges.
			if (theReport.Recordings.Count > 0)
			{
				if (!isQuickReport)
					NumElements++;
				if (theReport.Recordings.Count == 1)
					NumElements++;
				else
				{
					NumElements++;
					for (int i = 1; i < theReport.Recordings.Count; i++)
						NumElements++;
				}
				NumElements++;
				if (theReport.Recordings.Count == 1)
					NumElements++;
				else
				{
					NumElements++;
					for (int i = 1; i < theReport.Recordings.Count; i++)
						NumElements++;
				}
			}

			// Per recording
			for (int i = 0; i < theReport.Recordings.Count; i++)
			{
				// 3+ list of recordings
				if (theReport.Recordings[i].EventsInRange != 0)       // Events
					NumElements += 3 + theReport.Recordings[i].EventsInRange;

				// Sample data
				if (theReport.Recordings[i].SamplesInRange != 0)
				{
					// Matches AddSamplePages: title, date range, blank row, two heading rows and
					// the section, plus one per interleaved event. The skip notice and the thinned
					// row count apply only when samples are skipped.
					NumElements += 6 + theReport.Recordings[i].EventsInRange;
					if (theReport.Recordings[i].SamplesToSkip != 0)
					{
						NumElements++;
						NumElements += (theReport.Recordings[i].SamplesInRange - 1) / (theReport.Recordings[i].SamplesToSkip + 1) + 1;
					}
					else
						NumElements += theReport.Recordings[i].SamplesInRange;
				}

				// Images
				if (theReport.Recordings[i].GraphFiles.Count != 0)
				{
					// Each graph counts twice: once for its placeholder and once when
					// AddActualImages fills it.
					NumElements += 2 * theReport.Recordings[i].GraphFiles.Count;
				}
			}

			// One element for the service logo that AddImages adds when the configured logo is
			// valid.
			if(Cfg.Report.ServiceCompanyInfo.LogoValid == true)
			{
				NumElements += 1;
			}


			// Gradient graphs
			if (theReport.GradientGraphFiles.Count > 0)
			{
				NumElements += 2 * theReport.GradientGraphFiles.Count;
			}

			// Gradient reports
			if (!isQuickReport && theReport.RecordingsHaveDepthEvents)
			{
				// Calculate the gradients so we have a count of gradient depths
				FinalReportRecording temp = theReport.Recordings[0];
				// Gradient entries are fetched the same way AddGradientReports fetches them: from
				// the first recording or, if it has none, the second, over the report window
				// measured from the recording start.
				TimeSpan theReportStartTime = temp.ReportStartTime - temp.Recording.RecordingStartTime;
				TimeSpan theReportEndTime = temp.ReportEndTime - temp.Recording.RecordingStartTime;
				List<GradientData> gradData = temp.Recording.GetGradientData(theReportStartTime, theReportEndTime);
				// If the first recording has no gradient data, try the second one
				if (gradData == null || gradData.Count == 0)
				{
					if (theReport.Recordings.Count >= 2)
					{
						temp = theReport.Recordings[1];
						theReportStartTime = temp.ReportStartTime - temp.Recording.RecordingStartTime;
						theReportEndTime = temp.ReportEndTime - temp.Recording.RecordingStartTime;
						gradData = temp.Recording.GetGradientData(theReportStartTime, theReportEndTime);
					}
				}


				// First add 2 pages for the empty gradient pages
				NumElements += 2;

				// Now add the gradient calculations, one per depth
				NumElements += gradData.Count;
			}

			// Calculate number of difference pages
			if (theReport.Recordings.Count >= 2 && theReport.DiffGraphFiles.Count > 0)
			{
				NumElements += 2 * theReport.DiffGraphFiles.Count;
			}

			AppInfo.Log.LogInfo("Calculated final report has " + NumElements.ToString() + " elements.");
			ElementsToGenerate = NumElements;
			AppInfo.Log.LogTrace("FinalReportGenerator::CalculateElements() Exit");
		}

		/// <summary>
		/// Builds the first page from three tables. The header holds the service company logo,
		/// right-aligned contact lines, the report title and two-cell customer, well and gauge
		/// rows. A centred block holds the summary, and a footer floats at the page's bottom right.
		/// It also sets ScLogoMaxWidth, scLogoCell and qLogoCell for AddImages to fill later.
		/// </summary>
		private void CreateCoverSheet(FinalReport theReport)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::CreateCoverSheet() Enter");
			Section mainSection = new Section();
			// Usable width inside the page padding on both sides.
			double ContentWidth = document.ColumnWidth - 2.0 * pagePadding;

			// update page column width based on servce logo
			ScLogoMaxWidth = TITLE_PAGE_1ST_COLUMN_WIDTH_MULTIPLIER * ContentWidth;

			// First create header section
			Table headerTable = new Table();

			headerTable.CellSpacing = 0;
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns.Add(new TableColumn());
			// The columns are padding, logo, text and padding; the logo and text columns split the
			// content width one third to two thirds.
			headerTable.Columns[0].Width = new GridLength(pagePadding);
			headerTable.Columns[1].Width = new GridLength(ScLogoMaxWidth);
			headerTable.Columns[2].Width = new GridLength(ContentWidth - ScLogoMaxWidth);
			headerTable.Columns[3].Width = new GridLength(pagePadding);
			headerTable.RowGroups.Add(new TableRowGroup());

			// first add service company info
			TableRow headerRow = new TableRow();
			// The first header row starts with an empty padding cell so that the logo cell lands
			// in the logo column.
			TableCell headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);

			AppInfo.Log.LogTrace("FinalReportGenerator::CreateCoverSheet() Adding service company info");
			if (Cfg.Report.ServiceCompanyInfo.LogoValid == true)
			{
				headerCell = new TableCell();
				scLogoCell = headerCell;
			}
			else
			{
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("\n\n\n\n\n\n")));
			}
			// The logo cell spans six rows, one per contact field, whether it holds the logo or
			// blank lines.
			headerCell.RowSpan = 6;
			headerRow.Cells.Add(headerCell);

			// Add TopRight Address
			int EmptyCount = 0;

			if (Cfg.Report.ServiceCompanyInfo.Name == "") EmptyCount++;
			if (Cfg.Report.ServiceCompanyInfo.Address1 == "") EmptyCount++;
			if (Cfg.Report.ServiceCompanyInfo.Address2 == "") EmptyCount++;
			if (Cfg.Report.ServiceCompanyInfo.Address3 == "") EmptyCount++;
			if (Cfg.Report.ServiceCompanyInfo.Address4 == "") EmptyCount++;
			if (Cfg.Report.ServiceCompanyInfo.Phone == "") EmptyCount++;

			// first
			if (EmptyCount != 0)
			{
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);



				for (int i = 1; i < EmptyCount; i++)
				{
					headerRow = new TableRow();
					headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
					// Later rows hold only the padding and text cells, because the spanning logo
					// cell already occupies its column.
					headerRow.Cells.Add(headerCell);
					headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
					headerRow.Cells.Add(headerCell);
					headerTable.RowGroups[0].Rows.Add(headerRow);
				}

				if (Cfg.Report.ServiceCompanyInfo.Name != "")
				{
					headerRow = new TableRow();
					headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
					headerRow.Cells.Add(headerCell);
					headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Name)));
					headerCell.TextAlignment = TextAlignment.Right;
					headerRow.Cells.Add(headerCell);
					headerTable.RowGroups[0].Rows.Add(headerRow);
				}
			}
			else if (Cfg.Report.ServiceCompanyInfo.Name != "")
			{
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Name)));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);
			}

			// Add TopRight Address 
			if (Cfg.Report.ServiceCompanyInfo.Address1 != "")
			{
				headerRow = new TableRow();
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				headerRow.Cells.Add(headerCell);
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Address1)));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);
			}
			if (Cfg.Report.ServiceCompanyInfo.Address2 != "")
			{
				headerRow = new TableRow();
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				headerRow.Cells.Add(headerCell);
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Address2)));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);
			}
			if (Cfg.Report.ServiceCompanyInfo.Address3 != "")
			{
				headerRow = new TableRow();
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				headerRow.Cells.Add(headerCell);
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Address3)));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);
			}
			if (Cfg.Report.ServiceCompanyInfo.Address4 != "")
			{
				headerRow = new TableRow();
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				headerRow.Cells.Add(headerCell);
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Address4)));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);
			}
			if (Cfg.Report.ServiceCompanyInfo.Phone != "")
			{
				headerRow = new TableRow();
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				headerRow.Cells.Add(headerCell);
				headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Cfg.Report.ServiceCompanyInfo.Phone)));
				headerCell.TextAlignment = TextAlignment.Right;
				headerRow.Cells.Add(headerCell);
				headerTable.RowGroups[0].Rows.Add(headerRow);
			}

			// add an extra row to ensure that we have a left and right
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;




			// add the report title to a new row
			headerRow = new TableRow();
			// The title starts a new row spanning the first three columns, right aligned so it
			// ends at the text column's right edge.
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Title_Pressure_Survey_Report)));
			headerCell.TextAlignment = TextAlignment.Right;
			headerCell.FontWeight = FontWeights.Bold;
			headerCell.ColumnSpan = 3;
			headerCell.FontSize = 18;
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;

			// add separator row
			headerRow = new TableRow();
			// A one-point-font row whose only visible part is its light blue border, two units on
			// top and one below, across all four columns.
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerCell.BorderBrush = Brushes.LightBlue;
			headerCell.ColumnSpan = 4;
			headerCell.FontSize = 1;
			headerCell.BorderThickness = new Thickness(0.0, 2.0, 0.0, 1.0);
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerCell.ColumnSpan = 4;
			// Half-size empty row used as vertical spacing; the cell's FontSize is read before it
			// is set, so it halves the inherited size.
			headerCell.FontSize = 0.5 * headerCell.FontSize;
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;

			// add customer info
			AddCoverTwoCellRow(Resx.Main.FinalReport_Customer, theReport.Customer, headerTable);

			if (theReport.CustomerAddress1 != "")
			{
				AddCoverTwoCellRow("", theReport.CustomerAddress1, headerTable);
			}

			if (theReport.CustomerAddress2 != "")
			{
				AddCoverTwoCellRow("", theReport.CustomerAddress2, headerTable);
			}
			if (theReport.CustomerAddress3 != "")
			{
				AddCoverTwoCellRow("", theReport.CustomerAddress3, headerTable);
			}
			if (theReport.CustomerAddress4 != "")
			{
				AddCoverTwoCellRow("", theReport.CustomerAddress4, headerTable);
			}
			// A label and value that are both empty make a blank spacer row between groups.
			AddCoverTwoCellRow("", "", headerTable);
			// Field, location, well and test date appear only in full reports.
			if (!isQuickReport)
			{
				AddCoverTwoCellRow(Resx.Main.FinalReport_Field, theReport.Field, headerTable);
				AddCoverTwoCellRow("", "", headerTable);
				AddCoverTwoCellRow(Resx.Main.FinalReport_Location, theReport.FieldLocation, headerTable);
				AddCoverTwoCellRow("", "", headerTable);
				AddCoverTwoCellRow(Resx.Main.FinalReport_Well, theReport.Well, headerTable);
				AddCoverTwoCellRow("", "", headerTable);
				AddCoverTwoCellRow(Resx.Main.FinalReport_Date_Of_Test, theReport.DateOfTest.ToString(AppCfg.Report.Formats.DateFormat), headerTable);
			}
			if (theReport.Recordings.Count > 0)
			{

				if (!isQuickReport)
				{
					AddCoverTwoCellRow("", "", headerTable);
					// With several recordings the gauge label switches to the plural heading, and
					// only the first row carries it. Full reports add the localized location name
					// in parentheses, looked up by the location key in the resource manager. Quick
					// reports show only the first gauge's serial number.
					if (theReport.Recordings.Count == 1)
						AddCoverTwoCellRow(Resx.Main.FinalReport_Pressure_Gauge, theReport.Recordings[0].Recording.SerialNumber + " (" + Resx.Main.ResourceManager.GetString(theReport.Recordings[0].Location) + ")", headerTable);
					else
					{
						AddCoverTwoCellRow(Resx.Main.FinalReport_Pressure_Gauges, theReport.Recordings[0].Recording.SerialNumber + " (" + Resx.Main.ResourceManager.GetString(theReport.Recordings[0].Location) + ")", headerTable);
						for (int i = 1; i < theReport.Recordings.Count; i++)
							AddCoverTwoCellRow("", theReport.Recordings[i].Recording.SerialNumber + " (" + Resx.Main.ResourceManager.GetString(theReport.Recordings[i].Location) + ")", headerTable);
					}
				}
				else
					AddCoverTwoCellRow(Resx.Main.FinalReport_Pressure_Gauge, theReport.Recordings[0].Recording.SerialNumber, headerTable);
				AddCoverTwoCellRow("", "", headerTable);
				// Data file rows show only the file name part of each recording's source path,
				// with the plural label when there are several.
				if (theReport.Recordings.Count == 1)
					AddCoverTwoCellRow(Resx.Main.FinalReport_Pressure_Data_File, Path.GetFileName(theReport.Recordings[0].Recording.SourceDataFilePath), headerTable);
				else
				{
					AddCoverTwoCellRow(Resx.Main.FinalReport_Pressure_Data_Files, Path.GetFileName(theReport.Recordings[0].Recording.SourceDataFilePath), headerTable);
					for (int i = 1; i < theReport.Recordings.Count; i++)
						AddCoverTwoCellRow("", Path.GetFileName(theReport.Recordings[i].Recording.SourceDataFilePath), headerTable);
				}
			}

			// add another separator row
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerCell.ColumnSpan = 4;
			headerCell.FontSize = 0.5 * headerCell.FontSize;
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);

			// add separator row
			headerRow = new TableRow();
			headerRow.FontSize = 1;
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerCell.ColumnSpan = 4;
			headerCell.BorderBrush = Brushes.LightBlue;
			headerCell.BorderThickness = new Thickness(0.0, 1.0, 0.0, 2.0);
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;

			// add the header to the document
			mainSection.Blocks.Add(headerTable);

			// add another table for additional info
			headerTable = new Table();
			headerTable.CellSpacing = 0;
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns[0].Width = new GridLength(pagePadding);
			headerTable.Columns[1].Width = new GridLength(document.ColumnWidth - 2 * pagePadding);
			headerTable.Columns[2].Width = new GridLength(pagePadding);
			headerTable.RowGroups.Add(new TableRowGroup());
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);

			// add the cover sheet title
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);
			// Centred bold description heading above the justified summary text.
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_CoverSheet_Description)));
			headerCell.TextAlignment = TextAlignment.Center;
			headerCell.FontWeight = FontWeights.Bold;
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;

			// add separator row
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerCell.TextAlignment = TextAlignment.Center;
			headerCell.FontSize = 0.5 * headerCell.FontSize;
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;

			// add the summary information
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(theReport.Summary)));
			headerCell.TextAlignment = TextAlignment.Justify;
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			ElementsGenerated += 1;

			mainSection.Blocks.Add(headerTable);

			// add the Lorvarix info in the footer
			headerTable = new Table();
			headerTable.CellSpacing = 0;
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns.Add(new TableColumn());
			headerTable.Columns[0].Width = new GridLength((document.ColumnWidth - pagePadding));
			headerTable.Columns[1].Width = new GridLength(pagePadding);
			headerTable.RowGroups.Add(new TableRowGroup());
			headerTable.TextAlignment = TextAlignment.Right;
			headerTable.FontSize = 12;


			// Add footer row to table
			headerRow = new TableRow();
			// qLogoCell is left empty here and receives the logo image in AddImages.
			qLogoCell = new TableCell();
			headerRow.Cells.Add(qLogoCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Lorvarix, Inc.")));
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("100 Example Way")));
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Example City, EX 00000")));
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);

			// padding row
			headerRow = new TableRow();
			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);

			headerCell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			headerRow.Cells.Add(headerCell);
			headerTable.RowGroups[0].Rows.Add(headerRow);

			// The footer table is wrapped in a Figure anchored to the page's bottom right, pulled
			// in by one padding on the right and two at the bottom. This keeps it at the foot of
			// the page however much header text comes before it.
			Figure bottomright = new Figure();			
			bottomright.Padding = new Thickness(0.0);
			bottomright.Margin = new Thickness(0);
			bottomright.HorizontalAnchor = FigureHorizontalAnchor.PageRight;
			bottomright.HorizontalOffset = -1 * pagePadding;
			bottomright.VerticalAnchor = FigureVerticalAnchor.PageBottom;
			bottomright.VerticalOffset = -2 * pagePadding;
			bottomright.Blocks.Add(headerTable);
			mainSection.Blocks.Add(new Paragraph(bottomright));
			ElementsGenerated += 1;
			// Add the section to the document
			document.Blocks.Add(mainSection);
			AppInfo.Log.LogTrace("FinalReportGenerator::CreateCoverSheet() Exit");
		}

		/// <summary>
		/// Adds a four-cell row to a four-column table: empty padding, bold label, plain value and
		/// empty padding. Two empty strings give a blank spacer row. Each call counts one element.
		/// </summary>
		private void AddCoverTwoCellRow(string s1, string s2, Table table)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddCoverTwoCellRow() Enter - s1=\"" + s1 + "\" s2=\"" + s2 + "\"");
			TableRow row = new TableRow();
			TableCell cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			row.Cells.Add(cell);
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(s1)));
			cell.FontWeight = FontWeights.Bold;
			row.Cells.Add(cell);
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(s2)));
			row.Cells.Add(cell);
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);
			ElementsGenerated += 1;
			AppInfo.Log.LogTrace("FinalReportGenerator::AddCoverTwoCellRow() Exit");
		}

		/// <summary>
		/// Adds a page-break section holding one recording's event table: a 28-point title with the
		/// serial number, a blank row, heading and unit rows, then one row per event from
		/// FirstEventInRange through LastEventInRange inclusive. Adds nothing when there are no
		/// events in range.
		/// </summary>
		private void CreateSequenceOfEvents(FinalReportRecording theGauge)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::CreateSequenceOfEvents() Enter");
			if (theGauge.EventsInRange != 0)
			{
				// add general debug information
				AppInfo.Log.LogTrace("FinalReportGenerator::CreateSequenceOfEvents() Adding " + theGauge.EventsInRange.ToString() + " events");

				// Data collection to query
				Section eventSection = new Section();
				Table eventTable = new Table();
				TableRow eventRow;
				TableCell eventCell;
				TableColumn col;
				ReportTemperatureExtension TempConverter = new ReportTemperatureExtension();
				ReportPressureExtension PressureConverter = new ReportPressureExtension();
				ReportDepthExtension DepthConverter = new ReportDepthExtension();
				System.Globalization.CultureInfo theCulture = System.Globalization.CultureInfo.CurrentCulture;
				string value = "";

				// Create the table
				eventTable.CellSpacing = 0;
				col = new TableColumn();
				col.Width = new GridLength(EVENT_DATETIME_WIDTH);
				eventTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(EVENT_DEPTH_WIDTH);
				eventTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(EVENT_PRESSURE_WIDTH);
				eventTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(EVENT_TEMP_WIDTH);
				eventTable.Columns.Add(col);
				col = new TableColumn();
				// The last column takes the rest of the column width; for a 720-unit column that
				// is 720 - 480 = 240.
				col.Width = new GridLength(document.ColumnWidth - EVENT_DATETIME_WIDTH - EVENT_DEPTH_WIDTH - EVENT_PRESSURE_WIDTH - EVENT_TEMP_WIDTH);
				eventTable.Columns.Add(col);
				eventTable.RowGroups.Add(new TableRowGroup());

				// Add a title row
				eventRow = new TableRow();
				eventRow.FontSize = 28;
				eventRow.FontWeight = FontWeights.Bold;
				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(theGauge.Recording.SerialNumber + " " + Resx.Main.FinalReport_Events)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventCell.ColumnSpan = 6;
				eventRow.Cells.Add(eventCell);
				eventTable.RowGroups[0].Rows.Add(eventRow);
				ElementsGenerated += 1;

				// Add an blank row
				eventRow = new TableRow();
				eventCell = new TableCell();
				eventRow.Cells.Add(eventCell);
				eventTable.RowGroups[0].Rows.Add(eventRow);

				// Add a headers row
				eventRow = new TableRow();
				eventRow.FontWeight = FontWeights.Bold;
				// The heading row leaves the date column blank; its label appears in the unit row
				// below.
				eventCell = new TableCell();
				eventRow.Cells.Add(eventCell);
				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Depth)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);
				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Pressure)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);

				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Temperature)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);
				eventCell = new TableCell();
				eventRow.Cells.Add(eventCell);
				eventTable.RowGroups[0].Rows.Add(eventRow);

				// Add a fields row
				eventRow = new TableRow();
				eventRow.FontWeight = FontWeights.Bold;
				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Date_Time)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);

				// Unit labels come from the report configuration, so the headings follow the
				// configured units.
				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Depth.UnitsStr)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);

				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Pressure.UnitsStr)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);

				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Temperature.UnitsStr)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);
				eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Event)));
				eventCell.TextAlignment = TextAlignment.Center;
				eventRow.Cells.Add(eventCell);
				eventTable.RowGroups[0].Rows.Add(eventRow);
				ElementsGenerated += 1;

				int theEvent;
				// add event information (do not skip)
				for (theEvent = theGauge.FirstEventInRange; theEvent <= theGauge.LastEventInRange; theEvent++)
				{
					// After abort the loop keeps running but adds no more rows.
					if (!abort)
					{
						// Time source for calculating elapsed secs
						MemoryToolEvent ee = theGauge.Recording.Events[theEvent];

						// Display an event
						eventRow = new TableRow();
						value = "";
						// A failing format string leaves the time cell empty instead of ending the
						// report.
						try
						{
							value = ee.Time.ToString(AppCfg.Report.Formats.DateTimeFormat);
						}
						catch
						{
						}
						eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(value)));
						eventCell.TextAlignment = TextAlignment.Center;
						eventRow.Cells.Add(eventCell);

						// Depth
						eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)DepthConverter.Convert(ee.Depth, null, null, theCulture))));
						eventCell.TextAlignment = TextAlignment.Center;
						eventRow.Cells.Add(eventCell);

						// Pressure
						eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)PressureConverter.Convert(ee.Pressure, null, null, theCulture))));
						eventCell.TextAlignment = TextAlignment.Center;
						eventRow.Cells.Add(eventCell);
						// temp
						eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)TempConverter.Convert(ee.Temperature, null, null, theCulture))));
						eventCell.TextAlignment = TextAlignment.Center;
						eventRow.Cells.Add(eventCell);
						// description
						eventCell = new TableCell(new Paragraph(new System.Windows.Documents.Run(ee.Description)));
						eventCell.TextAlignment = TextAlignment.Left;
						eventRow.Cells.Add(eventCell);
						eventTable.RowGroups[0].Rows.Add(eventRow);
						ElementsGenerated += 1;
					}
				}

				// Force the event table to its own page.
				eventSection.BreakPageBefore = true;
				eventSection.Blocks.Add(eventTable);
				document.Blocks.Add(eventSection);
				ElementsGenerated += 1;
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::CreateSequenceOfEvents() Exit");
		}

		/// <summary>
		/// Adds a page-break section with a recording's sample table, interleaving event lines in
		/// time order. Samples are collected by position between FirstSampleInRange and
		/// LastSampleInRange, and every (SamplesToSkip + 1)-th sample is printed, starting with the
		/// first. Each event prints just before the first sample at or after its time stamp,
		/// whether or not that sample is printed.
		/// </summary>
		private void AddSamplePages(FinalReportRecording theGauge)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddSamplePages() Enter");
			if (theGauge.Recording != null && theGauge.SamplesInRange != 0)
			{
				// add general debug information
				AppInfo.Log.LogTrace("FinalReportGenerator::AddSamplePages() Adding " + theGauge.SamplesInRange.ToString() + " samples");

				Recording myGauge = theGauge.Recording;
				Section theSection = new Section();
				Table theTable = new Table();
				TableRow row;
				TableCell cell;
				TableColumn col;
				ReportTemperatureExtension TempConverter = new ReportTemperatureExtension();
				ReportPressureExtension PressureConverter = new ReportPressureExtension();
				ReportTimeStampExtension TimeConverter = new ReportTimeStampExtension();
				System.Globalization.CultureInfo theCulture = System.Globalization.CultureInfo.CurrentCulture;
				string value = "";
				List<MemoryToolEvent> Events = new List<MemoryToolEvent>();
				int nextEvent = 0;
				TimeSpan theTime = TimeSpan.Zero;

				// Make a list of all the events in samples we are looking at
				if (theGauge.EventsInRange != 0)
				{
					// Events in range are copied in order so they can be used one at a time;
					// theTime holds the stamp of the next event still to print.
					for (int i = theGauge.FirstEventInRange; i <= theGauge.LastEventInRange; i++)
					{
						MemoryToolEvent ee = theGauge.Recording.Events[i];
						Events.Add(ee);
					}

					// Get the first time
					theTime = Events[0].TimeStamp;
				}

				// First get all the samples in a list
				List<DataSample> Samples = new List<DataSample>();
				int j = 0;
				// Walks the whole sequence, keeping items whose position falls in the inclusive
				// range.
				foreach (DataSample ss in theGauge.Recording.SampleSequence)
				{
					if (j >= theGauge.FirstSampleInRange && j <= theGauge.LastSampleInRange)
					{
						Samples.Add(ss);
					}
					j++;
				}

				// Add the table to the document
				theTable.CellSpacing = 0;
				col = new TableColumn();
				// The columns split the width 1/3, 1/3, 1/6 and 1/6, which sums to the full column
				// width.
				col.Width = new GridLength(document.ColumnWidth / 3);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 3);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 6);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 6);
				theTable.Columns.Add(col);
				theTable.RowGroups.Add(new TableRowGroup());

				// Add a title
				row = new TableRow();
				row.FontSize = 28;
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(myGauge.SerialNumber + Resx.Main.FinalReport_Data)));
				cell.TextAlignment = TextAlignment.Center;
				cell.ColumnSpan = 4;
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// Add the date range
				row = new TableRow();
				// The date range row uses the configured date-time format for both ends of the
				// report window.
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(theGauge.ReportStartTime.ToString(AppCfg.Report.Formats.DateTimeFormat) + " - " + theGauge.ReportEndTime.ToString(AppCfg.Report.Formats.DateTimeFormat))));
				cell.TextAlignment = TextAlignment.Center;
				cell.ColumnSpan = 4;
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// Add a skipped message
				if (theGauge.SamplesToSkip != 0)
				{
					// The skip notice row exists only when samples are skipped, matching the
					// header estimate in EstimateSampleHeaderSize.
					row = new TableRow();
					cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(String.Format(Resx.Main.FinalReport_Skipping_Samples, theGauge.SamplesToSkip.ToString()))));
					cell.TextAlignment = TextAlignment.Center;
					cell.ColumnSpan = 4;
					row.Cells.Add(cell);
					theTable.RowGroups[0].Rows.Add(row);
					ElementsGenerated += 1;
				}

				// Add a blank row
				row = new TableRow();
				cell = new TableCell();
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// Add a first title row
				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Elapsed_Time)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Pressure)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Temperature)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// Add a second title row
				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Date_Time)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				// The elapsed time column's unit label comes from the configured time stamp units.
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Formats.TimeStampUnits)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Pressure.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Temperature.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// get value to skip to
				int toSkip = theGauge.SamplesToSkip + 1;
				// skip starts equal to toSkip so the first sample prints. Trace with SamplesToSkip
				// 2: toSkip is 3; sample 0 prints and skip goes to 0 then 1; samples 1 and 2 raise
				// it to 2 and 3; sample 3 prints. The rows printed number (n - 1) / 3 + 1.
				int skip = toSkip;
				foreach (DataSample s in Samples)
				{
					if (!abort)
					{
						// First print an event if it needs to be printed
						if (nextEvent < Events.Count && s.Timestamp >= theTime)
						{
							// Event line text is the indicator, then the depth with units when
							// present, then the description, in bold across all four columns.
							value = Resx.Main.FinalReport_Event_Indicator;
							value += " ";
							// When the depth is NaN, only the indicator and description are shown;
							// otherwise the depth is formatted with no decimals.
							if (!Double.IsNaN(Events[nextEvent].Depth))
							{
								value += Cfg.Report.Depth.ToString(Events[nextEvent].Depth, "#0") + " " + Cfg.Report.Depth.UnitsStr + " - ";

							}
							value += Events[nextEvent].Description;

							nextEvent++;
							row = new TableRow();
							row.FontWeight = FontWeights.Bold;
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(value)));
							cell.TextAlignment = TextAlignment.Center;
							cell.ColumnSpan = 4;
							row.Cells.Add(cell);
							theTable.RowGroups[0].Rows.Add(row);
							if (nextEvent < Events.Count)
								theTime = Events[nextEvent].TimeStamp;
							ElementsGenerated += 1;
						}

						// Now print out the sample
						if (skip == toSkip)
						{
							row = new TableRow();

							// First print the time and timestamp
							value = "";
							try
							{
								// Absolute time is the recording start plus the sample's offset; a
								// format failure leaves the cell empty.
								value = myGauge.RecordingStartTime.Add(s.Timestamp).ToString(AppCfg.Report.Formats.DateTimeFormat);
							}
							catch
							{
							}
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(value)));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);
							// The elapsed time cell renders the sample offset through the time
							// stamp converter.
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)TimeConverter.Convert(s.Timestamp, null, null, theCulture))));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);

							// Then add in the pressure
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)PressureConverter.Convert(s.Pressure, null, null, theCulture))));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);

							// And lastly the temperature
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)TempConverter.Convert(s.Temperature, null, null, theCulture))));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);

							// add the row to the table
							theTable.RowGroups[0].Rows.Add(row);
							ElementsGenerated += 1;

							skip = 0;
						}

						skip++;
					}
				}
				// The page break puts each recording's sample table on a new page, which the page
				// estimates assume.
				theSection.BreakPageBefore = true;
				theSection.Blocks.Add(theTable);
				document.Blocks.Add(theSection);
				ElementsGenerated += 1;
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::AddSamplePages() Exit");
		}

		/// <summary>
		/// Adds placeholder pages for one recording's graphs into that recording's cell list;
		/// imageCells[recordingNum] must already exist.
		/// </summary>
		private void AddImagePlaceHolders(FinalReportRecording theRecordingInfo, int recordingNum)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddImagePlaceHolders() Enter");
			if (theRecordingInfo.GraphFiles.Count != 0)
			{
				// add general debug information
				AppInfo.Log.LogTrace("FinalReportGenerator::AddImagePlaceHolders() Adding " + theRecordingInfo.GraphFiles.Count.ToString() + " image placeholders");
				AddImageHolders(theRecordingInfo.GraphFiles, imageCells[recordingNum]);
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::AddImagePlaceHolders() Exit");
		}

		/// <summary>
		/// Gradient section of a full report: placeholder pages for the gradient graphs, then, when
		/// there are depth events, a page-break table of gradient entries. Entries come from the
		/// first recording or, if that yields none, the second, over the report window expressed as
		/// offsets from the recording start.
		/// </summary>
		private void AddGradientReports()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddGradientReports() Enter");
			AppInfo.Log.LogTrace("FinalReportGenerator::AddGradientReports() GradientGraphs: " + theReport.GradientGraphFiles.Count.ToString());

			// First add in the chart with images if they exist
			if (theReport.GradientGraphFiles.Count > 0)
			{
				AddImageHolders(theReport.GradientGraphFiles, gradImageCells);
			}

			// Calculate the gradients for the data
			if (theReport.RecordingsHaveDepthEvents)
			{
				// Calculate the gradients so we have a count of gradient depths
				FinalReportRecording temp = theReport.Recordings[0];
				TimeSpan theReportStartTime = temp.ReportStartTime - temp.Recording.RecordingStartTime;
				TimeSpan theReportEndTime = temp.ReportEndTime - temp.Recording.RecordingStartTime;
				List<GradientData> gradData = temp.Recording.GetGradientData(theReportStartTime, theReportEndTime);
				// If the first recording has no gradient data, try the second one
				if (gradData == null || gradData.Count==0)
				{
					if (theReport.Recordings.Count >= 2)
					{
						temp = theReport.Recordings[1];
						theReportStartTime = temp.ReportStartTime - temp.Recording.RecordingStartTime;
						theReportEndTime = temp.ReportEndTime - temp.Recording.RecordingStartTime;
						gradData = temp.Recording.GetGradientData(theReportStartTime, theReportEndTime);
					}
				}

				// Calculate the data and display it
				// add general debug information
				AppInfo.Log.LogTrace("FinalReportGenerator::AddGradientReports() Adding " + gradData.Count.ToString() + " gradient points");

				// Data collection to query
				Section theSection = new Section();
				Table theTable = new Table();
				TableRow row;
				TableCell cell;
				TableColumn col;
				ReportTemperatureExtension TempConverter = new ReportTemperatureExtension();
				ReportTemperatureGradientExtension GradTConverter = new ReportTemperatureGradientExtension();
				ReportPressureExtension PressureConverter = new ReportPressureExtension();
				ReportPressureGradientExtension GradPConverter = new ReportPressureGradientExtension();
				ReportDepthExtension DepthConverter = new ReportDepthExtension();
				System.Globalization.CultureInfo theCulture = System.Globalization.CultureInfo.CurrentCulture;

				// Create the table
				theTable.CellSpacing = 0;
				col = new TableColumn();
				// Five equal columns: depth, pressure, pressure gradient, temperature and
				// temperature gradient.
				col.Width = new GridLength(document.ColumnWidth / 5);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 5);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 5);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 5);
				theTable.Columns.Add(col);
				col = new TableColumn();
				col.Width = new GridLength(document.ColumnWidth / 5);
				theTable.Columns.Add(col);
				theTable.RowGroups.Add(new TableRowGroup());

				// Add a title row
				row = new TableRow();
				row.FontSize = 28;
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_GradientData)));
				cell.TextAlignment = TextAlignment.Center;
				cell.ColumnSpan = 6;
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// Add an blank row
				row = new TableRow();
				cell = new TableCell();
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);

				// Add a headers row
				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Depth)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Pressure)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_PressureGradient)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_Temperature)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(Resx.Main.FinalReport_TemperatureGradient)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell();
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);

				// Add a fields row
				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Depth.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Pressure.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.PressureGradient.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.Temperature.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(AppCfg.Report.TemperatureGradient.UnitsStr)));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				theTable.RowGroups[0].Rows.Add(row);
				ElementsGenerated += 1;

				// Figure out when it is time to print out a sequence line
				int i = 0;
				int theSequence = 1;
				// Each entry prints its upper point, then a row with the gradient values in the
				// gradient columns, between that point and the next. At the last entry, or when
				// the next entry has another sequence, the lower point closes the run, and a
				// sequence change also adds a half-height ruled row and a blank half row. For
				// sequences 1, 1, 2, entries 0 and 2 print two rows each plus a lower point on
				// entry 2, and entry 1 prints two rows, its lower point and the divider.
				while (i < gradData.Count)
				{
					if (!abort)
					{
						GradientData theData = gradData[i];
						// Add the lines
						row = new TableRow();
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)DepthConverter.Convert(theData.Depth1, null, null, theCulture))));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)PressureConverter.Convert(theData.Pressure1, null, null, theCulture))));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)TempConverter.Convert(theData.Temperature1, null, null, theCulture))));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						theTable.RowGroups[0].Rows.Add(row);

						row = new TableRow();
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)GradPConverter.Convert(theData.PressureGradient, null, null, theCulture))));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)GradTConverter.Convert(theData.TemperatureGradient, null, null, theCulture))));
						cell.TextAlignment = TextAlignment.Center;
						row.Cells.Add(cell);
						theTable.RowGroups[0].Rows.Add(row);

						bool printSequence = false;
						bool displaySequenceLine = false;
						// theSequence starts at 1 and becomes the next entry's sequence each time
						// a boundary is found.
						if (i == gradData.Count - 1)
							printSequence = true;
						else if (theSequence != gradData[i + 1].Sequence)
						{
							printSequence = true;
							displaySequenceLine = true;
							theSequence = gradData[i + 1].Sequence;
						}
						if (printSequence)
						{
							row = new TableRow();
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)DepthConverter.Convert(theData.Depth2, null, null, theCulture))));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)PressureConverter.Convert(theData.Pressure2, null, null, theCulture))));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);
							cell = new TableCell(new Paragraph(new System.Windows.Documents.Run((string)TempConverter.Convert(theData.Temperature2, null, null, theCulture))));
							cell.TextAlignment = TextAlignment.Center;
							row.Cells.Add(cell);
							theTable.RowGroups[0].Rows.Add(row);

							// Print an extra blank line if displaying sequence line
							if (displaySequenceLine)
							{
								row = new TableRow();
								// Halves the inherited row font so the divider rows take little
								// height; the black bottom border draws the rule between
								// sequences.
								row.FontSize = 0.5 * row.FontSize;
								for (int j = 0; j < 5; j++)
								{
									cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
									cell.BorderThickness = new Thickness(0.0, 0.0, 0.0, 2.0);
									cell.BorderBrush = Brushes.Black;
									row.Cells.Add(cell);
								}
								theTable.RowGroups[0].Rows.Add(row);

								row = new TableRow();
								row.FontSize = 0.5 * row.FontSize;
								for (int jj = 0; jj < 5; jj++)
								{
									cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(" ")));
									row.Cells.Add(cell);
								}
								theTable.RowGroups[0].Rows.Add(row);
							}
						}


						i++;
						ElementsGenerated += 1;
					}
				}

				// Force the event table to its own page.
				theSection.BreakPageBefore = true;
				theSection.Blocks.Add(theTable);
				document.Blocks.Add(theSection);
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::AddGradientReports() Exit");
		}

		/// <summary>
		/// Adds placeholder pages for the difference graphs when at least two recordings exist;
		/// AddImages fills them later in diffImageCells order.
		/// </summary>
		private void AddDiffReports()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddDiffReports() Enter");
			AppInfo.Log.LogTrace("FinalReportGenerator::AddDiffReports() Recordings: " + theReport.Recordings.Count.ToString() + " DiffGraphs: " + theReport.DiffGraphFiles.Count.ToString());

			if (theReport.Recordings.Count >= 2 && theReport.DiffGraphFiles.Count > 0)
			{
				AddImageHolders(theReport.DiffGraphFiles, diffImageCells);
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::AddDiffReports() Exit");
		}

		/// <summary>
		/// Lays out graphs two per page. Each gets a bold numbered caption, a small spacer row and
		/// an empty cell whose reference is appended to CellPointers for AddActualImages. A new
		/// page-break section starts at every even index and is added to the document after the
		/// second graph or after the last one. Three graphs give one page with figures 1 and 2,
		/// then figure 3 alone.
		/// </summary>
		private void AddImageHolders(ObservableCollection<ReportGraph> ImageFiles, Collection<TableCell> CellPointers)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddImageHolders() Enter");

			// First create the page to hold two rows, one for text and one for the image
			Section theSection = new Section();
			Table imageTable = new Table();
			TableRow row;
			TableCell cell;
			TableColumn col;
			double ContentWidth = pageWidth - 2.0 * pagePadding;
			int num = 0;

			theSection.BreakPageBefore = true;
			foreach (ReportGraph graf in ImageFiles)
			{
				bool displayNow = false;
				// Now add a row for the text title
				if (num % 2 == 0)
				{
					theSection = new Section();
					theSection.BreakPageBefore = true;
					imageTable = new Table();
					imageTable.CellSpacing = 0;
					col = new TableColumn();
					col.Width = new GridLength(ContentWidth);
					imageTable.Columns.Add(col);
					imageTable.RowGroups.Add(new TableRowGroup());
				}
				else
				{
					displayNow = true;
				}
				num++;
				// The last graph closes its page even when it is alone on it.
				if (num == ImageFiles.Count)
					displayNow = true;
				row = new TableRow();
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run(String.Format(Resx.Main.FinalReport_Figure, currentFigure) +" " + graf.GraphTitle)));
				++currentFigure;
				cell.TextAlignment = TextAlignment.Center;
				cell.FontWeight = FontWeights.Bold;
				cell.FontSize = graphTitleFontSize;
				row.Cells.Add(cell);
				imageTable.RowGroups[0].Rows.Add(row);

				// Print a blank row with a small font just for spacing
				row = new TableRow();
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
				cell.TextAlignment = TextAlignment.Center;
				cell.FontSize = graphTitleSpacingFontSize;
				row.Cells.Add(cell);
				imageTable.RowGroups[0].Rows.Add(row);

				// Now add a row for the image name
				row = new TableRow();
				cell = new TableCell();
				row.Cells.Add(cell);
				imageTable.RowGroups[0].Rows.Add(row);
				// The order of CellPointers matches the order of ImageFiles, which AddActualImages
				// relies on to pair them by index.
				CellPointers.Add(cell);

				// We add page every 2 images, but if last image put into page
				if (displayNow)
				{
					theSection.Blocks.Add(imageTable);
					document.Blocks.Add(theSection);
				}
				else
				{
					// Print a blank row with a small font just for spacing
					row = new TableRow();
					// Between the two graphs on a page, a spacer row separates the first image
					// from the second caption.
					cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("")));
					cell.TextAlignment = TextAlignment.Center;
					cell.FontSize = graphTitleSpacingFontSize;
					row.Cells.Add(cell);
					imageTable.RowGroups[0].Rows.Add(row);
				}
				ElementsGenerated += 1;
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::AddImageHolders() Exit");
		}

		/// <summary>
		/// Measures the text rows that share a page with two images, in the order AddImageHolders
		/// writes them: caption, spacer, spacer between images, caption and spacer. It uses the
		/// current caption font sizes. AddActualImages subtracts this height before splitting the
		/// page between two images.
		/// </summary>
		private double EstimateGraphSpacing()
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::EstimateGraphSpacing() Enter");

			// generate fake report as per actual report
			FlowDocument myDoc = new FlowDocument();
			Table table = new Table();
			TableRow row;
			TableCell cell;
			Section section = new Section();

			// lets just find the size of a typical row - use sample time
			myDoc = new FlowDocument();
			myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
			myDoc.FontSize = 14;
			myDoc.Background = Brushes.White;
			myDoc.Foreground = Brushes.Black;
			section = new Section();
			table = new Table();
			table.CellSpacing = 0;
			table.Columns.Add(new TableColumn());
			table.RowGroups.Add(new TableRowGroup());

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
			cell.TextAlignment = TextAlignment.Center;
			cell.FontWeight = FontWeights.Bold;
			cell.FontSize = graphTitleFontSize;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
			cell.TextAlignment = TextAlignment.Center;
			cell.FontSize = graphTitleSpacingFontSize;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
			cell.TextAlignment = TextAlignment.Center;
			cell.FontSize = graphTitleSpacingFontSize;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
			cell.TextAlignment = TextAlignment.Center;
			cell.FontWeight = FontWeights.Bold;
			cell.FontSize = graphTitleFontSize;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			row = new TableRow();
			cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
			cell.TextAlignment = TextAlignment.Center;
			cell.FontSize = graphTitleSpacingFontSize;
			row.Cells.Add(cell);
			table.RowGroups[0].Rows.Add(row);

			section.Blocks.Add(table);
			myDoc.Blocks.Add(section);
			RichTextBox LimitTester = new RichTextBox
			{
				Width = Double.MaxValue,
				Document = myDoc,
			};
			LimitTester.BorderThickness = new Thickness(0.0);
			Viewbox vb = new Viewbox { Child = LimitTester };
			vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
			vb.Arrange(new Rect(vb.DesiredSize));
			AppInfo.Log.LogInfo("FinalReportGenerator::EstimateGraphSpacing() Estimated height: " + vb.ActualHeight.ToString() + " pixels");
			AppInfo.Log.LogTrace("FinalReportGenerator::EstimateGraphSpacing() Exit");
			return vb.ActualHeight;
		}

		/// <summary>
		/// Estimates a recording's event table pages. It measures the title, blank, heading and
		/// unit rows, then walks every event in the recording, starting a new page whenever a row
		/// would not fit. With a page of 960, a header of 100 and rows of 20, page one holds 43
		/// events, so 50 events give 2 pages.
		/// </summary>
		static int EstimateNumberOfEventPages(FinalReportRecording theGauge)
		{
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateNumberOfEventPages() Enter");
			int NumPages = 0;
			AppConfig cfg = AppConfig.Instance;

			if (theGauge.Recording != null && theGauge.Recording.TotalEvents != 0)
			{
				// calculate a best estimate
				double pageHeight = cfg.Report.Paper.Height * 96.0 - 96.0;
				double currentHeight = pageHeight;
				FlowDocument myDoc = new FlowDocument();
				Table table = new Table();
				TableRow row;
				TableCell cell;
				Section section = new Section();

				// Estimate how many pages per page
				NumPages = 1;
				myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
				myDoc.FontSize = 14;
				myDoc.Background = Brushes.White;
				myDoc.Foreground = Brushes.Black;
				table.CellSpacing = 0;
				table.Columns.Add(new TableColumn());
				table.RowGroups.Add(new TableRowGroup());

				row = new TableRow();
				row.FontSize = 28;
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				row = new TableRow();
				cell = new TableCell();
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				section.Blocks.Add(table);
				myDoc.Blocks.Add(section);
				RichTextBox LimitTester = new RichTextBox
				{
					Width = Double.MaxValue,
					Document = myDoc,
				};
				LimitTester.BorderThickness = new Thickness(0.0);
				Viewbox vb = new Viewbox { Child = LimitTester };
				vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
				vb.Arrange(new Rect(vb.DesiredSize));
				// What is left after the header is the room for event rows on page one.
				currentHeight -= vb.ActualHeight;

				// Now add in a row of an actual event
				myDoc = new FlowDocument();
				myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
				myDoc.FontSize = 14;
				myDoc.Background = Brushes.White;
				myDoc.Foreground = Brushes.Black;
				section = new Section();
				table = new Table();
				table.CellSpacing = 0;
				table.Columns.Add(new TableColumn());
				table.RowGroups.Add(new TableRowGroup());

				row = new TableRow();
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);
				section.Blocks.Add(table);
				myDoc.Blocks.Add(section);
				LimitTester = new RichTextBox
				{
					Width = Double.MaxValue,
					Document = myDoc,
				};
				LimitTester.BorderThickness = new Thickness(0.0);
				vb = new Viewbox { Child = LimitTester };
				vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
				vb.Arrange(new Rect(vb.DesiredSize));
				double lineHeight = vb.ActualHeight;

				// go through all events
				foreach (MemoryToolEvent ee in theGauge.Recording.Events)
				{
					// A row that would overflow starts a new page at full height; the header is
					// not counted again there.
					if (currentHeight - lineHeight < 0.0)
					{
						NumPages++;
						currentHeight = pageHeight;
					}
					currentHeight -= lineHeight;
				}
			}
			AppInfo.Instance.Log.LogInfo("FinalReportGenerator::EstimateNumberOfEventPages() Number of Pages: " + NumPages.ToString());
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateNumberOfEventPages() Exit");
			return NumPages;
		}

		/// <summary>
		/// Estimates the pages of the gradient table. An empty list counts as no gradient rows.
		/// </summary>
		int EstimateNumberOfGradientPages()
		{
			// Uses the same measuring scheme as the event estimate, applied to the gradient
			// table's rows from the same first-or-second recording choice that AddGradientReports
			// uses.
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateNumberOfGradientPages() Enter");
			int NumPages = 0;
			AppConfig cfg = AppConfig.Instance;

			if (theReport.RecordingsHaveDepthEvents)
			{
				// Calculate the gradients so we have a count of gradient depths
				FinalReportRecording temp = theReport.Recordings[0];
				TimeSpan theReportStartTime = temp.ReportStartTime - temp.Recording.RecordingStartTime;
				TimeSpan theReportEndTime = temp.ReportEndTime - temp.Recording.RecordingStartTime;
				List<GradientData> gradData = temp.Recording.GetGradientData(theReportStartTime, theReportEndTime);
				// If the first recording has no gradient data, try the second one
				if (gradData == null || gradData.Count == 0)
				{
					if (theReport.Recordings.Count >= 2)
					{
						temp = theReport.Recordings[1];
						theReportStartTime = temp.ReportStartTime - temp.Recording.RecordingStartTime;
						theReportEndTime = temp.ReportEndTime - temp.Recording.RecordingStartTime;
						gradData = temp.Recording.GetGradientData(theReportStartTime, theReportEndTime);
					}
				}

				// calculate a best estimate
				double pageHeight = cfg.Report.Paper.Height * 96.0 - 96.0;
				double currentHeight = pageHeight;
				FlowDocument myDoc = new FlowDocument();
				Table table = new Table();
				TableRow row;
				TableCell cell;
				Section section = new Section();

				// Estimate how many pages per page
				NumPages = 1;
				myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
				myDoc.FontSize = 14;
				myDoc.Background = Brushes.White;
				myDoc.Foreground = Brushes.Black;
				table.CellSpacing = 0;
				table.Columns.Add(new TableColumn());
				table.RowGroups.Add(new TableRowGroup());

				row = new TableRow();
				row.FontSize = 28;
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				row = new TableRow();
				cell = new TableCell();
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				row = new TableRow();
				row.FontWeight = FontWeights.Bold;
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("1")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);

				section.Blocks.Add(table);
				myDoc.Blocks.Add(section);
				RichTextBox LimitTester = new RichTextBox
				{
					Width = Double.MaxValue,
					Document = myDoc,
				};
				LimitTester.BorderThickness = new Thickness(0.0);
				Viewbox vb = new Viewbox { Child = LimitTester };
				vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
				vb.Arrange(new Rect(vb.DesiredSize));
				currentHeight -= vb.ActualHeight;

				// Now add in a row of an actual event
				myDoc = new FlowDocument();
				myDoc.FontFamily = Application.Current.FindResource("ApplicationFont") as FontFamily;
				myDoc.FontSize = 14;
				myDoc.Background = Brushes.White;
				myDoc.Foreground = Brushes.Black;
				section = new Section();
				table = new Table();
				table.CellSpacing = 0;
				table.Columns.Add(new TableColumn());
				table.RowGroups.Add(new TableRowGroup());

				row = new TableRow();
				cell = new TableCell(new Paragraph(new System.Windows.Documents.Run("Ay")));
				cell.TextAlignment = TextAlignment.Center;
				row.Cells.Add(cell);
				table.RowGroups[0].Rows.Add(row);
				section.Blocks.Add(table);
				myDoc.Blocks.Add(section);
				LimitTester = new RichTextBox
				{
					Width = Double.MaxValue,
					Document = myDoc,
				};
				LimitTester.BorderThickness = new Thickness(0.0);
				vb = new Viewbox { Child = LimitTester };
				vb.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
				vb.Arrange(new Rect(vb.DesiredSize));
				double lineHeight = vb.ActualHeight;

				// go through all events
				int theEventCount = gradData.Count == 0 ? 0 : (2 * gradData.Count + 1) + (2 * (gradData[gradData.Count - 1].Sequence - 1));
				// Rows are estimated as two per entry, plus one, plus two for each sequence after
				// the first: 4 entries ending in sequence 2 give 2 * 4 + 1 + 2 * 1 = 11.
				for (int i = 0; i < theEventCount; i++)
				{
					if (currentHeight - lineHeight < 0.0)
					{
						NumPages++;
						currentHeight = pageHeight;
					}
					currentHeight -= lineHeight;
				}
			}
			AppInfo.Instance.Log.LogInfo("FinalReportGenerator::EstimateNumberOfGradientPages() Number of Pages: " + NumPages.ToString());
			AppInfo.Instance.Log.LogTrace("FinalReportGenerator::EstimateNumberOfGradientPages() Exit");
			return NumPages;
		}

		/// <summary>
		/// Fills placeholder cells with decoded graph images, pairing ImageFiles and CellPointers
		/// by index; files without a cell and null cells are skipped. Each image is capped at the
		/// content width and at half the page height left after padding and the caption rows, so
		/// two fit on a page. For example, a page of 1056, padding of 48 and spacing of 80 give 0.5
		/// * (1056 - 96 - 80) = 440.
		/// </summary>
		private void AddActualImages(ObservableCollection<ReportGraph> ImageFiles, Collection<TableCell> CellPointers)
		{
			AppInfo.Log.LogTrace("FinalReportGenerator::AddActualImages() Enter");

			// Calculate width of image
			double imageheight = 0.5 * (pageHeight - 2.0 * pagePadding - graphSpacing);
			double imagewidth = pageWidth - 2.0 * pagePadding;
			int i = 0;
			foreach (ReportGraph graf in ImageFiles)
			{
				// First convert the image in the image file
				if (i < CellPointers.Count)
				{
					if (CellPointers[i] != null)
					{
						// Create a block image from the bitmap image
						TableCell cell = CellPointers[i];
						Image img = new Image { MaxHeight = imageheight, MaxWidth = imagewidth };
						ByteArrayToImageExtension imageConv = new ByteArrayToImageExtension();
						// The converter extension turns the graph's stored bytes into a bitmap;
						// the cast expects it to return a BitmapImage.
						img.Source = (BitmapImage)imageConv.Convert(graf.GraphImageBytes, null, null, System.Globalization.CultureInfo.CurrentCulture);
						BlockUIContainer bli = new BlockUIContainer(img);
						cell.Blocks.Add(bli);
						ElementsGenerated += 1;
					}
				}
				i++;
			}
			AppInfo.Log.LogTrace("FinalReportGenerator::AddActualImages() Exit");
		}
		#endregion private functions

	}
}
