/*
 * Gathers WPF and view-model infrastructure: an observable collection whose notifications can be
 * switched off for bulk inserts and then raised as one event, and an attached property that
 * refreshes one binding when the global lookup's "ICommandable" entries change. It also holds a
 * template selector and a value converter for property-grid items, a view-model base that owns a
 * settable-once child collection, and reference-counted activity contexts. The collection keeps
 * one integer flag that gates both CollectionChanged and PropertyChanged. The contexts share a
 * per-thread list that their constructor adds to and Dispose removes from, and their disposal
 * callbacks fire once the activation count drops to zero.
 */
namespace RALROVO.Core.Collections
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;

    using RALROVO.Core.Extensions;
    using RALROVO.Core.Utility;

    #endregion

    public class ObservableCollectionEx<T> : ObservableCollection<T>, IObservableList<T>
    {
        #region Fields
        /// <summary>
        /// 1 means notifications are raised and 0 means they are suppressed; Interlocked is used so
        /// that only one caller can win each transition.
        /// </summary>
        private int m_NotificationsEnabled = 1;
        #endregion

        public bool DisableNotifications()
        {
            // Returns true only to the caller that moved the flag from 1 to 0, so nested callers
            // get false and leave re-enabling to the outermost one.
            return Interlocked.CompareExchange(ref m_NotificationsEnabled, 0, 1) == 1;
        }

        public void EnableNotifications()
        {
            // The flag is set back to 1 before the events are raised, because the overrides below
            // drop every event while it is 0.
            if (Interlocked.CompareExchange(ref m_NotificationsEnabled, 1, 0) == 0)
            {
                // One event carrying all current items and start index 0 stands for everything
                // that changed while suppressed, followed by the Count and indexer notifications
                // bindings listen for.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgsEx(this.Items, 0));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));        
            }
        }

        public void EnableNotifications(int startingIndex, IEnumerable<T> items)
        {
            if (Interlocked.CompareExchange(ref m_NotificationsEnabled, 1, 0) == 0)
            {
                // Same as the parameterless overload, but the replayed event carries only the
                // given items at the given index.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgsEx(items, startingIndex));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            }
        }

        /// <summary>
        /// Meant for a using block; when notifications were already off, the outer owner keeps
        /// responsibility and a shared DefaultDisposable is returned instead of one that
        /// re-enables.
        /// </summary>
        public IDisposable DeferNotifications()
        {
            if (this.DisableNotifications())
            {
                return new ActionDisposable(() => this.EnableNotifications());
            }

            return DefaultDisposable.Instance;
        } 

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            if (index < 0 || index > this.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // Remember whether this call did the disabling, so an InsertRange running inside
            // DeferNotifications raises nothing and the outer scope reports the change.
            bool disabled = this.DisableNotifications();
            // When the backing store is a List<T> the whole range is inserted in one call;
            // otherwise items go in one by one through base.Insert, whose events are suppressed
            // while the flag is 0.
            var itemList = this.Items as List<T>;
            if (itemList != null)
            {
                itemList.InsertRange(index, collection);
            }
            else
            {
                using (var iter = collection.GetEnumerator())
                {
                    while (iter.MoveNext())
                    {
                        base.Insert(index++, iter.Current);
                    }
                }
            }

            if (disabled)
            {
                this.EnableNotifications(index, collection);
            }
        }

        public void AddRange(IEnumerable<T> collection)
        {
            // Appending is inserting at Count, which passes the index check because index may
            // equal Count.
            this.InsertRange(this.Count, collection);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Every notification raised by the base class passes through here, so a 0 flag
            // silences single Add, Remove and Insert calls too.
            if (m_NotificationsEnabled == 0)
            {
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_NotificationsEnabled == 0)
            {
                return;
            }

            base.OnPropertyChanged(e);
        }

        public System.ComponentModel.ICollectionView CreateView()
        {
            // Hands out a ListCollectionViewEx built over this collection.
            return new ListCollectionViewEx(this);
        }
    }
}

namespace RALROVO.Controls.Wpf
{
    #region using

    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Data;

    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core;

    #endregion
    public class LookupChangeExtensions
    {
        /// <summary>
        /// Attached property whose value is the target DependencyProperty whose binding is
        /// refreshed; setting it, or setting it to null, runs the change callback below.
        /// </summary>
        public static readonly DependencyProperty CommandableLookupChangePropertyRefreshProperty =
            DependencyProperty.RegisterAttached("CommandableLookupChangePropertyRefresh", typeof(DependencyProperty), typeof(LookupChangeExtensions), new FrameworkPropertyMetadata(null, OnCommandableLookupChangePropertyRefreshPropertyChanged));
        /// <summary>
        /// Private attached slot holding the element's current lookup subscription so it can be
        /// disposed on change or unload.
        /// </summary>
        private static readonly DependencyProperty CommandableLookupSubscriptionProperty =
            DependencyProperty.RegisterAttached("CommandableLookupSubscription", typeof(IDisposable), typeof(LookupChangeExtensions));

        public static System.Windows.DependencyProperty GetCommandableLookupChangePropertyRefresh(
            System.Windows.DependencyObject obj)
        {
            return (System.Windows.DependencyProperty)obj.GetValue(CommandableLookupChangePropertyRefreshProperty);
        }

        public static void SetCommandableLookupChangePropertyRefresh(
            System.Windows.DependencyObject obj, 
            System.Windows.DependencyProperty value)
        {
            obj.SetValue(CommandableLookupChangePropertyRefreshProperty, value);
        }

        private static IDisposable GetCommandableLookupSubscription(
            DependencyObject obj)
        {
            return (IDisposable)obj.GetValue(CommandableLookupSubscriptionProperty);
        }

        private static void SetCommandableLookupSubscription(
            DependencyObject obj,
            IDisposable value)
        {
            obj.SetValue(CommandableLookupSubscriptionProperty, value);
        }

        private static void OnCommandableLookupChangePropertyRefreshPropertyChanged(
            System.Windows.DependencyObject d, 
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElement is handled because it provides Loaded, Unloaded and
            // GetBindingExpression.
            FrameworkElement el = d as FrameworkElement;
            if (el == null)
            {
                return;
            }

            // Any earlier subscription is dropped first so that changing the property never leaves
            // two live subscriptions on one element.
            var sub = GetCommandableLookupSubscription(el);
            if (sub != null)
            {
                sub.Dispose();
                sub = null;
                SetCommandableLookupSubscription(el, null);
            }

            // Unhooking before re-hooking keeps each handler attached at most once, since removing
            // a delegate to a static method matches any equal delegate; when the property is
            // cleared the handlers stay unhooked.
            el.Unloaded -= new RoutedEventHandler(ElementUnloaded_RemoveSubscription);
            el.Loaded -= new RoutedEventHandler(ElementLoaded_RestoreSubscription);

            // The value is read from the element rather than from e, which lets the Loaded handler
            // call this with default event args.
            var prop = GetCommandableLookupChangePropertyRefresh(el);
            if (prop == null)
            {
                return;
            }

            // The lookup callback holds the element only weakly, so a subscription that was never
            // disposed does not keep the element alive.
            var weakElement = new WeakReference<FrameworkElement>(el);

            sub = GlobalContext.LookupManager.GlobalLookup.Subscribe("ICommandable", (col, args) => 
                {
                    FrameworkElement feElement;
                    if (weakElement != null && weakElement.TryGetTarget(out feElement))
                    {
                        // Re-reads the source of whatever binding is set on the chosen property;
                        // with no binding there the callback does nothing.
                        var expr = feElement.GetBindingExpression(prop);
                        if (expr != null)
                        {
                            expr.UpdateTarget();
                        }
                    }
                });

            SetCommandableLookupSubscription(el, sub);
            // The subscription is disposed on Unloaded and is restored if the element loads
            // again.
            el.Unloaded += new RoutedEventHandler(ElementUnloaded_RemoveSubscription);
            el.Loaded += new RoutedEventHandler(ElementLoaded_RestoreSubscription);
        }

        private static void ElementLoaded_RestoreSubscription(object sender, RoutedEventArgs args)
        {
            FrameworkElement el = sender as FrameworkElement;
            if (el == null)
            {
                return;
            }

            // Resubscribes only when Unloaded removed the subscription and the property still
            // names a target.
            if (GetCommandableLookupSubscription(el) == null && GetCommandableLookupChangePropertyRefresh(el) != null)
            {
                OnCommandableLookupChangePropertyRefreshPropertyChanged(el, default(DependencyPropertyChangedEventArgs));
            }
        }

        private static void ElementUnloaded_RemoveSubscription(object sender, RoutedEventArgs args)
        {
            FrameworkElement el = sender as FrameworkElement;
            if (el == null)
            {
                return;
            }

            var sub = GetCommandableLookupSubscription(el);
            if (sub != null)
            {
                sub.Dispose();

                SetCommandableLookupSubscription(el, null);
            }
        }
    }

}

namespace RALROVO.Controls.Wpf.Selectors
{
    using System.Windows;
    using System.Windows.Controls;

    using RALROVO.ApplicationModel.View.SimplePropertyGrid;

    public class PropertyNameTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public string Prefix { get; set; }

        public DataTemplate Default { get; set; }

        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Items that are not SimplePropertyView get a null template, so WPF falls back to its
            // default handling.
            var property = item as SimplePropertyView;
            DataTemplate template = null;

            if (property != null)
            {
                // The resource key is Prefix followed by the property name, for example Prefix
                // "Edit_" and Name "Width" looks up "Edit_Width"; if no DataTemplate exists under
                // that key, Default is used.
                template =  (container as FrameworkElement).TryFindResource(this.Prefix + property.Name) as DataTemplate ?? this.Default;
            }

            return template;
        }
    }
}

namespace RALROVO.Controls.Wpf.Converters
{
    using System.Windows.Data;
    using System;
    using System.Runtime.CompilerServices;
    using Microsoft.CSharp.RuntimeBinder;

    public class UIValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is read dynamically, so any object with an UncastedValue member converts
            // and anything else throws a RuntimeBinderException at bind time.
            dynamic castedValue = value;

            return castedValue.UncastedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or whitespace input skips parsing and is handed to targetType's one-argument
            // constructor as is.
            if (value == null || value.ToString().Trim() == string.Empty)
            {
                return Activator.CreateInstance(targetType, value);
            }

            try
            {
                // Both arguments are dynamic, so overload resolution happens at run time on a
                // fresh targetType instance: a UIValue<X?> picks the Nullable overload as the more
                // specific one, and other UIValue<X> types pick the general one.
                return Cast((dynamic)value, (dynamic)Activator.CreateInstance(targetType));
            }
            catch
            {
                // A failed conversion, such as "abc" into a number, falls back to the one-argument
                // constructor with the raw value.
                return Activator.CreateInstance(targetType, value);
            }
        }

        private UIValue<T> Cast<T>(object castedValue, UIValue<T> targetExample)
        {
            return new UIValue<T>((T)System.Convert.ChangeType(castedValue, typeof(T)), castedValue);
        }

        private UIValue<System.Nullable<T>> Cast<T>(object castedValue, UIValue<System.Nullable<T>> targetExample) where T : struct
        {
            // Convert.ChangeType is given the underlying type because it does not convert to
            // Nullable<T> directly; for example "42" with target UIValue<int?> becomes new
            // UIValue<int?>(42, "42").
            return new UIValue<System.Nullable<T>>(new T?((T)System.Convert.ChangeType(castedValue, typeof(T))), castedValue);
        }       
    }
}

namespace RALROVO.ApplicationModel
{
    #region using

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using RALROVO.Core.Collections;

    using RALROVO.Core.Extensions;

    #endregion

    public class CollectionViewModelBase<Tview> : ViewModelBase, ICompoundView<Tview>
        where Tview : IViewModel
    {
        #region Fields
        private IObservableEnumerable<Tview> m_Children;
        /// <summary>
        /// Handle returned by AddCollectionChangedHandler for the child collection.
        /// </summary>
        private IDisposable m_ChildrenCollectionChangedSubscription;
        /// <summary>
        /// Object written into each child's ParentInfo.ParentSetter; the parameterless constructor
        /// makes it the view model itself.
        /// </summary>
        private readonly object m_Parent;
        #endregion

        protected bool SetParentForNewNodes
        {
            get;
            private set;
        }

        public virtual IObservableEnumerable<Tview> Children
        {
            get
            {
                return this.m_Children;
            }

            protected set
            {
                // Children can be assigned once; a second assignment throws, which keeps the
                // single subscription below matched to the current collection.
                if (this.m_Children != null)
                {
                    throw new InvalidOperationException();
                }

                this.m_Children = value;
                if (this.SetParentForNewNodes)
                {
                    // Items present before the subscription exists get their parent here, because
                    // the change handler only sees later additions.
                    foreach (var child in this.m_Children.OfType<IChild<object>>())
                    {
                        child.ParentInfo.ParentSetter = m_Parent;
                    }
                }

                this.m_ChildrenCollectionChangedSubscription = this.m_Children.AddCollectionChangedHandler(this.OnChildrenCollectionChanged);

                this.RaisePropertyChanged("Children");
            }
        }

        protected virtual void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
        }

        public CollectionViewModelBase(object parent, bool setParent)
        {
            this.m_Parent = parent;
            this.SetParentForNewNodes = setParent;
        }

        public static readonly Tview[] EmptyViews = new Tview[0];

        private void OnChildrenCollectionChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
        {
            // Removed children that are no longer in Children and implement IDisposable are
            // disposed, so a child moved elsewhere would arrive there already disposed.
            if (args.OldItems != null)
            {
                // An item leaves this loop if Children still contains it, as after a Move or when
                // a Replace puts back the same instance; Contains walks all of Children for each
                // removed item.
                foreach (var item in args.OldItems.OfType<IDisposable>().Where(t => !this.Children.OfType<object>().Contains(t)))
                {
                    item.Dispose();
                }
            }

            // The virtual hook runs after disposal but before new children get their parent.
            this.OnChildrenCollectionChanged(args);

            if (this.SetParentForNewNodes)
            {
                // A Reset event carries no NewItems, so every current child is walked instead; a
                // Remove with no NewItems walks the empty array.
                var items = args.Action == NotifyCollectionChangedAction.Reset ? (IEnumerable)this.Children : (args.NewItems ?? EmptyViews);
                foreach (var fileStoragger in items.OfType<IChild<object>>())
                {
                    fileStoragger.ParentInfo.ParentSetter = m_Parent;
                }
            }
        }

        public static readonly IChild<object>[] EmptyChilds = new IChild<object>[0];

        public CollectionViewModelBase(object parent) : this(parent, true)
        {
        }

        public CollectionViewModelBase()
            : this(null, true)
        {
            // A readonly field may still be assigned in a constructor body, and this runs after
            // the chained constructor has stored null.
            m_Parent = this;
        }
    }

    public static partial class ActivityContext
    {
        public static readonly IEnumerable<ActivityContextBase> EmptyContext = new ActivityContextBase[0];

        /// <summary>
        /// Each thread gets its own mutable list of current contexts.
        /// </summary>
        private static System.Threading.ThreadLocal<List<ActivityContextBase>> m_InternalCurrent = new System.Threading.ThreadLocal<List<ActivityContextBase>>(() => new List<ActivityContextBase>());
        /// <summary>
        /// The read-only wrapper is created over the same per-thread list, so Current always shows
        /// its live contents without allowing callers to change it.
        /// </summary>
        private static System.Threading.ThreadLocal<IList<ActivityContextBase>> m_Current = new System.Threading.ThreadLocal<IList<ActivityContextBase>>(() => m_InternalCurrent.Value.AsReadOnly());

        public static IEnumerable<ActivityContextBase> Current
        {
            get
            {
                return m_Current.Value;
            }
        }

        internal static IList<ActivityContextBase> InternalCurrent
        {
            get
            {
                return m_InternalCurrent.Value;
            }
        }

        /// <summary>
        /// Захватывает контексты взводя их на activation count times. Если происходит попытка захватить уже отпущенный контекст, кидает ObjectDisposedException.
        /// он возвращается для того, чтобы "ленивый код" не схлопнулся до того момента, пока контексты не захвачены
        /// </summary>
        public static IEnumerable<ActivityContextBase> Capture(this IEnumerable<ActivityContextBase> contexts, int times = 1)
        {
            // Materializing first means a lazy query such as the one from CaptureSupporting is
            // enumerated once, and every capture happens now rather than when the result is later
            // read.
            contexts = contexts.ToArray();

            foreach (var ctx in contexts)
            {
                if (!ctx.TryCapture(times))
                {
                    // The message names the context that could not be captured and the details
                    // list all contexts joined with "; ".
                    throw new ObjectDisposedException(ctx.ToString(), string.Join("; ", contexts));
                }
            }

            return contexts;
        }

        public static ActivityContextBase Capture(this ActivityContextBase context, int times = 1)
        {
            if (!context.TryCapture(times))
            {
                throw new ObjectDisposedException(context.ToString());
            }

            return context;
        }

        public static bool TryCapture(this ActivityContextBase context, int times = 1)
        {
            for (;;)
            {
                // A count of 0 means the context has already been disposed, and it can never be
                // brought back.
                var current = context.m_ActivationCount;
                if (current == 0)
                {
                    return false;
                }

                // The compare-and-swap retries whenever another thread changed the count in
                // between; for example count 1 captured with times 2 becomes 3, so three Dispose
                // calls are needed to reach zero.
                if (System.Threading.Interlocked.CompareExchange(ref context.m_ActivationCount, current + times, current) == current)
                {
                    return true;
                }
            }
        }

        public static IEnumerable<ActivityContextBase> CaptureSupporting(this IEnumerable<ActivityContextBase> contexts, int times = 1)
        {
            // The times argument is passed on here, so each supporting context is captured
            // that many times.
            return contexts.Where(t => t.ExtendsLifetime).Capture(times);
        }

        public static IEnumerable<ActivityContextBase> Supporting(this IEnumerable<ActivityContextBase> contexts)
        {
            return contexts.Where(t => t.ExtendsLifetime);
        }

        public static IDisposable MakeCurrent(this IEnumerable<ActivityContextBase> contexts)
        {
            // The previous set is copied into an array before the list is cleared, since Current
            // is only a view over that same list.
            ActivityContextBase[] previous = Current.ToArray();
            m_InternalCurrent.Value.Clear();
            m_InternalCurrent.Value.AddRange(contexts);

            // Disposing restores the copy by calling MakeCurrent again, discarding the inner
            // restorer; the list is per-thread, so the restore affects the thread that runs it.
            return new RALROVO.Core.Utility.ActionDisposable(() => MakeCurrent(previous));
        }

        public static IDisposable AddToCurrent(this IEnumerable<ActivityContextBase> contexts)
        {
            ActivityContextBase[] previous = Current.ToArray();
            m_InternalCurrent.Value.AddRange(contexts);

            // The restorer replaces the whole list with the earlier snapshot rather than removing
            // only the added contexts.
            return new RALROVO.Core.Utility.ActionDisposable(() =>
                {
                    m_InternalCurrent.Value.Clear();
                    m_InternalCurrent.Value.AddRange(previous);
                });
        }
    }

    public abstract class ActivityContextBase : IDisposable
    {
        /// <summary>
        /// Starts at 1 in the constructor; TryCapture raises it, Dispose lowers it, and reaching 0
        /// ends the context for good.
        /// </summary>
        internal int m_ActivationCount;
        /// <summary>
        /// Combined Disposed handlers, swapped atomically so each handler is taken exactly once,
        /// either by Dispose or by the add accessor.
        /// </summary>
        private Delegate m_DispCallback;
        private volatile System.Threading.Tasks.TaskCompletionSource<bool> m_Task;

        public abstract bool ExtendsLifetime { get; }

        public event Action<ActivityContextBase> Disposing;

        public event Action<ActivityContextBase> Disposed
        {
            add
            {
                var localValue = this.m_DispCallback;
                Delegate oldValue = null;

                // When the context is already disposed, a new handler is run at once instead of
                // being stored.
                if (m_ActivationCount <= 0)
                {
                    this.InvokeSafe(ref value);
                    return;
                }

                for (;;)
                {
                    // Appends to the stored handlers only when nobody changed them since
                    // localValue was read.
                    oldValue = System.Threading.Interlocked.CompareExchange(ref this.m_DispCallback, Delegate.Combine(localValue, value), localValue);
                    if (oldValue == localValue)
                    {
                        // Adding to an empty slot can race with Dispose, which may already have
                        // swapped out null, so the count is re-read and the slot is drained here
                        // if disposal has happened.
                        if (oldValue == null)
                        {
                            if (System.Threading.Thread.VolatileRead(ref m_ActivationCount) <= 0)
                            {
                                var calBack = (Action<ActivityContextBase>)System.Threading.Interlocked.Exchange(ref this.m_DispCallback, null);
                                this.InvokeSafe(ref calBack);
                            }
                        }

                        return;
                    }
                    else if (oldValue == null)
                    {
                        this.InvokeSafe(ref value);
                        return;
                    }

                    localValue = oldValue;
                }
            }

            remove
            {
                throw new NotSupportedException();
            }
        }

        public System.Threading.Tasks.Task Task
        {
            get
            {
                // Double-checked creation under a lock; the field is volatile so the unlocked read
                // sees a fully stored source.
                if (this.m_Task == null)
                {
                    lock (this)
                    {
                        if (this.m_Task == null)
                        {
                            this.m_Task = new System.Threading.Tasks.TaskCompletionSource<bool>();
                            // If the context is already disposed, the add accessor runs this
                            // handler immediately, so the task still completes; TrySetResult lets
                            // the later direct call in Dispose pass harmlessly.
                            this.Disposed += context => context.m_Task.TrySetResult(true);
                        }
                    }
                }

                return this.m_Task.Task;
            }
        }

        public ActivityContextBase()
        {
            this.m_ActivationCount = 1;
            // A new context becomes current on the creating thread, and Dispose removes it from
            // whichever thread's list it runs on.
            ActivityContext.InternalCurrent.Add(this);
        }

        protected abstract void DisposeCore();

        public void Dispose()
        {
            ActivityContext.InternalCurrent.Remove(this);
            // Only the call that brings the count to 0 runs the teardown: Disposing handlers
            // first, then DisposeCore, then Disposed handlers, then the task.
            if (System.Threading.Interlocked.Decrement(ref this.m_ActivationCount) == 0)
            {
                var calBack = this.Disposing;
                // Clearing the event means Disposing handlers run at most once.
                this.Disposing = null;
                
                this.InvokeSafe(ref calBack);

                this.DisposeCore();

                calBack = (Action<ActivityContextBase>)System.Threading.Interlocked.Exchange(ref this.m_DispCallback, null);
                this.InvokeSafe(ref calBack);

                if (this.m_Task != null)
                {
                    this.m_Task.TrySetResult(true);
                }
            }
        }

        //// Не смогли придумать способ обработки исключений с ref-параметрами.
        //// при попытке использовать анонимные функции, компилятор сообщает об ошибке [CS1628: Cannot use 'handler' in an anonymous method, lambda expression, or query expression because it is a ref variable]
        private void InvokeSafe(ref Action<ActivityContextBase> handler)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(this);
                // Clearing through ref lets the caller's variable show that the handler ran.
                handler = null;
            }
            catch (Exception exc)
            {
                // Wraps the failure with this context and the thread's current contexts; the inner
                // Join separator contains {0}, which the inner Format turns into a newline, for
                // example contexts A and B become "A," newline tab "B".
                throw new ApplicationException(
                    string.Format("{2}in context:{2}\t{0}{2}contexts:{2}\t{1}{2}", this, string.Format(string.Join(",{0}\t", ActivityContext.Current), Environment.NewLine), Environment.NewLine),
                    exc);
            }
        }
    }
}
