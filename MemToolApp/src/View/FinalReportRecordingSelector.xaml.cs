/*
 * Lists recordings in a drop-down and adds the chosen one to the final report through the data
 * context's command, then clears the selection and closes the drop-down.
 */
using MemToolApp.Model;
using MemToolApp.ViewModel;
using Fenrivel.Mvvm;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Windows.Input;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for FinalReportRecordingSelector.xaml
    /// </summary>
    public partial class FinalReportRecordingSelector : ObservableUserControl
    {
        public FinalReportRecordingSelector()
        {
            this.InitializeComponent();
        }

        private void RecordingsLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rec = RecordingsLB.SelectedItem as Recording;
            if(rec != null)
            {
                var vm = this.DataContext as MainViewModel;
                if(vm != null)
                {
                    if(vm.AddFinalReportRecordingCommand.CanExecute(rec))
                    {
                        vm.AddFinalReportRecordingCommand.Execute(rec);
                    }
                }

                // Clearing the selection lets the same recording be picked again later. It
                // re-raises this handler with no selected item, which skips the add and only
                // closes the drop-down.
                RecordingsLB.SelectedItem = null;
            }

            DropDownBtn.IsOpen = false;
        }

        /// <summary>
        /// Closes the drop-down on a click even when the selection does not change.
        /// </summary>
        private void RecordingsLB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DropDownBtn.IsOpen = false;
        }
    }
}
