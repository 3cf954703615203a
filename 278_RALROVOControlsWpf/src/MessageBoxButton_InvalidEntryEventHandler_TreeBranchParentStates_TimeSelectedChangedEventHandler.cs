/*
 * Declares an invalid-entry event delegate, a set of message-box button choices, and a
 * time-selection change delegate.
 */
using System;
namespace RALROVO.Controls.Wpf
{
    public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);
    public enum MessageBoxButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
    public delegate void TimeSelectedChangedEventHandler(Object sender, TimeSelectedChangedRoutedEventArgs e);
}
