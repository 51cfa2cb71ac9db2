using Fenrivel.Mvvm;
using Newtonsoft.Json;
using System;

namespace MemToolApp
{
    /// <summary>
    /// Date, time and time stamp formats, each chosen by an index into a fixed list (the settings
    /// combo boxes bind the indices). A time stamp is the time elapsed since the recording started;
    /// its index also chooses how the time axis labels the clock time.
    /// </summary>
    public class DateTimeFormats : ObservableProperties
    {
        // The settings combo boxes list these, in index order.
        public static readonly string[] DateFormatList = { "yyyy-MM-dd", "MM/dd/yyyy", "dd/MM/yyyy", "dd.MM.yyyy" };
        public static readonly string[] TimeFormatList = { "HH:mm:ss", "HH:mm:ss.fff", "hh:mm:ss tt" };
        // Per time stamp index: the units shown in headers and the time axis format, where "{0}"
        // and "{1}" stand for the date and time formats.
        public static readonly string[] TimeStampUnitList = { "d.hh:mm:ss", "s", "min", "h" };
        private static readonly string[] _TimeAxisFormats = { "{1}", "{1}", "{0} {1}", "{0} {1}" };

        private AppInfo Info = AppInfo.Instance;

        private int _DateFormatIndex;
        private int _TimeFormatIndex;
        private int _TimeStampFormatIndex;

        /// <summary>
        /// The arguments are the starting indices; Newtonsoft.Json also builds the object through
        /// this constructor, matching the arguments to the saved index properties by name.
        /// </summary>
        public DateTimeFormats(int dateFormatIndex, int timeFormatIndex, int dateTimeFormatIndex, int timeStampFormatIndex)
        {
            ForcePropertyChange = true;
            DateFormatIndex = dateFormatIndex;
            TimeFormatIndex = timeFormatIndex;
            DateTimeFormatIndex = dateTimeFormatIndex;
            TimeStampFormatIndex = timeStampFormatIndex;
            Infralution.Localization.Wpf.CultureManager.UICultureChanged += CultureManager_UICultureChanged;
            ForcePropertyChange = false;
        }

        public void Init()
        {
            DateFormatIndex = 0;
            TimeFormatIndex = 0;
            DateTimeFormatIndex = 0;
            TimeStampFormatIndex = 0;
        }

        [JsonProperty]
        public int DateFormatIndex
        {
            get { return _DateFormatIndex; }
            set
            {
                if (SetValue(ref _DateFormatIndex, value))
                {
                    Info.Log.LogInfo("Date Format = " + DateFormat);
                    OnPropertyChanged(nameof(DateFormat));
                    OnPropertyChanged(nameof(DateTimeFormat));
                    OnPropertyChanged(nameof(TimeAxisFormat));
                }
            }
        }

        [JsonProperty]
        public int TimeFormatIndex
        {
            get { return _TimeFormatIndex; }
            set
            {
                if (SetValue(ref _TimeFormatIndex, value))
                {
                    Info.Log.LogInfo("Time Format = " + TimeFormat);
                    OnPropertyChanged(nameof(TimeFormat));
                    OnPropertyChanged(nameof(DateTimeFormat));
                    OnPropertyChanged(nameof(TimeAxisFormat));
                }
            }
        }

        // The date comes before the time; the settings offer no other order.
        [JsonProperty]
        public int DateTimeFormatIndex { get; set; }

        [JsonProperty]
        public int TimeStampFormatIndex
        {
            get { return _TimeStampFormatIndex; }
            set
            {
                if (SetValue(ref _TimeStampFormatIndex, value))
                {
                    Info.Log.LogInfo("Time Stamp Units = " + TimeStampUnits);
                    OnPropertyChanged("TimeStampFormat");
                    OnPropertyChanged(nameof(TimeStampTitle));
                    OnPropertyChanged(nameof(TimeStampUnits));
                    OnPropertyChanged(nameof(TimeAxisFormat));
                }
            }
        }

        [JsonIgnore]
        public string DateFormat { get { return DateFormatList[DateFormatIndex]; } }

        [JsonIgnore]
        public string TimeFormat { get { return TimeFormatList[TimeFormatIndex]; } }

        [JsonIgnore]
        public string DateTimeFormat { get { return DateFormat + " " + TimeFormat; } }

        [JsonIgnore]
        public string TimeAxisFormat { get { return string.Format(_TimeAxisFormats[TimeStampFormatIndex], DateFormat, TimeFormat); } }

        [JsonIgnore]
        public string TimeStampTitle { get { return Resx.Main.Parameter_TimeStamp + " : " + TimeStampUnits; } }

        [JsonIgnore]
        public string TimeStampUnits { get { return TimeStampUnitList[TimeStampFormatIndex]; } }

        public string ToDateString(DateTime dateTime, IFormatProvider provider = null)
        {
            return dateTime.ToString(DateFormat, provider);
        }

        public string ToTimeString(DateTime dateTime, IFormatProvider provider = null)
        {
            return dateTime.ToString(TimeFormat, provider);
        }

        public string ToDateTimeString(DateTime dateTime, IFormatProvider provider = null)
        {
            return dateTime.ToString(DateTimeFormat, provider);
        }

        /// <summary>
        /// Example: 1 day, 2 h, 3 min and 4.5 s gives "1.02:03:04", "93784.5", "1563.075" or
        /// "26.0513" for the four time stamp formats.
        /// </summary>
        public string ToTimeStampString(TimeSpan timeStamp, IFormatProvider provider = null)
        {
            switch (TimeStampFormatIndex)
            {
                case 1:
                    return timeStamp.TotalSeconds.ToString("0.0##", provider);
                case 2:
                    return timeStamp.TotalMinutes.ToString("0.0##", provider);
                case 3:
                    return timeStamp.TotalHours.ToString("0.0###", provider);
                default:
                    return timeStamp.ToString(@"d\.hh\:mm\:ss", provider);
            }
        }

        // The time stamp title holds a translated word.
        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TimeStampTitle));
        }
    }
}
