/*
 * Extends TabItem with a Geometry-typed Image dependency property, default null, for a theme
 * template to draw as a vector icon. The static constructor selects the style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfSetup.Resources.Controls
{
    public class MenuTabItem : TabItem
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image", typeof(Geometry), typeof(MenuTabItem), new PropertyMetadata(null));

        public Geometry Image
        {
            get { return (Geometry)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        static MenuTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuTabItem), new FrameworkPropertyMetadata(typeof(MenuTabItem)));
        }
    }
}
