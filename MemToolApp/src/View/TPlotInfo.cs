/*
 * Holds a depth line series and a temperature line series, each bound at construction to a new
 * double-by-double data series that accepts unsorted points.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows;
using Fenrivel.Mvvm;

namespace MemToolApp.View
{
    public class TPlotInfo
    {
        public double BaseAltitude { get; set; }
        public FastLineRenderableSeries DepthSeries { get; set; }
        public FastLineRenderableSeries TemperatureSeries { get; set; }
        public IDataSeries DepthDataSeries { get; set; }
        public IDataSeries TemperatureDataSeries { get; set; }

        /// <summary>
        /// Not set by the constructor, so both offsets and QuoteDepth start at zero until a caller
        /// assigns them.
        /// </summary>
        public double DepthOffset { get; set; }
        public double TemperatureOffset { get; set; }
        public double QuoteDepth { get; set; }

        public TPlotInfo( FastLineRenderableSeries ds, FastLineRenderableSeries ts )
        {
            DepthSeries = ds;
            // Each series gets its own newly created data series, so two TPlotInfo objects never
            // share plotted points.
            DepthDataSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>() {  AcceptsUnsortedData = true };
            DepthSeries.DataSeries = DepthDataSeries;
            TemperatureSeries = ts;
            TemperatureDataSeries = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>() { AcceptsUnsortedData = true };
            TemperatureSeries.DataSeries = TemperatureDataSeries;
        }
    }
}
