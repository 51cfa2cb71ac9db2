/*
 * Code-behind for the status bar; besides loading its XAML, it only writes a trace message to the
 * shared log whenever Loaded fires.
 */
namespace MemToolApp
{
    using Fenrivel.Mvvm;
    using System.Windows;

    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar : ObservableUserControl
    {
        public StatusBar()
        {
            InitializeComponent();
            Loaded += StatusBar_Loaded;
        }

        private void StatusBar_Loaded(object sender, RoutedEventArgs e)
        {
            AppInfo.Instance.Log.LogTrace("StatusBar_Loaded()");
        }
    }
}
