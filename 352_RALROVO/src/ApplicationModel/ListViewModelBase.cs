/*
 * Base view model that holds an observable list of child views, which can be assigned only once.
 * On that assignment and on every later change to the collection, each child implementing
 * IChild<object> is pointed at one common parent: the view model itself, unless another parent was
 * passed in. Removed items that are IDisposable are disposed before the overridable
 * OnChildrenCollectionChanged hook runs, and parents are assigned after it.
 */
using System;
using System.Collections.Specialized;
using RALROVO.Core.Collections;
using System.Collections.ObjectModel;
using RALROVO.Core.Extensions;
using System.Linq;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel
{
    public class ListViewModelBase<Tchildview> : ViewModelBase, ICompoundListView<Tchildview> where Tchildview : IViewModel
    {
        public static readonly Tchildview[] EmptyViews = new Tchildview[0];
        public static readonly IChild<object>[] EmptyChilds = new IChild<object>[0];

        private IObservableList<Tchildview> m_Children;
        private IDisposable m_ChildrenCollectionChangedSubscription;
        private object m_Parent;

        protected bool SetParentForNewNodes { get; private set; }

        public IObservableList<Tchildview> Children
        {
            get { return m_Children; }
            protected set
            {
                // Children can be set only once; a second assignment throws.
                if (m_Children != null)
                    throw new System.InvalidOperationException();
                m_Children = value;
                if (SetParentForNewNodes)
                {
                    // Children already in the list get their parent here, since the change handler
                    // only sees later additions.
                    foreach (var child in m_Children.OfType<IChild<object>>())
                    {
                        child.ParentInfo.ParentSetter = m_Parent;
                    }
                }

                m_ChildrenCollectionChangedSubscription = m_Children.AddCollectionChangedHandler(OnChildrenCollectionChanged);
                RaisePropertyChanged("Children");
            }
        }

        protected virtual void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // Override me to handle changes of Children collection
        }

        /// <summary>
        /// Leaves Children unset, so a subclass using this constructor must assign it itself.
        /// </summary>
        protected ListViewModelBase(bool setParentForNewNodes)
        {
            m_Parent = this;
            SetParentForNewNodes = setParentForNewNodes;
        }

        private void OnChildrenCollectionChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
        {
            // Cleanup on remove
            if (args.OldItems != null)
            {
                // Replaced and removed items both arrive in OldItems, so each outgoing disposable
                // child is disposed.
                foreach (var oldItem in args.OldItems.OfType<IDisposable>())
                {
                    oldItem.Dispose();
                }
            }

            OnChildrenCollectionChanged(args);
            // Assign parents
            if (SetParentForNewNodes)
            {
                // A Reset carries no NewItems, so the whole current list is walked instead; in
                // other cases a null NewItems becomes an empty array.
                System.Collections.IEnumerable newChildren = args.Action == NotifyCollectionChangedAction.Reset ? (System.Collections.IEnumerable)Children : (args.NewItems ?? EmptyViews);

                foreach (var newChild in newChildren.OfType<IChild<object>>())
                {
                    newChild.ParentInfo.ParentSetter = m_Parent;
                }
            }
        }

        public ListViewModelBase()
            : this(true)
        {
            // Starts with an empty list and with the view model itself as the parent.
            Children = new ObservableCollection<Tchildview>().AsObservableList(false);
        }

        public ListViewModelBase(object parent)
            : this(true)
        {
            m_Parent = parent;
            Children = new ObservableCollection<Tchildview>().AsObservableList(false);
        }

        IObservableEnumerable<Tchildview> ICompoundView<Tchildview>.Children
        {
            get { return Children; }
        }
    }
}
