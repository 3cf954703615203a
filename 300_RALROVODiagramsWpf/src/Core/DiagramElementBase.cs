using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// Base of every element a diagram hosts (nodes, links, ports, geometries, decorations,
    /// overlays): a framework element placed by its transform attached properties
    /// (<see cref="DiagramComponent.TranslationProperty"/> and the others) and hosted in a layer.
    /// Written from its callers (233/285/300, the FBD editor 369).
    /// </summary>
    public class DiagramElementBase : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>Raised after each of the element's dependency properties changed, under its name.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>(369's ladders): the diagram tree of the diagram the element is shown in.</summary>
        public DiagramTree DiagramTree => DiagramComponent.GetDiagramComponent(this)?.DiagramTree;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(e.Property.Name));
        }

        /// <summary>Where an element may be hosted.</summary>
        [Flags]
        public enum HostingTarget
        {
            None = 0,
            Graph = 1,
            GraphicalNode = 2,
            ForeignParent = 4,
            Overlay = 8,
            All = Graph | GraphicalNode | ForeignParent | Overlay
        }

        public virtual HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.All; }
        }

        /// <summary>An element that asks to stand in the top layer (ports, overlays).</summary>
        public virtual bool IsIntendedTopElement
        {
            get { return false; }
        }

        /// <summary>The layer hosting the element (null while it is in none).</summary>
        public LayerBase Layer
        {
            get { return DiagramComponent.GetLayer(this); }
        }

        public static readonly DependencyProperty BackgroundProperty =
            System.Windows.Controls.Panel.BackgroundProperty.AddOwner(typeof(DiagramElementBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BorderBrushProperty =
            System.Windows.Controls.Border.BorderBrushProperty.AddOwner(typeof(DiagramElementBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        /// <summary>
        /// The element's size in its own coordinates (width and height as laid out).
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(Size), typeof(DiagramElementBase),
                new FrameworkPropertyMetadata(new Size(0, 0), OnSizeChanged));

        public Size Size
        {
            get { return (Size)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        private static void OnSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = (DiagramElementBase)o;
            var size = (Size)e.NewValue;
            element.Width = size.Width;
            element.Height = size.Height;
        }

        /// <summary>
        /// The element's bounds in the coordinates of its layer (its rectangle through its chained
        /// transform); kept as the transform or the size changes.
        /// </summary>
        private static readonly DependencyPropertyKey BoundsPropertyKey =
            DependencyProperty.RegisterReadOnly("Bounds", typeof(Rect), typeof(DiagramElementBase),
                new FrameworkPropertyMetadata(Rect.Empty));

        public static readonly DependencyProperty BoundsProperty = BoundsPropertyKey.DependencyProperty;

        public Rect Bounds
        {
            get { return (Rect)GetValue(BoundsProperty); }
        }

        protected void UpdateBounds()
        {
            Matrix chained;
            TransformationsHelper.GetObjectChainedTransform(this, out chained);
            var tg = new TransformGroup();
            tg.Children.Add(new MatrixTransform(chained));
            var bounds = GetBounds(tg);
            if (bounds != Bounds)
            {
                SetValue(BoundsPropertyKey, bounds);
                // the layer's size is its elements' bounds
                var layer = VisualParent as LayerBase;
                if (layer != null)
                    layer.InvalidateMeasure();
            }
        }

        /// <summary>The element's own rectangle: its set size, else its laid-out size.</summary>
        public virtual Rect GetBounds()
        {
            double width = double.IsNaN(Width) ? ActualWidth : Width;
            double height = double.IsNaN(Height) ? ActualHeight : Height;
            return new Rect(0, 0, width, height);
        }

        /// <summary>The element's rectangle through the transform.</summary>
        public virtual Rect GetBounds(TransformGroup tr)
        {
            return tr.TransformBounds(GetBounds());
        }

        /// <summary>The rectangle the element shows through the transform.</summary>
        public virtual Rect GetViewBounds(TransformGroup tr)
        {
            return GetBounds(tr);
        }

        public DiagramComponent DiagramComponent
        {
            get { return DiagramComponent.GetDiagramComponent(this); }
        }

        public bool IsInDiagram
        {
            get { return DiagramComponent.IsInDiagram(this); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateBounds();
        }

        /// <summary>Raised when the element's chained transform changed (the element moved).</summary>
        public event EventHandler TransformChanged;

        /// <summary>Called by the diagram when the element's chained transform changes.</summary>
        protected internal virtual void OnTransformChanged()
        {
            UpdateBounds();
            var handler = TransformChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
