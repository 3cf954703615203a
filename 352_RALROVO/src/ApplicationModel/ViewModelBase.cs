/*
 * Base view model that tracks four on-off states (visible, focused, active, selected) as bits of
 * one flags field. Each setter acts only on a real change: it flips the bit, calls the matching
 * virtual hook and then raises PropertyChanged, so a hook already sees the new state before
 * listeners are told. The command and context lists are created lazily on first access, in a way
 * that lets concurrent first callers agree on one list. GetPredecessor walks the IChild parent
 * chain. ViewModelBase<T> adds a wrapped item that the constructor sets with change notification.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.Core.Utility;
using System.Windows.Input;
using System.Collections.ObjectModel;
using RALROVO.Core.Logging;

namespace RALROVO.ApplicationModel
{
    public class ViewModelBase : PropertyChangedNotifierBase, IViewModel
    {
        [Flags]
        private enum State
        {
            Visible = 0x01,
            Focused = 0x02,
            Active = 0x04,
            Selected = 0x8,
        }

        State m_State = 0;
        private ObservableCollection<ICommand> m_Commands;
        /// <summary>
        /// Either a lazily created ObservableCollection or the fixed list given to
        /// InitReadOnlyContexts.
        /// </summary>
        private IList<object> m_Contexts; 

        public bool IsActive 
        {
            // A flag test where a nonzero result after masking means the flag is set; for example,
            // m_State 0x05 masked with Active 0x04 gives 4, so the result is true.
            get { return (m_State & State.Active) > 0; }
            set
            {
                if (value != IsActive)
                {
                    if (value)
                    {
                        m_State |= State.Active;
                        OnActivated();
                    }
                    else
                    {
                        // XOR clears the bit here only because the outer check guarantees that it
                        // is currently set.
                        m_State ^= State.Active;
                        OnDeactivated();
                    }

                    RaisePropertyChanged("IsActive");
                }
            }
        }

        public bool IsSelected 
        {
            get { return (m_State & State.Selected) > 0; }
            set
            {
                if (value != IsSelected)
                {
                    if (value)
                    {
                        m_State |= State.Selected;
                        OnSelected();
                    }
                    else
                    {
                        m_State ^= State.Selected;
                        OnDeselected();
                    }

                    RaisePropertyChanged("IsSelected");
                }
            }
        }
        public bool IsFocused 
        {
            get { return (m_State & State.Focused) > 0; }
            set
            {
                if (value != IsFocused)
                {
                    if (value)
                    {
                        m_State |= State.Focused;
                        OnFocused();
                    }
                    else
                    {
                        m_State ^= State.Focused;
                        OnUnfocused();
                    }

                    RaisePropertyChanged("IsFocused");
                }
            }
        }
        public bool IsVisible 
        {
            get 
            {
                return (m_State & State.Visible) > 0;
            }
            set
            {
                if (value != IsVisible)
                {
                    if (value)
                    {
                        m_State |= State.Visible;
                        OnShown();
                    }
                    else
                    {
                        m_State ^= State.Visible;
                        OnHidden();
                    }

                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public IEnumerable<ICommand> Commands { get { return CommandList; } }
        public IList<ICommand> CommandList 
        { 
            get 
            { 
                var commands = m_Commands;
                if (commands == null)
                {
                    commands = new ObservableCollection<ICommand>();
                    // CompareExchange installs this list only if the field is still null; if
                    // another thread won, that thread's list is returned and this one is dropped,
                    // so all callers share one instance.
                    commands = Interlocked.CompareExchange(ref m_Commands, commands, null) ?? commands;
                }
                return commands;
            } 
        }

        public IEnumerable<object> Contexts { get { return ContextsList; } }
        /// <summary>
        /// Returns the read-only list once InitReadOnlyContexts has run, so adding to it after that
        /// throws NotSupportedException.
        /// </summary>
        public IList<object> ContextsList
        {
            get
            {
                var contexts = m_Contexts;
                if (contexts == null)
                {
                    contexts = new ObservableCollection<object>();
                    contexts = Interlocked.CompareExchange(ref m_Contexts, contexts, null) ?? contexts;
                }
                return contexts;
            }
        }

        /// <summary>
        /// (419's VariableView, one per variable row): the contexts given once, as a fixed list
        /// in place of the changeable one ContextsList makes.
        /// </summary>
        protected void InitReadOnlyContexts(object[] contexts)
        {
            // Replaces any list already created, so items added through ContextsList before this
            // call are lost.
            m_Contexts = new ReadOnlyCollection<object>(contexts);
        }

        private static RalrovoTraceSource m_Trace = TraceManager.Get(typeof(ViewModelBase), new[] { "viewmodel", "appmodel", "debug" });


        /// <summary>
        /// The hooks are empty by default, and each runs only on an actual change, so an override
        /// needs no guard of its own against repeats.
        /// </summary>
        protected virtual void OnActivated() 
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        protected virtual void OnSelected()
        {
        }

        protected virtual void OnDeselected()
        {
        }

        protected virtual void OnFocused()
        {
        }

        protected virtual void OnUnfocused()
        {
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnHidden()
        {
        }

        /// <summary>
        /// The nearest view up the parent chain (each view's IChild ParentInfo) that is a T, or null
        /// (written from its callers, the IDE modules' row and editor views).
        /// </summary>
        public T GetPredecessor<T>() where T : class
        {
            // The walk starts from this view's parent, so the view itself is never returned even
            // when it is a T. A null parent ends the walk, because null is not an IChild.
            object current = this;
            while (current is IChild<object> child && child.ParentInfo != null)
            {
                current = child.ParentInfo.Parent;
                if (current is T found)
                    return found;
            }
            return null;
        }
    }

    public abstract class ViewModelBase<T> : ViewModelBase
    {
        T m_WrappedItem;

        public T WrappedItem
        {
           get
           {
              return m_WrappedItem;
           }
           protected set
           {
               DoPropertyChange(ref m_WrappedItem, "WrappedItem", value);
           }
        }

        /// <summary>
        /// Stores the wrapped item through the protected setter, which subclasses may call again
        /// later.
        /// </summary>
        public ViewModelBase(T wrappedItem)
        {
            WrappedItem = wrappedItem;
        }
    }
}
