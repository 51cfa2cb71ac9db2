/*
 * Code-behind for the programming screen; apart from building its XAML content, it only writes a
 * trace entry to the shared log each time Loaded fires.
 */
namespace MemToolApp
{
    using Fenrivel.Mvvm;
    using System.Windows;

    /// <summary>
    /// Interaction logic for ProgramDialog.xaml
    /// </summary>
    public partial class ProgramDialog : ObservableUserControl
    {
        public ProgramDialog()
        {
            InitializeComponent();
            Loaded += ProgramDialog_Loaded;
        }

        private void ProgramDialog_Loaded(object sender, RoutedEventArgs e)
        {
            AppInfo.Instance.Log.LogTrace("ProgramDialog_Loaded()");
        }
    }
}
