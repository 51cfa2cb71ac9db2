/*
 * Acts as both view and view model for comparing up to two recordings on a shared time axis. The
 * constructor binds LayoutRoot to the control itself and takes the active and secondary recordings
 * from the RecordingManager singleton. UpdateState, usually entered through InitState, decides
 * which recordings are usable and picks the earliest start as the common origin. It stores each
 * recording's lag behind that origin in TimeStampOffset, then raises LoadDifferencePlot,
 * LoadPrimaryPlot or LoadSecondaryPlot so the view can build its charts. Setting TimeVisibleRange
 * afterwards keeps the visible offsets and the formatted absolute start and end strings in step
 * with the chart.
 */
using Fenrivel.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SciChart.Charting.Visuals.Axes;

using MemToolApp.Model;
using MemToolApp.ViewModel;
using Newtonsoft.Json;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace MemToolApp
{
	public partial class AnalyzeDialog : ObservableUserControl
	{
		/// <summary>
		/// Index 0 of the per-recording arrays belongs to the active recording and index 1 to the
		/// secondary one, matching how UpdateState fills them.
		/// </summary>
		public const int NRecordings = 2;

		public AppInfo Info { get; private set; }
		public AppConfig Cfg { get; private set; }
		public RecordingManager Recordings { get; private set; }
		public RecordingBrowserViewModel RecordingBrowserModel { get; private set; }
		public Recording ActiveRecording { get; private set; }
		public Recording SecondaryRecording { get; private set; }
		/// <summary>
		/// For each recording, how far its start lies after MinStartTime; UpdateState leaves at
		/// most one entry nonzero, the one for the later-starting recording.
		/// </summary>
		public TimeSpan[] TimeStampOffset { get; set; }
		/// <summary>
		/// Indexed like TimeStampOffset; InitState resets the chosen entry to TimeSpan.MinValue,
		/// the same value the constructor starts both entries with.
		/// </summary>
		public TimeSpan[] MarkerTimeStamp { get; set; }
		public RecordingResampler Resampler { get; set; }
		AnalyzeDialog _Base;
		public AnalyzeDialog Base
		{
			get { return _Base; }
			private set { SetValue(ref _Base, value, nameof(Base)); }
		}


		bool _PrimaryRecordingValid;
		public bool ActiveRecordingValid
		{
			get { return _PrimaryRecordingValid; }
			private set { SetValue(ref _PrimaryRecordingValid, value, nameof(ActiveRecordingValid)); }
		}

		bool _SecondaryRecordingValid;
		public bool SecondaryRecordingValid
		{
			get { return _SecondaryRecordingValid; }
			private set { SetValue(ref _SecondaryRecordingValid, value, nameof(SecondaryRecordingValid)); }
		}

		DateTime _MinStartTime;
		public DateTime MinStartTime
		{
			get { return GetDateTimeValue(_MinStartTime); }
			set { SetDateTimeValue(ref _MinStartTime, value, nameof(MinStartTime)); }
		}

		DateTime _MaxEndTime;
		public DateTime MaxEndTime
		{
			get { return GetDateTimeValue(_MaxEndTime); }
			set { SetDateTimeValue(ref _MaxEndTime, value, nameof(MaxEndTime)); }
		}

		bool _DifferencePlotEnabled;
		public bool DifferencePlotEnabled
		{
			get { return _DifferencePlotEnabled; }
			private set { SetValue(ref _DifferencePlotEnabled, value, nameof(DifferencePlotEnabled)); }
		}

		TimeSpan _MinVisibleTimeStamp = TimeSpan.Zero;
		public TimeSpan MinVisibleTimeStamp
		{
			get { return _MinVisibleTimeStamp; }
			set { SetValue(ref _MinVisibleTimeStamp, value, nameof(MinVisibleTimeStamp)); }
		}

		TimeSpan _MaxVisibleTimeStamp = TimeSpan.Zero;
		public TimeSpan MaxVisibleTimeStamp
		{
			get { return _MaxVisibleTimeStamp; }
			set { SetValue(ref _MaxVisibleTimeStamp, value, nameof(MaxVisibleTimeStamp)); }
		}

		List<DualDataSample> _DualSamples;
		public List<DualDataSample> DualSamples
		{
			get { return _DualSamples; }
			set { SetValue(ref _DualSamples, value, nameof(DualSamples)); }
		}

		TimeSpanRange _TimeVisibleRange;
		public TimeSpanRange TimeVisibleRange
		{
			get { return _TimeVisibleRange; }
			set
			{
				// Undefined or unchanged ranges are ignored. The equality test runs before any
				// widening, so a narrow range is widened only when it differs from the stored one.
				if (value.IsDefined && _TimeVisibleRange != value)
				{
					// Widens a range narrower than Cfg.MinTimeRange symmetrically around its
					// midpoint: with a 10 s minimum, 4 s..6 s has midpoint 5 s and half-width 5 s,
					// giving 0 s..10 s; integer division drops an odd tick.
					if ((value.Max - value.Min) < Cfg.MinTimeRange)
					{
						long hlf = Cfg.MinTimeRange.Ticks / 2;
						long avg = (value.Max.Ticks + value.Min.Ticks) / 2;
						value.Max = TimeSpan.FromTicks(avg + hlf);
						value.Min = TimeSpan.FromTicks(avg - hlf);
					}

					// Only an actual change propagates to the visible offsets and to
					// DataStartTime/DataEndTime, which are MinStartTime plus those offsets, so
					// MinStartTime must already match the current recordings.
					if (SetValue(ref _TimeVisibleRange, value, nameof(TimeVisibleRange)))
					{
						MinVisibleTimeStamp = value.Min;
						MaxVisibleTimeStamp = value.Max;
						DataStartTime = MinStartTime + value.Min;
						DataEndTime = MinStartTime + value.Max;
					}
				}
			}
		}

		DateTime _DataStartTime;
		public DateTime DataStartTime
		{
			get { return GetDateTimeValue(_DataStartTime); }
			set
			{
				// The display string is regenerated only when the stored time changes;
				// Formats_PropertyChanged relies on this by clearing the field first.
				if (SetDateTimeValue(ref _DataStartTime, value, nameof(DataStartTime)))
				{
					DataStartTimeStr = _DataStartTime.ToString(Cfg.Screen.Formats.DateTimeFormat);
				}
			}
		}

		string _DataStartTimeStr;
		public string DataStartTimeStr
		{
			get { return _DataStartTimeStr; }
			set { SetValue(ref _DataStartTimeStr, value, nameof(DataStartTimeStr)); }
		}

		DateTime _DataEndTime;
		public DateTime DataEndTime
		{
			get { return GetDateTimeValue(_DataEndTime); }
			set
			{
				if (SetDateTimeValue(ref _DataEndTime, value, nameof(DataEndTime)))
				{
					DataEndTimeStr = _DataEndTime.ToString(Cfg.Screen.Formats.DateTimeFormat);
				}
			}
		}

		string _DataEndTimeStr;
		public string DataEndTimeStr
		{
			get { return _DataEndTimeStr; }
			set { SetValue(ref _DataEndTimeStr, value, nameof(DataEndTimeStr)); }
		}

		/// <summary>
		/// Not settable from outside; RibbonPanelIsOpen copies one of these into RibbonPanelHeight
		/// whenever it changes.
		/// </summary>
		int RibbonPanelClosedHeight = 16;
		int RibbonPanelOpenedHeight = 60;

		int _RibbonPanelHeight;
		public int RibbonPanelHeight
		{
			get { return _RibbonPanelHeight; }
			protected set { SetValue(ref _RibbonPanelHeight, value, nameof(RibbonPanelHeight)); }
		}

		bool _RibbonPanelIsOpen;
		public bool RibbonPanelIsOpen
		{
			get { return _RibbonPanelIsOpen; }
			set
			{
				if (SetValue(ref _RibbonPanelIsOpen, value, nameof(RibbonPanelIsOpen)))
				{
					RibbonPanelHeight = value ? RibbonPanelOpenedHeight : RibbonPanelClosedHeight;
				}
			}
		}

		bool _ShowRibbonPanel;
		public bool ShowRibbonPanel
		{
			get { return _ShowRibbonPanel; }
			set { SetValue(ref _ShowRibbonPanel, value, nameof(ShowRibbonPanel)); }
		}

		bool _ShowPressureAxis;
		public bool ShowPressureAxis
		{
			get { return _ShowPressureAxis; }
			set { SetValue(ref _ShowPressureAxis, value, nameof(ShowPressureAxis)); }
		}

		bool _ShowTemperatureAxis;
		public bool ShowTemperatureAxis
		{
			get { return _ShowTemperatureAxis; }
			set { SetValue(ref _ShowTemperatureAxis, value, nameof(ShowTemperatureAxis)); }
		}

		bool _ShowPressureDiff;
		public bool ShowPressureDiff
		{
			get { return _ShowPressureDiff; }
			set { SetValue(ref _ShowPressureDiff, value, nameof(ShowPressureDiff)); }
		}

		bool _ShowTemperatureDiff;
		public bool ShowTemperatureDiff
		{
			get { return _ShowTemperatureDiff; }
			set { SetValue(ref _ShowTemperatureDiff, value, nameof(ShowTemperatureDiff)); }
		}

		TimeSpan _SelectedTimeStamp = TimeSpan.Zero;
		public TimeSpan SelectedTimeStamp
		{
			get { return _SelectedTimeStamp; }
			set
			{
				// Keeps SelectedIndex pointing into DualSamples; until a difference plot has been
				// loaded, the list is the empty one created by the constructor.
				if (SetValue(ref _SelectedTimeStamp, value, nameof(SelectedTimeStamp)))
				{
					SelectedIndex = RecordingResampler.GetDualSampleIndex(DualSamples, value);
				}
			}
		}

		int _SelectedIndex;
		public int SelectedIndex
		{
			get { return _SelectedIndex; }
			set { SetValue(ref _SelectedIndex, value, nameof(SelectedIndex)); }
		}


		public AnalyzeDialog()
		{
			InitializeComponent();
			// The control serves as its own binding source for the XAML under LayoutRoot.
			LayoutRoot.DataContext = this;
			Base = this;

			Info = AppInfo.Instance;
			Cfg = AppConfig.Instance;
			Recordings = RecordingManager.Instance;
			// Both recordings are captured once and their handlers attached right away, so
			// RecordingManager must already provide both; later calls keep working on these same
			// objects.
			ActiveRecording = Recordings.ActiveRecording;
			SecondaryRecording = Recordings.SecondaryRecording;
			RecordingBrowserModel = new RecordingBrowserViewModel(Info);

			Recordings.PropertyChanged += Recordings_PropertyChanged;
			ActiveRecording.PropertyChanged += ActiveRecordingChangeHandler;
			SecondaryRecording.PropertyChanged += SecondaryRecordingChangeHandler;
			Cfg.Screen.Formats.PropertyChanged += Formats_PropertyChanged;

			// ForcePropertyChange is on only for these initial assignments and is switched off
			// again at the end of the constructor.
			ForcePropertyChange = true;
			TimeStampOffset = new TimeSpan[NRecordings] { TimeSpan.Zero, TimeSpan.Zero };
			// Until UpdateState runs, MinStartTime is a fixed value and MaxEndTime equals it, so
			// the time span is zero.
			MinStartTime = new DateTime(2016, 1, 1);
			MaxEndTime = MinStartTime;
			MarkerTimeStamp = new TimeSpan[NRecordings] { TimeSpan.MinValue, TimeSpan.MinValue };
			Resampler = new RecordingResampler();
			DualSamples = new List<DualDataSample>();

			// Opening the ribbon here also sets RibbonPanelHeight to the opened height through the
			// IsOpen setter.
			RibbonPanelIsOpen = true;
			ShowRibbonPanel = false;
			ShowPressureAxis = true;
			ShowTemperatureAxis = true;
			ShowPressureDiff = true;
			ShowTemperatureDiff = true;

			ForcePropertyChange = false;
		}


		/// <summary>
		/// Recomputes the shared time base from the current recordings. referenceOffset shifts the
		/// secondary recording only when init is false; init instead clears the marker at
		/// recordingindex and, when both recordings are usable, reassigns the resampler roles. With
		/// neither recording usable, the time bounds keep their previous values and no plot
		/// notification is raised.
		/// </summary>
		public void UpdateState(TimeSpan referenceOffset, bool init = false, int recordingindex = 0)
		{
			Info.Log.LogTrace($"AnalyzeDialog.UpdateState({referenceOffset}, {init.ToString()}, {recordingindex}");

			// Offsets are rebuilt from scratch on every call; only the branch where both
			// recordings are valid writes a nonzero value.
			TimeStampOffset[0] = TimeSpan.Zero;
			TimeStampOffset[1] = TimeSpan.Zero;

			// A recording counts as usable only when it is complete and holds data.
			ActiveRecordingValid = ActiveRecording.Complete && ActiveRecording.HasData;
			SecondaryRecordingValid = SecondaryRecording.Complete && SecondaryRecording.HasData;
			Info.Log.LogInfo($"    ActiveValid=" + ActiveRecordingValid.ToString() + $", SecondaryValid=" + SecondaryRecordingValid.ToString());
			if (init)
				MarkerTimeStamp[recordingindex] = TimeSpan.MinValue;
			else
			{
				// The shift is added to the stored start time, so it accumulates: two calls with
				// +5 s move a start of 10:00:00 to 10:00:10, and the bounds below use the shifted
				// start.
				if (SecondaryRecordingValid)
				{
					// difference
					SecondaryRecording.RecordingStartTime += referenceOffset;
				}
			}
			// With one usable recording, its own start and end bound the axis and both offsets
			// stay zero.
			if (ActiveRecordingValid && !SecondaryRecordingValid)
			{
				MinStartTime = ActiveRecording.RecordingStartTime;
				MaxEndTime = ActiveRecording.RecordingEndTime;
				Info.Log.LogInfo($"    0 Active Start=" + ActiveRecording.RecordingStartTime);
			}
			else if (!ActiveRecordingValid && SecondaryRecordingValid)
			{
				MinStartTime = SecondaryRecording.RecordingStartTime;
				MaxEndTime = SecondaryRecording.RecordingEndTime;
				Info.Log.LogInfo($"    1 Second Start=" + SecondaryRecording.RecordingStartTime);
			}
			else if (ActiveRecordingValid && SecondaryRecordingValid)
			{
				Info.Log.LogInfo($"    2 Active Start=" + ActiveRecording.RecordingStartTime + $", Second Start=" + SecondaryRecording.RecordingStartTime);
				// Example: the active recording starts at 10:00:00 and the secondary at 10:00:30
				// and ends later. MinStartTime becomes 10:00:00, TimeStampOffset[1] is 30 s and
				// MaxEndTime comes from the secondary. Equal starts take this branch and leave
				// both offsets zero.
				if (ActiveRecording.RecordingStartTime <= SecondaryRecording.RecordingStartTime)
				{
					MinStartTime = ActiveRecording.RecordingStartTime;
					TimeStampOffset[1] = SecondaryRecording.RecordingStartTime - MinStartTime;
				}
				else
				{
					MinStartTime = SecondaryRecording.RecordingStartTime;
					TimeStampOffset[0] = ActiveRecording.RecordingStartTime - MinStartTime;
				}
				if (ActiveRecording.RecordingEndTime >= SecondaryRecording.RecordingEndTime)
				{
					MaxEndTime = ActiveRecording.RecordingEndTime;
				}
				else
				{
					MaxEndTime = SecondaryRecording.RecordingEndTime;
				}
			}
			Info.Log.LogInfo($"    MinStart=" + MinStartTime + $", MaxEnd=" + MaxEndTime);
			Info.Log.LogInfo($"    Offset[0]=" + TimeStampOffset[0] + $", Offset[1]=" + TimeStampOffset[1]);

			// The visible bounds are set directly rather than through TimeVisibleRange. As a
			// result, TimeVisibleRange and the DataStartTime/DataEndTime strings keep their old
			// values until the range is next assigned.
			MinVisibleTimeStamp = TimeSpan.Zero;
			MaxVisibleTimeStamp = MaxEndTime - MinStartTime;
			Cfg.DifferenceStartTime = MinStartTime; // initial state

			DifferencePlotEnabled = ActiveRecordingValid && SecondaryRecordingValid;
			if (DifferencePlotEnabled)
			{
				// Resampler roles are set only on init, so a plain UpdateState reuses the pairing
				// from the last InitState, resampling the secondary recording against the active
				// one.
				if (init)
				{
					Resampler.SourceRecording = SecondaryRecording;
					Resampler.ReferenceRecording = ActiveRecording;
				}
				// DualSamples is refilled before the notification so listeners for
				// LoadDifferencePlot find the new samples already in place.
				DualSamples = Resampler.GetDualSamples(false);
				Info.Log.LogInfo($"    DualSample count=" + DualSamples.Count);
				Info.Log.LogInfo($"    LoadDifferencePLot");
				// These names are not properties but signals on PropertyChanged; at most one of
				// the three is raised per call.
				OnPropertyChanged("LoadDifferencePlot");
			}
			else if (ActiveRecordingValid)
			{
				Info.Log.LogInfo($"    LoadPrimaryPLot");
				OnPropertyChanged("LoadPrimaryPlot");
			}
			else if (SecondaryRecordingValid)
			{
				Info.Log.LogInfo($"    LoadSecondaryPLot");
				OnPropertyChanged("LoadSecondaryPlot");
			}
		}

		public void BrowseSecondaryRecording()
		{
			Info.Log.LogInfo("BrowseSecondaryRecording()");

			// A null result means nothing was chosen, in which case nothing is added and only a
			// log line is written.
			var rec = RecordingBrowserModel.ShowBrowserDialog(Application.Current.MainWindow);
			if (rec != null)
			{
				Info.Log.LogInfo("BrowseSecondaryRecording(): Opened: " + rec.Summary);
				Recordings.AddRecording(rec, false);
			}
			else
			{
				Info.Log.LogInfo("BrowseSecondaryRecording(): No Recording opened");
			}
		}

		/// <summary>
		/// Full reset for a newly loaded recording: no shift is applied, the marker at
		/// recordingindex is cleared, and the resampler roles are reassigned.
		/// </summary>
		public void InitState(int recordingindex)
		{
			UpdateState(TimeSpan.Zero, true, recordingindex);
		}

		private void RibbonPanelCloseButton_Click(object sender, RoutedEventArgs e)
		{
			RibbonPanelIsOpen = false;
		}

		private void RibbonPanelOpenButton_Click(object sender, RoutedEventArgs e)
		{
			RibbonPanelIsOpen = true;
		}

		void Formats_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			case "DateTimeFormat":
				// Both backing fields are cleared first so the following assignments count as
				// changes. The strings are then rebuilt with the new DateTimeFormat even though
				// the times themselves are unchanged.
				_DataStartTime = DateTime.MinValue;
				_DataEndTime = DateTime.MinValue;
				DataStartTime = MinStartTime + MinVisibleTimeStamp;
				DataEndTime = MinStartTime + MaxVisibleTimeStamp;
				break;
			}
		}

		void Recordings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			case "ActiveRecordingIndex":
				if (Recordings.ActiveRecordingIndex >= 0)
				{
					if (Recordings.ActiveRecording.HasData)
					{
					}
				}
				break;
			case "SecondaryRecordingIndex":
				if (Recordings.SecondaryRecordingIndex >= 0)
				{
					if (Recordings.SecondaryRecording.HasData)
					{
					}
				}
				break;
			}
		}

		void ActiveRecordingChangeHandler(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			case "Recording":
				break;
			}
		}

		void SecondaryRecordingChangeHandler(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			case "Recording":
				break;
			}
		}
	}
}
