using System.Windows;
using System.Windows.Controls;
using MemToolApp;
using MemToolApp.ViewModel;
using CustomChromeLibrary;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for PlotCustomization.xaml
    /// </summary>
    public partial class PlotCustomization : Window
    {
        private PlotCustomizationViewModel _model;

        /// <summary>
        /// creates a new view for the specified model
        /// </summary>
        /// <param name="model">model for which this is the view</param>
        public PlotCustomization(PlotCustomizationViewModel model)
        {
            // DataContext is set before InitializeComponent so bindings resolve against the model
            // on first load.
            _model = model;

            this.DataContext = model;
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog; the OK result tells the
        /// caller to apply the chosen range.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
