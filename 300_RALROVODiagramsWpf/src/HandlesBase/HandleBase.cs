/*
 * A templated overlay used as a diagram handle. When it has no Child, it paints a transparent hit
 * area and, if HandleVisibility is true, either its normal Drawing or its HighlightDrawing,
 * stretched to its Width and Height. When it has a Child, it draws nothing itself and instead
 * pushes HandleVisibility and Highlight down to that child: once when the child is created, and
 * again on every later change. Highlight is registered as inheriting, so elements below a
 * highlighted handle pick up the value as well.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace RALROVO.Diagrams.Wpf.HandlesBase
{
    public class HandleBase : TemplatedOverlay
    {
        /// <summary>
        /// Registered as attached with a default of true, so handles are visible until turned off.
        /// </summary>
        public static readonly DependencyProperty HandleVisibilityProperty =
                                  DependencyProperty.RegisterAttached("HandleVisibility", typeof(bool), typeof(HandleBase),
                                  new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The Inherits flag passes the value down the element tree, and AffectsRender redraws on
        /// each change.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
                          DependencyProperty.RegisterAttached("Highlight", typeof(bool), typeof(HandleBase),
                          new FrameworkPropertyMetadata(false,
                                            FrameworkPropertyMetadataOptions.AffectsRender
                                            | FrameworkPropertyMetadataOptions.Inherits));


        /// <summary>
        /// The picture shown while Highlight is false.
        /// </summary>
        public static readonly DependencyProperty DrawingProperty =
                        DependencyProperty.RegisterAttached("Drawing", typeof(Drawing), typeof(HandleBase),
                        new FrameworkPropertyMetadata(null,
                                          FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The picture shown while Highlight is true; if it is null, only the transparent hit area
        /// is drawn.
        /// </summary>
        public static readonly DependencyProperty HighlightDrawingProperty =
                        DependencyProperty.RegisterAttached("HighlightDrawing", typeof(Drawing), typeof(HandleBase),
                        new FrameworkPropertyMetadata(null,
                                           FrameworkPropertyMetadataOptions.AffectsRender));

        public Drawing Drawing
        {
            get { return (Drawing)GetValue(DrawingProperty); }
            set { SetValue(DrawingProperty, value); }
        }
        public Drawing HighlightDrawing
        {
            get { return (Drawing)GetValue(HighlightDrawingProperty); }
            set { SetValue(HighlightDrawingProperty, value); }
        }



        public bool HandleVisibility
        {
            get { return (bool)GetValue(HandleVisibilityProperty); }
            set { SetValue(HandleVisibilityProperty, value); }
        }
        /// <summary>
        /// Simply forwards to Tag.
        /// </summary>
        public object HandleTag
        {
            get { return this.Tag; }
            set { this.Tag = value; }
        }
        public bool Highlight
        {
            get { return (bool)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        /// <summary>
        /// Maps the drawing's bounds onto the rectangle from (0,0) to (Width,Height): first
        /// translate the top-left to the origin, then scale each axis separately. Bounds of 10×20
        /// in a 30×30 handle, for example, scale by (3, 1.5).
        /// </summary>
        protected void DrawDrawingInLayoutRect(DrawingContext drawingContext, Drawing drawing)
        {
            Rect boundingRectangle = new Rect(0, 0,
                Width, Height);

            Vector scaleFactors = new Vector(boundingRectangle.Width / drawing.Bounds.Width,
                boundingRectangle.Height / drawing.Bounds.Height);
            Vector translateShift = -(Vector)drawing.Bounds.TopLeft;

            DrawingGroup hand = new DrawingGroup();
            hand.Children.Add(drawing);

            Matrix m = new Matrix();
            m.Translate(translateShift.X, translateShift.Y);
            m.Scale(scaleFactors.X, scaleFactors.Y);
            m.Translate(boundingRectangle.X, boundingRectangle.Y);
            hand.Transform = new MatrixTransform(m);

            drawingContext.DrawDrawing(hand);
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // When a Child exists, drawing is left entirely to it.
            if (Child == null)
                if (HandleVisibility)
                {

                    // The transparent rectangle covers the whole handle, so it can be hit even
                    // where the drawing leaves empty space.
                    drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, Width, Height));
                    // The two drawings never appear together; Highlight alone decides which one is
                    // painted.
                    if (!Highlight)
                    {
                        if (Drawing != null)
                        {
                            this.DrawDrawingInLayoutRect(drawingContext, Drawing);
                        }
                    }
                    else
                    {
                        if (HighlightDrawing != null)
                        {
                            this.DrawDrawingInLayoutRect(drawingContext, HighlightDrawing);
                        }
                    }
                }
        }
        /// <summary>
        /// Copies the current values to a newly created child; changes made after that point arrive
        /// through OnPropertyChangedOverride.
        /// </summary>
        protected override void OnChildCreated()
        {
            Child.SetValue(HandleVisibilityProperty, HandleVisibility);
            Child.SetValue(HighlightProperty, Highlight);
        }

        protected virtual void OnHighlightChanged()
        {
        }
        protected virtual void OnHandleVisibilityChanged()
        {
        }
        /// <summary>
        /// Each forwarded change reaches the child first, if there is one, and only then is the
        /// matching virtual hook called.
        /// </summary>
        protected override void OnPropertyChangedOverride(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == HighlightProperty)
            {
                if (Child != null)
                    Child.SetValue(e.Property, e.NewValue);
                OnHighlightChanged();
            }
            else if (e.Property == HandleVisibilityProperty)
            {
                if (Child != null)
                    Child.SetValue(e.Property, e.NewValue);
                OnHandleVisibilityChanged();
            }
        }

        /// <summary>
        /// These static accessors allow the attached properties to be read and set on any
        /// DependencyObject, not only on handles.
        /// </summary>
        static public void SetHighlight(DependencyObject o, bool value)
        {
            o.SetValue(HighlightProperty, value);
        }
        static public bool GetHighlight(DependencyObject o)
        {
            return (bool)o.GetValue(HighlightProperty);
        }
        static public void SetHandleVisibility(DependencyObject o, bool value)
        {
            o.SetValue(HandleVisibilityProperty, value);
        }
        static public bool GetHandleVisibility(DependencyObject o)
        {
            return (bool)o.GetValue(HandleVisibilityProperty);
        }
    }




}
