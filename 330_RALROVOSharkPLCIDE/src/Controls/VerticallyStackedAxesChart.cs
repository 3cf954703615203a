/*
 * Draws a ChartModel's series on one SciChart surface, with each series given its own horizontal
 * band of Y axes. Whenever ChartSource or its collection changes, Update rebuilds four things in
 * order: a grid layout for the axis panels, one renderable series per model series, two Y axes per
 * series placed in that grid, and background boxes matched to axes by Id. Axis styles come from
 * three Style properties through bindings. So restyling later also affects axes that already
 * exist.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Controls;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Rendering.HighSpeedRasterizer;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using RALROVO.SharkPLC.IDE.Definitions.ChartSourceModel;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// Custom SciChart surface, that can draw any number of series and that stacks the y axes one on top of the other.
    /// </summary>
    public class VerticallyStackedAxesChart : SciChartSurface
    {
        #region Dependency Properties

        public static readonly DependencyProperty ChartSourceProperty =
        DependencyProperty.Register("ChartSource", typeof(ChartModel), typeof(VerticallyStackedAxesChart), new PropertyMetadata(null, (d, e) =>
        {
            // As in the multi-series chart, the collection's CollectionChanged event triggers
            // Update. A null source or collection produces an empty layout with no series, axes or
            // annotations.
            var surface = d as VerticallyStackedAxesChart;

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

        /// <summary>
        /// This style is bound to the Style of each left-column axis.
        /// </summary>
        public static readonly DependencyProperty TicksAndLabelsYAxisStyleProperty =
        DependencyProperty.Register("TicksAndLabelsYAxisStyle", typeof(Style), typeof(VerticallyStackedAxesChart), new PropertyMetadata(null));

        public Style TicksAndLabelsYAxisStyle
        {
            get { return (Style)GetValue(TicksAndLabelsYAxisStyleProperty); }
            set { SetValue(TicksAndLabelsYAxisStyleProperty, value); }
        }

        /// <summary>
        /// This style is bound to the Style of each right-column axis.
        /// </summary>
        public static readonly DependencyProperty TitleYAxisStyleProperty =
        DependencyProperty.Register("TitleYAxisStyle", typeof(Style), typeof(VerticallyStackedAxesChart), new PropertyMetadata(null));

        public Style TitleYAxisStyle
        {
            get { return (Style)GetValue(TitleYAxisStyleProperty); }
            set { SetValue(TitleYAxisStyleProperty, value); }
        }

        /// <summary>
        /// This style is bound to the TitleStyle of both the left and right axes.
        /// </summary>
        public static readonly DependencyProperty YAxisTitleStyleProperty =
        DependencyProperty.Register("YAxisTitleStyle", typeof(Style), typeof(VerticallyStackedAxesChart), new PropertyMetadata(null));

        public Style YAxisTitleStyle
        {
            get { return (Style)GetValue(YAxisTitleStyleProperty); }
            set { SetValue(YAxisTitleStyleProperty, value); }
        }

        #endregion

        public VerticallyStackedAxesChart()
        {
            // Make sure that HighSpeedRenderSurface is used.
            RenderSurface = new HighSpeedRenderSurface();
        }

        #region Update

        /// <summary>
        /// The order matters. The panel templates must have rows before axes are placed in them.
        /// Annotations look up axes in YAxes, so the axes must be rebuilt first.
        /// </summary>
        private void Update()
        {
            UpdateItemsPanelTemplate();
            UpdateRenderableSeries();
            UpdateYAxes();
            UpdateAnnotations();
        }

        /// <summary>
        /// Annotations are rebuilt again once the template is applied, in addition to on every
        /// ChartSource update.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            UpdateAnnotations();
        }

        private void UpdateItemsPanelTemplate()
        {
            // The tab only separates the element name from its namespace attributes. Any
            // whitespace would do there.
            var xaml = "<ItemsPanelTemplate\t";
            xaml += "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>";
            xaml += "<Grid><Grid.RowDefinitions>";
            if (ChartSource != null && ChartSource.SeriesCollection != null)
            {
                // Each series gets three rows: a fixed 10-pixel spacer, a flexible axis row of at
                // least 10 pixels, and another 10-pixel spacer. For example, two series give six
                // rows, with the axes in rows 1 and 4.
                for (int i = 0; i < ChartSource.SeriesCollection.Count(); i++)
                {
                    xaml += "<RowDefinition Height=\"10\" /><RowDefinition MinHeight=\"10\" /><RowDefinition Height=\"10\" />";
                }
            }
            xaml += "</Grid.RowDefinitions>";
            xaml += "<Grid.ColumnDefinitions>";
            // Column 0 holds the left axis of each series and column 1 holds the right axis.
            xaml += "<ColumnDefinition Width=\"Auto\" />";
            xaml += "<ColumnDefinition Width=\"Auto\" />";
            xaml += "</Grid.ColumnDefinitions>";
            xaml += "</Grid></ItemsPanelTemplate>";

            // The string is parsed twice, so the left and right axis panels each get their own
            // template instance with the same grid.
            LeftAxesPanelTemplate = XamlReader.Parse(xaml) as ItemsPanelTemplate;
            RightAxesPanelTemplate = XamlReader.Parse(xaml) as ItemsPanelTemplate;
        }

        private void UpdateRenderableSeries()
        {
            RenderableSeries.Clear();

            if (ChartSource == null || ChartSource.SeriesCollection == null)
                return;

            foreach (var series in ChartSource.SeriesCollection)
            {
                BaseRenderableSeries rs = null;

                if (series.IsFilled)
                {
                    rs = new FastMountainRenderableSeries();
                }
                else
                {
                    rs = new FastLineRenderableSeries();
                }

                rs.DataContext = series;

                RenderableSeries.Add(rs);
            }
        }

        private void UpdateYAxes()
        {
            YAxes.Clear();

            if (ChartSource == null || ChartSource.SeriesCollection == null)
                return;

            foreach (var series in ChartSource.SeriesCollection)
            {
                // This axis keeps the axis type's default Id. Only the right axis gets a unique
                // one.
                var leftAxis = new NumericAxis();
                leftAxis.DataContext = series;
                // The formula 3 * Index + 1 selects the middle row of the series' three-row band.
                // For example, Index 2 gives row 7. This relies on Index counting from 0 and
                // staying below the series count; otherwise WPF Grid clamps the row to the last
                // one.
                leftAxis.SetValue(Grid.RowProperty, 3 * series.Index + 1);
                leftAxis.SetValue(Grid.ColumnProperty, 0);
                var leftAxisStyleBinding = new Binding();
                leftAxisStyleBinding.Source = this;
                leftAxisStyleBinding.Path = new PropertyPath("TicksAndLabelsYAxisStyle");
                BindingOperations.SetBinding(leftAxis, NumericAxis.StyleProperty, leftAxisStyleBinding);
                var leftAxisTitleStyleBinding = new Binding();
                leftAxisTitleStyleBinding.Source = this;
                leftAxisTitleStyleBinding.Path = new PropertyPath("YAxisTitleStyle");
                BindingOperations.SetBinding(leftAxis, NumericAxis.TitleStyleProperty, leftAxisTitleStyleBinding);

                var rightAxis = new NumericAxis();
                // A new GUID is generated on every rebuild, so the right axis Ids change each time
                // Update runs.
                rightAxis.Id = System.Guid.NewGuid().ToString();
                rightAxis.DataContext = series;
                rightAxis.SetValue(Grid.RowProperty, 3 * series.Index + 1);
                rightAxis.SetValue(Grid.ColumnProperty, 1);
                var rightAxisStyleBinding = new Binding();
                rightAxisStyleBinding.Source = this;
                rightAxisStyleBinding.Path = new PropertyPath("TitleYAxisStyle");
                BindingOperations.SetBinding(rightAxis, NumericAxis.StyleProperty, rightAxisStyleBinding);
                var rightAxisTitleStyleBinding = new Binding();
                rightAxisTitleStyleBinding.Source = this;
                rightAxisTitleStyleBinding.Path = new PropertyPath("YAxisTitleStyle");
                BindingOperations.SetBinding(rightAxis, NumericAxis.TitleStyleProperty, rightAxisTitleStyleBinding);

                // Two axes are added per series, left then right. Three series give six Y axes.
                YAxes.Add(leftAxis);
                YAxes.Add(rightAxis);
            }
        }

        private void UpdateAnnotations()
        {
            Annotations.Clear();

            if (ChartSource == null || ChartSource.SeriesCollection == null || YAxes == null)
                return;

            foreach (var series in ChartSource.SeriesCollection)
            {
                // An axis is matched to a series when the axis Id equals series.Id, and the first
                // match is taken. A series with no matching axis gets no background box.
                var axis = (from a in YAxes where a.Id == series.Id select a).FirstOrDefault();

                if (axis != null)
                {
                    var backgroundAnnotation = new BoxAnnotation();
                    backgroundAnnotation.DataContext = series;
                    backgroundAnnotation.YAxisId = axis.Id;
                    // With RelativeX, X1 = 0 and X2 = 1 make the box span the full chart width. Y
                    // stays in the data coordinates of the matched axis.
                    backgroundAnnotation.CoordinateMode = AnnotationCoordinateMode.RelativeX;
                    backgroundAnnotation.X1 = 0;
                    backgroundAnnotation.X2 = 1;
                    // Y1 and Y2 are bound to the axis's visible minimum and maximum, so the box
                    // follows zoom and pan. For example, a visible range of 0 to 50 gives a box
                    // covering 0 to 50.
                    var backgroundAnnotationYMinBinding = new Binding();
                    backgroundAnnotationYMinBinding.Source = axis;
                    backgroundAnnotationYMinBinding.Path = new PropertyPath("VisibleRange.Min");
                    BindingOperations.SetBinding(backgroundAnnotation, BoxAnnotation.Y1Property, backgroundAnnotationYMinBinding);
                    var backgroundAnnotationYMaxBinding = new Binding();
                    backgroundAnnotationYMaxBinding.Source = axis;
                    backgroundAnnotationYMaxBinding.Path = new PropertyPath("VisibleRange.Max");
                    BindingOperations.SetBinding(backgroundAnnotation, BoxAnnotation.Y2Property, backgroundAnnotationYMaxBinding);
                    // The style is looked up under this key in the chart's own Resources. If the
                    // key is absent or the resource is not a Style, the annotation's Style is set
                    // to null.
                    backgroundAnnotation.Style = Resources["SeriesBackgroundAnnotation"] as Style;

                    Annotations.Add(backgroundAnnotation);
                }
            }
        }

        #endregion
    }
}
