/*
 * Builds a printable flow document for programming a memory gauge: a title row with the logo, a
 * tool information table, and the program sequence with its per-step settings and projected run
 * window. GenerateReport runs the steps in a fixed order: it creates the indented section style,
 * sets the expected element total, asks the base class for a blank document, then appends the
 * three sections. Each section adds to ElementsGenerated as its rows are appended. AddImages is
 * separate and fills the logo cell that AddTitle creates, so it adds nothing until a title exists.
 * The projected end date comes from CalculateProgramSamplesAndTicks, which spreads the gauge's
 * sample capacity across the program steps.
 */
using Microsoft.Win32;
using MemToolApp.Converters;
using MemToolApp.Model;
using MemToolApp.Resx;
using Lorvarix.MemoryToolLib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace MemToolApp.View
{
    internal class ProgramReportGenerator : ReportGenerator
    {
        private const double EVENT_NUMBER_WIDTH = 30;

        /// <summary>
        /// The widths are compile-time constants, so the array may list them before their
        /// declarations below.
        /// </summary>
        private static readonly double[] EVENT_COLUMNS_WIDTHS_MINUS_DESC = { EVENT_NUMBER_WIDTH, EVENT_DATE_WIDTH, EVENT_TIME_WIDTH, EVENT_PRESSURE_WIDTH, EVENT_TEMP_WIDTH, EVENT_DEPTH_WIDTH };

        private const double EVENT_DATE_WIDTH = 80;
        private const double EVENT_TIME_WIDTH = 80;
        private const double EVENT_PRESSURE_WIDTH = 80;
        private const double EVENT_TEMP_WIDTH = 80;
        private const double EVENT_DEPTH_WIDTH = 80;

        /// <summary>
        /// Source of the serial number, tool type, calibration and sample capacity printed in the
        /// report.
        /// </summary>
        private ActiveGauge ProgrammedGauge;

        private Image Logo;
        /// <summary>
        /// The logo bitmap's own size, read once in the constructor; it sets the title column
        /// width, the logo cell line height and the section indent.
        /// </summary>
        private double LogoWidth;
        private double LogoHeight;

        /// <summary>
        /// Rebuilt on each GenerateReport call and shared by the tool information and program
        /// sequence sections.
        /// </summary>
        private Style IndentedSectionStyle;

        /// <summary>
        /// Stays null until AddTitle runs; AddImages checks it before inserting the logo.
        /// </summary>
        private TableCell LogoCell;

        private MemoryToolProgram TheProgram;

        public ProgramReportGenerator(MemoryToolProgram program, ActiveGauge gauge) : base()
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::ProgramReportGenerator() Enter");
            LogoCell = null;
            ProgrammedGauge = gauge;
            TheProgram = program;
            Logo = new Image();
            // The logo is loaded from an application pack resource, and its Source size is read
            // immediately below.
            Logo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/LorvarixLogo.ico"));
            LogoWidth = Logo.Source.Width;
            LogoHeight = Logo.Source.Height;
            AppInfo.Log.LogTrace("ProgramReportGenerator::ProgramReportGenerator() Exit");
        }

        public override string GetDefaultPdfFilename(string extension)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::GetDefaultPdfFilename() Enter");
            // Normalizes the extension: "pdf" and ".pdf" both give ".pdf", and null or empty gives
            // the bare serial number.
            if (string.IsNullOrEmpty(extension))
            {
                extension = string.Empty;
            }
            else if (extension[0] != '.')
            {
                extension = "." + extension;
            }
            AppInfo.Log.LogInfo("ProgramReportGenerator::GetDefaultPdfFilename() Name: " + ProgrammedGauge.SerialNumber + extension);
            AppInfo.Log.LogTrace("ProgramReportGenerator::GetDefaultPdfFilename() Exit");
            return ProgrammedGauge.SerialNumber + extension;
        }

        public override void GenerateReport()
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::GenerateReport() Enter");
            abort = false;
            // Indents the tool and sequence sections by a third of the logo width on each side; a
            // 96 wide logo gives 32 on left and right.
            double indent = LogoWidth * 0.333333333333333333;
            IndentedSectionStyle = new Style(typeof(Section));
            // Padding is a property shared by all Block types, so setting it through
            // Paragraph.PaddingProperty also applies to a Section.
            IndentedSectionStyle.Setters.Add(new Setter(Paragraph.PaddingProperty, new Thickness(indent, 0, indent, 0)));
            // The total is set before any content is added so progress can be measured against it;
            // the document must exist before the Add methods append to it.
            CalculateElements();
            CreateBlankDocument();
            AddTitle(TheProgram);
            AddToolInformation(TheProgram);
            AddProgramSequence(TheProgram);
            // When the base class abort flag is not set, progress is pinned to the total so the
            // report reads as complete whatever the individual increments summed to.
            if (!abort)
            {
                AppInfo.Log.LogInfo("Generated " + ElementsGenerated + " of " + ElementsToGenerate + " elements");
                ElementsGenerated = ElementsToGenerate;
            }
            AppInfo.Log.LogTrace("ProgramReportGenerator::GenerateReport() Exit");
        }

        public override int EstimateReportLength()
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::EstimateReportLength() Enter/Exit");
            // Returns a fixed value regardless of the number of program steps.
            return 2;
        }

        public override void AddImages()
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddImages() Enter");
            if (document != null && LogoCell != null)
            {
                BlockUIContainer blockUIContainer = new BlockUIContainer(Logo);
                LogoCell.Blocks.Add(blockUIContainer);
            }
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddImages() Exit");
        }

        private void CalculateElements()
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::CalculateElements() Enter");
            // Expected total is 1 + 6 + 6 + StepCount, so a three-step program gives 16.
            int elementCount = 0;
            //Tool Settings Lines + Blank Lines
            elementCount += 1; // Tool Setting Title
            elementCount += 6; // Tool Setting Detail Lines
            //Program Sequence Notes + Blank Lines
            elementCount += 6 + TheProgram.StepCount; // Program Sequence Title, Blank, Pressure Thresholds, Blank, Header Row, Actual Data
            //Make element count the number of lines generated
            ElementsToGenerate = elementCount;
            AppInfo.Log.LogInfo("Calculated " + ElementsToGenerate + " elements");
            AppInfo.Log.LogTrace("ProgramReportGenerator::CalculateElements() Exit");
        }

        private void AddTitle(MemoryToolProgram TheProgram)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddTitle() Enter");
            string theTitle = "";

            theTitle += Main.ProgrammingReport_Title_Lorvarix + ' ';
            // The tool type's TypeConverter supplies its display text, so the title shows the
            // converted name rather than a raw enum name.
            theTitle += System.ComponentModel.TypeDescriptor.GetConverter(ProgrammedGauge.ToolType).ConvertToString(ProgrammedGauge.ToolType) + ' ';
            theTitle += Main.ProgrammingReport_Title_Memory_Tool + Environment.NewLine;
            theTitle += Main.ProgrammingReport_Title_Programming_Report;

            Section section = new Section();

            Table table = new Table();
            table.CellSpacing = 0;
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            // The first column takes two thirds of the logo width, and the second column gets the
            // rest of the printable width (page width minus padding on both sides).
            table.Columns[0].Width = new GridLength((2.0 / 3.0) * LogoWidth);
            table.Columns[1].Width = new GridLength(pageWidth - (2 * pagePadding) - ((2 / 3.0) * LogoWidth));

            TableRowGroup rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            TableRow row = new TableRow();

            LogoCell = new TableCell();
            // The logo cell's line height is two thirds of the logo height, matching the scale
            // used for its column.
            LogoCell.LineHeight = LogoHeight * (2.0 / 3.0);
            row.Cells.Add(LogoCell);

            TableCell titleCell = new TableCell(new Paragraph(new Run(theTitle)) { FontSize = 20 });
            titleCell.TextAlignment = TextAlignment.Center;
            titleCell.Padding = new Thickness(0, 40, 0, 0);
            row.Cells.Add(titleCell);

            table.RowGroups[0].Rows.Add(row);
            section.Blocks.Add(table);
            document.Blocks.Add(section);

            // The whole title table counts as one element.
            ElementsGenerated++;

            AppInfo.Log.LogTrace("ProgramReportGenerator::AddTitle() Exit");
        }

        private void AddToolInformation(MemoryToolProgram TheProgram)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddToolInformation() Enter");
            // With a page width of 816, padding of 48 and a logo 96 wide, this is (816 - 96 - 64)
            // / 4 = 164 per column.
            double columnWidth = (pageWidth - (2 * pagePadding) - ((2 / 3.0) * LogoWidth)) / 4;
            // four columns so 1/4 of the width minus the padding minus the indent(image width)
            string calDate = "";
            string maxTemp = "";
            string maxPressure = "";

            Section section = new Section();
            Table table = new Table();

            section.Style = IndentedSectionStyle;

            table.CellSpacing = 0;
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            table.Columns[0].Width = new GridLength(columnWidth);
            table.Columns[1].Width = new GridLength(columnWidth);
            table.Columns[2].Width = new GridLength(columnWidth);
            table.Columns[3].Width = new GridLength(columnWidth);

            TableRowGroup rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            TableRow row = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(Main.ProgrammingReport_Tool_Information)) { FontWeight = FontWeights.Bold });
            cell.ColumnSpan = 4;
            row.Cells.Add(cell);

            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            var cal = ProgrammedGauge.Calibration;
            // Without a valid calibration, the maximum temperature, calibration date and maximum
            // pressure all show the uncalibrated label.
            if (cal != null && cal.IsValid)
            {
                maxTemp = (string)tempConvert.Convert(ProgrammedGauge.Calibration.MaxTemperature, null, null, currentCulture);
            }
            else
            {
                maxTemp = Main.ProgrammingReport_Calibration_Uncalibrated;
            }
            AddFourCellRow(Main.ProgrammingReport_Serial_Number, ProgrammedGauge.SerialNumber, Main.ProgrammingReport_Max_Temperature, maxTemp, table);

            if (cal != null && cal.IsValid)
            {
                // The calibration date uses the configured report date format.
                calDate = ProgrammedGauge.Calibration.CalibrationDate.ToString(AppCfg.Report.Formats.DateFormat);
            }
            else
            {
                calDate = Main.ProgrammingReport_Calibration_Uncalibrated;
            }


            // Program date and time are the moment the report is generated, not a value stored in
            // the gauge.
            AddFourCellRow(Main.ProgrammingReport_Calibration_Date, calDate, Main.ProgrammingReport_Program_Date, DateTime.Now.ToString(AppCfg.Report.Formats.DateFormat), table);

            if (cal != null && cal.IsValid)
            {
                maxPressure = (string)pressureConvert.Convert(ProgrammedGauge.Calibration.MaxPressure, null, null, currentCulture);
            }
            else
            {
                maxPressure = Main.ProgrammingReport_Calibration_Uncalibrated;
            }

            AddFourCellRow(Main.ProgrammingReport_Max_Pressure, maxPressure, Main.ProgrammingReport_Program_Time, DateTime.Now.ToString(AppCfg.Report.Formats.TimeFormat), table);
            // The "0,0." format prints the capacity with group separators and no decimals, e.g.
            // 1000000 as 1,000,000 in an English culture.
            AddFourCellRow(Main.ProgrammingReport_Memory_Capacity, ProgrammedGauge.SampleCapacity.ToString("0,0.") + ' ' + Main.ProgrammingReport_Samples, Main.ProgrammingReport_Login_Name, AppInfo.UserName, table);
            // The last row leaves its left pair empty so computer name lines up with the other
            // right-hand entries.
            AddFourCellRow("", "", Main.ProgrammingReport_Computer_Name, AppInfo.SystemName, table);

            section.Blocks.Add(table);
            document.Blocks.Add(section);

            // Appending the finished table counts as one more element on top of its rows.
            ElementsGenerated++;
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddToolInformation() Exit");
        }

        private void AddProgramSequence(MemoryToolProgram TheProgram)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddProgramSequence() Enter");
            StartDelayExtension startDelayConvert = new StartDelayExtension();
            ScanRateExtension scanRateConvert = new ScanRateExtension();
            double columnWidth = (pageWidth - (2 * pagePadding) - ((2 / 3.0) * LogoWidth)) / 4;
            // four columns so 1/4 of the width minus the padding minus the indent(image width)
            Section section = new Section();
            Table table = new Table();

            section.Style = IndentedSectionStyle;

            table.CellSpacing = 0;
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            table.Columns[0].Width = new GridLength(columnWidth);
            table.Columns[1].Width = new GridLength(columnWidth);
            table.Columns[2].Width = new GridLength(columnWidth);
            table.Columns[3].Width = new GridLength(columnWidth);
            table.RowGroups.Add(new TableRowGroup());

            Paragraph paragraph = new Paragraph(new Run(Main.ProgrammingReport_Program_Sequence));
            paragraph.FontWeight = FontWeights.Bold;
            TableRow row = new TableRow();
            TableCell cell = new TableCell(paragraph);
            cell.ColumnSpan = 4;
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            // A single empty cell acts as a spacer row between the title and the pressure start
            // line.
            row = new TableRow();
            cell = new TableCell(new Paragraph(new Run("")));
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            row = new TableRow();
            cell = new TableCell(new Paragraph(new Run(Main.ProgrammingReport_PressureStart)) { FontWeight = FontWeights.Bold });
            row.Cells.Add(cell);
            string thresholdType;
            // The start mode is shown only for single-step programs; any program with more steps
            // reports None, whatever its StartMode holds.
            if (TheProgram.StepCount == 1)
            {
                switch (TheProgram.StartMode)
                {
                    case ProgramStep.PressureStartModeType.Threshold:
                        thresholdType = Main.PressureStartMode_Threshold;
                        break;
                    case ProgramStep.PressureStartModeType.Trigger:
                        thresholdType = Main.PressureStartMode_Trigger;
                        break;
                    default:
                        thresholdType = Main.PressureStartMode_None;
                        break;
                }
            }
            else
            {
                thresholdType = Main.PressureStartMode_None;
            }

            cell = new TableCell(new Paragraph(new Run(thresholdType)));
            row.Cells.Add(cell);

            // The threshold value is added as a third cell only when a single-step program has a
            // start mode other than None.
            if (TheProgram.StepCount == 1 && TheProgram.StartMode != ProgramStep.PressureStartModeType.None)
            {
                cell = new TableCell(new Paragraph(new Run((string)pressureConvert.Convert(TheProgram.PressureThreshold, null, null, currentCulture))));
                row.Cells.Add(cell);
            }

            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            row = new TableRow();
            cell = new TableCell(new Paragraph(new Run("")));
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            row = new TableRow();
            cell = new TableCell(new Paragraph(new Run(Main.ProgrammingReport_Step)) { FontWeight = FontWeights.Bold });
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(Main.ProgrammingReport_Start_Delay)) { FontWeight = FontWeights.Bold });
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(Main.ProgrammingReport_Sample_Rate)) { FontWeight = FontWeights.Bold });
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(Main.ProgrammingReport_Duration)) { FontWeight = FontWeights.Bold });
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            // Each step becomes one row of step number, start delay, sample rate and duration,
            // each turned into text by its converter for the current culture.
            for (int i = 0; i < TheProgram.StepCount; i++)
            {
                AddFourCellRow(TheProgram.Steps[i].StepNumber.ToString(),
                    (string)startDelayConvert.Convert(TheProgram.Steps[i].StartDelay, null, null, currentCulture),
                    (string)scanRateConvert.Convert(TheProgram.Steps[i].ScanRate, null, null, currentCulture),
                    (string)durationConvert.Convert(TheProgram.Steps[i].Duration, null, null, currentCulture), table);
            }

            // An empty four-cell row separates the step table from the run-time statement and is
            // counted like any other row.
            AddFourCellRow("", "", "", "", table);

            row = new TableRow();
            DateTime date1 = DateTime.Now;
            string startDateTime = date1.ToString(AppCfg.Report.Formats.DateFormat);
            long programSamples = 0;
            long programTicks = 0;
            // Out arguments bind by position, so programTicks receives the sample total and
            // programSamples receives the tick total, which is what the TimeSpan below is built
            // from.
            CalculateProgramSamplesAndTicks(TheProgram, out programTicks, out programSamples);
            TimeSpan time1 = new TimeSpan(programSamples);
            long ticksAheadOfDate1 = date1.Ticks + time1.Ticks;
            DateTime date2;
            // DateTime.Add throws when the result passes DateTime.MaxValue, so a projected end
            // beyond it is shown as the maximum date instead.
            if (ticksAheadOfDate1 > DateTime.MaxValue.Ticks)
            {
                date2 = DateTime.MaxValue;
            }
            else
            {
                date2 = date1.Add(time1);
            }
            // The start and end use only the date format, so the statement shows days, not times
            // of day.
            string endDateTime = date2.ToString(AppCfg.Report.Formats.DateFormat);
            cell = new TableCell(new Paragraph(new Run(string.Format(Main.ProgrammingReport_Run_Time_Statement, startDateTime, endDateTime))));
            cell.ColumnSpan = 4;
            cell.TextAlignment = TextAlignment.Left;
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;

            section.Blocks.Add(table);
            document.Blocks.Add(section);

            ElementsGenerated++;
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddProgramSequence() Exit");
        }

        /// <summary>
        /// Walks the steps in order while samples remain, adding each start delay to the tick total
        /// and then as many samples as the step can take. A step at MaxDuration takes all remaining
        /// samples; any other step takes Duration / ScanRate samples, capped at what remains. The
        /// loop stops early once samples run out or abort is set, so later steps add neither delay
        /// nor samples.
        /// </summary>
        private void CalculateProgramSamplesAndTicks(MemoryToolProgram TheProgram, out long ProgramSamples, out long ProgramTicks)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::CalculateProgramSamplesAndTicks() Enter");
            long samples = ProgrammedGauge.SampleCapacity;
            ProgramSamples = 0;
            ProgramTicks = 0;
            for (int i = 0; !abort && samples > 0 && i < TheProgram.StepCount; i++)
            {
                ProgramTicks += TheProgram.Steps[i].StartDelay.Ticks;
                // With 1000 samples, a first step of 10 s delay, 60 s duration and a 1 s rate
                // takes 60 samples and 70 s; a following MaxDuration step takes the remaining 940
                // samples at its own rate.
                if (TheProgram.Steps[i].Duration.Equals(MemoryTool.MaxDuration))
                {
                    ProgramSamples += samples;
                    ProgramTicks += (samples * TheProgram.Steps[i].ScanRate.Ticks);
                    samples = 0;
                }
                else
                {
                    // Integer division truncates, so a 65 s duration at a 10 s rate allows 6
                    // samples; ScanRate must be non-zero because its ticks are the divisor.
                    long MaxSubSteps = TheProgram.Steps[i].Duration.Ticks / TheProgram.Steps[i].ScanRate.Ticks;
                    if (MaxSubSteps > samples)
                    {
                        ProgramSamples += samples;
                        ProgramTicks += (samples * TheProgram.Steps[i].ScanRate.Ticks);
                        samples = 0;
                    }
                    else
                    {
                        ProgramSamples += MaxSubSteps;
                        ProgramTicks += (MaxSubSteps * TheProgram.Steps[i].ScanRate.Ticks);
                        samples -= MaxSubSteps;
                    }
                }
            }
            AppInfo.Log.LogTrace("ProgramReportGenerator::CalculateProgramSamplesAndTicks() Exit");
        }

        /// <summary>
        /// Expects the table to already have a row group at index 0, and counts one element per row
        /// added.
        /// </summary>
        private void AddFourCellRow(string s1, string s2, string s3, string s4, Table table)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddFourCellRow() Enter: s1: " + s1 + " s2: " + s2 + " s3: " + s3 + " s4: " + s4);
            TableRow row = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(s1)));
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s2)));
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s3)));
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s4)));
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddFourCellRow() Exit");
        }

        /// <summary>
        /// Same as the four-cell helper but with two cells; it also needs row group 0 to exist and
        /// counts one element.
        /// </summary>
        private void AddTwoCellRow(string s1, string s2, Table table)
        {
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddTwoCellRow() Enter s1: " + s1 + " s2: " + s2);
            TableRow row = new TableRow();
            TableCell cell = new TableCell(new Paragraph(new Run(s1)));
            row.Cells.Add(cell);
            cell = new TableCell(new Paragraph(new Run(s2)));
            row.Cells.Add(cell);
            table.RowGroups[0].Rows.Add(row);

            ElementsGenerated++;
            AppInfo.Log.LogTrace("ProgramReportGenerator::AddTwoCellRow() Exit");
        }
    }
}
