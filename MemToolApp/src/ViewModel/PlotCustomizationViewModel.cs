/*
 * Holds the settings for a pressure and temperature plot over time: a title, a value range and
 * tick spacing for each axis, and a configuration reference. Every setter passes its property name
 * to the inherited SetValue, so bound views can follow changes. The class does no checking or
 * coupling between values.
 */
using Fenrivel.Mvvm;
using System;

namespace MemToolApp.ViewModel
{
    public class PlotCustomizationViewModel : ObservableProperties
    {
        /// <summary>
        /// Backing fields are written only through the property setters below.
        /// </summary>
        private string _PlotTitle;
        private double _MinPressure;
        private double _MaxPressure;
        private bool _AutoTicksPressure;
        private double _MajorDeltaPressure;
        private double _MinTemperature;
        private double _MaxTemperature;
        private bool _AutoTicksTemperature;
        private double _MajorDeltaTemperature;
        private DateTime _StartTime;
        private DateTime _EndTime;
        private bool _AutoTicksTime;
        private TimeSpan _MajorDeltaTime;
        private AppConfig _Cfg;

        /// <summary>
        /// The title is stored as given; null and empty strings are accepted.
        /// </summary>
        public string PlotTitle
        {
            get { return _PlotTitle; }
            set { SetValue(ref _PlotTitle, value, nameof(PlotTitle)); }
        }

        /// <summary>
        /// Nothing checks that MinPressure is below MaxPressure, and the same holds for the
        /// temperature and time ranges.
        /// </summary>
        public double MinPressure
        {
            get { return _MinPressure; }
            set { SetValue(ref _MinPressure, value, nameof(MinPressure)); }
        }

        public double MaxPressure
        {
            get { return _MaxPressure; }
            set { SetValue(ref _MaxPressure, value, nameof(MaxPressure)); }
        }

        /// <summary>
        /// The AutoTicks flags and the MajorDelta values are stored independently. Setting one does
        /// not change the other.
        /// </summary>
        public bool AutoTicksPressure
        {
            get { return _AutoTicksPressure; }
            set { SetValue(ref _AutoTicksPressure, value, nameof(AutoTicksPressure)); }
        }

        public double MajorDeltaPressure
        {
            get { return _MajorDeltaPressure; }
            set { SetValue(ref _MajorDeltaPressure, value, nameof(MajorDeltaPressure)); }
        }

        public double MinTemperature
        {
            get { return _MinTemperature; }
            set { SetValue(ref _MinTemperature, value, nameof(MinTemperature)); }
        }

        public double MaxTemperature
        {
            get { return _MaxTemperature; }
            set { SetValue(ref _MaxTemperature, value, nameof(MaxTemperature)); }
        }

        public bool AutoTicksTemperature
        {
            get { return _AutoTicksTemperature; }
            set { SetValue(ref _AutoTicksTemperature, value, nameof(AutoTicksTemperature)); }
        }

        public double MajorDeltaTemperature
        {
            get { return _MajorDeltaTemperature; }
            set { SetValue(ref _MajorDeltaTemperature, value, nameof(MajorDeltaTemperature)); }
        }

        /// <summary>
        /// The default DateTime is returned until a time is assigned.
        /// </summary>
        public DateTime StartTime
        {
            get { return _StartTime; }
            set { SetValue(ref _StartTime, value, nameof(StartTime)); }
        }

        public DateTime EndTime
        {
            get { return _EndTime; }
            set { SetValue(ref _EndTime, value, nameof(EndTime)); }
        }

        public bool AutoTicksTime
        {
            get { return _AutoTicksTime; }
            set { SetValue(ref _AutoTicksTime, value, nameof(AutoTicksTime)); }
        }

        /// <summary>
        /// The time axis spacing is a TimeSpan, while the pressure and temperature spacings are
        /// plain doubles.
        /// </summary>
        public TimeSpan MajorDeltaTime
        {
            get { return _MajorDeltaTime; }
            set { SetValue(ref _MajorDeltaTime, value, nameof(MajorDeltaTime)); }
        }

        /// <summary>
        /// Unlike the battery view model, this setter is public, so the configuration reference can
        /// be replaced from outside.
        /// </summary>
        public AppConfig Cfg
        {
            get { return _Cfg; }
            set { SetValue(ref _Cfg, value, nameof(Cfg)); }
        }
    }
}
