/*
 * Picks up the shared AppInfo instance when constructed and, once WPF raises Loaded, writes a
 * trace line to its log; it holds no other state.
 */
using Fenrivel.Mvvm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for DataDialogQuickReport.xaml
    /// </summary>
    public partial class DataDialogQuickReport : ObservableUserControl
    {
        public DataDialogQuickReport()
        {
            InitializeComponent();
            Info = AppInfo.Instance;

            Loaded += DataDialogQuickReport_Loaded;
        }

        private void DataDialogQuickReport_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("DataDialogQuickReport_Loaded()");
        }

        public AppInfo Info
        {
            get;
            private set;
        }
    }

}
