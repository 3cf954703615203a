using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// This class represents a container class which can be bound to ItemsSource of ItemList
    /// or ItemTable in ObjectDepictor. It automatically sizes the DiagramTree it contains
    /// to bounds of XAML elements of the tree.
    /// </summary>
    internal class TreeBoundsAdapter : FrameworkElement
    {
        /// <summary>
        /// Holds the single ContentTree as the only visual child; this is kept in sync by
        /// OnContentTreeChanged.
        /// </summary>
        UIElementCollection m_Collection;

        public DiagramTree ContentTree
        {
            get { return (DiagramTree)GetValue(ContentTreeProperty); }
            set { SetValue(ContentTreeProperty, value); }
        }

        public static readonly DependencyProperty ContentTreeProperty =
            DependencyProperty.Register("ContentTree", typeof(DiagramTree), typeof(TreeBoundsAdapter),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, 
                new PropertyChangedCallback(OnContentTreeChanged))); 


        public bool SizeToElementsBounds
        {
            get { return (bool)GetValue(SizeToElementsBoundsProperty); }
            set { SetValue(SizeToElementsBoundsProperty, value); }
        }

        public static readonly DependencyProperty SizeToElementsBoundsProperty =
            DependencyProperty.Register("SizeToElementsBounds", typeof(bool), typeof(TreeBoundsAdapter),
            new FrameworkPropertyMetadata (false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Thickness TreeMargins
        {
            get { return (Thickness)GetValue(TreeMarginsProperty); }
            set { SetValue(TreeMarginsProperty, value); }
        }

        // adds space around visuals of the DiagramTree, in order to contain also
        // those elements which go beyound the diagram tree border.
        // the property is of type Tickness, which means it has four members (left, right, top, bottom).
        public static readonly DependencyProperty TreeMarginsProperty =
            DependencyProperty.Register("TreeMargins", typeof(Thickness), typeof(TreeBoundsAdapter),
            new FrameworkPropertyMetadata(new Thickness(),
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>
        /// Initializes a new instance of the TreeBoundsAdapter class
        /// </summary>
        public TreeBoundsAdapter()
        {
            m_Collection = new UIElementCollection(this, this);

            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        }

        /// <summary>
        /// Swaps the old tree for the new one in the visual collection. UIElementCollection
        /// constructed with this as logical parent also maintains the logical parent link.
        /// </summary>
        static void OnContentTreeChanged(DependencyObject o, DependencyPropertyChangedEventArgs a)
        {
            TreeBoundsAdapter tba = o as TreeBoundsAdapter;

            if (a.OldValue != null)
            {
                tba.m_Collection.Remove((UIElement)a.OldValue);
            }

            if (a.NewValue != null)
            {
                tba.m_Collection.Add((UIElement)a.NewValue);
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                // Yields null when no tree is set.
                yield return ContentTree;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // the sole purpose of this code is to inform the arrange/render process that
            // the diagramcomponent is composed of stuff which requires it to size itself
            // to the space alloted by layout.  It does this by claiming it fills the entire
            // rectangle given by arrangeoverride;  WPF elements which return null renderTransorm
            // [think rectangle/ellipse/path] are not enough to clear.

            drawingContext.DrawRectangle(
                Brushes.Transparent, null
                , new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_Collection[index];
        }

        protected override int VisualChildrenCount
        {
            get {return m_Collection.Count;}
        }

        #region Layouting

        Point m_TreeLoc = new Point(0, 0);
        Rect m_TreeRect = new Rect(0, 0, 0, 0);
        Rect m_AdapterRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Lays the tree out so its content starts at the margin's top-left corner, then centres
        /// the padded block in finalSize when it is smaller. Always returns finalSize, even when
        /// the content is larger.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size sz = this.DesiredSize;

            // reset the values of member variables

            m_TreeLoc = new Point(0, 0);
            m_TreeRect = new Rect(0, 0, 0, 0);
            m_AdapterRect = new Rect(0, 0, 0, 0);

            if (this.ContentTree != null)
            {
                if (this.SizeToElementsBounds)
                {
                    Rect bounds = this.ContentTree.ElementsBounds;

                    // Negating the bounds origin moves the content's top-left to (0,0) before
                    // adding the margin. Example: bounds at (-20,10) with Left 5 gives X = 25.
                    m_TreeLoc = new Point(-bounds.Location.X + this.TreeMargins.Left,
                        -bounds.Location.Y + this.TreeMargins.Top);

                    sz = bounds.Size;
                    sz.Height += (this.TreeMargins.Bottom + this.TreeMargins.Top);
                    sz.Width += (this.TreeMargins.Left + this.TreeMargins.Right);
                }
                else
                {
                    m_TreeLoc = new Point(-this.ContentTree.TopLeft.X + this.TreeMargins.Left,
                        -this.ContentTree.TopLeft.Y + this.TreeMargins.Top);

                    sz = this.ContentTree.DesiredSize;
                    sz.Height += (this.TreeMargins.Bottom + this.TreeMargins.Top);
                    sz.Width += (this.TreeMargins.Left + this.TreeMargins.Right);

                }

                m_AdapterRect.Size = sz;

                // center the treeadapter along x and y axis
                if (sz.Width < finalSize.Width)
                {
                    // Half of the spare width shifts both the adapter rect and the tree. Example:
                    // final 200, content 120 gives a 40 offset.
                    m_AdapterRect.X += (finalSize.Width - sz.Width) * 0.5;
                    m_TreeLoc.X += (finalSize.Width - sz.Width) * 0.5;
                }

                if (sz.Height < finalSize.Height)
                {
                    m_AdapterRect.Y += (finalSize.Height - sz.Height) * 0.5;
                    m_TreeLoc.Y += (finalSize.Height - sz.Height) * 0.5;
                }

                // The tree is arranged at its own desired size, not at the padded size, so margins
                // only move it.
                m_TreeRect = new Rect(m_TreeLoc, this.ContentTree.DesiredSize);
                ContentTree.Arrange(m_TreeRect);

            }

            return finalSize;

        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size sz = base.MeasureOverride(availableSize);

            if (this.ContentTree != null)
            {
                // Measuring with infinity lets the tree report its natural size independent of the
                // space offered here.
                ContentTree.Measure(
                    new Size(Double.PositiveInfinity, Double.PositiveInfinity));


                if (this.SizeToElementsBounds)
                {
                    sz = this.ContentTree.ElementsBounds.Size;
                }
                else
                {
                    sz = this.ContentTree.DesiredSize;
                }

                // Margins are added here and again in ArrangeOverride; the two must use the same
                // sum so the measured and arranged sizes match.
                sz.Height += (this.TreeMargins.Bottom + this.TreeMargins.Top);
                sz.Width += (this.TreeMargins.Left + this.TreeMargins.Right);

            }
            return sz;
        }

        #endregion

    }

}
