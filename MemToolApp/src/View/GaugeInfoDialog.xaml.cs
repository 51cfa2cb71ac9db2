/*
 * Dialog control that grabs the app-wide info, configuration, active gauge and recording manager
 * singletons as properties for its XAML bindings. It also keeps the recording that is active at
 * construction time. When the configuration raises a property change, the control clears and
 * restores the layout root's data context so the shown values are refreshed. The load handler only
 * writes a trace entry.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Win32;

using Fenrivel.Mvvm;
using SciChart.Core.Events;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;

using MemToolApp.Model;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for GaugeInfoDialog.xaml
    /// </summary>
    public partial class GaugeInfoDialog : ObservableUserControl
    {
        public AppInfo Info { get; private set; }
        public AppConfig Cfg { get; private set; }

        public ActiveGauge ActiveGauge { get; protected set; }

        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }

        public GaugeInfoDialog()
        {
            InitializeComponent();

            Info = AppInfo.Instance;
            Cfg = AppConfig.Instance;
            ActiveGauge = ActiveGauge.Instance;

            Recordings = RecordingManager.Instance;
            // Read once here; nothing in this class updates it when the manager later switches its
            // active recording.
            ActiveRecording = Recordings.ActiveRecording;

            // Subscribes for the control's lifetime; this class never removes the handler.
            Cfg.PropertyChanged += Cfg_PropertyChanged;

            Loaded += GaugeInfoDialog_Loaded;
        }

        private void GaugeInfoDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Info.Log.LogTrace("GaugeInfoDialog_loaded()");
        }

        private void Cfg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Info.Log.LogTrace("GaugeInfoDialog.Cfg_PropertyChanged(" + e.PropertyName + ")");

            // Putting back the same object would not count as a change, so the context is set to
            // null first. That forces every binding under LayoutRoot to re-read its values from
            // the configuration.
            var c = this.LayoutRoot.DataContext;
            this.LayoutRoot.DataContext = null;
            this.LayoutRoot.DataContext = c;
        }
    }
}
