#region NameSpaces

using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using Math = System.Math;

#endregion

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /////////////////////////////////////////////////////////////////////////////////////////
    //
    //  Definitions
    //

    #region Class definitions

    /// <summary>
    /// Provides a view model before the model element Chart.
    /// </summary>
    public class ChartGadgetView : GadgetBaseView, ILinkedVariables
    {
        #region Private Fields

        /// <summary>
        /// Part of the chart. On top of it is the content. Used to achieve a border with an additional alignment.
        /// </summary>
        private RectangleView m_Part_BorderRectangle;

        /// <summary>
        /// Part of the chart. Represent the background of the preview area. Next to that is the border.
        /// </summary>
        private RectangleView m_Part_BackgroundRectangle;

        /// <summary>
        /// Part of the chart. Outer canvas. Pin the chart to a top - left - positoin to allow an alignment.
        /// </summary>
        private LayoutPanelView m_Part_OuterLayoutPanel;

        /// <summary>
        /// Part of the chart. Inner canvas. Used to realize the border.
        /// </summary>
        private LayoutPanelView m_Part_InnerLayoutPanel;

        /// <summary>
        /// The part that visualizes the chart itself
        /// </summary>
        private ChartView m_Part_Chart;

        /// <summary>
        /// Dictionary that maps the linked variables to their chart series.</summary>
        private Dictionary<LinkedVariable, ChartSeries> m_SeriesVariableDictionary;


        #endregion

        #region Public Properties Shortcut

        /// <summary>
        /// Gets or sets the type of chart that should be displayed in the view.
        /// </summary>
        public ChartTypes ChartType
        {
            get { return GadgetProperties.ChartTypeProperty.Get(WrappedItem); }
            set { GadgetProperties.ChartTypeProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Gets or sets the mappings that shall be displayed in the chart.
        /// </summary>
        public ChartMappings ChartMappings
        {
            get { return GadgetProperties.ChartMappingsProperty.Get(WrappedItem); }
            set { GadgetProperties.ChartMappingsProperty.Set(WrappedItem, value); }
        }
        /// <summary>
        /// Gets or sets the mode that defines if a legend is visible and where it is located.
        /// </summary>
        public ChartLegendSettings ChartLegend
        {
            get { return GadgetProperties.ChartLegendProperty.Get(WrappedItem); }
            set { GadgetProperties.ChartLegendProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Gets or sets the sample rate that is used during the preview. This property is read-only
        /// for the runtime.
        /// </summary>
        public TimeSpan SampleRate
        {
            get { return GadgetProperties.SampleRateProperty.Get(WrappedItem); }
            set { GadgetProperties.SampleRateProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Gets or sets the duration that is used during the preview. This property is read-only for
        /// the runtime. At least two samples of data are displayed inside the runtime - therefore at
        /// least a duration as high as the sample rate is required.
        /// </summary>
        public TimeSpan Duration
        {
            get { return GadgetProperties.DurationProperty.Get(WrappedItem); }
            set { GadgetProperties.DurationProperty.Set(WrappedItem, value); }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartGadgetView"/> class.
        /// </summary>
        /// <param name="parent">The parent of the model. Can be <c>null</c>.</param>
        public ChartGadgetView(object parent)
            : this(new GadgetBase("chart"), parent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartGadgetView"/> class.
        /// </summary>
        /// <param name="gadgetBase">The model object. Must not be <c>null</c>.</param>
        /// <param name="parent">The parent of the model. Can be <c>null</c>.</param>
        public ChartGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // Initialize the view part.
            InitializeView();
        }

        #endregion

        #region Method Implementation

        /// <summary>
        /// Initialize the view
        /// </summary>
        protected override void InitializeView()
        {
            base.InitializeView();
            // Border
            m_Part_BorderRectangle = new RectangleView(new HmiData.Rectangle());
            m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            m_Part_BorderRectangle.Width = Width;
            m_Part_BorderRectangle.Height = Height;
            m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
            // Background
            m_Part_BackgroundRectangle = new RectangleView(new HmiData.Rectangle());
            m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
            // The background sits inside the border, so its radius is the outer radius minus the
            // border thickness, never below zero; e.g. radius 10 with thickness 4 gives 6, and
            // thickness 12 gives 0.
            m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            // Chart
            m_Part_Chart = new ChartView(new HmiData.Chart());
            m_Part_Chart.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_Chart.VerticalAlignment = VerticalAlignment.Stretch;
            // The legend and type enum names go to the chart in lower case, e.g. a member named
            // Right is sent as "right".
            m_Part_Chart.Legend = ChartLegend.ToString().ToLowerInvariant();
            // The chart takes the sample rate as whole milliseconds; the fraction is cut off, so
            // 1.5 ms becomes 1.
            m_Part_Chart.SampleRate = (int)SampleRate.TotalMilliseconds;
            // The duration is passed as whole seconds and truncated, so 2.9 s becomes 2 and
            // anything under one second becomes 0.
            m_Part_Chart.Duration = (int)Duration.TotalSeconds;
            m_Part_Chart.Type = ChartType.ToString().ToLowerInvariant();
            // The chart part must exist before this call, because UpdateChartData writes its axis
            // and series collections.
            UpdateChartData(ChartMappings);
            // Content & Border
            m_Part_InnerLayoutPanel = new LayoutPanelView(new HmiData.LayoutPanel());
            // The inner panel takes the content size and is centred, so the border rectangle
            // behind it stays visible around it as the border.
            m_Part_InnerLayoutPanel.Width = ContentWidth;
            m_Part_InnerLayoutPanel.Height = ContentHeight;
            m_Part_InnerLayoutPanel.HorizontalAlignment = HorizontalAlignment.Center;
            m_Part_InnerLayoutPanel.VerticalAlignment = VerticalAlignment.Center;
            // The background is added before the chart, so the chart is drawn on top of it.
            m_Part_InnerLayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_InnerLayoutPanel.AddChild(m_Part_Chart);
            // Use all parts
            m_Part_OuterLayoutPanel = new LayoutPanelView(new HmiData.LayoutPanel());
            m_Part_OuterLayoutPanel.Width = Width;
            m_Part_OuterLayoutPanel.Height = Height;
            m_Part_OuterLayoutPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The border rectangle is added first and covers the whole gadget, so the inner panel
            // is drawn over it and only the border strip stays visible.
            m_Part_OuterLayoutPanel.AddChild(m_Part_BorderRectangle);
            m_Part_OuterLayoutPanel.AddChild(m_Part_InnerLayoutPanel);
            m_Part_OuterLayoutPanel.Top = Top;
            m_Part_OuterLayoutPanel.Left = Left;
            m_Part_OuterLayoutPanel.GadgetName = "chart";
            m_Part_OuterLayoutPanel.MetadataName = Name;
            m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;
            // The view is assigned last, after all parts are built and positioned.
            View = m_Part_OuterLayoutPanel;
        }

        /// <summary>
        /// Handle the properties that need an update.
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            // Check if the property was the name
            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_OuterLayoutPanel.MetadataName = Name;
            }
            // Check if the property was the tool tip
            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_OuterLayoutPanel.MetadataTooltip = Tooltip;
            }
            // Check if the property was the background color.
            if (propertyName.Equals(GadgetProperties.BackgroundProperty.Name))
            {
                m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            }
            // Check if the property was the border color
            if (propertyName.Equals(GadgetProperties.BorderColorProperty.Name))
            {
                m_Part_BorderRectangle.Fill = GetBrush(BorderColor);
            }
            // Check if the property was the border thickness.
            if (propertyName.Equals(GadgetProperties.BorderThicknessProperty.Name))
            {
                // A new border thickness changes both the content size and the inner corner
                // radius, so both are recalculated.
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;
            }
            // Check if the property was the corner radius
            if (propertyName.Equals(GadgetProperties.CornerRadiusProperty.Name))
            {
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }
            // Check if the property was the width
            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // Use the width of the wrapped hmi data but resize it with the width of the content.
                m_Part_BorderRectangle.Width = m_Part_OuterLayoutPanel.Width = Width;
                // Content size follows the outer size, and the capped corner radius can depend on
                // it, so both radii are recalculated as well.
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius =  Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }
            // Check if the property was the height.
            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                // Use the height of the wrapped hmi data but resize it with the height of the content.
                m_Part_BorderRectangle.Height = m_Part_OuterLayoutPanel.Height = Height;
                // The same steps as for the width are needed, since the content size and the
                // capped radius can depend on either dimension.
                m_Part_InnerLayoutPanel.Width = ContentWidth;
                m_Part_InnerLayoutPanel.Height = ContentHeight;
                m_Part_BorderRectangle.CornerRadius = CappedCornerRadius;
                m_Part_BackgroundRectangle.CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0);
            }
            // Check if the property was the top border.
            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                // Use the top border of the wrapped hmi data - but set it also in the panel.
                m_Part_OuterLayoutPanel.Top = Top;
            }
            // Check if the property was the left border.
            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                // Use the left border of the wrapped hmi data - but set it also in the panel.
                m_Part_OuterLayoutPanel.Left = Left;
            }
            // Check if the property was the legend settings
            if (propertyName.Equals(GadgetProperties.ChartLegendProperty.Name))
            {
                m_Part_Chart.Legend = ChartLegend.ToString().ToLowerInvariant();
            }
            // Check if the property was the sample rate
            if (propertyName.Equals(GadgetProperties.SampleRateProperty.Name))
            {
                m_Part_Chart.SampleRate = (int)SampleRate.TotalMilliseconds;
            }
            // Check if the property was the duration
            if (propertyName.Equals(GadgetProperties.DurationProperty.Name))
            {
                m_Part_Chart.Duration = (int)Duration.TotalSeconds;
            }
            // Check if the property was the type
            if (propertyName.Equals(GadgetProperties.ChartTypeProperty.Name))
            {
                m_Part_Chart.Type = ChartType.ToString().ToLowerInvariant();
            }
            // Check if the property was the chart mappings
            if (propertyName.Equals(GadgetProperties.ChartMappingsProperty.Name))
            {
                // The axes, series and variable links are rebuilt together whenever the mappings
                // change.
                UpdateChartData(ChartMappings);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Updates the data of the chart model
        /// </summary>
        /// <param name="chartMappings">mappings that were changed.</param>
        private void UpdateChartData(ChartMappings chartMappings)
        {
            if (chartMappings == null)
            {
                // Without mappings the variable links are dropped too, so LinkedVariables reports
                // nothing and GetHmiData writes no references.
                m_SeriesVariableDictionary = null;
                m_Part_Chart.AxisCollection = m_EmptyAxis;
                m_Part_Chart.SeriesCollection = m_EmptySeries;
                return;
            }
            m_Part_Chart.AxisCollection = ConvertAxis(chartMappings.AxisCollection);
            // The dictionary is replaced on every update, so links from earlier mappings are not
            // kept once the mappings change.
            m_Part_Chart.SeriesCollection = ConvertSeries(chartMappings.SeriesCollection, out m_SeriesVariableDictionary);
        }

        private static readonly List<ChartSeries> m_EmptySeries = new List<ChartSeries>(0);

        private static readonly List<ChartAxis> m_EmptyAxis = new List<ChartAxis>(0);

        private static List<ChartSeries> ConvertSeries(IEnumerable<ChartSeriesDefinition> series, out Dictionary<LinkedVariable, ChartSeries> seriesVariableDictionary)
        {
            // The out dictionary stays null when there are no series or none of them is bound to a
            // variable; GetHmiData and LinkedVariables treat null as "no links".
            seriesVariableDictionary = null;
            if (series == null)
            {
                // The shared empty list is handed to the chart model; callers must never add to
                // it, or every chart without series would see the change.
                return m_EmptySeries;
            }
            List<ChartSeries> list;
            using (var enumerator = series.GetEnumerator())
            {
                // An empty sequence returns the shared empty list, so no list is allocated for
                // charts without series.
                if (!enumerator.MoveNext())
                {
                    return m_EmptySeries;
                }
                list = new List<ChartSeries>();
                do
                {
                    // The converted series is added to the list before the key is built, so
                    // list[list.Count - 1] below is the very series that belongs to this variable.
                    list.Add(enumerator.Current.ToHmi());
                    var hmiLinkBase = enumerator.Current.Variable;
                    if (hmiLinkBase != null)
                    {
                        if (seriesVariableDictionary == null)
                        {
                            seriesVariableDictionary = new Dictionary<LinkedVariable, ChartSeries>();
                        }
                        // Dictionary.Add throws on a duplicate key, so two series must not yield
                        // equal LinkedVariable keys; the key name is built from the link's
                        // PathPreview, so two series bound to the same path may collide depending
                        // on how LinkedVariable compares.
                        seriesVariableDictionary.Add(
                            new LinkedVariable(GadgetProperties.ChartMappingsProperty, $"chartSeries_{hmiLinkBase.PathPreview}", hmiLinkBase, false),
                            list[list.Count - 1]);
                    }
                } while (enumerator.MoveNext());
            }
            // The list grows while enumerating an unknown count; trimming leaves the stored series
            // list at its exact size.
            list.TrimExcess();
            return list;
        }

        private static List<ChartAxis> ConvertAxis(IEnumerable<ChartAxisDefinition> series)
        {
            if (series == null)
            {
                return m_EmptyAxis;
            }
            List<ChartAxis> chartAxis;
            using (var enumerator = series.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return m_EmptyAxis;
                }
                chartAxis = new List<ChartAxis>();
                do
                {
                    chartAxis.Add(enumerator.Current.ToHmi());
                } while (enumerator.MoveNext());
            }
            chartAxis.TrimExcess();
            return chartAxis;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Get the final model object
        /// </summary>
        /// <returns></returns>
        public override HmiElement GetHmiData()
        {
            // The field is read once into a local because UpdateChartData may replace it; the loop
            // keeps working on one consistent dictionary.
            var seriesVariableDictionary = m_SeriesVariableDictionary;
            if (seriesVariableDictionary != null)
            {
                foreach (KeyValuePair<LinkedVariable, ChartSeries> current in seriesVariableDictionary)
                {
                    LinkedVariable key = current.Key;
                    var value = current.Value;
                    // A series only gets its variable reference once the link's offset data exists
                    // and is marked correct; otherwise the series keeps whatever reference it had.
                    if (key.OffsetData != null && key.OffsetData.IsCorrect)
                    {
                        value.VariableReference = key.Uri;
                    }
                }
            }
            // The outer panel wraps every other part, so its model is the complete element for
            // this gadget.
            return m_Part_OuterLayoutPanel.WrappedItem;
        }

        #endregion

        #region Implementation of ILinkedVariables

        /// <summary>
        /// Returns all linked variables.
        /// </summary>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                // The local copy keeps a lazy enumeration on the dictionary that existed when
                // enumeration started, even if the mappings change meanwhile.
                var seriesVariableDictionary = m_SeriesVariableDictionary;
                if (seriesVariableDictionary != null)
                {
                    foreach (LinkedVariable current in seriesVariableDictionary.Keys)
                    {
                        yield return current;
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
