/*
 * Builds a WPF flow-document report on the connected gauge: a title with a logo, then the
 * description, calibration, current readings, the program steps and statistics for the recording.
 * GenerateReport first counts the expected elements and gets a blank document from the base class.
 * It then appends one Section per part in a fixed order, and each title row, helper-added row and
 * finished section adds one to the shared ElementsGenerated progress counter. Values come from the
 * ActiveGauge singleton, a MemoryToolProgram built from the gauge's memory tool, and the recording
 * captured at construction, formatted by the inherited converters and configured format strings.
 * The logo is not placed during generation: AddImages fills the cell that AddTitle stores in
 * LogoCell.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using System.Windows.Controls;
using MemToolApp.Converters;
using CommonServiceLocator;
using System.ComponentModel;


namespace MemToolApp.View
{
    class GaugeInfoReportGenerator : ReportGenerator
    {
        private const double EVENT_NUMBER_WIDTH = 30d;
        private const double EVENT_DATE_WIDTH = 80d;
        private const double EVENT_TIME_WIDTH = 80d;
        private const double EVENT_PRESSURE_WIDTH = 80d;
        private const double EVENT_TEMP_WIDTH = 80d;
        private const double EVENT_DEPTH_WIDTH = 80d;

        /// <summary>
        /// Groups the six fixed column widths above in column order, number first and depth last;
        /// together they add up to 430.
        /// </summary>
        private static readonly double[] EVENT_COLUMNS_WIDTHS_MINUS_DESC = {
        EVENT_NUMBER_WIDTH,
        EVENT_DATE_WIDTH,
        EVENT_TIME_WIDTH,
        EVENT_PRESSURE_WIDTH,
        EVENT_TEMP_WIDTH,
        EVENT_DEPTH_WIDTH,
    };


        /// <summary>
        /// Logo image, created once in the constructor; AddImages wraps it in a BlockUIContainer
        /// and puts it into the header table.
        /// </summary>
        private Image Logo;

        /// <summary>
        /// Style shared by every section after the title; it pads the left and right by
        /// leftRightPadding. It is rebuilt at the start of each GenerateReport call.
        /// </summary>
        private Style IndentedSectionStyle;

        /// <summary>
        /// Logo size read from the bitmap source; it sets the header column width, the header row
        /// height and the side padding.
        /// </summary>
        private double LogoWidth;
        private double LogoHeight;

        /// <summary>
        /// Empty header cell kept by AddTitle so AddImages can put the logo in later; it stays null
        /// until a report has been generated.
        /// </summary>
        private TableCell LogoCell;

        /// <summary>
        /// Side indent for the sections, equal to a quarter of the logo width; for example, a
        /// 64-wide logo gives 16 on each side.
        /// </summary>
        private double leftRightPadding;

        /// <summary>
        /// Loads the logo and takes the gauge, recording-manager and active-recording references
        /// that every Add step reads later.
        /// </summary>
        public GaugeInfoReportGenerator()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::GaugeInfoReportGenerator() Enter");
            LogoCell = null;

            Logo = new Image();
            // Pack URI that loads the icon from the application's own resources, not from disk.
            Logo.Source = new BitmapImage(new System.Uri("pack://application:,,,/Resources/LorvarixLogo.ico"));

            // The Width and Height of the bitmap source are in device-independent units, so the
            // layout values derived from them are in the same units as the page width.
            LogoWidth = Logo.Source.Width;
            LogoHeight = Logo.Source.Height;

            ActiveGauge = MemToolApp.Model.ActiveGauge.Instance;
            Recordings = RecordingManager.Instance;
            // The active recording is read once here and the property has a private setter, so a
            // recording made active after construction does not appear in this generator's report.
            ActiveRecording = Recordings.ActiveRecording;

            leftRightPadding = LogoWidth * 0.25;

            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::GaugeInfoReportGenerator() Exit");
        }

        public ActiveGauge ActiveGauge { get; private set; }

        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }

        /// <summary>
        /// Builds the default file name from the gauge serial number and the given extension,
        /// adding the dot if it is missing. For example, "pdf" and ".pdf" both give
        /// "&lt;serial&gt;.pdf", while a null or empty extension gives the bare serial number.
        /// </summary>
        public override string GetDefaultPdfFilename(string extension)
        {           
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::GetDefaultPdfFilename() Enter");
            if (string.IsNullOrEmpty(extension))
            {
                extension = string.Empty;
            }
            else
            {
                if (extension[0] != '.')
                    extension = "." + extension;
            }
            AppInfo.Log.LogInfo("Default PDF Name: " + ActiveGauge.SerialNumber + extension);
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::GetDefaultPdfFilename() Exit");
            return ActiveGauge.SerialNumber + extension;
        }

        /// <summary>
        /// Resets abort and builds the indent style before anything else, because every section
        /// except the title is assigned IndentedSectionStyle. It counts the elements before
        /// creating the document so the progress total is set before any row is added. The sections
        /// are appended in the order they are called, which is also their order in the report.
        /// </summary>
        public override void GenerateReport()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::GenerateReport() Enter");
            abort = false;

            IndentedSectionStyle = new Style(typeof(Section));
            IndentedSectionStyle.Setters.Add(new Setter(Section.PaddingProperty, new Thickness(leftRightPadding, 0, leftRightPadding, 0)));
            CalculateElements();
            CreateBlankDocument();

            AddTitle();
            AddDescription();
            AddCalibrationInfo();
            AddTestStatus();
            AddProgramInfo();
            AddRecordedData();


            // When the run was not aborted, the counter is set to the planned total after the
            // actual count has been logged, so that progress ends at exactly 100% whatever the
            // sections added.
            if (abort == false)
            {
                AppInfo.Log.LogInfo("GaugeInfoReportGenerator generated " + ElementsGenerated.ToString() + " of " + ElementsToGenerate.ToString() + " elements");
                ElementsGenerated = ElementsToGenerate;
            }
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::GenerateReport() Exit");
        }

        /// <summary>
        /// Fixed estimate that does not depend on the gauge data or the number of program steps.
        /// </summary>
        public override int EstimateReportLength()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::EstimateReportLength() Enter/Exit");
            return 2;  // Title & Summary
        }

        /// <summary>
        /// Only does something after AddTitle has stored the header cell and a document exists;
        /// before that it is a no-op. Each call adds another container holding the same Logo
        /// instance to LogoCell.
        /// </summary>
        public override void AddImages()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddImages() Enter");
            if (document != null && LogoCell != null)
            {
                BlockUIContainer logoContainer = new BlockUIContainer(Logo);
                LogoCell.Blocks.Add(logoContainer);
            }

            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddImages() Exit");
        }

        /// <summary>
        /// Sets ElementsToGenerate to the number of increments the Add methods are expected to
        /// make. Description: 1 title row + 3 rows + 1 section = 5. Calibration: 1 + 3 + 1 = 5.
        /// Test status: 1 + 2 + 1 = 4. Recorded data: 1 + 9 + 1 = 11. With a three-step program the
        /// total is 1 + 5 + 5 + 4 + (4 + 3) + 11 = 33.
        /// </summary>
        private void CalculateElements()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::CalculateElements() Enter");
            int elementCount = 0;
            // A separate program object is built here only to read StepCount. AddProgramInfo
            // builds its own from the same memory tool.
            MemoryToolProgram curProgram = new MemoryToolProgram(ActiveGauge.MemTool);

            elementCount++;  // Title

            elementCount += 5;  // Description

            elementCount += 5;  // Calibration

            elementCount += 4;  // Test Status

            elementCount += 4 + curProgram.StepCount;  // Program Info

            elementCount += 11;  // Recorded Data


            ElementsToGenerate = elementCount;
            AppInfo.Log.LogInfo("Will generate " + ElementsToGenerate.ToString() + " elements");
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::CalculateElements() Exit");
        }

        /// <summary>
        /// Builds the unindented header: a two-column, one-row table with an empty logo cell on the
        /// left and the centred report title on the right.
        /// </summary>
        private void AddTitle()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddTitle() Enter");
            string title = Resx.Main.GaugeInfoReport_Title;

            Section infoSection = new Section();

            Table headerTable = new Table();
            headerTable.TextAlignment = TextAlignment.Left;
            headerTable.CellSpacing = 0.0;
            headerTable.Columns.Add(new TableColumn());
            headerTable.Columns.Add(new TableColumn());
            // The logo column is two thirds of the logo's width. The title column takes the rest
            // of the printable width, minus both side indents. Example: page 816, padding 48, logo
            // 64 gives 42.67 and 816 - 96 - 42.67 - 32 = 645.33. The two columns together are
            // exactly as wide as the indented tables below, so the edges line up.
            headerTable.Columns[0].Width = new GridLength(LogoWidth * 0.6666666666666666);
            headerTable.Columns[1].Width = new GridLength(pageWidth - 2.0 * pagePadding - headerTable.Columns[0].Width.Value - 2.0 * leftRightPadding);


            headerTable.RowGroups.Add(new TableRowGroup());
            TableRow headerTitleRow = new TableRow();
            TableCell cell = new TableCell();
            // The empty cell is kept so AddImages can insert the logo into it later.
            LogoCell = cell;
            // The empty cell's line height is set to two thirds of the logo height, so the row has
            // room for the image before the image is added.
            cell.LineHeight = LogoHeight * 0.6666666666666666;
            headerTitleRow.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(title)) { FontSize = 20 });
            cell.TextAlignment = TextAlignment.Center;
            // The 40-unit top padding moves the 20-point title down next to the logo rather than
            // leaving it at the top of the row.
            cell.Padding = new Thickness(0, 40, 0, 0);
            headerTitleRow.Cells.Add(cell);
            headerTable.RowGroups[0].Rows.Add(headerTitleRow);

            infoSection.Blocks.Add(headerTable);
            document.Blocks.Add(infoSection);
            // The title counts as one element, matching the single count given to it in
            // CalculateElements.
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddTitle() Exit");
        }

        /// <summary>
        /// Adds the indented description table: four equal columns holding label/value pairs side
        /// by side, after a bold title that spans all four.
        /// </summary>
        private void AddDescription()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddDescription() Enter");
            // Printable width minus both side indents, split into four. With page 816, padding 48
            // and indent 16 this gives (816 - 96 - 32) / 4 = 172.
            double quaterWidth = (pageWidth - 2.0 * pagePadding - 2.0 * leftRightPadding) / 4.0;

            Section descriptionSection = new Section();


            Table descriptionTable = new Table();
            descriptionTable.TextAlignment = TextAlignment.Left;
            descriptionSection.Style = IndentedSectionStyle;

            descriptionTable.CellSpacing = 0.0;
            descriptionTable.Columns.Add(new TableColumn());
            descriptionTable.Columns.Add(new TableColumn());
            descriptionTable.Columns.Add(new TableColumn());
            descriptionTable.Columns.Add(new TableColumn());
            descriptionTable.Columns[0].Width = new GridLength(quaterWidth);
            descriptionTable.Columns[1].Width = new GridLength(quaterWidth);
            descriptionTable.Columns[2].Width = new GridLength(quaterWidth);
            descriptionTable.Columns[3].Width = new GridLength(quaterWidth);


            descriptionTable.RowGroups.Add(new TableRowGroup());
            TableRow descriptionTitleRow = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(Resx.Main.GauageInfoReport_Gauge_Description)) { FontWeight = System.Windows.FontWeights.Bold });
            cell.ColumnSpan = 4;
            descriptionTitleRow.Cells.Add(cell);
            descriptionTable.RowGroups[0].Rows.Add(descriptionTitleRow);
            ElementsGenerated++;

            AddFourCellRow(Resx.Main.GaugeInfoReport_Desc_Serial_Number,
                           ActiveGauge.SerialNumber, Resx.Main.GaugeInfoReport_Desc_Model_Number,
                           ActiveGauge.PartNumber, descriptionTable);

            // The tool type and firmware version are turned into text through their registered
            // TypeDescriptor converters, so the shown text comes from those converters.
            AddFourCellRow(Resx.Main.GaugeInfoReport_Desc_Gauge_Type,
                           TypeDescriptor.GetConverter(ActiveGauge.ToolType).ConvertToString(ActiveGauge.ToolType),
                           Resx.Main.GaugeInfoReport_Desc_Firmware_Version,
                           TypeDescriptor.GetConverter(ActiveGauge.FWVersion).ConvertToString(ActiveGauge.FWVersion), descriptionTable);

            // The "0,0." format groups thousands and drops decimals; for example, 1048576 becomes
            // "1,048,576" under a comma-grouping culture. The two empty strings keep the row at
            // four cells so the grid lines up with the rows above.
            AddFourCellRow(Resx.Main.GaugeInfoReport_Memory_Capacity,
                           ActiveGauge.SampleCapacity.ToString("0,0.") + " " + Resx.Main.GaugeInfo_Limits_Samples,
                           "", "", descriptionTable);

            descriptionSection.Blocks.Add(descriptionTable);
            document.Blocks.Add(descriptionSection);
            // One count for the section itself, on top of the title row and the three
            // AddFourCellRow increments, giving the five planned for this part.
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddDescription() Exit");
        }

        /// <summary>
        /// Adds the indented calibration table: a half-width label column and two quarter-width
        /// columns for the value and its maximum error.
        /// </summary>
        private void AddCalibrationInfo()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddCalibrationInfo() Enter");
            double quaterWidth = (pageWidth - 2.0 * pagePadding - 2.0 * leftRightPadding) / 4.0;

            Section calibrationSection = new Section();


            Table calibrationTable = new Table();
            calibrationTable.TextAlignment = TextAlignment.Left;
            calibrationSection.Style = IndentedSectionStyle;

            calibrationTable.CellSpacing = 0.0;
            calibrationTable.Columns.Add(new TableColumn());
            calibrationTable.Columns.Add(new TableColumn());
            calibrationTable.Columns.Add(new TableColumn());
            calibrationTable.Columns[0].Width = new GridLength(quaterWidth * 2);
            calibrationTable.Columns[1].Width = new GridLength(quaterWidth);
            calibrationTable.Columns[2].Width = new GridLength(quaterWidth);


            calibrationTable.RowGroups.Add(new TableRowGroup());
            TableRow descriptionTitleRow = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_Calibration)) { FontWeight = System.Windows.FontWeights.Bold });
            cell.ColumnSpan = 3;
            descriptionTitleRow.Cells.Add(cell);
            calibrationTable.RowGroups[0].Rows.Add(descriptionTitleRow);
            ElementsGenerated++;

            // The empty third cell keeps the date row at three cells, since the date has no error
            // value.
            AddThreeCellRow(Resx.Main.GaugeInfoReport_Calibration_Date,
                           ActiveGauge.Calibration.CalibrationDate.ToString(AppCfg.Report.Formats.DateFormat),
                           "", calibrationTable);

            // The maximum pressure is formatted by the shared pressure converter. Its error is
            // written as a percent of full scale with four decimals, so 0.02 shows as "0.0200".
            AddThreeCellRow(Resx.Main.GaugeInfoReport_Calibration_Max_Pressure,
                            (string)pressureConvert.Convert(ActiveGauge.Calibration.MaxPressure, null, null, currentCulture),
                           Resx.Main.GaugeInfo_Calibration_MaxError + " " + ActiveGauge.Calibration.MaxPressureError.ToString("0.0000") + " " + Resx.Main.GaugeInfo_Calibration_PercentFS, calibrationTable);

            // The temperature error has two decimals and is followed by the configured temperature
            // unit text, not by a percentage.
            AddThreeCellRow(Resx.Main.GaugeInfoReport_Calibration_Max_Temperature,
                            (string)tempConvert.Convert(ActiveGauge.Calibration.MaxTemperature, null, null, currentCulture),
                           Resx.Main.GaugeInfo_Calibration_MaxError + " " + ActiveGauge.Calibration.MaxTemperatureError.ToString("0.00") + " " + AppCfg.Report.Temperature.UnitsStr, calibrationTable);

            calibrationSection.Blocks.Add(calibrationTable);
            document.Blocks.Add(calibrationSection);
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddCalibrationInfo() Exit");
        }

        /// <summary>
        /// Adds the indented test-status table: two equal half-width columns pairing a label with
        /// the gauge's most recent pressure and temperature sample.
        /// </summary>
        private void AddTestStatus()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddTestStatus() Enter");
            // Half the indented printable width; with the example numbers, (816 - 96 - 32) / 2 =
            // 344.
            double halfWidth = (pageWidth - 2.0 * pagePadding - 2.0 * leftRightPadding) / 2.0;

            Section testSection = new Section();


            Table testTable = new Table();
            testTable.TextAlignment = TextAlignment.Left;
            testSection.Style = IndentedSectionStyle;
            testTable.CellSpacing = 0.0;
            testTable.Columns.Add(new TableColumn());
            testTable.Columns.Add(new TableColumn());
            testTable.Columns[0].Width = new GridLength(halfWidth);
            testTable.Columns[1].Width = new GridLength(halfWidth);

            testTable.RowGroups.Add(new TableRowGroup());
            TableRow testTitleRow = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_Test_Status)) { FontWeight = System.Windows.FontWeights.Bold });
            cell.ColumnSpan = 2;
            testTitleRow.Cells.Add(cell);
            testTable.RowGroups[0].Rows.Add(testTitleRow);

            ElementsGenerated++;

            AddTwoCellRow(Resx.Main.GaugeInfoReport_TestStatus_Current_Pressure_Reading,
                           (string)pressureConvert.Convert(ActiveGauge.RecentSample.Pressure, null, null, currentCulture),
                           testTable);

            AddTwoCellRow(Resx.Main.GaugeInfoReport_TestStatus_Current_Temperature_Reading,
                           (string)tempConvert.Convert(ActiveGauge.RecentSample.Temperature, null, null, currentCulture),
                           testTable);
            testSection.Blocks.Add(testTable);
            document.Blocks.Add(testSection);
            ElementsGenerated++;

            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddTestStatus() Exit");
        }

        /// <summary>
        /// Adds the indented program table: a title, a spacer, the pressure start mode, the step
        /// count, another spacer, a bold column header and then one row per program step.
        /// </summary>
        private void AddProgramInfo()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddProgramInfo() Enter");
            // Converters created locally to format each step's start delay and scan rate; the
            // duration uses the inherited durationConvert.
            var startDelayExt = new StartDelayExtension();
            var scanRateExt = new ScanRateExtension();
            double quaterWidth = (pageWidth - 2.0 * pagePadding - 2.0 * leftRightPadding) / 4.0;
            Section programSection = new Section();


            Table programTable = new Table();
            programTable.TextAlignment = TextAlignment.Left;
            programSection.Style = IndentedSectionStyle;
            programTable.CellSpacing = 0.0;
            programTable.Columns.Add(new TableColumn());
            programTable.Columns.Add(new TableColumn());
            programTable.Columns.Add(new TableColumn());
            programTable.Columns.Add(new TableColumn());
            programTable.Columns[0].Width = new GridLength(quaterWidth);
            programTable.Columns[1].Width = new GridLength(quaterWidth);
            programTable.Columns[2].Width = new GridLength(quaterWidth);
            programTable.Columns[3].Width = new GridLength(quaterWidth);


            programTable.RowGroups.Add(new TableRowGroup());
            Paragraph pTitle = new Paragraph(new Run(Resx.Main.GaugeInfoReport_Current_Program));
            pTitle.FontWeight = System.Windows.FontWeights.Bold;
            TableRow programTitleRow = new TableRow();
            TableCell cell = new TableCell(pTitle);
            MemoryToolProgram curProgram = new MemoryToolProgram(ActiveGauge.MemTool);
            cell.ColumnSpan = 4;
            programTitleRow.Cells.Add(cell);
            programTable.RowGroups[0].Rows.Add(programTitleRow);
            ElementsGenerated++;

            programTitleRow = new TableRow();
            // A row with one empty cell used as a blank spacer line.
            cell = new TableCell(new Paragraph(new Run("")));
            programTitleRow.Cells.Add(cell);
            programTable.RowGroups[0].Rows.Add(programTitleRow);
            ElementsGenerated++;

            // Add the pressure start mode
            programTitleRow = new TableRow();
            cell = new TableCell(new Paragraph(new Run(Resx.Main.ProgrammingReport_PressureStart)));
            programTitleRow.Cells.Add(cell);
            string temp;
            // The start mode is read from the program only when it has exactly one step. Any other
            // step count, and any enum value not listed, shows the "None" text.
            if (curProgram.StepCount == 1)
                switch (curProgram.StartMode)
                {
                    case ProgramStep.PressureStartModeType.None:
                        temp = Resx.Main.PressureStartMode_None;
                        break;
                    case ProgramStep.PressureStartModeType.Threshold:
                        temp = Resx.Main.PressureStartMode_Threshold;
                        break;
                    case ProgramStep.PressureStartModeType.Trigger:
                        temp = Resx.Main.PressureStartMode_Trigger;
                        break;
                    default:
                        temp = Resx.Main.PressureStartMode_None;
                        break;
                }
            else
                temp = Resx.Main.PressureStartMode_None;
            cell = new TableCell(new Paragraph(new Run(temp)));
            programTitleRow.Cells.Add(cell);

            // The threshold cell is added only for a single-step program with a start mode other
            // than None, so this row has three cells in that case and two otherwise.
            if (curProgram.StepCount == 1 && curProgram.StartMode != ProgramStep.PressureStartModeType.None)
            {
                cell = new TableCell(new Paragraph(new Run((string)pressureConvert.Convert(curProgram.PressureThreshold, null, null, currentCulture))));
                programTitleRow.Cells.Add(cell);
            }
            programTable.RowGroups[0].Rows.Add(programTitleRow);
            ElementsGenerated++;

            programTitleRow = new TableRow();
            cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_CurrentProgram_Number_Of_Steps)));
            programTitleRow.Cells.Add(cell);
            // The step count is read from the Steps collection, while the step loop below is
            // bounded by StepCount.
            cell = new TableCell(new Paragraph(new Run(curProgram.Steps.Count.ToString())));
            programTitleRow.Cells.Add(cell);
            programTable.RowGroups[0].Rows.Add(programTitleRow);

            programTitleRow = new TableRow();
            cell = new TableCell(new Paragraph(new Run("")));
            programTitleRow.Cells.Add(cell);
            programTable.RowGroups[0].Rows.Add(programTitleRow);
            ElementsGenerated++;

            programTitleRow = new TableRow();
            cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_CurrentProgram_Step)) { FontWeight = System.Windows.FontWeights.Bold });
            programTitleRow.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_CurrentProgram_Start_Delay)) { FontWeight = System.Windows.FontWeights.Bold });
            programTitleRow.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_CurrentProgram_Sample_Rate)) { FontWeight = System.Windows.FontWeights.Bold });
            programTitleRow.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_CurrentProgram_Duration)) { FontWeight = System.Windows.FontWeights.Bold });
            programTitleRow.Cells.Add(cell);
            programTable.RowGroups[0].Rows.Add(programTitleRow);
            ElementsGenerated++;

            // One four-cell row per step: number, start delay, scan rate and duration, each turned
            // into text by its converter with the current culture.
            for (int i = 0; i < curProgram.StepCount; i++)
            {
                AddFourCellRow(curProgram.Steps[i].StepNumber.ToString(),
                    (string)startDelayExt.Convert(curProgram.Steps[i].StartDelay, null, null, currentCulture),
                    (string)scanRateExt.Convert(curProgram.Steps[i].ScanRate, null, null, currentCulture),
                    (string)durationConvert.Convert(curProgram.Steps[i].Duration, null, null, currentCulture), programTable);
            }
            programSection.Blocks.Add(programTable);
            document.Blocks.Add(programSection);
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddProgramInfo() Exit");
        }

        /// <summary>
        /// Adds the indented recorded-data table of two half-width columns: the new samples still
        /// on the tool and the transfer-time estimate from the gauge, then statistics from the
        /// recording captured at construction.
        /// </summary>
        private void AddRecordedData()
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddRecordedData() Enter");
            double halfWidth = (pageWidth - 2.0 * pagePadding - 2.0 * leftRightPadding) / 2.0;

            Section eventsSection = new Section();


            Table eventsTable = new Table();
            eventsTable.TextAlignment = TextAlignment.Left;
            eventsSection.Style = IndentedSectionStyle;
            eventsTable.CellSpacing = 0.0;
            eventsTable.Columns.Add(new TableColumn());
            eventsTable.Columns.Add(new TableColumn());
            eventsTable.Columns[0].Width = new GridLength(halfWidth);
            eventsTable.Columns[1].Width = new GridLength(halfWidth);


            eventsTable.RowGroups.Add(new TableRowGroup());
            TableRow eventsTitleRow = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(Resx.Main.GaugeInfoReport_Recorded_Data)) { FontWeight = System.Windows.FontWeights.Bold });
            cell.ColumnSpan = 2;
            eventsTitleRow.Cells.Add(cell);
            eventsTable.RowGroups[0].Rows.Add(eventsTitleRow);
            ElementsGenerated++;

            // Uses the same "0,0." grouping format as the memory capacity, so 250000 shows as
            // "250,000".
            AddTwoCellRow(Resx.Main.GaugeInfo_NewSamplesOnTool, ActiveGauge.NewSamplesOnTool.ToString("0,0."), eventsTable);
            AddTwoCellRow(Resx.Main.GaugeInfo_TransferTimeEstimate, (string)durationConvert.Convert(ActiveGauge.TransferTimeEstimate, null, null, currentCulture), eventsTable);

            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Recording_Start_Time,
                           ActiveRecording.RecordingStartTime.ToString(AppCfg.Report.Formats.DateTimeFormat), eventsTable);
            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Recording_Duration,
                           (string)durationConvert.Convert(ActiveRecording.TotalSampleTime, null, null, currentCulture), eventsTable);
            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Number_of_Data_Samples,
                            ActiveRecording.TotalSamples.ToString(), eventsTable);

            // Each range is built as "min  -  max units". The min and max come from the unit-less
            // converters, and the unit text is added once at the end, giving for example "0  -
            // 5000 " followed by the configured pressure unit.
            string rangeText;
            rangeText = (string)pressure0Convert.Convert(ActiveRecording.MinRecordedPressure, null, null, currentCulture);
            rangeText += "  -  ";
            rangeText += (string)pressure0Convert.Convert(ActiveRecording.MaxRecordedPressure, null, null, currentCulture);
            rangeText += " " + AppCfg.Report.Pressure.UnitsStr;
            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Recording_Pressure_Range, rangeText, eventsTable);
            rangeText = (string)tempUnitlessConvert.Convert(ActiveRecording.MinRecordedTemperature, null, null, currentCulture);
            rangeText += "  -  ";
            rangeText += (string)tempUnitlessConvert.Convert(ActiveRecording.MaxRecordedTemperature, null, null, currentCulture);
            rangeText += " " + AppCfg.Report.Temperature.UnitsStr;
            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Recording_Temperature_Range, rangeText, eventsTable);
            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Number_Of_Power_Interruptions,
                            ActiveRecording.PowerInterrupts.ToString(), eventsTable);
            // "0.#" keeps at most one decimal and drops a trailing zero, so 99.5 shows "99.5%" and
            // 100 shows "100%".
            AddTwoCellRow(Resx.Main.GaugeInfoReport_RecordedData_Data_Transfer_Status,
                            ActiveRecording.PercentComplete.ToString("0.#") + "%", eventsTable);

            eventsSection.Blocks.Add(eventsTable);
            document.Blocks.Add(eventsSection);
            // Final count for the section, which with the title row and the nine two-cell rows
            // makes the eleven planned in CalculateElements.
            ElementsGenerated++;

            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddRecordedData() Exit");
        }

        /// <summary>
        /// Adds a row with two plain cells to the table's first row group, which the caller must
        /// already have created, and counts it as one element. Both strings are also written to the
        /// trace log.
        /// </summary>
        private void AddTwoCellRow(string s1, string s2, Table table)
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddTwoCellRow() Enter s1: \"" + s1 +  "\" s2: \"" + s2 + "\"");
            TableRow str = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(s1)));
            str.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s2)));
            str.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(str);
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddTwoCellRow() Exit");
        }

        /// <summary>
        /// Same as AddTwoCellRow but with three cells. Spans are not set, so each cell fills one
        /// column in order.
        /// </summary>
        private void AddThreeCellRow(string s1, string s2, string s3, Table table)
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddThreeCellRow() Enter s1: \"" + s1 +  "\" s2: \"" + s2 +  "\" s3: \"" + s3 + "\"");
            TableRow str = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(s1)));
            str.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s2)));
            str.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s3)));
            str.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(str);
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddThreeCellRow() Exit");
        }

        /// <summary>
        /// Four-cell form of the row helpers. Used for the description pairs and for each program
        /// step, so every step counts as one element.
        /// </summary>
        private void AddFourCellRow(string s1, string s2, string s3, string s4, Table table)
        {
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddFourCellRow() Enter s1: \"" + s1 + "\" s2: \"" + s2 + "\" s3: \"" + s3 + "\" s4: \"" + s4 +"\"");

            TableRow str = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(s1)));
            str.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s2)));
            str.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s3)));
            str.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s4)));
            str.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(str);
            ElementsGenerated++;
            AppInfo.Log.LogTrace("GaugeInfoReportGenerator::AddFourCellRow() Exit");
        }

    }
}
