/*
 * Prompts for a recording's name and save folder. The constructor wraps the given
 * MemoryToolRecording in a History-type RecordingViewModel, binds the window to it, and puts focus
 * and a full selection in the name box. Each name edit goes to the view model's UpdateStatus, and
 * Return moves focus to the next control. The folder button loops a folder picker until a writable
 * folder is chosen or the user gives up. OK and Cancel both close the window without setting a
 * result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using CustomChromeLibrary;
using Lorvarix.MemoryToolLib;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for RecordingPrompt.xaml
    /// </summary>
    public partial class RecordingPrompt : Window
    {
        private ViewModel.RecordingViewModel _model;

        /// <summary>
        /// create a new view
        /// </summary>
        public RecordingPrompt(MemoryToolRecording recording)
        {
            InitializeComponent();
            _model = new ViewModel.RecordingViewModel(recording, Model.Recording.RecordingType.History);
            this.DataContext = _model;
            // Focus plus select-all lets typing replace the proposed name straight away.
            this.RecordingNameBox.Focus();
            this.RecordingNameBox.SelectAll();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SavePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = this._model.Recording.DefaultSavePath;
            dlg.ShowNewFolderButton = true;

            bool complete = false;
            // Repeats until a writable folder is stored, the picker is dismissed, or the error box
            // is cancelled.
            while (!complete)
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // Probes write access by creating and deleting a randomly named file; only
                        // UnauthorizedAccessException is caught, so other I/O errors propagate.
                        string testFile = dlg.SelectedPath + "\\" + System.IO.Path.GetRandomFileName();
                        File.Create(testFile).Dispose();
                        File.Delete(testFile);
                        // The save path changes only after the probe succeeds.
                        this._model.Recording.DefaultSavePath = dlg.SelectedPath;
                        complete = true;
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        CustomMessageBox box = new CustomMessageBox(Resx.Main.RecordingPrompt_Bad_Folder_Message, Resx.Main.RecordingPrompt_Bad_Folder_Caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.OkCancel);
                        // OK on the error box reopens the picker; Cancel ends the loop and leaves
                        // the save path unchanged.
                        complete = (box.Show(Window.GetWindow(this)) == CustomMessageBoxResult.Cancel);
                    }
                }
                else
                {
                    complete = true;
                }
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            this._model.UpdateStatus(box.Text);
        }

        private void RecordingNameBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box != null)
            {
                box.SelectAll();
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                // Wrapped lets Return on the last control move focus back to the first.
                request.Wrapped = true;
                ((TextBox)sender).MoveFocus(request);
                e.Handled = true;
            }
        }


    }
}
