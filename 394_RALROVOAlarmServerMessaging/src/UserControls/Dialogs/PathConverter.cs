/*
 * Binding converter that turns an alarm-point tree node into the full path string built from each
 * item's Path. The reverse direction passes values through unchanged.
 */
using System;
using System.Windows.Data;
using RALROVO.Core.Access.Tree;
using RALROVO.AlarmServer.Shared.Data;
using System.Globalization;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    /// <summary>
    /// Convert relative path to absolute path
    /// </summary>
    public class PathConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var node = value as TreeNode<AlarmPointTreeItem>;
            if (node != null)
                return node.GetFullPath(x => x.Path);
            // Any value that is not a TreeNode<AlarmPointTreeItem>, including null, converts to
            // null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
