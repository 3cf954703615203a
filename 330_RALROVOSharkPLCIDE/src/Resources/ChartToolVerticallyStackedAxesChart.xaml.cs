/*
 * Handles mouse-down from the hit-testing modifier in this resource dictionary. When the surface
 * is a VerticallyStackedAxesChart with a chart source, it sets UpdateVisibleRange on that source
 * to false.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Controls;

namespace Resources
{
    public partial class ChartToolVerticallyStackedAxesChart : ResourceDictionary
    {
        private void HitTestingModifier_OnModifierBaseMouseDown(Abt.Controls.SciChart.Visuals.ISciChartSurface surface, Abt.Controls.SciChart.ChartModifiers.ModifierMouseArgs e)
        {
            // A different surface type, or a missing chart source, ends the handler with no
            // change.
            var chart = surface as VerticallyStackedAxesChart;
            if (chart == null)
                return;

            var chartSource = chart.ChartSource;
            if (chartSource == null)
                return;

            chartSource.UpdateVisibleRange = false;
        }
    }
}
