/*
 * Templated control exposing a Key string and a Value object as dependency properties for its
 * theme template. The static constructor makes WPF look up the default style keyed by this type,
 * and the class adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfSetup.Resources.Controls
{
    public class LabeledPasswordBox : Control
    {
        static LabeledPasswordBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledPasswordBox), new FrameworkPropertyMetadata(typeof(LabeledPasswordBox)));
        }

        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(
                "Key",
                typeof(string),
                typeof(LabeledPasswordBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Two-way by default with a PropertyChanged update trigger, so a bound source property
        /// receives each change immediately. Value is typed as object and carries whatever the
        /// template writes to it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(object),
                typeof(LabeledPasswordBox),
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
