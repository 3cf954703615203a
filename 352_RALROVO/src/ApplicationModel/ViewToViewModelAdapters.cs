/*
 * Attaches adapter sets to WPF elements through attached properties and reruns them when an
 * element's view model or adapter set changes. The adapter set is inherited down the tree. The
 * first time an element receives it, OnAdaptersChanged binds the element's ViewModel property to
 * its own DataContext, and later DataContext changes go through OnViewModelChanged. Both paths
 * call UpdateAdapters only when adapters are not suppressed and the element either forces them or
 * has its own DataContext. UpdateAdapters disposes what the element holds in AttachedAdapters,
 * then attaches one result per adapter name. Closing a window clears its set and disposes the
 * collected results as one batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.ApplicationModel
{
    public static partial class ViewToViewModelAdapters
    {
        #region Fields

        private static RalrovoTraceSource m_Trace = TraceManager.Get(typeof(ViewToViewModelAdapters), new string[] { "adapter", "appmodel", "debug" });

        public static readonly DependencyProperty ViewToViewModelAdaptersProperty;

        /// <summary>
        /// Per-element list of teardown disposables filled by UpdateAdapters; it is not inherited.
        /// </summary>
        public static readonly DependencyProperty AttachedAdaptersProperty =
            DependencyProperty.RegisterAttached(
                "AttachedAdapters",
                typeof(List<IDisposable>),
                typeof(ViewToViewModelAdapters),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Bound to the element's own DataContext in OnAdaptersChanged, so a DataContext change
        /// arrives in OnViewModelChanged.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached(
                "ViewModel",
                typeof(object),
                typeof(ViewToViewModelAdapters),
                new UIPropertyMetadata(OnViewModelChanged));

        /// <summary>
        /// Lets adapters run on elements whose DataContext is only inherited, and for view models
        /// that are not IViewModel. A change is re-evaluated like a view model change.
        /// </summary>
        public static readonly DependencyProperty ForceAdaptersProperty =
            DependencyProperty.RegisterAttached(
                "ForceAdapters",
                typeof(bool),
                typeof(ViewToViewModelAdapters),
                new UIPropertyMetadata(OnViewModelChanged));

        /// <summary>
        /// Blocks attaching, and a change to it also detaches whatever is attached.
        /// </summary>
        public static readonly DependencyProperty SuppressAdaptersProperty =
            DependencyProperty.RegisterAttached(
                "SuppressAdapters",
                typeof(bool),
                typeof(ViewToViewModelAdapters),
                new UIPropertyMetadata(OnViewModelChanged));

        /// <summary>
        /// Grouped form of each adapter collection, keyed by the collection instance. It is shared
        /// static state, not per element.
        /// </summary>
        private static Dictionary<object, IEnumerable<IGrouping<string, ViewToViewModelAdapter>>> m_FilteredAdaptersMap =
            new Dictionary<object, IEnumerable<IGrouping<string, ViewToViewModelAdapter>>>();

        #endregion

        static ViewToViewModelAdapters()
        {
            // registered here so that the default value sees the initialized empty adapters
            ViewToViewModelAdaptersProperty = DependencyProperty.RegisterAttached(
                "ViewToViewModelAdapters",
                typeof(IEnumerable<ViewToViewModelAdapter>),
                typeof(ViewToViewModelAdapters),
                new FrameworkPropertyMetadata(EmptyAdapters, FrameworkPropertyMetadataOptions.Inherits, OnAdaptersChanged));
        }

        #region Attached properties accessors

        public static IEnumerable<ViewToViewModelAdapter> GetViewToViewModelAdapters(DependencyObject obj)
        {
            return (IEnumerable<ViewToViewModelAdapter>)obj.GetValue(ViewToViewModelAdaptersProperty);
        }

        public static void SetViewToViewModelAdapters(DependencyObject obj, IEnumerable<ViewToViewModelAdapter> value)
        {
            obj.SetValue(ViewToViewModelAdaptersProperty, value);
        }

        private static List<IDisposable> GetAttachedAdapters(DependencyObject obj)
        {
            return (List<IDisposable>)obj.GetValue(AttachedAdaptersProperty);
        }

        private static void SetAttachedAdapters(DependencyObject obj, List<IDisposable> value)
        {
            obj.SetValue(AttachedAdaptersProperty, value);
        }

        private static object GetViewModel(DependencyObject obj)
        {
            return obj.GetValue(ViewModelProperty);
        }

        private static void SetViewModel(DependencyObject obj, object value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        public static bool GetForceAdapters(DependencyObject obj)
        {
            return (bool)obj.GetValue(ForceAdaptersProperty);
        }

        public static void SetForceAdapters(DependencyObject obj, bool value)
        {
            obj.SetValue(ForceAdaptersProperty, value);
        }

        public static bool GetSuppressAdapters(DependencyObject obj)
        {
            return (bool)obj.GetValue(SuppressAdaptersProperty);
        }

        public static void SetSuppressAdapters(DependencyObject obj, bool value)
        {
            obj.SetValue(SuppressAdaptersProperty, value);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// True when DataContext has a non-null local value (a binding counts, since ReadLocalValue
        /// returns its expression) or comes from the parent template; otherwise only a Window with
        /// a non-null effective value counts. For example, a panel that merely inherits its
        /// DataContext returns false, so adapters skip it.
        /// </summary>
        private static bool IsLocalValueSet(DependencyObject d, DependencyProperty dp)
        {
            if (d.ReadLocalValue(dp) == null || d.ReadLocalValue(dp) == DependencyProperty.UnsetValue)
            {
                if (DependencyPropertyHelper.GetValueSource(d, dp).BaseValueSource != BaseValueSource.ParentTemplate)
                {
                    return d is Window && d.GetValue(dp) != null && d.GetValue(dp) != DependencyProperty.UnsetValue;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs work at once when the target is already loaded. Otherwise it waits for the first
        /// Loaded, where the same suppress/force/DataContext test as in OnViewModelChanged decides
        /// whether work runs at all. The returned action cancels a pending subscription or runs
        /// work's teardown.
        /// </summary>
        public static Action DoOnOrIfLoaded<T>(T target, Func<T, Action> work) where T : FrameworkElement
        {
            if (target.IsLoaded)
            {
                // work's result is returned as is and may be null.
                return work(target);
            }

            IDisposable loadSubscription = null;
            Action workResult = null;

            loadSubscription = FrameworkElementLoadedExtensions.AddOnLoadedSubscription(
                target,
                (d, args) =>
                    {
                        // One-shot: the subscription is ended on the first Loaded.
                        if (loadSubscription != null)
                        {
                            loadSubscription.Dispose();
                            loadSubscription = null;
                        }

                        if (!GetSuppressAdapters(d) && (GetForceAdapters(d) || IsLocalValueSet(d, FrameworkElement.DataContextProperty)))
                        {
                            workResult = work((T)d);
                        }
                        // Dropped after one use so the closure no longer holds what work captured.
                        work = null;
                    });

            // Can be called before or after Loaded; a second call does nothing because every
            // captured variable has been cleared.
            return () =>
                {
                    if (loadSubscription != null)
                    {
                        loadSubscription.Dispose();
                        loadSubscription = null;
                    }
                    if (workResult != null)
                    {
                        workResult();
                        workResult = null;
                    }
                    work = null;
                };
        }

        /// <summary>
        /// Attaches when the gate passes. Otherwise it detaches only when adapters are suppressed
        /// or the view model went from non-null to null. For example, with ForceAdapters false and
        /// an inherited DataContext, a change from one model to another leaves the attached
        /// adapters as they are.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!GetSuppressAdapters(d) && (GetForceAdapters(d) || IsLocalValueSet(d, FrameworkElement.DataContextProperty)))
            {
                UpdateAdapters(d, GetViewModel(d), GetViewToViewModelAdapters(d));
                return;
            }

            if (GetSuppressAdapters(d) || (e.OldValue != null && e.NewValue == null))
            {
                List<IDisposable> attached = GetAttachedAdapters(d);
                if (attached != null && attached.Count > 0)
                {
                    UpdateAdapters(d, null, null);
                }
            }
        }

        private static void OnAdaptersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // ContentPresenter and TextBlock never take adapters themselves.
            if (element is ContentPresenter || element is TextBlock)
            {
                return;
            }

            // Each window is subscribed so that its adapters are torn down when it closes.
            if (element is Window)
            {
                ((Window)element).Closed += ViewToViewModelAdapters_WindowClosed;
            }

            // First call for an element: create the list and bind ViewModel to DataContext. A
            // non-null DataContext then reaches OnViewModelChanged, which attaches, so nothing
            // more is done here.
            if (!BindingOperations.IsDataBound(element, ViewModelProperty))
            {
                SetAttachedAdapters(element, new List<IDisposable>());

                Binding binding = new Binding("DataContext");
                binding.Source = element;
                binding.Mode = BindingMode.OneWay;
                BindingOperations.SetBinding(element, ViewModelProperty, binding);
                return;
            }

            // Later adapter set changes reattach with the new set; for example, the null set
            // applied on window close detaches.
            if (!GetSuppressAdapters(d) && (GetForceAdapters(d) || IsLocalValueSet(d, FrameworkElement.DataContextProperty)))
            {
                UpdateAdapters(d, GetViewModel(d), (IEnumerable<ViewToViewModelAdapter>)e.NewValue);
            }
        }

        private static void ViewToViewModelAdapters_WindowClosed(object sender, EventArgs e)
        {
            // While this context is current, UpdateAdapters collects teardowns in it instead of
            // disposing them.
            using (AdaptersSetContext context = new AdaptersSetContext())
            {
                // Null is inherited down the window's tree, so every element that passes the gate
                // runs UpdateAdapters with no adapters.
                SetViewToViewModelAdapters((DependencyObject)sender, null);
                // The collected teardowns go to CommandableExtensions.Continue with a callback
                // that disposes each one.
                CommandableExtensions.Continue(
                    context,
                    (_ctx) =>
                        {
                            foreach (IDisposable item in _ctx.ToBeDisposed)
                            {
                                item.Dispose();
                            }
                        });
            }
        }

        /// <summary>
        /// Always detaches what is attached, then attaches one disposable per adapter name: within
        /// a name group the first adapter that returns non-null wins. Creates the attached list
        /// when it does not exist yet.
        /// </summary>
        private static void UpdateAdapters(DependencyObject d, object view, IEnumerable<ViewToViewModelAdapter> newValues)
        {
            List<IDisposable> attached = GetAttachedAdapters(d);
            if (attached == null)
            {
                attached = new List<IDisposable>();
                SetAttachedAdapters(d, attached);
            }
            if (attached.Count > 0)
            {
                // During a window close, teardowns are deferred to the AdaptersSetContext;
                // otherwise they are disposed right away. Either way the list is emptied before
                // new adapters attach.
                AdaptersSetContext context = AdaptersSetContext.Current;
                if (context != null)
                {
                    context.ToBeDisposed.AddRange(attached);
                    attached.Clear();
                }
                else
                {
                    foreach (IDisposable item in attached)
                    {
                        item.Dispose();
                    }
                    attached.Clear();
                }
            }

            // Attaches only for an IViewModel, or for any non-null view model when ForceAdapters
            // is set. A null view leaves the element detached.
            if (view is IViewModel || (view != null && GetForceAdapters(d)))
            {
                // An empty set such as EmptyAdapters attaches nothing.
                if (newValues != null && newValues.FirstOrDefault() != null)
                {
                    // FirstOrDefault stops at the first non-null result, so later adapters in a
                    // name group are never called, and ToArray forces every group to run now. For
                    // example, a TabItem with an IFocusable view model gets only the first
                    // keyboard_focus_adapter.
                    IDisposable[] newAttached = GetFilteredAdapters(newValues)
                        .Select(group => group
                            .Select(adapter => adapter.Attach(d, view))
                            .Where(disp => disp != null)
                            .FirstOrDefault())
                        .Where(x => x != null)
                        .ToArray();

                    attached.AddRange(newAttached);
                }
            }
        }

        /// <summary>
        /// Calls Dictionary.GetCreate on the shared map, with the collection as key and a factory
        /// that groups by Name in order of first appearance.
        /// </summary>
        private static IEnumerable<IGrouping<string, ViewToViewModelAdapter>> GetFilteredAdapters(IEnumerable<ViewToViewModelAdapter> unfiltered)
        {
            return Dictionary.GetCreate(
                m_FilteredAdaptersMap,
                unfiltered,
                () => unfiltered.GroupBy(i => i.Name));
        }

        #endregion

        /// <summary>
        /// Marks one window-close teardown batch, which UpdateAdapters finds through Current.
        /// </summary>
        [DebuggerDisplay("adapters_set, act = {m_ActivationCount}")]
        private sealed class AdaptersSetContext : ActivityContextBase
        {
            /// <summary>
            /// Filled by UpdateAdapters and drained by the Continue callback in
            /// ViewToViewModelAdapters_WindowClosed.
            /// </summary>
            public readonly List<IDisposable> ToBeDisposed = new List<IDisposable>(100);

            public static AdaptersSetContext Current
            {
                get
                {
                    // The first AdaptersSetContext among the current activity contexts, or null
                    // when none is active.
                    return ActivityContext.Current.OfType<AdaptersSetContext>().FirstOrDefault();
                }
            }

            /// <summary>
            /// Nothing to release here; the batched teardowns are disposed by the Continue
            /// callback.
            /// </summary>
            protected override void DisposeCore()
            {
            }

            public override bool ExtendsLifetime
            {
                get
                {
                    return false;
                }
            }

            public override string ToString()
            {
                return string.Format("adapters_set, act = {0}", m_ActivationCount);
            }
        }
    }
}
