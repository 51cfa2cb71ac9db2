/*
 * Rubber-band zoom that starts a drag only on mouse-down events whose args are marked master,
 * ignoring events relayed from other charts.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace MemToolApp.View
{
    public class RubberBandXyZoomModifierEx : RubberBandXyZoomModifier
    {
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.IsMaster)
                base.OnModifierMouseDown(e);
        }
    }

}
