/*
 * Edit control for a nullable IP range value. The static constructor points its default style key
 * at this type so its own theme style applies, and the base receives two property names.
 */
using RALROVO.SharkPLC.IDE.Controls;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    public class NullableIPRangeValueEditControl : NullableValueEditControl<IPRangeValue>
    {
        static NullableIPRangeValueEditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableIPRangeValueEditControl), new System.Windows.FrameworkPropertyMetadata(typeof(NullableIPRangeValueEditControl)));
        }

        public NullableIPRangeValueEditControl() : base("EditProperty", "ValueProperty")
        {
        }
    }
}
