/*
 * Dialog around a ProgramStepControl that records which button ended the edit. It sets
 * DialogResult to false only for Cancel; setting it closes the modal window. After ShowDialog,
 * CloseAction tells next or previous apart from OK.
 */
using System.Windows;
using CustomChromeLibrary;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for ProgramStepWindow.xaml: edits the active step of the program screen.
    /// </summary>
    public partial class ProgramStepWindow : CustomChromeWindow
    {
        public ProgramStepWindow()
        {
            InitializeComponent();
        }

        public ProgramStepControl.CloseAction CloseAction { get; private set; }

        private void ProgramStepControl_CloseRequest(ProgramStepControl.CloseAction action)
        {
            CloseAction = action;
            DialogResult = (action != ProgramStepControl.CloseAction.Cancel);
        }

        private void CustomChromeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the step editor once the window has loaded.
            ProgramStepEditControl.Focus();
        }
    }
}
