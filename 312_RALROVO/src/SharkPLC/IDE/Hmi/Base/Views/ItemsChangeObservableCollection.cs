using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    /// <summary>
    /// Observable collection that also raises CollectionChanged (Reset) when a property of one of its
    /// items changes, so a list of selectable groups reports a changed selection.
    /// </summary>
    public class ItemsChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        protected override void InsertItem(int index, T item)
        {
            item.PropertyChanged += Item_PropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            item.PropertyChanged += Item_PropertyChanged;
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
