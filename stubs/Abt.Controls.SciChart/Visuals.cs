// Stand-in for SciChart (Abt.Controls.SciChart, not served): the surface, axes, renderable series,
// annotations and chart modifiers as the SharkPLC IDE's history engine (330) calls them. Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Abt.Controls.SciChart.Visuals
{
    public interface ISciChartSurface
    {
        ObservableCollection<RenderableSeries.IRenderableSeries> RenderableSeries { get; }
    }

    public interface IRenderSurface { }

    /// <summary>The chart control: its series, Y axes, annotations and axis panels.</summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        static string m_LicenseKey;
        /// <summary>
        /// The key is only stored in this stub and nothing checks it, whereas SciChart uses the
        /// runtime key to license the chart.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key) => m_LicenseKey = key;

        public IRenderSurface RenderSurface { get; set; }
        public ObservableCollection<RenderableSeries.IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<RenderableSeries.IRenderableSeries>();
        public Axes.AxisCollection YAxes { get; } = new Axes.AxisCollection();
        public Annotations.AnnotationCollection Annotations { get; } = new Annotations.AnnotationCollection();
        public ItemsPanelTemplate LeftAxesPanelTemplate { get; set; }
        public ItemsPanelTemplate RightAxesPanelTemplate { get; set; }
    }
}

namespace Abt.Controls.SciChart.Rendering.HighSpeedRasterizer
{
    public class HighSpeedRenderSurface : Visuals.IRenderSurface { }
}

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries { }

    /// <summary>A drawn series; its data and looks come from bindings to its DataContext.</summary>
    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries { }
    public class FastLineRenderableSeries : BaseRenderableSeries { }
    public class FastMountainRenderableSeries : BaseRenderableSeries { }
}

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public interface IAxis
    {
        string Id { get; set; }
        string TextFormatting { get; set; }
        IRange VisibleRange { get; set; }
    }

    public class AxisCollection : ObservableCollection<IAxis> { }

    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty TitleStyleProperty = DependencyProperty.Register("TitleStyle", typeof(Style), typeof(AxisBase));
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(AxisBase));
        /// <summary>
        /// Id and TextFormatting are plain properties in this stub, so bindings and styles cannot
        /// set them, whereas SciChart backs both with dependency properties.
        /// </summary>
        public string Id { get; set; }
        public string TextFormatting { get; set; }
        public Style TitleStyle { get => (Style)GetValue(TitleStyleProperty); set => SetValue(TitleStyleProperty, value); }
        public IRange VisibleRange { get => (IRange)GetValue(VisibleRangeProperty); set => SetValue(VisibleRangeProperty, value); }
        public ILabelProvider LabelProvider { get; set; }
    }

    public class NumericAxis : AxisBase { }

    public class DateTimeAxis : AxisBase
    {
        public string SubDayTextFormatting { get; set; }
    }

    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);
        string FormatCursorLabel(IComparable dataValue);
    }

    /// <summary>Formats the axis' values with the axis' TextFormatting.</summary>
    public abstract class LabelProviderBase : ILabelProvider
    {
        public IAxis ParentAxis { get; set; }
        public virtual string FormatLabel(IComparable dataValue) => string.Format("{0:" + ParentAxis?.TextFormatting + "}", dataValue);
        public virtual string FormatCursorLabel(IComparable dataValue) => FormatLabel(dataValue);
    }

    public class NumericLabelProvider : LabelProviderBase { }
    public class DateTimeLabelProvider : LabelProviderBase { }
}

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public enum AnnotationCoordinateMode { Absolute, Relative, RelativeX, RelativeY }

    public interface IAnnotation { }

    public class AnnotationCollection : ObservableCollection<IAnnotation> { }

    public abstract class AnnotationBase : Control, IAnnotation
    {
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(IComparable), typeof(AnnotationBase));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(IComparable), typeof(AnnotationBase));
        public string YAxisId { get; set; }
        public AnnotationCoordinateMode CoordinateMode { get; set; }
        /// <summary>
        /// X1 and X2 are plain properties here, unlike Y1 and Y2 and unlike SciChart, where all
        /// four coordinates are dependency properties.
        /// </summary>
        public IComparable X1 { get; set; }
        public IComparable X2 { get; set; }
        public IComparable Y1 { get => (IComparable)GetValue(Y1Property); set => SetValue(Y1Property, value); }
        public IComparable Y2 { get => (IComparable)GetValue(Y2Property); set => SetValue(Y2Property, value); }
    }

    public class BoxAnnotation : AnnotationBase { }
}

namespace Abt.Controls.SciChart.ChartModifiers
{
    public class ModifierMouseArgs : EventArgs
    {
        public Point MousePoint { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Gets the surface's mouse events.</summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        public Visuals.ISciChartSurface ParentSurface { get; set; }
        public virtual void OnModifierMouseDown(ModifierMouseArgs e) { }
    }
}
