/*
 * Returns the view registered under ViewName for a non-null bound value, using
 * ViewsManager.CurrentManager, with no cast and no unwrapping. Unlike the successors converter it
 * hands over the view itself rather than its items. A null value maps to null and ConvertBack
 * throws.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using RALROVO.AlarmServer.Messaging.DataModel;
using RALROVO.DataModel.WrapperViews;

namespace RALROVO.AlarmServer.Messaging.UserControls.Converters
{
    /// <summary>
    /// Converts wrapped object into view
    /// </summary>
    public class ObjectToViewConverter : IValueConverter
    {
        string m_ViewName;
        public string ViewName
        {
            get
            {
                return m_ViewName;
            }
            set
            {
                m_ViewName = value;
            }
        }


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Whatever the manager returns goes straight to the binding target, whether null
                // or any type.
                return ViewsManager.CurrentManager.GetNamedViewFor(ViewName, value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
