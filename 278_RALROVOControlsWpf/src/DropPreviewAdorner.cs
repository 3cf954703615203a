/*
 * Shows a drag-and-drop preview over a target element by hosting one non-hit-testable
 * ContentPresenter as the adorner's only visual child. The constructor turns the preview model
 * into an enumerable and sets it as the presenter's content, and the ContentTemplate property
 * forwards its template to that presenter. Setting Left or Top stores the offset and asks the
 * owning AdornerLayer to refresh. GetDesiredTransform then applies that offset ahead of the
 * layer's own transform.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    public class DropPreviewAdorner : Adorner
    {
        static DropPreviewAdorner()
        {
            // The change callback copies each new template onto the presenter. It is registered
            // only for this type, so d is always a DropPreviewAdorner here.
            ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(DropPreviewAdorner), new PropertyMetadata(null, delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as DropPreviewAdorner).m_Presenter.ContentTemplate = e.NewValue as DataTemplate;
            }));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropPreviewAdorner), new FrameworkPropertyMetadata(typeof(DropPreviewAdorner)));
        }

        public DropPreviewAdorner(object previewModel, UIElement target) : base(target)
        {
            m_Presenter = new ContentPresenter
            {
                IsHitTestVisible = false
            };
            ContentPresenter presenter = m_Presenter;
            IEnumerable content;
            // Content is always an IEnumerable. A non-empty enumerable, including a non-empty
            // string, is used as it is. Null, an empty enumerable or any other object is wrapped
            // in a one-element array, so null becomes a single null item.
            if (previewModel != null && previewModel is IEnumerable && (previewModel as IEnumerable).GetEnumerator().MoveNext())
            {
                content = (previewModel as IEnumerable);
            }
            else
            {
                content = new object[]
                {
                    previewModel
                };
            }
            presenter.Content = content;
            // Registering the presenter as a visual child is what lets the VisualChildrenCount and
            // GetVisualChild overrides expose it for rendering.
            AddVisualChild(m_Presenter);
        }

        public double Left
        {
            get
            {
                return m_Left;
            }
            set
            {
                m_Left = value;
                // The value is stored even when the adorner is not yet in a layer, and it is used
                // when the transform is next computed.
                UpdatePosition();
            }
        }

        public double Top
        {
            get
            {
                return m_Top;
            }
            set
            {
                m_Top = value;
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            // The parent is null until the adorner is added to an AdornerLayer, and then no
            // refresh is requested.
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(AdornedElement);
            }
        }

        public DataTemplate ContentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(DropPreviewAdorner.ContentTemplateProperty);
            }
            set
            {
                SetValue(DropPreviewAdorner.ContentTemplateProperty, value);
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The index is ignored because there is exactly one child.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return m_Presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_Presenter.Measure(constraint);
            // The adorner takes the size its content asks for under the given constraint.
            return m_Presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_Presenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The translation is listed first, so it acts before the layer's transform. For
            // example, Left = 10 and Top = 5 draw the preview 10 units right and 5 units down from
            // the adorned element's origin.
            return new GeneralTransformGroup
            {
                Children = 
                {
                    new TranslateTransform(Left, Top),
                    base.GetDesiredTransform(transform)
                }
            };
        }

        private double m_Left;

        private double m_Top;

        private ContentPresenter m_Presenter;

        public static readonly DependencyProperty ContentTemplateProperty;
    }
}
