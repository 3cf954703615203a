/*
 * Maps a WorkItemStatus to a Visibility for one of two dialog buttons, chosen by the converter
 * parameter. "continue" is visible once work is Completed or Failed, and "cancel" only while it is
 * Created or Running, so the two are never visible at once for these four statuses. A non-status
 * value, a null or unrecognised parameter, or any other status is returned unchanged.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel;

namespace RALROVO.Controls.Wpf.Converters
{
    public class WorkItemStatusVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // IWorkItem.WorkStatus
            WorkItemStatus status;
            if (value is WorkItemStatus)
                status = (WorkItemStatus)value;
            else
                return value;

            // Lower-casing the parameter makes the match case-insensitive, so "Cancel" and
            // "CONTINUE" select the same branches.
            if (parameter != null)
                switch (parameter.ToString().ToLower())
                {
                    case "continue":
                        switch (status)
                        {
                            case WorkItemStatus.Created: return Visibility.Collapsed;
                            case WorkItemStatus.Running: return Visibility.Collapsed;
                            case WorkItemStatus.Completed: return Visibility.Visible;
                            case WorkItemStatus.Failed: return Visibility.Visible;
                        }
                        // Reached only for a status not listed above; control falls through to
                        // returning the input unchanged.
                        break;
                    case "cancel":
                        switch (status)
                        {
                            case WorkItemStatus.Created: return Visibility.Visible;
                            case WorkItemStatus.Running: return Visibility.Visible;
                            case WorkItemStatus.Completed: return Visibility.Collapsed;
                            case WorkItemStatus.Failed: return Visibility.Collapsed;
                        }
                        break;
                }

            // Returns the original value rather than a Visibility, so the binding target gets the
            // raw input whenever no branch chose a visibility.
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
