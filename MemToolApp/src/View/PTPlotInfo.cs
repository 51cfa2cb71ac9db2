/*
 * Pairs one recording with its pressure and temperature line series. The constructor creates a
 * fresh TimeSpan-by-double data series for each and binds it, so each recording plots into its own
 * data.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Windows;
using Fenrivel.Mvvm;
using MemToolApp.Model;

namespace MemToolApp.View
{
    public class PTPlotInfo
    {
        public Recording                     Recording;
        public FastLineRenderableSeries      PressureSeries;
        public FastLineRenderableSeries      TemperatureSeries;
        public IDataSeries                   PressureData;
        public IDataSeries                   TemperatureData;
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned; TimeOffset likewise starts
        /// at TimeSpan.Zero.
        /// </summary>
        public ReferenceMarker               Reference;
        public TimeSpan                      TimeOffset;

        public PTPlotInfo(Recording rec, FastLineRenderableSeries pseries, FastLineRenderableSeries tseries)
        {
            Recording = rec;

            PressureSeries = pseries;
            // AcceptsUnsortedData lets points be appended out of time order without the series
            // rejecting them.
            PressureData    = new SciChart.Charting.Model.DataSeries.XyDataSeries<TimeSpan, double>() { AcceptsUnsortedData = true };
            PressureSeries.DataSeries = PressureData;
            TemperatureSeries = tseries;
            TemperatureData = new SciChart.Charting.Model.DataSeries.XyDataSeries<TimeSpan, double>() { AcceptsUnsortedData = true };
            TemperatureSeries.DataSeries = TemperatureData;
        }
    }
}
