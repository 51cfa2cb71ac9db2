/*
 * Lets the user pick a recording either from a grid of entries or from a file dialog, writing the
 * choice into the shared view model. Two flags record which path the user took. On closing, any
 * model selection that was not confirmed is cleared, so the caller sees either metadata or a file
 * path, or neither. Double-clicking a row, OK, and a successful file pick all close the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infralution.Localization.Wpf;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Command;

using CsvHelper;
using MemToolApp.ViewModel;


namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for RecordingBrowserWindow.xaml
    /// </summary>
    public partial class RecordingBrowserWindow : Window
    {
        #region Fields

        private AppInfo _Info = AppInfo.Instance;
        private RecordingBrowserViewModel _model;
        /// <summary>
        /// Set by a grid selection and cleared by Cancel or a file pick. Read in OnClosing to
        /// decide whether SelectedRecordingMetaData survives.
        /// </summary>
        private bool _metaDataSelected;
        private bool _filePathSelected;

        #endregion


        //-------------------------------------------------------------------------
        // Constructor
        //-------------------------------------------------------------------------
        public RecordingBrowserWindow(RecordingBrowserViewModel model)
        {
            _model = model;
            _metaDataSelected = false;
            _filePathSelected = false;
            // The model is assigned before InitializeComponent so XAML bindings resolve against it
            // from the start.
            this.DataContext = model;
            InitializeComponent();

            //set RTL flow direction
            if (CultureManager.UICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }

            // Rows load after construction, so the command exists before Row_Loaded attaches it.
            RowDoubleClickCommand = new RelayCommand(RowDoubleClickMethod);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // A selection not confirmed through its own path is nulled. Cancel, or a row chosen
            // after nothing else, leaves the path null.
            if (!_filePathSelected)
            {
                _model.SelectedRecordingPath = null;
            }
            if (!_metaDataSelected)
            {
                _model.SelectedRecordingMetaData = null;
            }
        }

        #region events

        private void Row_Loaded(object sender, RoutedEventArgs e)
        {
            var eventSrc = sender as DataGridRow;
            // Each row gets its own left double-click binding that simply closes the window,
            // keeping the metadata set by the preceding selection.
            eventSrc.InputBindings.Add(new MouseBinding(RowDoubleClickCommand, new MouseGesture(MouseAction.LeftDoubleClick)));

            var row = eventSrc.Item as RecordingBrowserViewModel.RecordingBrowserData;
            if (!String.IsNullOrEmpty(row.FullPath))
            {
                eventSrc.ToolTip = row.FullPath;
            }
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var eventSrc = sender as DataGridColumnHeader;
            // DisplayIndex is the column's current on-screen position, so the model sorts by
            // position rather than by declaration order.
            _model.SortByColumnIndex(eventSrc.DisplayIndex);
        }

        private void RecordingListDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any initial selection so metadata is only recorded once the user picks a row.
            RecordingListDataGrid.SelectedIndex = -1;
        }

        private void RecordingListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = (RecordingBrowserViewModel.RecordingBrowserData)RecordingListDataGrid.SelectedItem;

            // A null item, as on deselection, is ignored and the earlier choice is kept.
            if((row!=null))
            {
                _model.SelectedRecordingMetaData = row;
                _metaDataSelected = true;
                _filePathSelected = false;
            }
        }

        public ICommand RowDoubleClickCommand { get; private set; }

        public void RowDoubleClickMethod()
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Clearing this makes OnClosing null the grid selection as well.
            _metaDataSelected = false;
            Close();
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();

            fileDlg.Title = Resx.Main.DataDialog_OpenFile;
            fileDlg.Filter = "Data files (*.qdd)|*.qdd|All Files (*.*)|*.*";
            fileDlg.FilterIndex = 1;
            fileDlg.Multiselect = false;

            // The user recordings folder is the fallback. An initial path that is an existing
            // directory is used as is, an existing file contributes its folder, and anything else
            // is ignored.
            fileDlg.InitialDirectory = _Info.UserRecordingsDir;
            if (!String.IsNullOrEmpty(_model.InitialRecordingPath))
            {
                if (System.IO.Directory.Exists(_model.InitialRecordingPath))
                {
                    fileDlg.InitialDirectory = _model.InitialRecordingPath;
                }
                else if (System.IO.File.Exists(_model.InitialRecordingPath))
                {
                    fileDlg.InitialDirectory = System.IO.Path.GetDirectoryName(_model.InitialRecordingPath);
                }
            }

            bool? result = fileDlg.ShowDialog();
            // A false or null result, such as a cancelled dialog, leaves the model and flags
            // untouched and the window open.
            if (result.HasValue)
            {
                if (result == true)
                {
                     // Open document 
                    _model.SelectedRecordingPath = fileDlg.FileName;
                    _filePathSelected = true;
                    _metaDataSelected = false;
                    Close();
                }
            }
        }

        #endregion
    }
}
