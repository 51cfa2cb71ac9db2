/*
 * Shows the active recording's events in a data grid and opens an edit window when an editable row
 * is double-clicked. The constructor binds the layout root to this control, keeps the shared app
 * info, config and recording singletons, and subscribes to change notifications from the active
 * recording and the config. A "ConfigChanged" notification or a change to the recording's event
 * total refreshes the grid. On load every binding is forced to re-evaluate. When keyboard focus
 * enters the grid, it is steered onto a selected row.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for DataDialogEvents.xaml
    /// </summary>
    public partial class DataDialogEvents : ObservableUserControl
    {
        public DataDialogEvents()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;

            Recordings = MemToolApp.Model.RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;
            // The active recording is read once, here. If the manager later hands out a different
            // recording, this control stays attached to the one captured now.
            ActiveRecording.PropertyChanged += ActiveRecording_PropertyChanged;

            Cfg.PropertyChanged += Cfg_PropertyChanged;
            
            this.Loaded += DataDialogEvents_Loaded;
        }
        void DataDialogEvents_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("DataDialogEvents_Loaded()");
            // A null property name signals that every property changed. Clearing and restoring the
            // data context then makes all layout bindings re-read their values from this control.
            OnPropertyChanged(null);

            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = this;
        }

        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }
        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }

        MemoryToolEvent _ActiveEvent;
        public MemoryToolEvent ActiveEvent
        {
            get { return _ActiveEvent; }
            set { SetValue(ref _ActiveEvent, value); }
        }

        void UpdateEvents()
        {
            // Refresh rebuilds the grid's view from its current items, so changes to events show
            // up without a new items source.
            EventsDataGrid.Items.Refresh();
        }

        private void EventsDataGrid_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            var sel = EventsDataGrid.SelectedItem as MemoryToolEvent;
            // An empty selection or a non-editable row does nothing.
            if (sel != null && sel.IsEditable)
            {
                // ActiveEvent is set before the edit window is built, and the window receives this
                // control as its constructor argument.
                ActiveEvent = sel;
                Info.Log.LogTrace("EventsDataGrid, editing event " + ActiveEvent.Summary);
                // prep dialog
                var win = new EventEditWindow(this); // param reference is to a call back for term of win 
                win.IsEdit = true;
                win.Owner = Window.GetWindow(this);
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the window closes, so the trace below is written only
                // after editing ends.
                win.ShowDialog();
                Info.Log.LogTrace("EventsDataGrid edit complete");
            }
        }

        void Cfg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Config changes are announced under the single name "ConfigChanged", and any
                // other name is ignored.
                case "ConfigChanged":
                    UpdateEvents();
                    break;
            }
        }

        void ActiveRecording_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Recording.TotalEvents):
                    UpdateEvents();
                    break;
            }
        }

        private void EventsDataGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only runs when focus arrives from another element.
            if (e.OldFocus != null)
            {
                DataGrid datagrid = sender as DataGrid;
                if (datagrid != null && datagrid.Items != null && datagrid.Items.Count > 0)
                {
                    // With nothing selected, the first row is chosen so there is a row to scroll
                    // to and focus. For example, five items with SelectedIndex -1 become
                    // SelectedIndex 0.
                    if (datagrid.SelectedIndex == -1)
                    {
                        datagrid.SelectedIndex = 0;
                    }
                    datagrid.ScrollIntoView(datagrid.SelectedItem);
                    // Focus coming from outside the cells is pushed forward from the row container
                    // into the row. If that row has no generated container, focus stays where it
                    // is.
                    if (!(e.OldFocus is DataGridCell))
                    {
                        var selectedRow = (DataGridRow)datagrid.ItemContainerGenerator.ContainerFromItem(datagrid.SelectedItem);
                        if (selectedRow != null)
                        {
                            selectedRow.MoveFocus(
                                new TraversalRequest(FocusNavigationDirection.Next));
                        }
                    }
                    else if (e.NewFocus is DataGrid)
                    {
                        this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
            }
        }
    }
}
