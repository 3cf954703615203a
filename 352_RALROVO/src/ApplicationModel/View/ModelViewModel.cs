using System;
using System.Linq;

using RALROVO.Core.Collections;
using System.ComponentModel;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View
{
    /// <summary>
    /// A generic implementation of IModelView.
    /// </summary>
    public class ModelViewModel<T> : ViewModelBase, IModelView<T> 
        where T : class
    {

        /// <summary>
        /// Gets or sets an instance of the target class.
        /// </summary>
        /// <remarks>The setter assumes the value has been checked before.</remarks>
        public T WrappedItem
        {
            get { return m_WrappedItem; }
            // Only derived classes may replace the wrapped item. Assigning the same reference does
            // nothing and raises no notifications.
            protected set
            {
                
                if (ReferenceEquals(value, WrappedItem))
                    return;

                // Unsubscribe from previous element
                if (WrappedItem is INotifyPropertyChanged)
                {
                    // Disposing the old weak binding stops events from the previous item before
                    // the new item is wired.
                    m_Adapter?.Dispose();
                    m_Adapter = null;
                }

                m_WrappedItem = value;

                // Called before the new subscription exists, so property changes raised during
                // this override are not forwarded.
                OnWrappedItemChanged();

                // If element is observable, subscribe
                if (value is INotifyPropertyChanged)
                {
                    m_Adapter = SubscribeToWrappedItem(value);
                }
            }
        }

        /// <summary>
        /// Subscribes to the property changes of an observable wrapped item; the returned object
        /// (if any) is disposed to unsubscribe when the item is replaced.
        /// </summary>
        protected virtual IDisposable SubscribeToWrappedItem(T value)
        {
            // Uses a weak binding, so the wrapped item does not keep this view model
            // alive.
            return EventWeakBinding.Create(
                (INotifyPropertyChanged)value,
                (x, args) =>
                {
                    OnWrappedItemPropertyChanged(args.PropertyName);
                });
        }
        private IDisposable m_Adapter;
        private T m_WrappedItem;

        /// <summary>
        /// Invoked when a property on the wrapped object has changed.
        /// </summary>
        protected virtual void OnWrappedItemPropertyChanged(string propertyName)
        {

        }

        /// <summary>
        /// Called when the wrapped item is replaced by an instance of another element.
        /// </summary>
        protected virtual void OnWrappedItemChanged()
        {

        }

        /// <summary>
        /// Gets the name of this view (same as the one used with ViewsManager).
        /// </summary>
        public string ViewName { get; private set; }


        protected ModelViewModel(string viewname, T wrappedItem = default) // 424's and 404's item editors start with no item
        {
            ViewName = viewname;
            // Goes through the setter so the initial item is subscribed too. The virtual hooks
            // therefore run during construction.
            WrappedItem = wrappedItem;
        }        
    }
}
