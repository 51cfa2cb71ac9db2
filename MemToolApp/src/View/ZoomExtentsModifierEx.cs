using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace MemToolApp.View
{
    /// <summary>
    /// Zoom-to-extents that reacts only to double-clicks whose event args are marked master,
    /// ignoring double-clicks relayed from other charts.
    /// </summary>
    public class ZoomExtentsModifierEx : ZoomExtentsModifier
    {
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            if (e.IsMaster)
                base.OnModifierDoubleClick(e);
        }
    }

}
