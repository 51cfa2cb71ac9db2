/*
 * Window bound to a ProgramViewModel that starts the model's firmware update once the window has
 * loaded; its close button just closes it.
 */
using System.Windows;
using System.Windows.Controls;
using MemToolApp.ViewModel;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for FirmwareUpdate.xaml
    /// </summary>
    public partial class FirmwareUpdate : Window
    {
        private ProgramViewModel _model;

        public FirmwareUpdate(ProgramViewModel model)
        {
            InitializeComponent();

            _model = model;
            this.DataContext = model;

            // Starting from Loaded rather than the constructor means the window is already shown
            // when the update begins.
            this.Loaded += FirmwareUpdate_Loaded;
        }

        private void FirmwareUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            _model.UpdateFirmwareMethod();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
