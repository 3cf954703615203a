/*
 * A WPF one-way converter that looks up the view registered under ViewName for the bound object
 * through the current views manager. If that view is an ICollectionView it returns the view's
 * Items for the binding target; ConvertBack throws.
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
    /// Converts wrapped object into successors 
    /// </summary>
    public class ObjectToSuccessorsViewConverter : IValueConverter
    {
        string m_ViewName;
        /// <summary>
        /// Selects which named view the lookup returns. It is passed to GetNamedViewFor unchanged,
        /// even when it is null.
        /// </summary>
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
                // A null result and a result that is not an ICollectionView both give null, so the
                // target never receives a view object of the wrong type.
                var c = ViewsManager.CurrentManager.GetNamedViewFor(ViewName, value) as ICollectionView;
                if (c == null)
                    return null;
                else
                    return c.Items;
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
