/*
 * Code-behind for a battery list dialog. The constructor builds a BatteriesViewModel, binds it to
 * LayoutRoot and selects the first battery if there is one. Selecting a grid row makes the model
 * reload the jobs for that battery's serial number. The hide, delete and unhide-all buttons each
 * ask a Yes/No question and call the matching model method only on Yes. Any change to the model's
 * config rebinds the layout so that bindings such as the column headers are read again.
 */
using System.Linq;
using System.Windows;
using MemToolApp.ViewModel;
using System.ComponentModel;
using System.Windows.Controls;
using Fenrivel.Mvvm;
using Fenrivel.Logger;
using MemToolApp.View;

namespace MemToolApp
{
  /// <summary>
  /// Interaction logic for BatteriesDialog.xaml
  /// </summary>
  public partial class BatteriesDialog : ObservableUserControl
  {
    private BatteriesViewModel _model;

    public BatteriesDialog()
    {
      // Cfg and Info are assigned before InitializeComponent, so they already hold the singletons
      // while the XAML is being loaded.
      Cfg = AppConfig.Instance;
      Info = AppInfo.Instance;

      InitializeComponent();
      // set model
      _model = new BatteriesViewModel();
      LayoutRoot.DataContext = _model;
      // When the list is empty no row is selected, so SelectedItem stays null until the user picks
      // a row.
      if (_model.Batteries.Any())
        BatteryDataGrid.SelectedIndex = 0;

      // refresh column headers on change of Options.Display.BatteryStatus units
      _model.Cfg.PropertyChanged += Cfg_PropertyChanged;
    }

    public AppConfig Cfg { get; private set; }

    public AppInfo Info { get; private set; }

    /// <summary>
    /// This runs for every property of the model's config, not only the battery status units.
    /// </summary>
    private void Cfg_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      Info.Log.LogTrace("BatteriesDialog.Cfg_PropertyChanged(" + e.PropertyName + ")");
      // Clearing DataContext and then restoring the same object makes every binding under
      // LayoutRoot evaluate again, and that includes the column headers.
      object ctx = LayoutRoot.DataContext;
      LayoutRoot.DataContext = null;
      LayoutRoot.DataContext = ctx;
    }

    private void BatteryDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      BatteryViewRow battery = (BatteryViewRow)BatteryDataGrid.SelectedItem;
      // A selection that is not null loads the jobs of that battery, found by its serial number.
      if (battery != null)
      {
        string serialNumber = battery.SerialNumber;
        _model.RefreshJobs(serialNumber);
      }
      else
      {
        // When nothing is selected, for example after the grid empties, the model is asked for the
        // jobs of an empty serial number.
        _model.RefreshJobs(string.Empty);
      }
    }

    private void BatteryHide_Click(object sender, RoutedEventArgs e)
    {
      var battery = _model.SelectedBattery;
      // The confirmation box is shown with no owner and acts on the model's SelectedBattery.
      CustomMessageBox messageBox = new CustomMessageBox(
        Resx.Main.BatteryDialog_Hide_ConfirmMsg,
        Resx.Main.BatteryDialog_Hide_ConfirmTitle,
          CustomMessageBoxType.QUESTION, CustomMessageBoxButtons.YesNo);
      // Only Yes hides the battery; No or closing the box leaves it visible.
      if (messageBox.Show(null) == CustomMessageBoxResult.Yes)
      {
        _model.HideSelectedBattery();
      }
    }

    private void BatteryDelete_Click(object sender, RoutedEventArgs e)
    {
      var battery = _model.SelectedBattery;
      CustomMessageBox messageBox = new CustomMessageBox(
          Resx.Main.BatteryDialog_Delete_ConfirmMsg,
          Resx.Main.BatteryDialog_Delete_ConfirmTitle,
          CustomMessageBoxType.QUESTION, CustomMessageBoxButtons.YesNo);
      // Only Yes deletes the battery; any other answer leaves the list as it is.
      if (messageBox.Show(null) == CustomMessageBoxResult.Yes)
      {
        _model.DeleteSelectedBattery();
      }
    }

    private void BatteryUnhideAll_Click(object sender, RoutedEventArgs e)
    {
      var battery = _model.SelectedBattery;
      CustomMessageBox messageBox = new CustomMessageBox(
          Resx.Main.BatteryDialog_UnhideAll_ConfirmMsg,
          Resx.Main.BatteryDialog_UnhideAll_ConfirmTitle,
          CustomMessageBoxType.QUESTION, CustomMessageBoxButtons.YesNo);
      // Only Yes unhides every hidden battery; the current selection is not needed here.
      if (messageBox.Show(null) == CustomMessageBoxResult.Yes)
      {
        _model.UnhideAllBatteries();
      }
    }
  }
}
