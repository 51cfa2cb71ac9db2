/*
 * Code-behind for a tab control that picks either a program source (new program, load from gauge,
 * open file) or a utility page (gauge calibration, firmware update, battery programming). Each
 * choice is forwarded to commands and flags on the ProgramViewModel taken from DataContext. A
 * static index remembers the last accepted tab, so a move away from a modified program can be
 * undone if the user keeps the changes. The firmware browse handlers validate a chosen file by
 * building a FirmwareImage before storing its path on the view model. The battery write,
 * read-back, date and LED handlers need the I2C bridge instance, which is fetched only when the
 * battery tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Fenrivel.Mvvm;
using MemToolApp.Model;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Lorvarix.MemoryToolLib;
using Lorvarix.MemoryToolLib.Utils;
using MemToolApp.ViewModel;
using i2cBridge;
using System.Windows.Media;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for ProgramDialog.xaml
    /// </summary>
    public partial class ProgramDialogSelect : ObservableUserControl
    {
        private AppInfo Info = AppInfo.Instance;
        private AppConfig Cfg = AppConfig.Instance;
        /// <summary>
        /// Static, so the last accepted tab index is shared by every instance of this control and
        /// survives recreating it. It is compared with the new selection to detect a real tab
        /// change, and written back to restore the previous tab when the user keeps unsaved edits.
        /// </summary>
        static int ProgramSourceTabIndex = 0;
        /// <summary>
        /// Assigned only when the battery tab is selected and null until then; the battery handlers
        /// check it before using the bridge.
        /// </summary>
        private ADM00559 I2CBridge;

        public ProgramDialogSelect()
        {
            InitializeComponent();

            this.Loaded += ProgramDialogSelect_Loaded;
        }

        private void ProgramDialogSelect_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("ProgramDialogSelect_Loaded()");
        }

        /// <summary>
        /// When Return is pressed in a focused text box, focus moves to the next control, so Enter
        /// behaves like Tab.
        /// </summary>
        private void OnKeyDownCheckForEnter(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (tb.IsFocused && e.Key == Key.Return && e.Key == Key.Return)
                {
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return;
                }
            }
        }

        private void ProgramSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Info.Log.LogTrace("ProgramSource_SelectionChanged() Enter");

            // SelectionChanged bubbles up from nested selectors such as combo boxes inside the
            // tabs; checking the source keeps those events from being treated as tab changes.
            if (e.Source is TabControl)
            {

                ProgramViewModel viewModel =  (ProgramViewModel)DataContext;
                if (viewModel != null)
                {
                    bool continueOn = true;
                    // Reselecting the current tab, or the write-back of the stored index below,
                    // arrives here with matching indexes and does nothing.
                    if (ProgramSource.SelectedIndex != ProgramSourceTabIndex)
                    {
                        // Only a modified active program triggers the confirmation; otherwise the
                        // else branch accepts the new index at once.
                        if (viewModel.ActiveProgram != null && viewModel.ActiveProgram.IsDirty == true)
                        {
                            string msg;
                            if (Cfg.CurrentUserMode == UserMode.Basic)
                            {
                                msg = Resx.Main.OnProgramCreate_Modified_Program_Message_Basic;
                            }
                            else
                            {
                                msg = Resx.Main.OnProgramCreate_Modified_Program_Message_Advanced;
                            }
                            // Any literal two-character \n sequence in the resource text becomes a
                            // real line break.
                            msg = msg.Replace("\\n", Environment.NewLine);
                            CustomMessageBox popupDialog = new CustomMessageBox(msg, Resx.Main.OnProgramCreate_Modified_Program_Caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.YesNo)
                            {
                                Owner = Window.GetWindow(this)
                            };
                            // ShowDialog blocks until the user answers, so Result is set by the
                            // time it is read.
                            popupDialog.ShowDialog();
                            if (popupDialog.Result == CustomMessageBoxResult.Yes)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged(): Discarding changes");
                                // nothing to do here, just moving forward
                                ProgramSourceTabIndex = ProgramSource.SelectedIndex;
                            }
                            else
                            {       
                                // Declining stops the event from bubbling. Writing the stored
                                // index back reselects the previous tab, which raises this handler
                                // again as a no-op.
                                e.Handled = true;
                                continueOn = false;
                                Info.Log.LogInfo("ProgramSource_SelectionChanged(): Not discarding changes");
                                // Not Saving the program
                                ProgramSource.SelectedIndex = ProgramSourceTabIndex;
                            }
                        }
                        else
                        {
                            ProgramSourceTabIndex = ProgramSource.SelectedIndex;
                        }

                        // continueOn is false only when the user kept the edits; then no command
                        // runs and the button state is left unchanged.
                        if (continueOn == true)
                        {
                            // This first chain runs a command for the source tabs. The second,
                            // separate chain below sets DisableProgramButtons for the utility
                            // tabs, and its final else enables the buttons for every other tab,
                            // including the three source tabs.
                            if (NewProgram != null && ProgramSource.SelectedItem == NewProgram)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged: New Program");

                                // Each command runs only if CanExecute allows it; a refused
                                // command leaves the tab selected with no action.
                                if (viewModel.NewProgramCommand.CanExecute(null))
                                    viewModel.NewProgramCommand.Execute(null);
                            }
                            else if (LoadGauge != null && ProgramSource.SelectedItem == LoadGauge)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged: Load Gauge");

                                if (viewModel.LoadFromGaugeCommand.CanExecute(null))
                                    viewModel.LoadFromGaugeCommand.Execute(null);
                            }
                            else if (OpenFile != null && ProgramSource.SelectedItem == OpenFile)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged: Open File");

                                if (viewModel.ResetSourceFileCommand.CanExecute(null))
                                    viewModel.ResetSourceFileCommand.Execute(null);
                            }

                            if (GaugeCalibration != null && ProgramSource.SelectedItem == GaugeCalibration)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged: Gauge Calibration");
                                viewModel.DisableProgramButtons = true;
                            }
                            else if (FirmwareUpdate != null && ProgramSource.SelectedItem == FirmwareUpdate)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged: Firmware Update");
                                viewModel.DisableProgramButtons = true;
                            }
                            else if (ProgramBattery != null && ProgramSource.SelectedItem == ProgramBattery)
                            {
                                Info.Log.LogInfo("ProgramSource_SelectionChanged: Program Battery");
                                viewModel.DisableProgramButtons = true;
                                
                                // If getting the bridge instance or filling the part number list
                                // throws, a message box is shown and I2CBridge keeps its earlier
                                // value (null on a first visit), so the battery handlers may still
                                // return early.
                                try
                                {
                                    I2CBridge = ADM00559.Instance;
                                    viewModel.PopulateBatteryPNList();
                                }
                                catch (Exception)
                                {
                                    System.Windows.MessageBox.Show("Exception while starting USB monitor for I2CBridge");
                                }
                            }

                            else
                            {
                                viewModel.DisableProgramButtons = false;
                            }
                        }

                    }
                }
            }
            Info.Log.LogTrace("ProgramSource_SelectionChanged() Exit");
        }

        private void PreviousFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;
            if (viewModel != null)
            {
                // The command runs only when a selection exists, SelectedValue is the same object
                // as SelectedItem, and that item is a non-empty string.
                if (PreviousFiles.SelectedValue != null && PreviousFiles.SelectedValue == PreviousFiles.SelectedItem
                        && ((string)PreviousFiles.SelectedItem) != "")
                {
                    if (viewModel.SelectSourceFileCommand.CanExecute(null))
                        viewModel.SelectSourceFileCommand.Execute(null);
                }
            }
        }

        //
        // BEGIN NON-MVVM FIRMWARE UPDATE STUFF
        //
        private void BrowseCurrentFirmware_Click(object sender, RoutedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = Resx.Main.ProgramDialog_FW_BrowseCurrent;
            fileDialog.Filter = "Firmware files (*.qmt)|*.qmt|All Files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.Multiselect = false;
            // With no stored path the dialog starts in the user base directory; otherwise the
            // stored file is preselected.
            if (string.IsNullOrWhiteSpace(viewModel.CurrentFirmwarePath))
                fileDialog.InitialDirectory = Info.UserBaseDir;
            else
                fileDialog.FileName = viewModel.CurrentFirmwarePath;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is cleared before validation, so a rejected or unreadable file leaves
                // it empty rather than keeping the earlier choice.
                viewModel.CurrentFirmwarePath = string.Empty;
                // Building a FirmwareImage acts as the format check, and any exception shows the
                // bad-file message. The image version must also equal the connected gauge's
                // firmware version, in either its canonical or plain string form.
                try
                {
                    // attempt to open the file as firmware image
                    FirmwareImage fw = new FirmwareImage(fileDialog.FileName);

                    // check to make sure the file is compatible with the currently connected gauge
                    if (fw.FWVersion.Equals(Model.ActiveGauge.Instance.FWVersion.ToCanonicalString()) ||
                        fw.FWVersion.Equals(Model.ActiveGauge.Instance.FWVersion.ToString()))
                        viewModel.CurrentFirmwarePath = fileDialog.FileName;
                    else
                    {
                        // On a version mismatch the current firmware path stays empty.
                        CustomMessageBox popupDialog = new CustomMessageBox(Resx.Main.ProgramDialog_FW_VersionMismatch, string.Empty, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
                        popupDialog.Show(Window.GetWindow(this));
                    }
                }
                catch (Exception)
                {
                    CustomMessageBox popupDialog = new CustomMessageBox(Resx.Main.ProgramDialog_FW_BadFile, string.Empty, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
                    popupDialog.Show(Window.GetWindow(this));
                }
            }
        }
        /// <summary>
        /// Unlike the current image, the new image only has to parse as firmware; its version is
        /// not compared with the gauge.
        /// </summary>
        private void BrowseNewFirmware_Click(object sender, RoutedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = Resx.Main.ProgramDialog_FW_BrowseNew;
            fileDialog.Filter = "Firmware files (*.qmt)|*.qmt|All Files (*.*)|*.*";
            fileDialog.FilterIndex = 1;
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.Multiselect = false;
            if (string.IsNullOrWhiteSpace(viewModel.NewFirmwarePath))
                fileDialog.InitialDirectory = Info.UserBaseDir;
            else
                fileDialog.FileName = viewModel.NewFirmwarePath;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                viewModel.NewFirmwarePath = string.Empty;
                try
                {
                    // attempt to open the file as firmware image
                    FirmwareImage fw = new FirmwareImage(fileDialog.FileName);

                    viewModel.NewFirmwarePath = fileDialog.FileName;
                }
                catch (Exception)
                {
                    CustomMessageBox popupDialog = new CustomMessageBox(Resx.Main.ProgramDialog_FW_BadFile, string.Empty, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
                    popupDialog.Show(Window.GetWindow(this));
                }
            }
        }
        /// <summary>
        /// The confirmation lists only the new image when programming a virgin device, or both the
        /// new and current images for an update. The FirmwareUpdate window opens only on Yes.
        /// </summary>
        private void UpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;
            string title = Resx.Main.FirmwareUpdate_Confirm_Title;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (viewModel.EnableVirginDeviceProgramming)
            {
                sb.AppendLine(Resx.Main.FirmwareUpdate_Confirm_Program);
                sb.Append(viewModel.NewFirmwarePath);
            }
            else
            {
                sb.AppendLine(Resx.Main.FirmwareUpdate_Confirm_Update);
                sb.AppendLine(viewModel.NewFirmwarePath);
                sb.AppendLine(Resx.Main.FirmwareUpdate_Confirm_Current);
                sb.Append(viewModel.CurrentFirmwarePath);
            }
            CustomMessageBox popupDialog = new CustomMessageBox(sb.ToString(), title, CustomMessageBoxType.QUESTION, CustomMessageBoxButtons.YesNo);
            if (popupDialog.Show(Window.GetWindow(this)) == CustomMessageBoxResult.Yes)
            {
                FirmwareUpdate progress = new FirmwareUpdate(viewModel);
                progress.ShowDialog();
            }
        }

        /// <summary>
        /// Shared by the calibration, firmware and battery tabs. Their own show or hide (the user
        /// mode) sends the selection back to New Program. Leaving the page (not visible) or coming
        /// back to it (not loaded yet) changes their visibility too, and keeps the selection.
        /// </summary>
        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && IsLoaded)
                ProgramSource.SelectedItem = NewProgram;
        }

        /// <summary>
        /// The text box colour is a hint only: red on white unless the text is exactly 9
        /// characters, black on light green when it is. Nine matches the serial bytes decoded on
        /// read-back. The text is stored on the view model whatever its length.
        /// </summary>
        private void BatterySN_Input(object sender, TextChangedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;
            var batterySNTbx = sender as TextBox;
            if (batterySNTbx.Text.Length != 9)
            {
                batterySNTbx.Foreground = new BrushConverter().ConvertFromString("Red") as SolidColorBrush;
                batterySNTbx.Background = Brushes.White;
            }
            else
            {
                batterySNTbx.Foreground = Brushes.Black;
                batterySNTbx.Background = new BrushConverter().ConvertFromString("#c6ffd8") as SolidColorBrush;
            }
            viewModel.BatterySNToWrite = batterySNTbx.Text;
        }

        private void BatteryPN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;
            var batteryPNCombobx = sender as ComboBox;
            // Stores the string form of the chosen part number for the next write.
            viewModel.BatteryPNToWrite = batteryPNCombobx.SelectedItem.ToString();
        }

        private void BatteryMFG_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;
            
            var batterMFGDate = sender as DatePicker;
            // The date is stored only once the bridge exists and a date is picked; clearing the
            // picker leaves the earlier date in place.
            if (I2CBridge != null && batterMFGDate.SelectedDate.HasValue)
            {
                viewModel.BatteryMFGDateToWrite = (DateTime)(batterMFGDate.SelectedDate);
            }
        }
        
        /// <summary>
        /// Shows the serial number, part number and manufacturing date for confirmation, then sends
        /// the view model's battery data over I2C. Without a bridge the click does nothing.
        /// </summary>
        private async void ProgramBatteryAsync_Click(object sender, RoutedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;
            if (I2CBridge == null)
                return;
            string title = Resx.Main.ProgramBattery_Confirm_Title;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(Resx.Main.ProgramBattery_Confirm_Program);
            sb.AppendLine(Resx.Main.ProgramBattery_ProgramWithSN + " " + viewModel.BatterySNToWrite);
            sb.AppendLine(Resx.Main.ProgramBattery_ProgramWithPN + " " + viewModel.BatteryPNToWrite);
            sb.Append(Resx.Main.ProgramBattery_ProgramWithMFGDate + " " + (viewModel.BatteryMFGDateToWrite).ToShortDateString());
            CustomMessageBox popupDialog = new CustomMessageBox(sb.ToString(), title, CustomMessageBoxType.QUESTION, CustomMessageBoxButtons.YesNo);
            if (popupDialog.Show(Window.GetWindow(this)) == CustomMessageBoxResult.Yes)
            {
                await I2CBridge.SendDataToI2c(viewModel.BuildSmartBatteryData());
            }
        }

        private async void ReadBackBatteryAsync(object sender, RoutedEventArgs e)
        {
            ProgramViewModel viewModel = (ProgramViewModel)DataContext;

            if (I2CBridge == null)
                return;
            string caption = Resx.Main.ReadBackBattery_Confirm_Title;
            System.Text.StringBuilder msg = new System.Text.StringBuilder();
            
            // 38 bytes cover the layout decoded below: the serial number in bytes 0–8, a 32-bit
            // seconds count in bytes 20–23, and the part number in bytes 24–37.
            byte[] i2cRxData= new byte[38];

            await I2CBridge.GetDataFromI2c(i2cRxData);

            List<byte> dataAry = new List<byte>(i2cRxData);

            // BitConverter uses the machine's byte order; for example, a count of 86400 gives one
            // day after MemoryTool.TimeZeroReference.
            TimeSpan timeSinceReference = TimeSpan.FromSeconds(BitConverter.ToUInt32(i2cRxData, 20));
            DateTime MFG_date = MemoryTool.TimeZeroReference.Add(timeSinceReference);
            // The 14-byte part number is cut at its first zero byte; for example, a zero at index
            // 6 keeps 6 bytes. A zero at index 0 gives 0, which fails the > 0 test, so all 14
            // bytes are kept.
            List<byte> PN_List = dataAry.GetRange(24, 14);
            int nullIndex = PN_List.FindIndex(findFirstNullIndex);
            if (nullIndex > 0)
                PN_List.RemoveRange(nullIndex, 14-nullIndex);

            msg.AppendLine(Resx.Main.ReadBackBattery_Info);
            // The serial number is the first 9 bytes decoded as UTF-8, with no trimming.
            msg.AppendLine(Resx.Main.ReadBackBattery_SN + " " + Encoding.UTF8.GetString(dataAry.ToArray(), 0, 9));
            msg.AppendLine(Resx.Main.ReadBackBattery_PN + " " + Encoding.UTF8.GetString(PN_List.ToArray(), 0, PN_List.Count));
            msg.Append(Resx.Main.ReadBackBattery_MFGDate + " " + MFG_date.ToShortDateString());
            CustomMessageBox popupDialog = new CustomMessageBox(msg.ToString(), caption, CustomMessageBoxType.INFO, CustomMessageBoxButtons.Ok);
            popupDialog.Show(Window.GetWindow(this));
        }

        /// <summary>
        /// Predicate for FindIndex that matches the first zero byte.
        /// </summary>
        private bool findFirstNullIndex(byte obj)
        {
            if (obj == 0x00)
                return true;
            return false;
        }

        /// <summary>
        /// Blinks the bridge LED three times, 0.3 s on and 0.3 s off, for about 1.8 s in total.
        /// Awaiting Task.Delay keeps the UI responsive while it blinks.
        /// </summary>
        private async void CheckLEDAsync_Click(object sender, RoutedEventArgs e)
        {
            if (I2CBridge == null)
                return;
            for (int i = 0; i < 3; i++)
            {
                I2CBridge.LEDOn();
                await Task.Delay(TimeSpan.FromSeconds(0.3));
                I2CBridge.LEDOff();
                await Task.Delay(TimeSpan.FromSeconds(0.3));
            }
        }
    }
}
