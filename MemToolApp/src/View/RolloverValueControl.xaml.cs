/*
 * A chart rollover readout for one named series. Whenever a new SeriesInfo collection is assigned,
 * it is scanned for the entry whose SeriesName matches this control's SeriesName. That entry's X
 * value, Y value and shifted series index are copied into dependency properties that the layout
 * binds to through LayoutRoot.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Fenrivel.Mvvm;
using SciChart.Charting.Model.ChartData;

namespace MemToolApp.View
{
    /// <summary>
    /// Interaction logic for RolloverValueControl.xaml
    /// </summary>
    public partial class RolloverValueControl : ObservableUserControl
    {
        private AppInfo Info = AppInfo.Instance;
        private AppConfig Cfg = AppConfig.Instance;

        public RolloverValueControl()
        {
            InitializeComponent();

            // Only LayoutRoot gets this control as its DataContext, so the control's own
            // DataContext is still inherited from its parent for bindings set on it from outside.
            LayoutRoot.DataContext = this;
            ForcePropertyChange = true;
            ForcePropertyChange = false;
        }

        public static readonly DependencyProperty _SeriesName = DependencyProperty.Register("SeriesName", typeof(string), typeof(RolloverValueControl), new PropertyMetadata(""));
        public string SeriesName
        {
            get { return (string)GetValue(_SeriesName); }
            set { SetValue(_SeriesName, value); }
        }

        /// <summary>
        /// The change callback fires only when a different collection instance is assigned; adding
        /// or changing items in the same collection does not rerun the scan.
        /// </summary>
        public static readonly DependencyProperty _SeriesInfo = DependencyProperty.Register("SeriesInfo", typeof(ObservableCollection<SeriesInfo>), typeof(RolloverValueControl), new PropertyMetadata(null, SeriesInfoChanged));
        public ObservableCollection<SeriesInfo> SeriesInfo
        {
            get { return (ObservableCollection<SeriesInfo>)GetValue(_SeriesInfo); }
            set { SetValue(_SeriesInfo, value); }
        }

        private static void SeriesInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rvc = d as RolloverValueControl;
            var value = e.NewValue as ObservableCollection<SeriesInfo>;
            
            // Defaults used when no entry matches: a NaN Y value, a null X value, and index 0,
            // which becomes -1 after the shift below.
            double new_valueDouble = double.NaN;
            IComparable new_valueX = null;
            int new_DataSeriesIndex = 0;
            // A null NewValue, for example when the binding is cleared, is read as an empty
            // collection, so the display reads as empty.
            foreach (var seriesInfo in value ?? new ObservableCollection<SeriesInfo>())
            {
                if (seriesInfo.SeriesName == rvc.SeriesName)
                {
                    new_valueDouble = (double)seriesInfo.YValue;
                    new_valueX = seriesInfo.XValue;

                    new_DataSeriesIndex = seriesInfo.DataSeriesIndex;
                    // The first match wins; later entries with the same name are ignored.
                    break;
                }
            }
            rvc.SeriesYValue = new_valueDouble;
            rvc.SeriesXValue = new_valueX;
            // DataSeriesIndex is shifted down by one; for example, 1 gives SeriesIndex 0, and no
            // match gives -1.
            rvc.SeriesIndex = new_DataSeriesIndex - 1;
        }

        public static readonly DependencyProperty _SeriesEnable = DependencyProperty.Register("SeriesEnable", typeof(bool), typeof(RolloverValueControl), new PropertyMetadata(true));
        public bool SeriesEnable
        {
            get { return (bool)GetValue(_SeriesEnable); }
            set { SetValue(_SeriesEnable, value); }
        }

        public static readonly DependencyProperty _SeriesColor = DependencyProperty.Register("SeriesColor", typeof(Color), typeof(RolloverValueControl), new PropertyMetadata(new Color()));
        public Color SeriesColor
        {
            get { return (Color)GetValue(_SeriesColor); }
            set { SetValue(_SeriesColor, value); }
        }

        public static readonly DependencyProperty _SeriesIndex = DependencyProperty.Register("SeriesIndex", typeof(int), typeof(RolloverValueControl), new PropertyMetadata(0));
        public int SeriesIndex
        {
            get { return (int)GetValue(_SeriesIndex); }
            set { SetValue(_SeriesIndex, value); }
        }

        public static readonly DependencyProperty _SeriesXValue = DependencyProperty.Register("SeriesXValue", typeof(IComparable), typeof(RolloverValueControl), new PropertyMetadata(null));
        public IComparable SeriesXValue
        {
            get { return (IComparable)GetValue(_SeriesXValue); }
            set { SetValue(_SeriesXValue, value); }
        }

        /// <summary>
        /// NaN is the default, so the Y value reads as having no value until a matching series is
        /// found.
        /// </summary>
        public static readonly DependencyProperty _SeriesYValue = DependencyProperty.Register("SeriesYValue", typeof(double), typeof(RolloverValueControl), new PropertyMetadata(double.NaN));
        public double SeriesYValue
        {
            get { return (double)GetValue(_SeriesYValue); }
            set { SetValue(_SeriesYValue, value); }
        }
    }
}
