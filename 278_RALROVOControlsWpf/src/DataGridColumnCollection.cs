/*
 * ObservableCollection of DataGridColumn that adds only a parameterless constructor; it raises
 * change notifications on add and remove.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    public class DataGridColumnCollection : ObservableCollection<DataGridColumn>
    {
        #region Constructor

        public DataGridColumnCollection()
            : base()
        {
        }

        #endregion
    }
}
