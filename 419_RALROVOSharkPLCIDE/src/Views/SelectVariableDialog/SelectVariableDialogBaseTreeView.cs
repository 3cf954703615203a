/*
 * Shows a tree of dialog variables as one flat, observable list. A derived class turns each root
 * wrapper into a DialogVariableView with TransformToView and puts it in Children. A
 * collection-changed handler then copies each added or removed child, with its visible
 * descendants, into FlatView. Expand and Collapse commands act on whatever collection the command
 * parameter holds, and child selection changes are passed on through OnChildrenSelectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Views.SelectVariableDialog
{
    public abstract class SelectVariableDialogBaseTreeView : ListViewModelBase<DialogVariableView>, ISelectVariableDialogBaseTreeView
    {
        protected static readonly DefinitionManager m_Definition;
        /// <summary>
        /// Called once per root wrapper during construction, so an override must not depend on
        /// derived-class fields set in a constructor body.
        /// </summary>
        protected abstract DialogVariableView TransformToView(IDialogItemWrapper model);
        protected LookupBase m_Lookup;
        protected IDisposable m_ChildrenUpdaterSubscription;
        protected DataGridSelectionMode m_DataSelectionMode;
        protected bool m_IsDisposed;
        public abstract IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view);
        /// <summary>
        /// Flattened, display-order list kept in step with Children by the handler set up in
        /// InitializeTreeView; it holds the roots plus whatever descendants
        /// AddSelfAndVisibleChildren adds.
        /// </summary>
        public ObservableCollectionEx<DialogVariableView> FlatView { get; protected set; }
        IObservableList<DialogVariableView> IFlatListView<DialogVariableView>.FlatView
        {
            get { return FlatView; }
        }
        public IParentInfo<object> ParentInfo { get; protected set; }
        /// <summary>
        /// The sender is the child view; the event args carry true for selection and false for
        /// deselection.
        /// </summary>
        public event EventHandler<ChildrenSelectionEventArgs> OnChildrenSelectionChanged;
        #region Для обратной связи
        public DataGridSelectionMode DataSelectionMode
        {
            get { return m_DataSelectionMode; }
            set { DoPropertyChange(ref m_DataSelectionMode, "DataSelectionMode", value); }
        }

        #endregion

        /// <summary>
        /// Runs once before the type is first used, so DialogVariableView is registered as the view
        /// for BaseWrapper before any instance builds its children.
        /// </summary>
        static SelectVariableDialogBaseTreeView()
        {
            m_Definition = DefinitionManager.Current;
            ViewsManager.RegisterView<BaseWrapper, DialogVariableView>("DialogVariableView", null, false);
        }

        /// <summary>
        /// The order of steps matters: InitializeTreeView must subscribe before InitializeChildren
        /// adds the roots, or the roots would reach Children without ever being copied into
        /// FlatView. Both virtual initializers run before a derived constructor body.
        /// </summary>
        protected SelectVariableDialogBaseTreeView(IEnumerable<IDialogItemWrapper> rootVariables, IDialogItemWrapper preselectedVariable, DataGridSelectionMode selectionMode)
            : base(true)
        {
            ParentInfo = new ParentInfo();
            FlatView = new ObservableCollectionEx<DialogVariableView>();
            Children = new ObservableCollectionImpl<DialogVariableView>();
            m_DataSelectionMode = selectionMode;
            ContextsList.AddRange(new object[] { this });
            InitializeCommands();
            InitializeTreeView();
            InitializeChildren(rootVariables, preselectedVariable, selectionMode);
        }

        private void InitializeTreeView()
        {
            // The three callbacks cover add, remove and reset; on reset FlatView is cleared and
            // rebuilt from every current child.
            m_ChildrenUpdaterSubscription =
                Children.AddCollectionChangedHandler(x => x.AddSelfAndVisibleChildren(this),
                                                      x => x.RemoveSelfAndVisibleChildren(this), 
                                                      () =>
                                                      {
                                                          FlatView.Clear();
                                                          foreach (var child in Children)
                                                              child.AddSelfAndVisibleChildren(this);
                                                      });
        }

        #region Initialization

        protected virtual void InitializeChildren(IEnumerable<IDialogItemWrapper> rootVariables, IDialogItemWrapper preselectedVariable, DataGridSelectionMode selectionMode)
        {
            foreach (IDialogItemWrapper item in rootVariables)
                Children.Add(TransformToView(item));
        }
        
        #endregion

        protected virtual void InitializeCommands()
        {
            // Each command is enabled only while CanExpandImpl finds at least one item whose state
            // it would change.
            CommandList.AddRange(new ICommand[]
                {
                    new RoutedCommandModel<object>(BaseCommands.Expand,
                                                   x => ExpandImpl(x, true),
                                                   x => CanExpandImpl(x, true)),
                    new RoutedCommandModel<object>(BaseCommands.Collapse,
                                                   x => ExpandImpl(x, false),
                                                   x => CanExpandImpl(x, false))
                });
        }
 
        public void Dispose()
        {
            // A second call returns here, so the teardown below runs at most once.
            if (m_IsDisposed)
                return;

            m_IsDisposed = true;
            // The handler is detached first, so emptying Children below no longer drives removals
            // from FlatView.
            if (m_ChildrenUpdaterSubscription != null)
            {
                m_ChildrenUpdaterSubscription.Dispose();
                m_ChildrenUpdaterSubscription = null;
            }
            // Change notifications for FlatView are held back until the block ends, so observers
            // are not told about every single removal.
            using (FlatView.DeferNotifications())
            {
                while (Children.Count > 0)
                {
                    // Items are taken from the end so that no remaining index shifts on removal.
                    int lastIndex = Children.Count - 1;
                    if (Children[lastIndex] != null)
                        Children[lastIndex].Dispose();
                    Children.RemoveAt(lastIndex);
                }
                while (FlatView.Count > 0)
                {
                    int lastIndex = FlatView.Count - 1;
                    if (FlatView[lastIndex] != null)
                        FlatView[lastIndex].Dispose();
                    FlatView.RemoveAt(lastIndex);
                }
            }
            DisposeInternal();
        }
        protected virtual void DisposeInternal()
        {}
        protected virtual Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
        {
            // The cast throws InvalidCastException if the data item is not a DialogVariableView.
            return Tuple.Create<object, IViewModel>(((DialogVariableView)dataitem).WrappedItem, (IViewModel)dataitem);
        }
        #region Selection


        public void OnChildDeselected(DialogVariableView child)
        {
            if (OnChildrenSelectionChanged != null)
                OnChildrenSelectionChanged(child, new ChildrenSelectionEventArgs(false));
        }

        public void OnChildSelected(DialogVariableView child)
        {
            if (OnChildrenSelectionChanged != null)
                OnChildrenSelectionChanged(child, new ChildrenSelectionEventArgs(true));
        }  
        #endregion
        public virtual void RemoveZombies()
        {
            // Matching views are collected first and removed afterwards, because removing from
            // FlatView while it is being enumerated would break the loop.
            List<DialogVariableView> zombies = new List<DialogVariableView>(100);
            foreach (DialogVariableView view in FlatView)
                if (view.ParentInfo.Parent is DialogVariableView)
                {
                    DialogVariableView container = (DialogVariableView) view.ParentInfo.Parent;
                    // A view is picked when its parent view wraps an item that has at least one
                    // child; for example, a parent wrapping three children causes its FlatView
                    // child to be removed together with that child's visible descendants.
                    if (container.WrappedItem is IDialogItemWrapperWithChildren && (container.WrappedItem as IDialogItemWrapperWithChildren).Children.Count() > 0)
                        zombies.Add(view);
                }
            foreach (DialogVariableView z in zombies)
                z.RemoveSelfAndVisibleChildren(this);
        }
        #region Helpers
        public static void ExpandImpl(object par, bool expand)
        {
            // Only expandable items whose IsExpanded differs from the target are set, so items
            // already in that state raise no change.
            foreach (IExpandable item in (par as IEnumerable).OfType<IExpandable>())
                if (item.IsExpandable && item.IsExpanded != expand)
                    item.IsExpanded = expand;
        }

        public static bool CanExpandImpl(object par, bool expand)
        {
            // A parameter that is null or not enumerable gives false, which leaves the command
            // disabled.
            IEnumerable items = par as IEnumerable;
            if (items != null)
                foreach (IExpandable item in items.OfType<IExpandable>())
                    if (item.IsExpandable && item.IsExpanded != expand)
                        return true;
            return false;
        }
        #endregion
    }
}
