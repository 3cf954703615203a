/*
 * Specializes the nullable edit control for DateAndTimeValue: a StringValue change on the edit
 * copy resets Value, a non-null Ticks commits a clone, and the default style is keyed to this
 * type.
 */
using System.Windows;
using System.Windows.Controls;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class NullableDateAndTimeValueEditControl : NullableValueEditControl<DateAndTimeValue>
    {
        public NullableDateAndTimeValueEditControl () : base("StringValue", "Ticks") {}

        static NullableDateAndTimeValueEditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableDateAndTimeValueEditControl), new FrameworkPropertyMetadata(typeof(NullableDateAndTimeValueEditControl)));
        }
    }
}
