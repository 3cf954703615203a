/*
 * Draws a string as vector geometry, filled with Fill and outlined by a pen built from Stroke and
 * StrokeThickness, optionally with a stretched highlight box. Every property change replaces a
 * Lazy<bool> whose factory builds the geometry and transforms. Whichever of measure, arrange or
 * render first reads its Value runs that factory, so several changes in a row cost one rebuild.
 * Layout sizes the control to the text's ink bounds plus Padding, capped by the space offered, and
 * OnRender draws the geometry shifted by the left and top padding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    public class OutlineTextControl : FrameworkElement
    {

        #region Private variables

        /// <summary>
        /// Glyph outlines, shifted so that their ink bounds start at (0,0).
        /// </summary>
        private Geometry m_TextGeometry;
        /// <summary>
        /// Moves the geometry by Padding.Left and Padding.Top. Layout adds its X and Y to the size,
        /// so it stands for the left and top padding.
        /// </summary>
        private TranslateTransform m_TextTransform;
        /// <summary>
        /// Highlight box built from the FormattedText and scaled by the transform below.
        /// </summary>
        private Geometry m_TextHighlightGeometry;
        private ScaleTransform m_TextHighlightTransform;

        /// <summary>
        /// Null until the first property change calls CreateText. While it is null or false,
        /// measure and arrange return the base size and OnRender draws nothing. Its factory fills
        /// the four fields above, so they are valid only after Value has been read.
        /// </summary>
        private Lazy<bool> m_DelayedGeometryCalculation;
        
        #endregion
        
        #region Dependency properties

        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.Register("Padding", typeof (Thickness), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(new Thickness(),
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof (FontWeight), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(FontWeights.Normal,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        /// <summary>
        /// Fill affects only rendering, not size, but its change still rebuilds the geometry
        /// through the shared callback.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof (Brush), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black),
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        /// <summary>
        /// Arial at size 48 is the default. The default StrokeThickness of 0 gives a zero-width pen
        /// for the outline.
        /// </summary>
        public static readonly DependencyProperty FontProperty =
            DependencyProperty.Register("Font", typeof (FontFamily), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(new FontFamily("Arial"),
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof (double), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(48.0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        /// <summary>
        /// Highlight also affects measure, because it decides whether the highlight geometry is
        /// built at all.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
            DependencyProperty.Register("Highlight", typeof(bool), typeof(OutlineTextControl),
                                        new FrameworkPropertyMetadata(false,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof (FontStyle), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(FontStyles.Normal,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof (Brush), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White),
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof (double), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(0.0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (string), typeof (OutlineTextControl),
                                        new FrameworkPropertyMetadata(string.Empty,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      OnOutlineTextInvalidated));

        #endregion

        #region Dependency property wrappers

        public Thickness Padding
        {
            set { SetValue(PaddingProperty, value); }
            get { return (Thickness) GetValue(PaddingProperty); }
        }

        public FontWeight FontWeight
        {
            set { SetValue(FontWeightProperty, value); }
            get { return (FontWeight) GetValue(FontWeightProperty); }
        }

        public Brush Fill
        {
            set { SetValue(FillProperty, value); }
            get { return (Brush) GetValue(FillProperty); }
        }

        public FontFamily Font
        {
            set { SetValue(FontProperty, value); }
            get { return (FontFamily) GetValue(FontProperty); }
        }

        public double FontSize
        {
            set { SetValue(FontSizeProperty, value); }
            get { return (double) GetValue(FontSizeProperty); }
        }

        public bool Highlight
        {
            set { SetValue(HighlightProperty, value); }
            get { return (bool) GetValue(HighlightProperty); }
        }

        public FontStyle FontStyle
        {
            set { SetValue(FontStyleProperty, value); }
            get { return (FontStyle) GetValue(FontStyleProperty); }
        }

        public Brush Stroke
        {
            set { SetValue(StrokeProperty, value); }
            get { return (Brush) GetValue(StrokeProperty); }
        }

        public double StrokeThickness
        {
            set { SetValue(StrokeThicknessProperty, value); }
            get { return (double) GetValue(StrokeThicknessProperty); }
        }

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string) GetValue(TextProperty); }
        }

        #endregion

        #region Invalidation handling 

        /// <summary>
        /// Each change discards the previous lazy calculation and installs a new one. The metadata
        /// flags on each property then make WPF remeasure and re-render, which is what reads the
        /// new Value.
        /// </summary>
        private static void OnOutlineTextInvalidated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OutlineTextControl) d).CreateText();
        }

        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Reading Value here runs the geometry factory if layout has not already done so.
            if(m_DelayedGeometryCalculation == null || !m_DelayedGeometryCalculation.Value)
                return;

            // Fill and pen draw inside the padding transform, which is popped right after.
            drawingContext.PushTransform(m_TextTransform);
            drawingContext.DrawGeometry(Fill, new Pen(Stroke, StrokeThickness), m_TextGeometry);
            drawingContext.Pop();

            // The highlight is drawn with the stroke pen only and no fill, scaled to cover the
            // text plus its padding.
            if (Highlight)
            {
                if (m_TextHighlightTransform != null)
                {
                    drawingContext.PushTransform(m_TextHighlightTransform);
                }
                drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness), m_TextHighlightGeometry);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Starts from the base size, which is returned unchanged while no geometry calculation
            // exists.
            var size = base.MeasureOverride(finalSize);

            if (m_DelayedGeometryCalculation == null || !m_DelayedGeometryCalculation.Value)
                return size;

            var pad = Padding;

            if (m_TextGeometry != null)
            {
                // An empty ink rectangle keeps the base size; otherwise the ink bounds replace it.
                if (!m_TextGeometry.Bounds.Size.IsEmpty)
                {
                    size = m_TextGeometry.Bounds.Size;
                }
            }

            // The transform offset supplies the left and top padding, and Right and Bottom are
            // added here. Ink of 100x40 with padding 5 on all sides gives 110x50.
            size.Width += pad.Right + m_TextTransform.X;
            size.Height += pad.Bottom + m_TextTransform.Y;

            // A positive offered size caps the result; a zero width or height is treated as no
            // limit.
            if (finalSize.Width > 0)
            {
                if (finalSize.Width < size.Width)
                {
                    size.Width = finalSize.Width;
                }
            }

            if (finalSize.Height > 0)
            {
                if (finalSize.Height < size.Height)
                {
                    size.Height = finalSize.Height;
                }
            }

            return size;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);

            if (m_DelayedGeometryCalculation == null || !m_DelayedGeometryCalculation.Value)
                return size;

            var pad = Padding;

            if (m_TextGeometry != null)
            {
                if (!m_TextGeometry.Bounds.Size.IsEmpty)
                {
                    size = m_TextGeometry.Bounds.Size;
                }
            }

            // Same sizing as ArrangeOverride, capped by availableSize. An infinite available size
            // never caps the result, because it is never smaller than the computed size.
            size.Width += pad.Right + m_TextTransform.X;
            size.Height += pad.Bottom + m_TextTransform.Y;

            if (availableSize.Width > 0)
            {
                if (availableSize.Width < size.Width)
                {
                    size.Width = availableSize.Width;
                }
            }

            if (availableSize.Height > 0)
            {
                if (availableSize.Height < size.Height)
                {
                    size.Height = availableSize.Height;
                }
            }

            return size;
        }

        public void CreateText()
        {
            // Only replaces the lazy calculation and computes nothing, so it is cheap to call on
            // every property change.
            m_DelayedGeometryCalculation = new Lazy<bool>(() =>
                {
                    string text = Text;

                    // Null or empty text leaves no geometry, only the padding transform, so layout
                    // measures the base size plus padding.
                    if (String.IsNullOrEmpty(text))
                    {
                        m_TextGeometry = null;
                        m_TextHighlightGeometry = null;
                        m_TextTransform = new TranslateTransform(Padding.Left, Padding.Top);
                        return true;
                    }

                    FontStyle style = FontStyle;
                    FontWeight weight = FontWeight;

                    // The culture is fixed, so shaping does not follow the user's locale. The
                    // black brush never shows, because only the geometry built from this text is
                    // drawn.
                    var formattedText = new FormattedText(text,
                                                          CultureInfo.GetCultureInfo("en-us"),
                                                          FlowDirection.LeftToRight,
                                                          new Typeface(Font, style, weight, FontStretches.Normal),
                                                          FontSize,
                                                          Brushes.Black);
                    var pad = Padding;

                    m_TextGeometry = formattedText.BuildGeometry(new Point(0, 0));
                    // The first build only measures the ink bounds. Building again at their
                    // negation moves the ink to start at (0,0) and trims the line's leading space;
                    // ink starting at (2, 10) leads to a second build at (-2, -10).
                    m_TextGeometry = formattedText.BuildGeometry(new Point(-m_TextGeometry.Bounds.Left,
                                                                           -m_TextGeometry.Bounds.Top));
                    // Padding is applied through the transform and is not baked into the geometry.
                    m_TextTransform = new TranslateTransform(pad.Left, pad.Top);

                    if (Highlight)
                    {
                        // The highlight geometry covers the text's line box, and the scale
                        // stretches it to the ink size plus padding on both sides. Ink of 100x40
                        // with padding 5 all round and a 120x60 highlight gives factors 110/120
                        // and 50/60.
                        m_TextHighlightGeometry = formattedText.BuildHighlightGeometry(new Point(0, 0));
                        if (m_TextHighlightGeometry != null)
                        {
                            m_TextHighlightTransform = new ScaleTransform(
                                (m_TextGeometry.Bounds.Width + pad.Left + pad.Right)/
                                m_TextHighlightGeometry.Bounds.Width,
                                (m_TextGeometry.Bounds.Height + pad.Top + pad.Bottom)/
                                m_TextHighlightGeometry.Bounds.Height);
                        }
                        else
                        {
                            m_TextHighlightTransform = null;
                        }
                    }
                    
                    // Returning true marks the calculation as done; readers check only this flag.
                    return true;
                });
        }
    }
}
