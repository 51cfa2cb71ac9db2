using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace MemToolApp.View
{
    /// <summary>
    /// Y-axis drag that starts only on mouse-down events whose args are marked master, ignoring
    /// events relayed from other charts.
    /// </summary>
    public class YAxisDragModifierEx : YAxisDragModifier
    {
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.IsMaster)
                base.OnModifierMouseDown(e);
        }
    }

}
