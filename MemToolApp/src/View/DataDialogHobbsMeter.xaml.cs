/*
 * Exports the active recording's Hobbs meter data to a CSV file. The constructor binds the layout
 * to the control itself and takes the app info, configuration, recording manager and active
 * recording from their singletons. Clicking export opens a save dialog pre-filled with a name that
 * does not clash with an existing file. If a path comes back, ExportToCSV writes label/value rows,
 * a blank row, an optional column header, and one row per time-at-temperature entry. Value formats
 * come from the export and temperature settings in the configuration.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MemToolApp.Model;
using Fenrivel.Mvvm;

namespace MemToolApp.View
{
	/// <summary>
	/// Interaction logic for DataDialogHobbsMeter.xaml
	/// </summary>
	public partial class DataDialogHobbsMeter : ObservableUserControl
    {
        /// <summary>
        /// Exposed as properties so the XAML bindings, which resolve against this control, can
        /// reach them.
        /// </summary>
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }

        public RecordingManager Recordings { get; private set; }
        /// <summary>
        /// Captured once in the constructor, so later changes to the manager's active recording are
        /// not seen here and every export reads this recording.
        /// </summary>
        public Recording ActiveRecording { get; private set; }

        private DataDialog Base { get; set; }

		public DataDialogHobbsMeter()
        {
			this.InitializeComponent();
            this.LayoutRoot.DataContext = this;

            this.Info = AppInfo.Instance;
            this.Cfg = AppConfig.Instance;
            this.Recordings = RecordingManager.Instance;
            this.ActiveRecording = this.Recordings.ActiveRecording;
        }

        #region Event Handlers
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty result means the save dialog was cancelled, and nothing is written.
            string filepath = this.BrowseForExportFile();
            if (!string.IsNullOrEmpty(filepath))
            {
                // The configuration decides only whether the column header row is written; the
                // info rows are written either way.
                ExportToCSV(filepath, Cfg.Export.IncludeHeader);
            }
        }

        public string BrowseForExportFile()
        {
            string filepath = null;

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Title = Resx.Main.DataDialog_Export_Browser_Title;
            dlg.Filter = Resx.Main.DataDialog_Export_Browser_Filters_csv;
            dlg.FilterIndex = 1;
            dlg.AutoUpgradeEnabled = true;
            dlg.OverwritePrompt = true;
            dlg.DefaultExt = "csv";

            // Base name built from the serial number, e.g. serial 1234 gives MT_Hobbs_1234.
            string basename = "MT_Hobbs_" + this.ActiveRecording.SerialNumber;
            // Start in the folder of the recording's last export path when one is set, else in the
            // user exports folder.
            if (!string.IsNullOrEmpty(this.ActiveRecording.ExportFilePath))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(this.ActiveRecording.ExportFilePath);
            }
            else
            {
                dlg.InitialDirectory = this.Info.UserExportsDir;
            }

            string filename = basename + "." + dlg.DefaultExt;
            int i = 0;
            // Appends an increasing counter until no file of that name exists in the starting
            // folder, e.g. MT_Hobbs_1234.csv, then MT_Hobbs_1234(1).csv, then
            // MT_Hobbs_1234(2).csv. Only that folder is checked; if the user picks another folder,
            // OverwritePrompt handles any clash there.
            while (File.Exists(dlg.InitialDirectory + "\\" + filename))
            {
                filename = basename + "(" + (++i) + ")." + dlg.DefaultExt;
            }
            dlg.FileName = filename;

            // Any result other than OK leaves filepath null.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filepath = dlg.FileName;
            }

            return filepath;
        }
        #endregion

        public void ExportToCSV(string filepath, bool addHeader = true)
        {
            // Passing false for append truncates an existing file; text is written as UTF-8.
            using (StreamWriter writer = new StreamWriter(filepath, false, System.Text.Encoding.UTF8))
            {
                using (CsvHelper.CsvWriter csv = new CsvHelper.CsvWriter(writer))
                {
                    // Info block: each row is a resource label followed by its value; the date row
                    // holds the export time, not the recording time.
                    csv.WriteField(Resx.Main.ExportFile_Info_Date);
                    csv.WriteField(this.Cfg.Export.Formats.ToDateTimeString(DateTime.Now));
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.ExportFile_Info_SerialNumber);
                    csv.WriteField(this.ActiveRecording.SerialNumber);
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.ExportFile_Info_GaugeType);
                    csv.WriteField(this.ActiveRecording.ToolType.ToString());
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.ExportFile_Info_FWVersion);
                    csv.WriteField(this.ActiveRecording.FWVersion.ToString());
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.ExportFile_Info_SWVersion);
                    csv.WriteField(this.ActiveRecording.SWVersion);
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.GaugeInfo_Calibration_Date);
                    csv.WriteField(this.Cfg.Export.Formats.ToDateTimeString(this.ActiveRecording.Calibration.CalibrationDate));
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.DataDialog_HobbsMeter_TotalTime);
                    csv.WriteField(this.Cfg.Export.Formats.ToTimeStampString(this.ActiveRecording.HobbsMeter.TotalTime));
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.DataDialog_HobbsMeter_LatestJobStart);
                    csv.WriteField(this.Cfg.Export.Formats.ToDateString(this.ActiveRecording.HobbsMeter.LatestJobStart));
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.DataDialog_HobbsMeter_FirstJobStart);
                    csv.WriteField(this.Cfg.Export.Formats.ToDateString(this.ActiveRecording.HobbsMeter.FirstJobStart));
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.DataDialog_HobbsMeter_LongestJob);
                    csv.WriteField(this.Cfg.Export.Formats.ToTimeStampString(this.ActiveRecording.HobbsMeter.LongestJob));
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.DataDialog_HobbsMeter_PowerInterrupts);
                    csv.WriteField(this.ActiveRecording.HobbsMeter.TotalPowerInterrupts);
                    csv.NextRecord();
                    csv.WriteField(Resx.Main.DataDialog_HobbsMeter_JobsStarted);
                    csv.WriteField(this.ActiveRecording.HobbsMeter.TotalJobsStarted);
                    csv.NextRecord();

                    // Ending a record with no fields leaves an empty line between the info block
                    // and the table.
                    csv.NextRecord();

                    if (addHeader)
                    {
                        csv.WriteField(Cfg.Screen.Temperature.UnitsStr);
                        csv.WriteField(Resx.Main.DataDialog_HobbsMeter_TimeColumn);
                        csv.NextRecord();
                    }

                    // One row per entry, in the dictionary's enumeration order: a temperature
                    // label, then the time spent formatted as a time stamp.
                    foreach (KeyValuePair<int, TimeSpan> var in this.ActiveRecording.HobbsMeter.TimesAtTemperature)
                    {
                        // A key at or above Int16.MaxValue is labelled with "> " and the constant
                        // 210, formatted by the temperature settings, instead of its own key.
                        if (var.Key >= Int16.MaxValue)
                        {
                            csv.WriteField("> " + this.Cfg.Screen.Temperature.ToString(210, "#0"));
                        }
                        else
                        {
                            // Every other key is labelled "<= " plus the key converted and
                            // formatted with no decimals by the temperature settings.
                            csv.WriteField("<= " + this.Cfg.Screen.Temperature.ToString(var.Key, "#0"));
                        }
                        csv.WriteField(this.Cfg.Export.Formats.ToTimeStampString(var.Value));
                        csv.NextRecord();
                    }
                }
            }
        }
    }
}
