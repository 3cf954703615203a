/*
 * Models a tree node whose child list is created only on first read and keeps each child's Parent
 * in step with that list. Adding a tree node to Children sets its Parent to the owner, and
 * removing it clears Parent, so a node sits under one parent at a time. Subclasses can hook the
 * collection's creation and every read of Children.
 */
using System;
using System.Collections.Specialized;
using RALROVO.Core.Collections;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Data
{
   [Undo]
   public class TreeModelGeneric<T> : PropertyChangedNotifierBase
   {
      [Undo]
      private class TreeModelCollection<Tt> : UndoableCollection<T>
      {
         private readonly TreeModelGeneric<Tt> m_Owner;

         public TreeModelCollection(TreeModelGeneric<Tt> owner)
         {
            m_Owner = owner;
         }

         /// <summary>
         /// Runs on every change to the list. Items that are not tree nodes pass through untouched.
         /// </summary>
         protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
         {
            if (args.NewItems != null)
            {
               for (int i = 0; i < args.NewItems.Count; i++)
               {
                  if (args.NewItems[i] is TreeModelGeneric<Tt>)
                  {
                     var itm = args.NewItems[i] as TreeModelGeneric<Tt>;
                     // A node must be removed from its old parent's list before it is added here;
                     // otherwise an exception is thrown.
                     if (itm.Parent != null)
                        throw new ApplicationException();
                     itm.Parent = m_Owner;
                  }
               }
            }

            if (args.OldItems != null)
            {
               for (int i = 0; i < args.OldItems.Count; i++)
               {
                  if (args.OldItems[i] is TreeModelGeneric<Tt>)
                     (args.OldItems[i] as TreeModelGeneric<Tt>).Parent = null;
               }
            }

            base.OnCollectionChanged(args);
         }
      }

      private volatile TreeModelGeneric<T> m_Parent;
      public TreeModelGeneric()
      {
      }

      public TreeModelGeneric<T> Parent
      {
         get { return m_Parent; }
         private set
         {
            if (!ReferenceEquals(m_Parent, value))
            {
               RaisePropertyChanging("Parent");
               m_Parent = value;
               RaisePropertyChanged("Parent");
            }
         }
      }

      protected void ResetParent()
      {
         Parent = null;
      }

      private IObservableList<T> m_Children;
      public IObservableList<T> Children
      {
         get
         {
            // Double-checked creation: the unlocked test skips the lock once the list exists, and
            // the locked test stops two threads from both creating it.
            if (m_Children == null)
            {
               // Yes sometimes locks are wrong but in this case concurrent
               // one thread may receive empty list
               bool childrenCreated = false;
               lock (this)
               {
                  if (m_Children == null)
                  {
                     // At the moment ll children will create here
                     CreateChildrenCollection();
                     childrenCreated = true;
                  }
               }

               // Only the thread that created the list runs OnChildrenCreated, and it runs it
               // after leaving the lock.
               if(childrenCreated)
                  OnChildrenCreated();
            }

            OnChildrenGet();
            return m_Children;
         }
      }

      public bool HasChildren
      {
         // Reads the field instead of Children, so this check never creates the list or runs
         // either hook.
         get { return m_Children != null && m_Children.Count > 0; }
      }

      private void CreateChildrenCollection()
      {
         var child = new TreeModelCollection<T>(this);
         // The exchange is a full fence, so another thread whose unlocked check sees the reference
         // also sees a fully built collection.
         System.Threading.Interlocked.Exchange<IObservableList<T>>(ref m_Children, child);
      }

      protected virtual void OnChildrenCreated()
      {
         // just stub
      }
      protected virtual void OnChildrenGet()
      {
         // just stub
      }
   }
}
