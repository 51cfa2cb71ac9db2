/*
 * Code-behind for a program editing control. It logs when loaded and moves focus onward when Enter
 * is pressed in a text box. On a step row double-click it opens modal step windows in a loop,
 * moving the grid selection forward or back according to each window's close action. The
 * ProgramViewModel is read from DataContext, and insert clicks go to its commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fenrivel.Mvvm;

namespace MemToolApp.View
{
	/// <summary>
	/// Interaction logic for ProgramDialogEdit.xaml
	/// </summary>
	public partial class ProgramDialogEdit : ObservableUserControl
	{
        /// <summary>
        /// Caches the shared AppInfo instance, which this control uses for trace logging on load.
        /// </summary>
        private AppInfo Info = AppInfo.Instance;

		public ProgramDialogEdit()
		{
			this.InitializeComponent();
            // Loaded can fire more than once in WPF, so the trace may appear on each time the
            // control enters the visual tree.
            this.Loaded += ProgramDialogEdit_Loaded;
		}

        private void ProgramDialogEdit_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("ProgramDialogEdit_Loaded()");
        }
        private void OnKeyDownCheckForEnter(object sender, KeyEventArgs e)
        {
            // If this is for the TextBox and if the Enter key is pressed
            TextBox textbox = sender as TextBox;
            // Only a focused TextBox reacts, and e.Handled is left unset, so the key event keeps
            // routing after focus moves.
            if (textbox != null && textbox.IsFocused)
                if (e.Key == Key.Return)
                {
                    if (e.Key == Key.Return)
                    {
                        // Move the focus to the next control.
                        textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
        }


        private void ProgramStepsDataGridRow_MouseDoubleClick(object sender,RoutedEventArgs e)
        {
            // The loop below reads this view model's active step and program to decide whether
            // navigation can continue.
            ViewModel.ProgramViewModel vm = this.DataContext as ViewModel.ProgramViewModel;
            ProgramStepWindow psw = new ProgramStepWindow();
            psw.Owner = Window.GetWindow(this);
            psw.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // A fresh ProgramStepWindow is built for each pass because a closed WPF window cannot
            // be shown again. The loop continues only while the dialog returns true.
            while (psw.ShowDialog() == true)
            {
                if (psw.CloseAction == ProgramStepControl.CloseAction.NextStep)
                {
                    // With 5 steps and step 5 active, NextStep ends the loop instead of selecting
                    // past the last row.
                    if (vm.ActiveProgramStep.StepNumber != vm.ActiveProgram.StepCount)
                    {
                        ProgramStepsDataGrid.SelectedIndex++;
                        ProgramStepsDataGrid.ScrollIntoView(ProgramStepsDataGrid.SelectedItem);
                        psw = new ProgramStepWindow();
                        psw.Owner = Window.GetWindow(this);
                        psw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (psw.CloseAction == ProgramStepControl.CloseAction.PreviousStep)
                {
                    // Step number 1 is treated as the first step, so PreviousStep there ends the
                    // loop.
                    if (vm.ActiveProgramStep.StepNumber != 1)
                    {
                        ProgramStepsDataGrid.SelectedIndex--;
                        ProgramStepsDataGrid.ScrollIntoView(ProgramStepsDataGrid.SelectedItem);
                        psw = new ProgramStepWindow();
                        psw.Owner = Window.GetWindow(this);
                        psw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // Any other close action ends navigation.
                    break;
                }
            }
        }

        private void InsertBeforeBtn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ProgramViewModel vm = this.DataContext as ViewModel.ProgramViewModel;
            if(vm != null)
            {
                // The command chosen depends on whether the active step is the last one, and it
                // runs only if CanExecute allows it.
                if (vm.ActiveProgramStep.StepNumber != vm.ActiveProgram.StepCount)
                {
                    if(vm.InsertAfterSelectedStepCommand.CanExecute(null))
                        vm.InsertAfterSelectedStepCommand.Execute(null);
                }
                else if(vm.InsertBeforeSelectedStepCommand.CanExecute(null))
                    vm.InsertBeforeSelectedStepCommand.Execute(null);
                
            }
        }
	}
}
