/*
 * Holds one event in a recording, such as a note, recording start or stop, power interruption or
 * threshold crossing. Each event carries the pressure, temperature and depth readings tied to it.
 * Each stored property goes through SetValue on the ObservableProperties base so listeners hear of
 * changes. Each is also marked for both Newtonsoft JSON and protobuf-net serialization. The
 * constructor fills every field from optional arguments. IsEditable, PressureGradient and
 * TemperatureGradient are left out of both serialized forms.
 */
using Newtonsoft.Json;
using ProtoBuf;
using Lorvarix.MemoryToolLib.Utils;
using System;

namespace Lorvarix.MemoryToolLib
{
    [Serializable()]
    [ProtoContract()]
    public class MemoryToolEvent : ObservableProperties
    {
        public const int MaxOrientation = 7;

        /// <summary>
        /// Members are numbered implicitly from Note = 0, and both serializers store the number. A
        /// new member must go at the end so saved events keep their meaning.
        /// </summary>
        public enum EventType : int
        {
            Note = 0,
            StartRecording,
            StopRecording,
            PowerInterrupt,
            JobStart,
            JobEnd,
            Depth,
            PressureGradient,
            TemperatureGradient,
            AboveThreshold,
            BelowThreshold
        };

        /// <summary>
        /// The parameterless constructor also serves serializers and gives a zero-time Note with
        /// NaN depth.
        /// </summary>
        public MemoryToolEvent()
            : this(TimeSpan.Zero, EventType.Note)
        { }

        public MemoryToolEvent(
            TimeSpan timestamp, 
            EventType type = EventType.Note, 
            double pressure = 0.0, 
            double temperature = 0.0,
            double depth = Double.NaN,
            double pointPressure = 0.0,
            double pointTemperature = 0.0,
            double minPressure = 0.0,
            double minTemperature = 0.0,
            double maxPressure = 0.0,
            double maxTemperature = 0.0,
            double avgPressure = 0.0,
            double avgTemperature = 0.0,
            TimeSpan? eventDuration = null
        )
        {
            // ForcePropertyChange is raised only while the constructor sets the initial values and
            // is cleared at the end, so later setters run with it false.
            ForcePropertyChange = true;

            TimeStamp = timestamp;
            Type = type;
            Pressure = pressure;
            Temperature = temperature;
            // Depth defaults to NaN, unlike the other readings, which default to 0.0.
            Depth = depth;

            EventNumber = 0;
            Description = "";

            PointPressure = pointPressure;
            PointTemperature = pointTemperature;
            MinPressure = minPressure;
            MinTemperature = minTemperature;
            MaxPressure = maxPressure;
            MaxTemperature = maxTemperature;
            AveragePressure = avgPressure;
            AverageTemperature = avgTemperature;

            Orientation = 0;
            RecordingNumber = 0;

            // A null duration becomes zero.
            EventDuration = eventDuration.HasValue ? eventDuration.Value : TimeSpan.FromSeconds(0.0);

            ForcePropertyChange = false;
        }

        private int _EventNumber;
        /// <summary>
        /// ProtoMember numbers identify fields in stored protobuf data. Each number must stay
        /// unique and unchanged, and a new property needs an unused number.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(1)]
        public int EventNumber
        {
            get { return _EventNumber; }
            set { SetValue(ref _EventNumber, value); }
        }

        private EventType _Type;
        [JsonProperty()]
        [ProtoMember(2)]
        public EventType Type
        {
            get { return _Type; }
            // IsEditable is computed from Type, so its change is raised here whenever SetValue
            // reports that Type changed.
            set { if (SetValue(ref _Type, value)) OnPropertyChanged("IsEditable"); }
        }

        private string _Description;
        [JsonProperty()]
        [ProtoMember(3)]
        public string Description
        {
            get { return _Description; }
            set { SetValue(ref _Description, value); }
        }

        public const string Description_Power_Interrupted = "Power Interruption";
        public const string Description_Recording_Stopped = "Recording Stopped";
        public const string Description_Recording_Started = "Recording Started";
        public const string Description_Above_Threshold = "Above Threshold";
        public const string Description_Below_Threshold = "Below Threshold";

        private TimeSpan _TimeStamp;
        [JsonProperty()]
        [ProtoMember(4)]
        public TimeSpan TimeStamp {
            get { return _TimeStamp; }
            set { SetValue(ref _TimeStamp, value); } 
        }

        private double _Pressure;
        [JsonProperty()]
        [ProtoMember(5)]
        public double Pressure
        {
            get { return _Pressure; }
            set { SetValue(ref _Pressure, value); }
        }

        private double _Temperature;
        [JsonProperty()]
        [ProtoMember(6)]
        public double Temperature
        {
            get { return _Temperature; }
            set { SetValue(ref _Temperature, value); }
        }

        private double _Depth;
        [JsonProperty()]
        [ProtoMember(7, IsRequired = true)]
        public double Depth
        {
            get { return _Depth; }
            set { SetValue(ref _Depth, value); }
        }

        private DateTime _Time;
        [JsonProperty()]
        [ProtoMember(8)]
        public DateTime Time
        {
            get { return GetDateTimeValue(_Time); }
            set { SetDateTimeValue(ref _Time, value); }
        }

        private string _Summary;
        [JsonProperty()]
        [ProtoMember(9)]
        public string Summary
        {
            get { return _Summary; }
            set { SetValue(ref _Summary, value); }
        }

        private double _PointPressure;
        [JsonProperty()]
        [ProtoMember(10)]
        public double PointPressure
        {
            get { return _PointPressure; }
            set { SetValue(ref _PointPressure, value); }
        }

        private double _PointTemperature;
        [JsonProperty()]
        [ProtoMember(11)]
        public double PointTemperature
        {
            get { return _PointTemperature; }
            set { SetValue(ref _PointTemperature, value); }
        }

        private double _AveragePressure;
        [JsonProperty()]
        [ProtoMember(12)]
        public double AveragePressure
        {
            get { return _AveragePressure; }
            set { SetValue(ref _AveragePressure, value); }
        }

        private double _AverageTemperature;
        [JsonProperty()]
        [ProtoMember(13)]
        public double AverageTemperature
        {
            get { return _AverageTemperature; }
            set { SetValue(ref _AverageTemperature, value); }
        }

        private double _MinPressure;
        [JsonProperty()]
        [ProtoMember(14)]
        public double MinPressure
        {
            get { return _MinPressure; }
            set { SetValue(ref _MinPressure, value); }
        }

        private double _MinTemperature;
        [JsonProperty()]
        [ProtoMember(15)]
        public double MinTemperature
        {
            get { return _MinTemperature; }
            set { SetValue(ref _MinTemperature, value); }
        }

        private double _MaxPressure;
        [JsonProperty()]
        [ProtoMember(16)]
        public double MaxPressure
        {
            get { return _MaxPressure; }
            set { SetValue(ref _MaxPressure, value); }
        }

        private double _MaxTemperature;
        [JsonProperty()]
        [ProtoMember(17)]
        public double MaxTemperature
        {
            get { return _MaxTemperature; }
            set { SetValue(ref _MaxTemperature, value); }
        }

        private TimeSpan _EventDuration;
        [JsonProperty()]
        [ProtoMember(18)]
        public TimeSpan EventDuration
        {
            get { return _EventDuration; }
            set { SetValue(ref _EventDuration, value); }
        }

        private int _Orientation;
        [JsonProperty()]
        [ProtoMember(19)]
        public int Orientation 
        {
            get { return _Orientation; }
            set { SetValue(ref _Orientation, value); }
        }

        private int _RecordingNumber;
        [JsonProperty()]
        [ProtoMember(20)]

        public int RecordingNumber
        {
            get { return _RecordingNumber; }
            set { SetValue(ref _RecordingNumber, value); }
        }

        [JsonIgnore()]
        public bool IsEditable
        {
            // Only Note and Depth events are editable; every other type is fixed.
            get { return Type == EventType.Note || Type == EventType.Depth; }
        }

        private double _PressureGradient;
        /// <summary>
        /// Has no ProtoMember and is JSON-ignored, so it comes back as 0 after a JSON or protobuf
        /// round trip. TemperatureGradient below behaves the same.
        /// </summary>
        [JsonIgnore()]
        public double PressureGradient
        {
            get { return _PressureGradient; }
            set { SetValue(ref _PressureGradient, value); }
        }

        private double _TemperatureGradient;
        [JsonIgnore()]
        public double TemperatureGradient
        {
            get { return _TemperatureGradient; }
            set { SetValue(ref _TemperatureGradient, value); }
        }
    }
}
