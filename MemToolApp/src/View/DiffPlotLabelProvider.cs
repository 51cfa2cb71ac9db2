/*
 * Turns a TimeSpan axis value into a time of day by adding it to the configured difference start
 * time and formatting it with the configured axis format. Cursor labels keep the base TimeSpan
 * formatting.
 */
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace MemToolApp.View
{
    public class DiffPlotLabelProvider : TimeSpanLabelProvider
    {
        public DiffPlotLabelProvider()
        {
            Cfg = AppConfig.Instance;
        }

        public AppConfig Cfg
        {
            get;
            private set;
        }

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
            DateTime t0 = Cfg.DifferenceStartTime;
            TimeSpan t1 = (TimeSpan)dataValue;

            // When the summed ticks are zero or negative, the offset is skipped and the start time
            // itself is shown. This avoids a result below DateTime's minimum.
            if ((t0.Ticks + t1.Ticks) > 0)
            {
                t0 += t1;
            }

            string format = Cfg.Screen.Formats.TimeAxisFormat;
            string str = t0.ToString(format);
            return str;
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return base.FormatLabel(dataValue);
        }
    }
}
