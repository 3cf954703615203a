/*
 * Specializes the nullable edit control for DateValue: a StringValue change on the edit copy
 * resets Value, a non-null Ticks commits a clone, and the default style is keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class NullableDateValueEditControl : NullableValueEditControl<DateValue>
    {
        public NullableDateValueEditControl () : base("StringValue", "Ticks") {}

        static NullableDateValueEditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableDateValueEditControl), new FrameworkPropertyMetadata(typeof(NullableDateValueEditControl)));
        }
    }
}
