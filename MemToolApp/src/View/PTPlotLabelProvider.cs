/*
 * Formats chart time-axis labels as clock times. Each TimeSpan offset on the axis is added to the
 * start time of the active recording, and the result is formatted with the configured time-axis
 * format. Cursor labels keep the base TimeSpan formatting.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Core.Framework;
using SciChart.Charting.Visuals.Axes;
using MemToolApp.Model;

namespace MemToolApp.View
{
    public class PTPlotLabelProvider : TimeSpanLabelProvider
    {
        public PTPlotLabelProvider()
        {
            Cfg = AppConfig.Instance;
            Recordings = RecordingManager.Instance;
            // ActiveRecording is read once here and never reassigned, so this provider keeps the
            // recording that was active when it was built.
            ActiveRecording = Recordings.ActiveRecording;
        }

        public RecordingManager Recordings { get; private set; }
        public Recording ActiveRecording { get; private set; }
        public AppConfig Cfg { get; private set; }

        public override void Init(IAxisCore parentAxis)
        {
            base.Init(parentAxis);
        }
        public override void OnBeginAxisDraw()
        {
            base.OnBeginAxisDraw();
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // The cast assumes the axis holds TimeSpan values; for example, 90 seconds after a
            // start of 10:00:00 becomes 10:01:30 before formatting.
            TimeSpan ts = (TimeSpan)dataValue;

            DateTime dt = ActiveRecording.RecordingStartTime.Add(ts);
            string label = dt.ToString(Cfg.Screen.Formats.TimeAxisFormat);
            return label;
        }
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return base.FormatLabel(dataValue);
        }
    }

}
