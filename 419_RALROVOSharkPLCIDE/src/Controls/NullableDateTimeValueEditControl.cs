/*
 * Specializes the nullable edit control for DateTimeValue: a StringValue change on the edit copy
 * resets Value, a non-null DateTime commits a clone, and the default style is keyed to this type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class NullableDateTimeValueEditControl : NullableValueEditControl<DateTimeValue>
    {
        public NullableDateTimeValueEditControl () : base("StringValue", "DateTime") {}

        static NullableDateTimeValueEditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableDateTimeValueEditControl), new FrameworkPropertyMetadata(typeof(NullableDateTimeValueEditControl)));
        }
    }
}
