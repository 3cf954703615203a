/*
 * Binds a ChartModel's series collection to one SciChart surface where every series shares the
 * same Y axis and plotting area. Setting ChartSource subscribes to the collection's
 * CollectionChanged event and rebuilds at once. Each rebuild discards all renderable series and
 * creates one per model series. The surface is forced to the high-speed rasterizer in the
 * constructor.
 */
using System.Windows;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Rendering.HighSpeedRasterizer;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// Custom SciChart surface, that draws multiple series with a common y-axis and plotting area.
    /// </summary>
    public class MultiseriesChart : SciChartSurface
    {
        #region Dependency Properties

        /// <summary>
        /// The callback hooks CollectionChanged on the new collection, so later adds and removes
        /// also trigger a rebuild. Assigning null still calls Update, which then leaves the chart
        /// empty.
        /// </summary>
        public static readonly DependencyProperty ChartSourceProperty =
        DependencyProperty.Register("ChartSource", typeof(ChartModel), typeof(MultiseriesChart), new PropertyMetadata(null, (d, e) =>
        {
            var surface = d as MultiseriesChart;

            // SeriesCollection is checked for null here, as UpdateRenderableSeries
            // allows it to be null.
            if (surface.ChartSource != null && surface.ChartSource.SeriesCollection != null)
            {
                surface.ChartSource.SeriesCollection.CollectionChanged += (s, a) => surface.Update();
            }

            surface.Update();
        }));

        public ChartModel ChartSource
        {
            get { return (ChartModel)GetValue(ChartSourceProperty); }
            set { SetValue(ChartSourceProperty, value); }
        }

        #endregion

        public MultiseriesChart()
        {
            // Make sure that HighSpeedRenderSurface is used.
            RenderSurface = new HighSpeedRenderSurface();
        }

        #region Update

        private void Update()
        {
            UpdateRenderableSeries();
        }

        private void UpdateRenderableSeries()
        {
            // Clearing first means each call starts from scratch. Otherwise repeated collection
            // changes would stack duplicate series.
            RenderableSeries.Clear();

            if (ChartSource == null || ChartSource.SeriesCollection == null)
                return;

            foreach (var series in ChartSource.SeriesCollection)
            {
                BaseRenderableSeries rs = null;

                // A filled series becomes a mountain, which is a line with the area below it
                // filled; any other series becomes a plain line.
                if (series.IsFilled)
                {
                    rs = new FastMountainRenderableSeries();
                }
                else
                {
                    rs = new FastLineRenderableSeries();
                }

                // Bindings on the renderable series resolve against the model series, because it
                // is set as the DataContext.
                rs.DataContext = series;

                RenderableSeries.Add(rs);
            }
        }

        #endregion
    }
}
