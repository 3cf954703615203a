using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.ChartModifiers;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// Passes the surface along with the mouse arguments so one handler can serve several charts.
    /// </summary>
    public delegate void OnModifierBaseMouseDownEventHandler(ISciChartSurface surface, ModifierMouseArgs e);

    /// <summary>
    /// Custom modifier, to be attached to a SciChart, that raises an event on mouse down.
    /// </summary>
    public class HitTestingModifier : ChartModifierBase
    {
        public event OnModifierBaseMouseDownEventHandler OnModifierBaseMouseDown;

        /// <summary>
        /// Subscribers are notified before the base handling runs.
        /// </summary>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (OnModifierBaseMouseDown != null)
                OnModifierBaseMouseDown(ParentSurface, e);
            base.OnModifierMouseDown(e);
        }
    }
}
