/*
 * Draws an 18-pixel-wide gutter beside an AvalonEdit text view: a background fill, a separator on
 * its right edge, and an icon for each bookmark whose line is currently laid out. It listens to
 * the view's VisualLinesChanged event so it repaints after scrolling or relayout, and assigning
 * Bookmarks forces a view redraw. Each bookmark draws itself through IBookmark.OnRender, at a
 * centre point the margin computes from the bookmark's line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn {
    public class BookmarkMargin : AbstractMargin {
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(BookmarkMargin), new FrameworkPropertyMetadata(SystemColors.ControlDarkBrush, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(BookmarkMargin), new FrameworkPropertyMetadata(SystemColors.ControlBrush, FrameworkPropertyMetadataOptions.AffectsRender));

        private System.Collections.Generic.IEnumerable<IBookmark> m_Bookmarks;

        public System.Collections.Generic.IEnumerable<IBookmark> Bookmarks {
            get { return m_Bookmarks; }
            set {
                m_Bookmarks = value;
                TextView.Redraw();
            }
        }

        public Brush LineBrush {
            get { return (Brush) GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        public Brush BackgroundBrush {
            get { return (Brush) GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public BookmarkMargin() {}

        /// <summary>
        /// Width is fixed at 18 and height left at 0 for the editor's layout to fill; bookmark
        /// icons are centred at x = 9, half this width.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            return new Size((18.0), (0.0));
        }

        protected override void OnTextViewChanged(TextView oldTextView, TextView newTextView) {
            // Moves the redraw handler from the old view to the new one, so the margin never
            // repaints for a view it no longer belongs to.
            if (oldTextView != null)
                oldTextView.VisualLinesChanged -= OnRedrawRequested;
            base.OnTextViewChanged(oldTextView, newTextView);
            if (newTextView != null)
                newTextView.VisualLinesChanged += OnRedrawRequested;
            InvalidateVisual();
        }

        void OnRedrawRequested(object sender, EventArgs e) {
            // Repaints only when visual lines are valid, because OnRender asks the view for visual
            // lines and their positions.
            if (TextView != null && TextView.VisualLinesValid) {
                InvalidateVisual();
            }
        }

        public virtual void Dispose() {
            // Clearing TextView runs OnTextViewChanged with a null new view, which detaches the
            // redraw handler.
            TextView = null;
        }

        protected override void OnRender(DrawingContext drawingContext) {
            var currentSize = RenderSize;
            drawingContext.DrawRectangle(BackgroundBrush, null, new Rect(0.0, 0.0, currentSize.Width, currentSize.Height));
            // Placing the line at Width - 0.5 lets a one-pixel pen cover exactly the last pixel
            // column instead of blurring across two.
            drawingContext.DrawLine(new Pen(LineBrush, 1), new Point(currentSize.Width - 0.5, 0.0), new Point(currentSize.Width - 0.5, currentSize.Height));
            if (Bookmarks == null) {
                return;
            }
            foreach (var bookmark in Bookmarks) {
                // GetVisualLine returns null for lines outside the visible area, so bookmarks on
                // those lines are skipped.
                var visualLine = TextView.GetVisualLine(bookmark.Line);
                double yPosInPixel;
                if (visualLine != null) {
                    // Vertical middle of the line's first text row in document coordinates, minus
                    // the scroll offset; for example, a middle at 300 with VerticalOffset 280 is
                    // drawn at y = 20.
                    yPosInPixel = visualLine.GetTextLineVisualYPosition(visualLine.TextLines[0], VisualYPosition.TextMiddle) - TextView.VerticalOffset;
                    var center = new Point(9.0, yPosInPixel);

                    bookmark.OnRender(drawingContext, center);
                }
            }
        }
    }
}
