/*
 * Templated control with no logic of its own. It exposes a Key string and a Value object as
 * dependency properties for a theme template, and the static constructor directs WPF to the style
 * keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfSetup.Resources.Controls
{
    public class LabeledCheckBox : Control
    {
        static LabeledCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledCheckBox), new FrameworkPropertyMetadata(typeof(LabeledCheckBox)));
        }

        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(
                "Key",
                typeof(string),
                typeof(LabeledCheckBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Value binds two-way by default and writes back to the source on every change, so the
        /// bound property updates as soon as the control's value changes rather than on focus loss.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(object),
                typeof(LabeledCheckBox),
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
