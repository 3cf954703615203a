using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.AdornersBase
{
    /// <summary>
    /// Base of the adorners drawn over a diagram element (the adorners resolver's values, the
    /// adorner manipulators). Written from its callers (300).
    /// </summary>
    public abstract class AdornerBase : FrameworkElement, IAdorner
    {
        public static readonly DependencyProperty AdornedElementProperty =
            DependencyProperty.Register("AdornedElement", typeof(FrameworkElement), typeof(AdornerBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public FrameworkElement AdornedElement
        {
            get { return (FrameworkElement)GetValue(AdornedElementProperty); }
            set { SetValue(AdornedElementProperty, value); }
        }

        /// <summary>From the adorner's frame to the adorned element's (the adorner stands on it).</summary>
        public virtual Transform TransformToAdorned
        {
            get { return Transform.Identity; }
        }

        bool IAdorner.Visibility
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
    }

    /// <summary>
    /// An adorner drawn in a rectangle (<see cref="LayoutRect"/>) on its adorned element.
    /// Written from its callers (300's image and geometry adorners).
    /// </summary>
    public abstract class CenteredAdorner : AdornerBase
    {
        public static readonly DependencyProperty LayoutRectProperty =
            DependencyProperty.Register("LayoutRect", typeof(Rect), typeof(CenteredAdorner),
                new FrameworkPropertyMetadata(new Rect(0, 0, 16, 16), FrameworkPropertyMetadataOptions.AffectsRender));

        public Rect LayoutRect
        {
            get { return (Rect)GetValue(LayoutRectProperty); }
            set { SetValue(LayoutRectProperty, value); }
        }
    }
}
