/*
 * A tree node whose children live in a lazily created observable list that keeps each child's
 * Parent in sync. Adding a TreeModel to a node's Children sets its Parent to that node, and
 * removing it clears the Parent. A node that already has a parent cannot be added elsewhere.
 * Subclasses can react to the list being created or read through two virtual hooks.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using System;
using System.Collections.Specialized;
using System.Threading;

namespace RALROVO.ApplicationModel.Data
{
    [Undo]
    public class TreeModel : PropertyChangedNotifierBase
    {
        [Undo]
        private class TreeModelCollection<T> : UndoableCollection<T>
        {
            private readonly TreeModel m_Owner;
            public TreeModelCollection(TreeModel owner)
            {
                this.m_Owner = owner;
            }
            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
            {
                if (args.NewItems != null)
                {
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        TreeModel treeModel;
                        if ((treeModel = (args.NewItems[i] as TreeModel)) != null)
                        {
                            // A node may sit under only one parent, so it must be removed from its
                            // old list before it is added to another.
                            if (treeModel.Parent != null)
                            {
                                throw new ApplicationException();
                            }
                            // Parent is set before base.OnCollectionChanged raises the event, so
                            // listeners already see the new parent.
                            treeModel.Parent = this.m_Owner;
                        }
                    }
                }
                if (args.OldItems != null)
                {
                    for (int i = 0; i < args.OldItems.Count; i++)
                    {
                        if (args.OldItems[i] is TreeModel)
                        {
                            (args.OldItems[i] as TreeModel).Parent = null;
                        }
                    }
                }
                // Subscribers are notified only after both the new and old items have had their
                // Parent fixed.
                base.OnCollectionChanged(args);
            }
        }
        /// <summary>
        /// Volatile, so a reader on any thread sees the latest parent assignment.
        /// </summary>
        private volatile TreeModel m_Parent;
        private IObservableList<object> m_Children;
        /// <summary>
        /// Lets callers test for children without triggering the lazy creation that the Children
        /// getter performs.
        /// </summary>
        internal bool HasChildrenCreated
        {
            get
            {
                return this.m_Children != null;
            }
        }
        public IObservableList<object> Children
        {
            get
            {
                if (this.m_Children == null)
                {
                    bool created = false;
                    // Double-checked locking on this instance ensures that only one thread creates
                    // the list.
                    lock (this)
                    {
                        if (this.m_Children == null)
                        {
                            this.CreateChildrenCollection();
                            created = true;
                        }
                    }
                    // OnChildrenCreated runs outside the lock and only on the thread that created
                    // the list, so overrides cannot deadlock against other readers.
                    if (created)
                    {
                        this.OnChildrenCreated();
                    }
                }
                // Runs on every read, including the first one, after OnChildrenCreated.
                this.OnChildrenGet();
                return this.m_Children;
            }
        }
        public TreeModel Parent
        {
            get
            {
                return this.m_Parent;
            }
            private set
            {
                // Raising Changing and Changed around the assignment lets DataModelFactory record
                // parent changes for undo; assigning the same parent raises nothing.
                if (this.m_Parent != value)
                {
                    base.RaisePropertyChanging("Parent");
                    this.m_Parent = value;
                    base.RaisePropertyChanged("Parent");
                }
            }
        }
        protected void ResetParent()
        {
            this.Parent = null;
        }
        public TreeModel()
        {
        }
        private void CreateChildrenCollection()
        {
            TreeModel.TreeModelCollection<object> children = new TreeModel.TreeModelCollection<object>(this);
            // Publishes the fully built list, so a reader that sees it as non-null never sees a
            // half-made collection.
            Interlocked.Exchange<IObservableList<object>>(ref this.m_Children, children);
        }
        protected virtual void OnChildrenCreated()
        {
        }
        protected virtual void OnChildrenGet()
        {
        }
    }
}
