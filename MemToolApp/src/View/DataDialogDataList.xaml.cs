/*
 * Shows the active recording's samples in a data grid and keeps the grid's scroll position and
 * keyboard focus usable. The control reads the application-wide info, configuration and recording
 * singletons once and exposes them as properties that the XAML binds to. The grid's rows are
 * rebuilt when the recording becomes complete, and again when the pressure or temperature units
 * change after completion. Selection changes scroll the grid so the selected row sits near the
 * middle of the view. When keyboard focus arrives, the grid gets a selected row and focus is
 * passed into it or back out of it.
 */
using Fenrivel.Mvvm;
using MemToolApp.Converters;
using MemToolApp.Model;
using MemToolApp.Resx;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for DataDialogDataList.xaml
    /// </summary>
    public partial class DataDialogDataList : ObservableUserControl
    {
        public DataDialogDataList() : base()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's properties; setting the context
            // on LayoutRoot leaves the control's own DataContext to whatever its parent supplies.
            LayoutRoot.DataContext = this;
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            Recordings = RecordingManager.Instance;
            // The active recording is read once here, and the handler subscribed next listens to
            // this instance only.
            ActiveRecording = Recordings.ActiveRecording;
            ActiveRecording.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ActiveRecording_PropertyChanged);
            // Pressure and temperature settings share one handler because a change of either unit
            // needs the same grid refresh.
            Cfg.Screen.Pressure.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PorT_PropertyChanged);
            Cfg.Screen.Temperature.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PorT_PropertyChanged);
        }

        /// <summary>
        /// Reacts only to "Units", and only after the recording is complete, because before that
        /// the grid has no recording rows bound by this control.
        /// </summary>
        void PorT_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("Units"):
                    if (ActiveRecording.Complete)
                    {
                        MvvmUtils.Invoke(() =>
                        {
                            DataGrid DataListDataGrid = this.FindName("DataListDataGrid") as DataGrid;
                            // Clearing ItemsSource before reassigning the same collection forces
                            // WPF to regenerate the rows; assigning an unchanged reference would
                            // not refresh the displayed values.
                            DataListDataGrid.ItemsSource = null;
                            DataListDataGrid.ItemsSource = ActiveRecording.SampleSequence;
                        });
                    };
                    break;
            }
        }

        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }

        /// <summary>
        /// Binds the grid to the sample sequence once the recording reports Complete; while
        /// recording is still running the grid keeps its previous source.
        /// </summary>
        private void ActiveRecording_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("Complete"):
                    if (ActiveRecording.Complete)
                    {
                        MvvmUtils.Invoke(()=>
                        {
                            DataGrid DataListDataGrid = this.FindName("DataListDataGrid") as DataGrid;
                            DataListDataGrid.ItemsSource = null;
                            DataListDataGrid.ItemsSource = ActiveRecording.SampleSequence;
                        });
                    };
                    break;
            }
        }

        private void DataListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid DG = sender as DataGrid;
            if (DG != null && DG.SelectedItem != null && DG.SelectedIndex >= 0)
            {
                //determine rows visible
                int count = (int)(0.2 + ((DG.ActualHeight - DG.ColumnHeaderHeight) / DG.RowHeight));
                if (count > 0)
                {
                    int si = DG.SelectedIndex;
                    int maxi = DG.Items.Count - 1;

                    // just an extra check but just in case
                    if (si < 0 || si > maxi)
                    {
                        DG.SelectedIndex = -1; // set back to default
                        return;
                    }

                    // Half the visible rows go above the selection, so the selected row ends up
                    // near the middle of the view.
                    int InView = count / 2;

                    // With count 10 and selection 50, first is 45 and last is 53; with selection
                    // 2, first clamps to 0 and last is 8.
                    int first = si - InView;
                    if (first < 0)
                    {
                        first = 0;
                    }

                    // Stops one row short of the full count so the window fits without relying on
                    // the partially visible bottom row; last is clamped to the final item index.
                    int last = first + count - 2; // for the partial row we don't want the last row
                    if (last > maxi)
                    {
                        last = maxi;
                    }

                    // Any null item in the chosen window cancels the scroll rather than passing
                    // null to ScrollIntoView.
                    bool sane = true;
                    for (int i = first; i <= last; i++)
                    {
                        if (DG.Items[i] == null)
                        {
                            sane = false;
                            break;
                        }
                    }
                    if (sane) // some sanity
                    {
                        try
                        {
                            DG.ScrollIntoView(DG.Items[first]);
                            // Layout is updated between the two scrolls so the second
                            // ScrollIntoView works from the position the first one produced,
                            // leaving both ends of the window on screen.
                            DG.UpdateLayout();
                            DG.ScrollIntoView(DG.Items[last]);
                        }
                        catch (Exception ex)
                        {
                            // A failed scroll is logged and the selection is left as it is.
                            Info.Log.LogEx(ex, "Exception caught:", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// causes an error when visibility binding is blown away because the text is bound to the column not row, this ovrrides the handler that is set to null due to this
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling preview event handled stops the matching bubbling MouseDown
            // from reaching handlers that do not ask for handled events.
            e.Handled = true;
        }

        /// <summary>
        /// Acts only when focus moved from another element; it guarantees a selected row, scrolls
        /// to it, then either pushes focus into the row or sends it back out of the grid.
        /// </summary>
        private void DataListDataGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus != null)
            {
                DataGrid DG = sender as DataGrid;
                if (DG != null && DG.Items != null && DG.Items.Count > 0)
                {
                    if (DG.SelectedIndex == -1)
                    {
                        DG.SelectedIndex = 0;
                    }
                    DG.ScrollIntoView(DG.SelectedItem);
                    if (!(e.OldFocus is DataGridCell))
                    {
                        // ContainerFromItem returns null when the row's container has not been
                        // generated, so the null check skips the focus move in that case.
                        DataGridRow Row = (DataGridRow)DG.ItemContainerGenerator.ContainerFromItem(DG.SelectedItem);
                        if (Row != null)
                        {
                            Row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                    }
                    else if (e.NewFocus is DataGrid)
                    {
                        // When focus moves from a cell onto the grid itself, it is sent to the
                        // previous element instead of stopping on the grid.
                        this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
            }
        }
    }
}
