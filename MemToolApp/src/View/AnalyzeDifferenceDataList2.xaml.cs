using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Fenrivel.Mvvm;
using MemToolApp.ViewModel;
using MemToolApp.Model;
using System.Windows.Threading;

namespace MemToolApp.View
{
    /// <summary>
    /// Analyze Dialog Events
    /// </summary>
    public partial class AnalyzeDifferenceDataList2 : ObservableUserControl
    {
        private AnalyzeDialog _Base;

        public AppInfo Info { get; private set; }

        public AppConfig Cfg { get; private set; }

        public MemToolApp.Model.RecordingManager Recordings { get; private set; }

        public MemToolApp.Model.Recording ActiveRecording { get; private set; }

        public MemToolApp.Model.Recording SecondaryRecording { get; private set; }

        /// <summary>
        /// Receive DialogVeiwModel.
        /// </summary>
        public AnalyzeDialog Base
        {
            get { return _Base; }
            private set { SetValue(ref _Base, value, "Base"); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AnalyzeDifferenceDataList2()
        {
            InitializeComponent();

            // Set the DataContext initially to this object.
            LayoutRoot.DataContext = this;

            // Define Items
            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            Recordings = RecordingManager.Instance;
            ActiveRecording = Recordings.ActiveRecording;
            SecondaryRecording = Recordings.SecondaryRecording;

            // Register to the properties
            Cfg.Screen.Pressure.PropertyChanged += PorT_PropertyChanged;
            Cfg.Screen.Temperature.PropertyChanged += PorT_PropertyChanged;

            // Register to the loaded event
            this.Loaded += AnalyzeDifferenceDataList2_Loaded;
        }

        /// <summary>
        /// Catch the user configuration change and updates the bindings.
        /// </summary>
        private void PorT_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // To Refresh the bindings when a configuration can make an unidirectional binding to change.
                case "Units":
                    // Resetting ItemsSource on the UI thread rebuilds every row, so the new units
                    // are shown.
                    MvvmUtils.Invoke(() =>
                    {
                        //Get the data grid from the user control children
                        var AnalyzeDataListView = FindName("DataListDataGrid") as DataGrid;

                        //Update Units
                        var ItemWrapper = AnalyzeDataListView.ItemsSource; 
                        AnalyzeDataListView.ItemsSource = null;
                        AnalyzeDataListView.ItemsSource = ItemWrapper;
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Attach all the relevant events when this object is loaded.
        /// </summary>
        private void AnalyzeDifferenceDataList2_Loaded(object sender, RoutedEventArgs e)
        {
            // This assumes the inherited DataContext is an AnalyzeDialog; any other type makes the
            // cast throw.
            Base = (AnalyzeDialog)DataContext;

            // Avoid same registration twice
            Base.PropertyChanged -= Base_PropertyChanged;

            Base.PropertyChanged += Base_PropertyChanged;
        }


        /// <summary>
        /// Reads the plot state when the load command of the difference plot is raised.
        /// </summary>
        private void Base_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LoadDifferencePlot":  // The button to load the plot was pressed button
                    {
                        var enable = Base.DifferencePlotEnabled;
                        break;
                    }
                default:
                    break;
            }
        }

        private void DataListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null && dataGrid.SelectedItem != null && dataGrid.SelectedIndex >= 0)
            {
                // Number of rows that fit below the header; the 0.2 lets a row that is about 80%
                // visible still count. With 300 px height, 30 px header and 27 px rows the result
                // is 10.
                var rows = (int)(0.2 + (dataGrid.ActualHeight - dataGrid.ColumnHeaderHeight) / dataGrid.RowHeight);
                if (rows > 0)
                {
                    var index = dataGrid.SelectedIndex;
                    var count = dataGrid.Items.Count - 1; // for start index
                    // Selecting the first item or the last one (index Count-1, the placeholder row
                    // when adding is allowed) clears the selection and skips scrolling. The
                    // repeated event is stopped by the guard above.
                    if (index <= 0 || index >= count)
                    {
                        dataGrid.SelectedIndex = -1;    // apparently ?! somehow an empty line was selected 
                        return;
                    }
                    // The window starts half a screen above the selection so the selected row sits
                    // near the middle. With 10 rows and index 20: start 15, end 23.
                    var Half = rows / 2;
                    var start = index - Half;
                    if (start < 0)
                    {
                        start = 0;
                    }
                    // The end is a little short of a full screen so the start row stays visible.
                    // It is capped at count so Items[end] stays in range.
                    var end = start + rows - 2;
                    if (end > count)
                    {
                        end = count;
                    }
                    if (dataGrid.Items[start] != null)
                        dataGrid.ScrollIntoView(dataGrid.Items[start]);
                    // Layout runs after the first scroll so the second scroll measures from the
                    // new position.
                    dataGrid.UpdateLayout();
                    if (dataGrid.Items[end] != null)
                        dataGrid.ScrollIntoView(dataGrid.Items[end]);
                }
            }
        }

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the click from reaching the grid, so the selection
            // does not change.
            e.Handled = true;
        }
    }
}
