/*
 * Builds one depth interval from two consecutive Depth events. The earlier event fills the ...1
 * properties and the later event fills the ...2 properties. Deltas, averages, direction and the
 * pressure and temperature gradients are all derived from those two sets of values. Callers chain
 * instances by passing in the previous interval, so each new one either carries on that interval's
 * Sequence and StartTime or, when the direction changes, starts a new sequence and marks the
 * previous interval as last. Id is a display label made from StartTime in the configured time
 * format plus a direction label, and it is rebuilt when the shared format settings report a
 * TimeFormat change.
 */
using System;
using Fenrivel.Mvvm;
using Lorvarix.MemoryToolLib;

namespace MemToolApp.Model
{
	/// <summary>
	/// Stores gradient data between two consecutive events.
	/// </summary>
	public class GradientData : ObservableProperties
	{
		/// <summary>
		/// Both events must be Depth events. Otherwise every field keeps its default, Id stays
		/// null and IsValid is false. The format subscription is made before that check, so it
		/// applies either way.
		/// </summary>
		public GradientData  (MemoryToolEvent curEvent = null, MemoryToolEvent prevEvent = null, GradientData prevGradient = null)
		{
			Cfg = AppConfig.Instance;
			var formats = Cfg.Screen.Formats;
			// The format settings object is shared and can outlive this instance, so events go
			// through a listener that holds only a weak reference; subscribing
			// Format_PropertyChanged directly would keep every instance reachable for as long as
			// the settings exist.
			var listener = new WeakFormatListener(this);
			formats.PropertyChanged += listener.Handle;
			// Detach is assigned after subscribing so the listener can unhook itself from this
			// same formats object once its owner has been collected.
			listener.Detach = () => formats.PropertyChanged -= listener.Handle;

			if (curEvent == null || prevEvent == null ||
				curEvent.Type != MemoryToolEvent.EventType.Depth ||
				prevEvent.Type != MemoryToolEvent.EventType.Depth)
			{
				return;
			}

			// second element
			EventNumber2 = curEvent.EventNumber;
			TimeStamp2 = curEvent.TimeStamp;
			Depth2 = curEvent.Depth;
			Pressure2 = curEvent.Pressure;
			Temperature2 = curEvent.Temperature;

			// first element
			EventNumber1 = prevEvent.EventNumber;
			TimeStamp1 = prevEvent.TimeStamp;
			Depth1 = prevEvent.Depth;
			Pressure1 = prevEvent.Pressure;
			Temperature1 = prevEvent.Temperature;

			// IsDescending only checks whether Depth2 is greater than Depth1, so a flat interval
			// counts as not descending: after a descending interval it starts a new sequence, and
			// after an ascending one it continues it.
			if (prevGradient == null)
			{
				// First instance
				Sequence = 1;
				StartTime = prevEvent.Time;
				IsFirst = true;
			}
			else if (IsDescending != prevGradient.IsDescending)
			{
				//...   Change in movement direction - new instance
				Sequence = prevGradient.Sequence + 1;
				StartTime = prevEvent.Time;
				IsFirst = true;
				// The previous interval is changed here, so it must be the one immediately before
				// this interval for IsLast to mark the real end of its run.
				prevGradient.IsLast = true;
			}
			else
			{
				//...   Continuation of same movement direction
				Sequence = prevGradient.Sequence;
				// StartTime is carried forward from the first interval of the run, so all
				// intervals of one sequence share the time part of their Id.
				StartTime = prevGradient.StartTime;
			}

			setId();
		}

		private AppConfig Cfg { get; set; }
		public int Sequence { get; private set; }       // sequence number for gradient data

		public int EventNumber1 { get; private set; }
		public TimeSpan TimeStamp1 { get; private set; }
		public double Depth1 { get; private set; }
		public double Pressure1 { get; private set; }
		public double Temperature1 { get; private set; }

		public int EventNumber2 { get; private set; }
		public TimeSpan TimeStamp2 { get; private set; }
		public double Depth2 { get; private set; }
		public double Pressure2 { get; private set; }
		public double Temperature2 { get; private set; }

		public DateTime StartTime { get; private set; }
		public bool IsFirst { get; private set; }
		public bool IsLast { get; set; }
		public bool IsFinal { get; set; }

		/// <summary>
		/// Gradients are per unit of depth: pressure going from 1000 to 1010 while depth goes from
		/// 100 to 110 gives 10 / 10 = 1.0. When DeltaDepth is zero they return 0.0 instead of
		/// dividing by zero.
		/// </summary>
		public double PressureGradient { get { return (IsValid ? (DeltaPressure / DeltaDepth) : 0.0); } }
		public double TemperatureGradient { get { return (IsValid ? (DeltaTemperature / DeltaDepth) : 0.0); } }
		/// <summary>
		/// Descending means depth increases from the first event to the second; equal depths make
		/// both this and IsAscending false.
		/// </summary>
		public bool IsDescending { get { return Depth2 > Depth1; } }
		public bool IsAscending { get { return Depth2 < Depth1; } }
		
		public bool IsValid {get { return !(DeltaDepth == 0.0); } }

		/// <summary>
		/// Averages the tick counts with integer division, so an odd tick sum loses its half tick.
		/// </summary>
		public TimeSpan AverageTimeStamp	{ get { return new TimeSpan((TimeStamp2.Ticks + TimeStamp1.Ticks) / 2); } }
		public double AverageDepth			{ get { return (Depth2 + Depth1) / 2.0; } }
		public double AveragePressure		{ get { return (Pressure2 + Pressure1) / 2.0; } }
		public double AverageTemperature	{ get { return (Temperature2 + Temperature1) / 2.0; } }

		public TimeSpan DeltaTime			{ get { return TimeStamp2 - TimeStamp1; } }
		public double DeltaDepth			{ get { return Depth2 - Depth1; } }
		public double DeltaPressure			{ get { return Pressure2 - Pressure1; } }
		public double DeltaTemperature		{ get { return Temperature2 - Temperature1; } }

		private string _Id;
		public string Id {
			get { return _Id; }
			private set { SetValue(ref _Id, value, nameof(Id)); }
		}

		private void setId()
		{
			// Depends on StartTime, so it must run after the sequence branch has set it.
			string txt = StartTime.ToString(Cfg.Screen.Formats.TimeFormat) + " ";
			if (IsDescending)
			{
				txt += Resx.Main.GradientData_Descending_Label;
			}
			else if (IsAscending)
			{
				txt += Resx.Main.GradientData_Ascending_Label;
			}
			else
			{
				txt += Resx.Main.GradientData_Invalid_Label;
			}
			Id = txt;
		}

		private void Format_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var txt = e.PropertyName;       // avoid redundant calls for unrelated changes
			// Only a TimeFormat change alters the label; changes to other format properties are
			// ignored.
			if (txt == "TimeFormat")
			{
				setId();
			}
		}

		private sealed class WeakFormatListener
		{
			private readonly WeakReference<GradientData> _owner;
			public Action Detach;

			public WeakFormatListener(GradientData owner)
			{
				_owner = new WeakReference<GradientData>(owner);
			}

			public void Handle(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				GradientData owner;
				// Once the owner has been garbage collected, the next format change unhooks this
				// listener so it stops receiving events.
				if (_owner.TryGetTarget(out owner))
				{
					owner.Format_PropertyChanged(sender, e);
				}
				else if (Detach != null)
				{
					Detach();
				}
			}
		}
	}


	/// <summary>
	/// Sequence of consecutive gradient data intervals with the same movement direction.
	/// </summary>
	public class GradientSequence
	{
		public GradientSequence() {
			Id                 = Resx.Main.Gradient_Data_All;
			FirstEventNumber   = 0;
			// Zero lower bounds and Int32.MaxValue upper bounds make a default instance span every
			// event number and gradient index.
			LastEventNumber    = Int32.MaxValue;
			FirstGradientIndex = 0;
			LastGradientIndex  = Int32.MaxValue;
		}

		public override string ToString()
		{
			// Returns Id so the instance shows its label wherever it is rendered as text.
			return Id;  
		}

		public string Id { get; set; }
		public int FirstEventNumber { get; set; }
		public int LastEventNumber { get; set; }
		public int FirstGradientIndex { get; set; }
		public int LastGradientIndex { get; set; }
	}
}
