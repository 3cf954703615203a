/*
 * Specializes the nullable edit control for IPAddressValue. A change named EditProperty resets
 * Value, and a non-null ValueProperty commits a clone. The default style is keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class NullableIPAddressValueEditControl : NullableValueEditControl<IPAddressValue>
    {
        public NullableIPAddressValueEditControl () : base("EditProperty", "ValueProperty") {}

        static NullableIPAddressValueEditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableIPAddressValueEditControl), new FrameworkPropertyMetadata(typeof(NullableIPAddressValueEditControl)));
        }
    }
}
