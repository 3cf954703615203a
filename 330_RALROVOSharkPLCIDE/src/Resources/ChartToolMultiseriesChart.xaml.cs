/*
 * Handles mouse-down from the hit-testing modifier in this resource dictionary. When the surface
 * is a MultiseriesChart with a chart source, it sets the source's UpdateVisibleRange to false.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Controls;

namespace Resources
{
    public partial class ChartToolMultiseriesChart : ResourceDictionary
    {
        private void HitTestingModifier_OnModifierBaseMouseDown(Abt.Controls.SciChart.Visuals.ISciChartSurface surface, Abt.Controls.SciChart.ChartModifiers.ModifierMouseArgs e)
        {
            // Any other surface type, or a chart without a chart source, is ignored.
            var chart = surface as MultiseriesChart;
            if (chart == null)
                return;

            var chartSource = chart.ChartSource;
            if (chartSource == null)
                return;

            chartSource.UpdateVisibleRange = false;
        }
    }
}
