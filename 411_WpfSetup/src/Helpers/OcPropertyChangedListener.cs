/*
 * Turns changes of one named property on any item of an ObservableCollection into a single
 * PropertyChanged event. It follows the collection's own change notifications, so items added
 * later are watched and removed items are no longer watched.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WpfSetup.Helpers
{
    public static class OcPropertyChangedListener
    {
        /// <summary>
        /// Type inference supplies T from the collection, so callers need not spell out the generic
        /// type.
        /// </summary>
        public static OcPropertyChangedListener<T> Create<T>(ObservableCollection<T> collection, string propertyName)
            where T : INotifyPropertyChanged => new OcPropertyChangedListener<T>(collection, propertyName);
    }

    /// <summary>
    /// Relays the change of one property of any item of an observable collection, items added later
    /// included.
    /// </summary>
    public class OcPropertyChangedListener<T> : INotifyPropertyChanged where T : INotifyPropertyChanged
    {
        private readonly string _PropertyName;

        public event PropertyChangedEventHandler PropertyChanged;

        public OcPropertyChangedListener(ObservableCollection<T> collection, string propertyName)
        {
            _PropertyName = propertyName;
            // Items already in the collection are subscribed first. The listener then subscribes
            // to the collection for later adds and removes.
            foreach (T item in collection)
                item.PropertyChanged += Item_PropertyChanged;
            collection.CollectionChanged += Collection_CollectionChanged;
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items are unsubscribed before added ones are subscribed. On a Replace, the
            // old item stops reporting and the new one starts.
            if (e.OldItems != null)
                foreach (T item in e.OldItems) item.PropertyChanged -= Item_PropertyChanged;
            if (e.NewItems != null)
                foreach (T item in e.NewItems) item.PropertyChanged += Item_PropertyChanged;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events for other property names are dropped. The event is raised with the item as
            // sender, not the listener.
            if (e.PropertyName == _PropertyName)
                PropertyChanged?.Invoke(sender, e);
        }
    }
}
