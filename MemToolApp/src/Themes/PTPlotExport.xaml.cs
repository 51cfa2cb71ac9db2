namespace MemToolApp.Themes
{
    /// <summary>
    /// Interaction logic for PTPlotExport.xaml
    /// </summary>
    public partial class PTPlotExport
    {
        /// <summary>
        /// Code-behind only loads the XAML export theme.
        /// </summary>
        public PTPlotExport()
        {
            InitializeComponent();
        }
    }
}
