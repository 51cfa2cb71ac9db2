/*
 * Mouse-wheel zoom that acts on mouse-down and wheel events only when the event args are marked
 * master, so events relayed to this chart from other charts are ignored.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace MemToolApp.View
{
    public class MouseWheelZoomModifierEx : MouseWheelZoomModifier
    {
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.IsMaster)
                base.OnModifierMouseDown(e);
        }
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            if (e.IsMaster)
                base.OnModifierMouseWheel(e);
        }
    }
}
