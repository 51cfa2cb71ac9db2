/*
 * Dialog that edits one ProgramStep through a hosted step editor. When the editor requests a
 * close, the window records the action and sets DialogResult, which closes the modal window: true
 * for any action but Cancel. On load, logical and keyboard focus go to the editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorvarix.MemoryToolLib;
using CustomChromeLibrary;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for ScanRateWindow.xaml
    /// </summary>
    public partial class ScanRateWindow : CustomChromeWindow
    {
        private ProgramStep _Step;

        public ScanRateWindow(ProgramStep step)
        {
            InitializeComponent();
            this.Step = step;
            this.LayoutRoot.DataContext = this;
        }
        
        public ProgramStep Step
        {
            get { return _Step; }
            set
            {
                // Assigns and notifies only when the step differs; a null current step always
                // takes the new value.
                if (_Step == null || !_Step.Equals(value))
                {
                    _Step = value;
                    OnPropertyChanged("Step");
                }
            }
        }
        
        /// <summary>
        /// Lets the caller see which action closed the dialog after ShowDialog returns.
        /// </summary>
        public ProgramStepControl.CloseAction CloseAction { get; private set; }
           
        private void ProgramStepControl_CloseRequest(ProgramStepControl.CloseAction action)
        {
            this.CloseAction = action;
            
            if (action != ProgramStepControl.CloseAction.Cancel)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
        }

        private void CustomChromeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //Focus on the program step editor.
            ProgramStepEditControl.Focus();
            System.Windows.Input.Keyboard.Focus(ProgramStepEditControl);
        }
    }
}
