using System;
using System.Windows;
using Fenrivel.Mvvm;
using Lorvarix.MemoryToolLib;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for ProgramStepControl.xaml: edits the ProgramStep that is its DataContext.
    /// The entries are written to the step only when the user leaves with OK, next or previous.
    /// </summary>
    public partial class ProgramStepControl : ObservableUserControl
    {
        public enum CloseAction
        {
            Cancel,
            Ok,
            NextStep,
            PreviousStep
        }

        public delegate void CloseRequestEventHandler(CloseAction action);
        /// <summary>
        /// Raised when the user leaves the editor; the host closes it.
        /// </summary>
        public event CloseRequestEventHandler CloseRequest;

        public ProgramStepControl()
        {
            InitializeComponent();
            StartModeCB.ItemsSource = Enum.GetValues(typeof(ProgramStep.PressureStartModeType));
        }

        private void RequestClose(CloseAction action)
        {
            ProgramStep step = DataContext as ProgramStep;
            if (action != CloseAction.Cancel && step != null)
            {
                step.StartDelay = StartDelayEntry.NewValue;
                step.ScanRate = ScanRateEntry.NewValue;
                step.Duration = DurationEntry.NewValue;
                step.PressureStartMode = (ProgramStep.PressureStartModeType)StartModeCB.SelectedItem;
            }
            CloseRequest?.Invoke(action);
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            RequestClose(CloseAction.Ok);
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            RequestClose(CloseAction.Cancel);
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            RequestClose(CloseAction.NextStep);
        }

        private void PreviousBtn_Click(object sender, RoutedEventArgs e)
        {
            RequestClose(CloseAction.PreviousStep);
        }
    }
}
