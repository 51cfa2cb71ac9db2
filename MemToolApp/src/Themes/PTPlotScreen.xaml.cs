namespace MemToolApp.Themes
{
    /// <summary>
    /// Interaction logic for PTPlotScreen.xaml
    /// </summary>
    public partial class PTPlotScreen
    {
        /// <summary>
        /// Code-behind only loads the XAML screen theme.
        /// </summary>
        public PTPlotScreen()
        {
            InitializeComponent();
        }
    }
}
