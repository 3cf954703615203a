/*
 * Same shape as the other labeled controls: Key and Value dependency properties, plus a static
 * constructor that redirects default style lookup to this type. All visuals and editing are left
 * to the theme template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WpfSetup.Resources.Controls
{
    public class LabeledTextBox : Control
    {
        static LabeledTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledTextBox), new FrameworkPropertyMetadata(typeof(LabeledTextBox)));
        }

        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(
                "Key",
                typeof(string),
                typeof(LabeledTextBox),
                new PropertyMetadata(null));

        /// <summary>
        /// A binding without a Mode gets TwoWay here, and the PropertyChanged trigger pushes each
        /// change to the source rather than waiting for focus to leave.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(object),
                typeof(LabeledTextBox),
                new FrameworkPropertyMetadata()
                {
                    DefaultValue = null,
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                });

        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
