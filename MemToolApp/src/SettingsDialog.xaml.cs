/*
 * Code-behind for the settings screen: a field captures the shared AppInfo instance when the
 * control is built, and its log traces each Loaded event.
 */
namespace MemToolApp
{
    using Fenrivel.Mvvm;
    using Resx;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : ObservableUserControl
    {
        private AppInfo Info = AppInfo.Instance;

        public SettingsDialog()
        {
            InitializeComponent();

            Loaded += SettingsDialog_Loaded;
        }

        private void SettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("SettingsDialog_Loaded()");
        }
    }
}
