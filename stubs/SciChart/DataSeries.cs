// Stand-in for SciChart's data series and rollover data (a commercial WPF chart library no registry serves):
// a series keeps the points appended to it and finds the one nearest to an X value. Points may be appended
// on another thread than the one that reads them, so each access takes the series' lock.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }
    }

    /// <summary>What the axes and series of this library read from a data series.</summary>
    internal interface IDataValues
    {
        int FindIndex(IComparable x, SearchMode searchMode);
        IComparable YAt(int index);
        IEnumerable<double> Values(bool x);
    }

    public class XyDataSeries<TX, TY> : IDataSeries, IDataValues where TX : IComparable where TY : IComparable
    {
        private readonly List<TX> _XValues;
        private readonly List<TY> _YValues;

        public XyDataSeries() : this(0)
        {
        }

        public XyDataSeries(int capacity)
        {
            _XValues = new List<TX>(capacity);
            _YValues = new List<TY>(capacity);
        }

        public string SeriesName { get; set; }
        public bool AcceptsUnsortedData { get; set; }
        public IList<TY> YValues { get { return _YValues; } }
        public IComparable XMin { get { lock (_XValues) return _XValues.Count == 0 ? default(TX) : _XValues.Min(); } }
        public IComparable XMax { get { lock (_XValues) return _XValues.Count == 0 ? default(TX) : _XValues.Max(); } }

        public void Append(TX x, TY y)
        {
            lock (_XValues)
            {
                _XValues.Add(x);
                _YValues.Add(y);
            }
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            lock (_XValues)
            {
                _XValues.AddRange(x);
                _YValues.AddRange(y);
            }
        }

        public void Clear()
        {
            lock (_XValues)
            {
                _XValues.Clear();
                _YValues.Clear();
            }
        }

        /// <summary>The index of the point whose X is nearest to x, or -1 for an empty series.</summary>
        public int FindIndex(IComparable x, SearchMode searchMode)
        {
            double target = Numbers.ToDouble(x);
            int index = -1;
            double distance = double.MaxValue;
            lock (_XValues)
            {
                for (int i = 0; i < _XValues.Count; i++)
                {
                    double d = Math.Abs(Numbers.ToDouble(_XValues[i]) - target);
                    if (d < distance)
                    {
                        index = i;
                        distance = d;
                    }
                }
            }
            return index;
        }

        IComparable IDataValues.YAt(int index)
        {
            lock (_XValues) return _YValues[index];
        }

        IEnumerable<double> IDataValues.Values(bool x)
        {
            lock (_XValues) return x ? _XValues.Select(v => Numbers.ToDouble(v)).ToList() : _YValues.Select(v => Numbers.ToDouble(v)).ToList();
        }
    }
}

namespace SciChart.Charting.Model.ChartData
{
    public class SeriesInfo
    {
        public string SeriesName { get; set; }
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public int DataSeriesIndex { get; set; }
    }

    public class ChartDataObject
    {
        public ChartDataObject()
        {
            SeriesInfo = new ObservableCollection<SeriesInfo>();
        }

        public ObservableCollection<SeriesInfo> SeriesInfo { get; private set; }
    }
}
