/*
 * Specializes the nullable edit control for TimeSpanValue: a StringValue change on the edit copy
 * resets Value, a non-null TimeSpan commits a clone, and the default style is keyed to this type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class NullableTimeSpanValueEditControl : NullableValueEditControl<TimeSpanValue>
    {
        public NullableTimeSpanValueEditControl () : base("StringValue", "TimeSpan") {}

        static NullableTimeSpanValueEditControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NullableTimeSpanValueEditControl), new FrameworkPropertyMetadata(typeof(NullableTimeSpanValueEditControl)));
        }
    }
}
