using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace MemToolApp.View
{
    /// <summary>
    /// X-axis drag that starts only on mouse-down events whose args are marked master, ignoring
    /// events relayed from other charts.
    /// </summary>
    public class XAxisDragModifierEx : XAxisDragModifier
    {
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.IsMaster)
                base.OnModifierMouseDown(e);
        }
    }

}
