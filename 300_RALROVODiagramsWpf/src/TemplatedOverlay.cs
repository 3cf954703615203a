using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// Overlay element with a single lazily created ContentControl child that receives the template
    /// and content properties.
    /// </summary>
    public class TemplatedOverlay : DiagramElementBase
    {
        #region dependency properties
        public static readonly DependencyProperty TemplateProperty =
            System.Windows.Controls.Control.TemplateProperty.AddOwner(typeof(TemplatedOverlay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnDecorationChanged)));

        public static readonly DependencyProperty ContentTemplateProperty =
            ContentControl.ContentTemplateProperty.AddOwner(typeof(TemplatedOverlay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnDecorationChanged)));

        public static readonly DependencyProperty ContentTemplateSelectorProperty =
            ContentControl.ContentTemplateSelectorProperty.AddOwner(typeof(TemplatedOverlay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnDecorationChanged)));

        public static readonly DependencyProperty ContentProperty =
            ContentControl.ContentProperty.AddOwner(typeof(TemplatedOverlay),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnDecorationChanged)));
        #endregion

        protected DependencyObject Child
        {
            get { return m_Child; }
        }

        public sealed override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.Overlay; }
        }

        public sealed override bool IsIntendedTopElement
        {
            get { return true; }
        }


        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public System.Windows.DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public System.Windows.Controls.DataTemplateSelector ContentTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ContentTemplateSelectorProperty); }
            set { SetValue(ContentTemplateSelectorProperty, value); }
        }

        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public TemplatedOverlay()
        { }

        /// <summary>
        /// The child is created on the first decoration change, and each change is copied to it
        /// under the same property.
        /// </summary>
        private static void OnDecorationChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            TemplatedOverlay d = (TemplatedOverlay)o;

            if (d.m_Child == null)
            {
                d.m_Child = new ContentControl();
                d.AddVisualChild(d.m_Child);
                d.AddLogicalChild(d.m_Child);
                d.OnChildCreated();
            }

            d.Child.SetValue(args.Property, args.NewValue);
        }

        protected virtual void OnPropertyChangedOverride(DependencyPropertyChangedEventArgs e)
        { }

        protected virtual void OnChildCreated()
        {
        }

        #region Visual Children Impl.

        #region dependency properties handlers

        /// <summary>
        /// Sealed so derived overlays hook in through OnPropertyChangedOverride, which always runs
        /// after the base handling.
        /// </summary>
        protected sealed override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            OnPropertyChangedOverride(e);
        }
        #endregion

        // visual tree navigation stuff
        protected sealed override Visual GetVisualChild(int index)
        {
            // The index is ignored; VisualChildrenCount is 0 or 1, so only index 0 is ever asked
            // for.
            return m_Child;
        }

        protected sealed override int VisualChildrenCount
        {
            get
            {
                return (m_Child != null) ? 1 : 0;
            }
        }


        // measure and arrange
        protected sealed override Size MeasureOverride(Size availableSize)
        {
            // if there's no Child, then only explicitly specified Width and Height
            // matters
            Size childSize = new Size(Width, Height);

            if (m_Child != null)
            {
                // but if there's Child we need additional logic. If both Width and Height are
                // present then Child must fall into these constraints. But if any of the dimensions
                // is absent, we let Child determine desired size, and then we make up explicit Width
                // or Height (or both) from that.
                if (Double.IsNaN(Width) || Double.IsNaN(Height))
                {
                    // With an unset dimension the child is measured without limits, and its
                    // desired size becomes the overlay's size.
                    m_Child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    childSize = m_Child.DesiredSize;
                }
                else
                    m_Child.Measure(childSize);
            }
            // if Height is not set, then the Measure should return empty Size() now
            // and DesiredSize (that overlay is reporting in the parent layout) would innevitably have
            // Height == NaN. In a certain way by this we provide some kind of Style like activation mechanism,
            // because if neither Width nor Height is specified and instead our subject is Dataebound
            // to these properties and the control template then gives definition to them, we want reinforce methodology
            // in which they will be part of the child content and the actual overlay filled with  this content
            // initially does not exist.
            // Note, that when we change definition of our properties, we trigger re-measurement, because we register
            // these properties with the AffectsMeasure metadata options. 
            else if (Double.IsNaN(Width) || Double.IsNaN(Height))
            {
                childSize = Size.Empty;
            }

            return childSize;
        }

        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            // Arranges to DesiredSize rather than finalSize, so the child always keeps its
            // measured size whatever space the parent offers.
            Size arrangedSize = this.DesiredSize;

            if (m_Child != null)
                m_Child.Arrange(new Rect(new Point(0d, 0d), arrangedSize));

            return arrangedSize;
        }
        #endregion

        private ContentControl m_Child;
    }
}
