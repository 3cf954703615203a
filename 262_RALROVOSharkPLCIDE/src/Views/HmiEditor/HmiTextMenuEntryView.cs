/*
 * Wraps a text menu entry model as a node of the HMI template editor's tree and keeps one cached
 * view per model GlobalId in a static dictionary. Child views are built lazily from the model's
 * Children collection and kept in step with it through collection-changed handlers. Expanding or
 * collapsing a node adds its visible descendants to, or removes them from, the editor's FlatView.
 * Gadget and link property changes are raised again as view properties such as Variable and Plc.
 * Copy, paste, delete and drag-and-drop requests go to the model, with drops wrapped in a
 * ChangeContext. Child collection swaps are guarded by m_ChildrenInitLock, and each child
 * collection's own SyncRoot monitor guards reads and writes of its items.
 */
namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Controls.Wpf;
    using RALROVO.Controls.Wpf.HmiDragAndDrop;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

    using HmiTextEntryProperties = RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextProperties;

    public class HmiTextMenuEntryView : ModelViewModel<HmiTextMenuEntry>, IFlatViewItem<HmiTextMenuEntryView, HmiTemplateEditorView>, ITreeOrder<object>, ICopyPaste, IDeletable, IHmiDropTarget, IHmiDragSource, IFocusSelectOnLoad, IDragAndDropExpandable, ITreeBranch
    {
        /// <summary>
        /// Child collection whose read and write transactions both take the Monitor on the
        /// collection's SyncRoot and release it when the returned object is disposed. Monitor locks
        /// are re-entrant, so a ReadTransaction nested inside a WriteTransaction on the same thread
        /// does not block, which the Reset path of OnWrappedItemChildrenCollectionChanged relies
        /// on.
        /// </summary>
        private class SynchronizedObservableCollection<T> : ObservableCollectionImpl<T>
        {
            /// <summary>
            /// The lock is held until the caller disposes the result, so this is always used in a
            /// using block around enumeration.
            /// </summary>
            public IDisposable ReadTransaction()
            {
                Monitor.Enter(((ICollection)this).SyncRoot);
                return new RALROVO.Core.Utility.ActionDisposable(
                () =>
                {
                    Monitor.Exit(((ICollection)this).SyncRoot);
                });
            }

            /// <summary>
            /// Takes the same SyncRoot monitor as ReadTransaction, so readers and writers exclude
            /// each other and also exclude other writers.
            /// </summary>
            public IDisposable WriteTransaction()
            {
                Monitor.Enter(((ICollection)this).SyncRoot);
                return new RALROVO.Core.Utility.ActionDisposable(
                () =>
                {
                    Monitor.Exit(((ICollection)this).SyncRoot);
                });
            }
        }

        /// <summary>
        /// Default view key passed to the base view-model when the public constructor is used.
        /// </summary>
        public const string DefaultViewKey = "HMI_TEMPLATE_EDITOR_TEXT_ENTRY_VIEW";
        /// <summary>
        /// Shared fallback icon returned by TextGadgetIcon whenever no gadget icon has been set.
        /// </summary>
        protected static BitmapSource BlackBoxImage = RALROVO.Controls.Wpf.BitmapCache.GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/blackBox.png"), BitmapCachingOptions.CacheImageForSeconds, true);

        /// <summary>
        /// Null when the entry has no gadget.
        /// </summary>
        public string FormatForLcd
        {
            get
            {
                IHmiTextGadget gadget = WrappedItem.Gadget;
                return gadget != null ? gadget.FormatForLcd : null;
            }
        }

        /// <summary>
        /// Only gadgets implementing IHmiLinkedGadget have a link, so every other gadget, a null
        /// gadget or a null link yields null. OnLinkPropertyChanged and OnGadgetPropertyChanged
        /// raise a change for this property.
        /// </summary>
        public string Variable
        {
            get
            {
                IHmiLinkedGadget gadget = WrappedItem.Gadget as IHmiLinkedGadget;
                if (gadget != null)
                {
                    IHmiLinkBase link = gadget.Link;
                    return link != null ? link.PathPreview : null;
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the gadget's ToString as a display string, or null when there is no gadget.
        /// </summary>
        public string TextGadgetType
        {
            get
            {
                IHmiTextGadget gadget = WrappedItem.Gadget;
                return gadget != null ? gadget.ToString() : null;
            }
        }

        /// <summary>
        /// Looks the brush up in the application resources on every read; WPF FindResource throws
        /// if the key is missing.
        /// </summary>
        public SolidColorBrush ColorOverlay
        {
            get { return (SolidColorBrush)Application.Current.FindResource("Hmi_TextGadgetColor"); }
        }

        /// <summary>
        /// Setting null makes the getter fall back to BlackBoxImage, which is what happens when the
        /// gadget is removed.
        /// </summary>
        public BitmapSource TextGadgetIcon
        {
            get { return m_Icon ?? BlackBoxImage; }
            set { DoPropertyChange(ref m_Icon, "TextGadgetIcon", value); }
        }

        /// <summary>
        /// Cached copy of WrappedItem.Gadget, refreshed only when the model reports a TextGadget
        /// property change.
        /// </summary>
        public IHmiTextGadget Gadget { get { return m_Gadget; } }

        /// <summary>
        /// Returns the <see cref="HmiTemplateEditorView"/> for this
        /// HmiTextMenuEntryView node 
        /// </summary>
        public HmiTemplateEditorView ParentEditor
        {
            // Walks up the chain of parent entry views recursively; the topmost entry, which has
            // no entry parent, gets the editor from its ParentInfo. Example: grandchild → child →
            // root view, whose ParentInfo.Parent is the editor. Returns null while the node is
            // detached.
            get
            {
                if (ParentEntryView != null)
                {
                    return ParentEntryView.ParentEditor;
                }

                if (ParentInfo != null)
                {
                    return ParentInfo.Parent as HmiTemplateEditorView;
                }

                return null;
            }
        }

        public bool IsLocked
        {
            get { return WrappedItem.IsLocked; }
        }

        public bool HasBuildWarning
        {
            get { return WrappedItem.HasBuildWarning; }
        }

        public bool HasBuildError
        {
            get { return WrappedItem.HasBuildError; }
        }

        /// <summary>
        /// Creates the child views on first access under m_ChildrenInitLock, so concurrent first
        /// reads build one collection. RefreshChildren swaps the collection under the same lock.
        /// </summary>
        private SynchronizedObservableCollection<HmiTextMenuEntryView> Children
        {
            get
            {
                SynchronizedObservableCollection<HmiTextMenuEntryView> children;
                lock (m_ChildrenInitLock)
                {
                    children = m_Children;
                    if (children == null)
                    {
                        m_Children = children = CreateChildren();
                    }
                }

                return children;
            }
        }

        public HmiTextMenuEntryView(HmiTextMenuEntry model)
            : this(model, DefaultViewKey)
        {
        }

        /// <summary>
        /// Each instance draws the next number from the static counter with Interlocked.Increment,
        /// so numbers are distinct across threads.
        /// </summary>
        private int m_CacheIndex = Interlocked.Increment(ref m_CacheIndexer);

        /// <summary>
        /// Guards creation and replacement of m_Children; also held while walking children in
        /// AddVisibleChildren and RemoveVisibleChildren.
        /// </summary>
        private object m_ChildrenInitLock = new object();

        /// <summary>
        /// Starts with an empty parent holder; GetView or the parent's CreateChildren later sets
        /// ParentSetter.
        /// </summary>
        private IParentInfo<object> m_ParentInfo = new ParentInfo<ViewModelBase>();

        protected HmiTextMenuEntryView(HmiTextMenuEntry model, string viewKey)
            : base(viewKey, model)
        {
            // The gadget and its icon are captured once here and then only refreshed when the
            // TextGadget property changes.
            m_Gadget = model.Gadget;
            if (m_Gadget != null)
            {
                TextGadgetIcon = RALROVO.Controls.Wpf.BitmapCache.GetCreate((m_Gadget.GadgetDefinition).Icon, BitmapCachingOptions.CacheImageForSeconds, true);
            }

            // Lookup, context and gadget subscriptions are set up before any child handling, so
            // property changes from the gadget are forwarded from the start.
            InitializeLookup();
            InitializeContexts();
            InitializeGadgetSubscription();

            // For a childless model whose child views are not built yet, a weak handler watches
            // the model collection so IsExpandable can flip without building child views.
            // CreateChildren disposes this subscription and replaces it with its own.
            if (WrappedItem.Children.Count == 0 && m_Children == null)
            {
                m_ChildrenSourceSubscription = WeakExtensions.AddCollectionChangedHandler(WrappedItem.Children, (col, args) =>
                {
                    // Only acts once IsExpandable has been read (m_IsExpandable has a value) and
                    // while child views are still unbuilt. Example: IsExpandable was read as
                    // false; the model gains one child, Count becomes 1, so the flag becomes true
                    // and the change is raised. Removing it again sets it back to false.
                    if (m_Children == null && m_IsExpandable.HasValue)
                    {
                        if (m_IsExpandable.GetValueOrDefault() && (col as ICollection<object>).Count == 0)
                        {
                            m_IsExpandable = false;
                            RaisePropertyChanged("IsExpandable");
                        }

                        if (m_IsExpandable == false && (col as ICollection<object>).Count > 0)
                        {
                            m_IsExpandable = true;
                            RaisePropertyChanged("IsExpandable");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Returns the single cached view for a model, keyed by GlobalId, creating a root view type
        /// for root entries. A non-null context is the parent that is asking for the view; null
        /// means a plain lookup that skips re-parenting and the SelectOnInit handling below.
        /// Returns null for a null entry.
        /// </summary>
        public static HmiTextMenuEntryView GetView(HmiTextMenuEntry entry, object context)
        {
            if (entry == null)
            {
                return null;
            }

            HmiTextMenuEntryView view;
            // The cache is static and shared by all editors, so every access to it is under a lock
            // on the dictionary.
            lock (m_CachedViews)
            {
                // Root entries get the HmiTextRootMenuEntryView subclass; the cache lambda only
                // runs when the id is not yet present.
                if (entry is HmiTextRootMenuEntry)
                {
                    view = m_CachedViews.GetCreate(entry.GlobalId, () =>
                        new HmiTextRootMenuEntryView(entry as HmiTextRootMenuEntry));
                }
                else
                {
                    view = m_CachedViews.GetCreate(entry.GlobalId, () =>
                        new HmiTextMenuEntryView(entry));
                }
            }

            // Callers such as Drop pass null when they only want the view to set a flag on it.
            if (context == null)
            {
                return view;
            }

            // It is do or there is a preexisting view
            if (view != null)
            {
                // It should either have no parent or a new parent
                if (view.ParentInfo != null && view.ParentInfo.Parent != null && view.ParentInfo.Parent != context)
                {
                    // Re-parenting clears parent and tree-branch state on the view and its built
                    // descendants before the new parent is assigned, so no stale branch lines or
                    // parent links remain.
                    view.ResetParentInfo();
                    view.ResetTreeBranchInfo();
                    view.ParentInfo.ParentSetter = context;
                }

                // And should also have to have the same children
                // since the model is recreated everytime we
                // need to refresh the children (effectively
                // cloning them)
                if (view.m_ChildrenCreated && view.m_Children.Count > 0)
                {
                    // Child views already built are rebuilt from the current model children
                    // through the cache, so the view reflects a model whose children were
                    // recreated.
                    view.RefreshChildren();
                }
            }

            // Scenario: pin matrix drag and drop
            // Wait until the last possible moment to check the flag
            // and select the matching view (used for selecting
            // the new pin line in pin matrix drop)
            if (entry.SelectOnInit)
            {
                // The one-shot flag on the model is handed to the view and cleared, so only the
                // first GetView with a context after a drop selects the view.
                view.SelectOnLoad = true;
                entry.SelectOnInit = false;
            }

            return view;
        }

        /// <summary>
        /// Builds a fresh child collection from the model and swaps it in under the lock.
        /// CreateChildren disposes the subscriptions tied to the old collection, which stops it
        /// from tracking the model.
        /// </summary>
        private void RefreshChildren()
        {
            lock (m_ChildrenInitLock)
            {
                // Create a new collection from the models
                var children = CreateChildren();

                m_Children = children;
            }
        }

        /// <summary>
        /// Copies the children under a read transaction so callers can iterate, and call methods
        /// that change children, without holding the collection lock.
        /// </summary>
        public HmiTextMenuEntryView[] SnapshotChildren()
        {
            var children = Children;
            using (children.ReadTransaction())
            {
                return children.ToArray();
            }
        }

        /// <summary>
        /// Detaches this view and its built subtree: each is removed from the static cache so a
        /// later GetView builds a fresh view, and parent and branch state are reset. Descendants
        /// are only visited if child views were ever created.
        /// </summary>
        internal void ReleaseViews()
        {
            lock (m_CachedViews)
            {
                m_CachedViews.Remove(WrappedItem.GlobalId);
            }

            // Parent info is reset before collapsing, so ParentEditor no longer resolves through
            // the old parent.
            ResetParentInfo();
            ResetTreeBranchInfo();
            if (m_ChildrenCreated)
            {
                if (m_IsExpanded)
                {
                    IsExpanded = false;
                }

                // Works on a snapshot because each child's ReleaseViews changes shared state while
                // this loop runs.
                foreach (var ch in SnapshotChildren())
                {
                    ch.ReleaseViews();
                }
            }
        }

        /// <summary>
        /// Replacing the holder goes through the ParentInfo setter, so OnPropertyChanged rewires
        /// the Parent subscription.
        /// </summary>
        internal void ResetParentInfo()
        {
            ParentInfo = new ParentInfo<ViewModelBase>();
        }

        /// <summary>
        /// Clears the cached branch states so the ParentTreeBranchStates getter rebuilds them for
        /// the new position. It recurses only into children that already exist and never forces
        /// their creation.
        /// </summary>
        internal void ResetTreeBranchInfo()
        {
            // A plain null write; the getter recreates the value lazily.
            m_ParentTreeBranchStates = null;
            if (m_ChildrenCreated)
            {
                foreach (var ch in SnapshotChildren())
                {
                    ch.ResetTreeBranchInfo();
                }
            }
        }

        /// <summary>
        /// Registers a lookup for this view and publishes both the model and the view under
        /// "ISelectable". OnSelected and OnDeselected attach and detach this lookup on the editor's
        /// lookup.
        /// </summary>
        protected virtual void InitializeLookup()
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("ISelectable", new object[] { WrappedItem, this });
        }

        /// <summary>
        /// Adds this view to its own ContextsList.
        /// </summary>
        private void InitializeContexts()
        {
            ContextsList.Add(this);
        }

        /// <summary>
        /// Can be called again when the gadget changes; existing subscriptions are disposed first
        /// so handlers are never registered twice for the old gadget or link.
        /// </summary>
        protected virtual void InitializeGadgetSubscription()
        {
            if (m_GadgetPropertyChangedSubscription != null)
            {
                m_GadgetPropertyChangedSubscription.Dispose();
                m_GadgetPropertyChangedSubscription = null;
            }

            if (m_LinkSubscription != null)
            {
                m_LinkSubscription.Dispose();
                m_LinkSubscription = null;
            }

            // Reads the cached m_Gadget through the Gadget property, so callers must update
            // m_Gadget before calling this.
            IHmiTextGadget gadget = Gadget;
            if (gadget != null)
            {
                // Weak subscription with a filter list holding the empty string;
                // OnGadgetPropertyChanged receives the gadget and the property name.
                m_GadgetPropertyChangedSubscription = WeakExtensions.AddPropertyChangedHandler(gadget, OnGadgetPropertyChanged,
                    new string[] { string.Empty });
            }

            // Linked gadgets also get a subscription on their current link, so changes to the
            // link's path or device reach this view.
            if (gadget is IHmiLinkedGadget)
            {
                var link = (gadget as IHmiLinkedGadget).Link;
                if (link != null)
                {
                    m_LinkSubscription = WeakExtensions.AddPropertyChangedHandler(link, OnLinkPropertyChanged,
                        new string[] { string.Empty });
                }
            }

        }

        /// <summary>
        /// Maps link property names onto the view's derived properties: PathPreview drives
        /// Variable, and a DeviceLink's DeviceName drives Plc.
        /// </summary>
        private void OnLinkPropertyChanged(IHmiLinkBase link, string propertyName)
        {
            if (propertyName == "PathPreview")
            {
                RaisePropertyChanged("Variable");
            }

            if (link is DeviceLink)
            {
                if (propertyName == "DeviceName")
                {
                    RaisePropertyChanged("Plc");
                }
            }
        }

        /// <summary>
        /// Raises the last dotted segment of the gadget's property name on this view, e.g.
        /// "Link.PathPreview" is raised as "PathPreview". It also rebuilds children and rewires the
        /// link subscription when those properties change.
        /// </summary>
        protected virtual void OnGadgetPropertyChanged(IHmiTextGadget gadget, string propertyName)
        {
            // String.Split always returns at least one element, so the fallback to an empty string
            // only guards LastOrDefault.
            RaisePropertyChanged(propertyName.Split('.').LastOrDefault() ?? string.Empty);

            // Child views are only torn down and rebuilt while the node belongs to an editor; each
            // old child is removed from the flat list and released before the new collection is
            // built.
            if (propertyName == nameof(HmiTextMenuEntry.Children))
            {
                var root = ParentEditor;
                if (root != null)
                {
                    foreach (var ch in this.SnapshotChildren())
                    {
                        ch.RemoveSelfAndVisibleChildren(root);
                        ch.ReleaseViews();
                    }
                    RefreshChildren();
                }
            }

            // A new link object means the old link subscription points at the wrong instance, so
            // it is disposed and a subscription on the new link, if any, replaces it.
            if (gadget is IHmiLinkedGadget)
            {
                if (propertyName == "Link")
                {
                    if (m_LinkSubscription != null)
                    {
                        m_LinkSubscription.Dispose();
                        m_LinkSubscription = null;
                    }

                    RaisePropertyChanged("Variable");
                    RaisePropertyChanged("Plc");

                    var link = (gadget as IHmiLinkedGadget).Link;
                    if (link != null)
                    {
                        m_LinkSubscription = WeakExtensions.AddPropertyChangedHandler(link, OnLinkPropertyChanged,
                            new string[] { string.Empty });
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to model property changes: rebuilding children, swapping the gadget, and passing
        /// on build-state changes.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Same rebuild as the gadget's Children change: old child views leave the flat list
            // and the cache before a new collection is made.
            if (propertyName == "Children")
            {
                var root = ParentEditor;
                if (root != null)
                {
                    foreach (var ch in this.SnapshotChildren())
                    {
                        ch.RemoveSelfAndVisibleChildren(root);
                        ch.ReleaseViews();
                    }
                    RefreshChildren();
                }
            }

            // Order matters: m_Gadget is updated before InitializeGadgetSubscription because that
            // method reads the Gadget property. The derived properties are raised afterwards so
            // bindings read the new gadget.
            if (propertyName == HmiTextEntryProperties.TextGadget.Name)
            {
                m_Gadget = WrappedItem.Gadget;
                InitializeGadgetSubscription();
                RaisePropertyChanged("FormatForLcd");
                RaisePropertyChanged("Variable");
                RaisePropertyChanged("TextGadgetType");

                if (m_Gadget != null)
                {
                    TextGadgetIcon = RALROVO.Controls.Wpf.BitmapCache.GetCreate((m_Gadget.GadgetDefinition).Icon, BitmapCachingOptions.CacheImageForSeconds, true);
                }
                else
                {
                    TextGadgetIcon = null;
                }
                RaisePropertyChanged("Plc");
            }

            // Passes the model's build-state flags on under the same names, since the view
            // properties only read through to the model.
            if (propertyName == "HasBuildWarning")
            {
                RaisePropertyChanged("HasBuildWarning");
            }

            if (propertyName == "HasBuildError")
            {
                RaisePropertyChanged("HasBuildError");
            }
        }

        /// <summary>
        /// Keeps tree-branch state in step with parent changes and keeps a subscription on the
        /// current ParentInfo's Parent.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Losing the entry parent marks branch states for rebuild and clears IsLastChild; the
            // next time an entry parent appears, branch states for this view and every descendant
            // are recreated once and the mark is cleared.
            if (propertyName == "Parent")
            {
                if (ParentEntryView == null)
                {
                    m_UpdateChildbranches = true;
                    if (IsLastChild)
                    {
                        IsLastChild = false;
                    }
                }
                else if (m_UpdateChildbranches)
                {
                    // FlatChildren forces child views to be created and enumerates all descendants
                    // depth-first, whether expanded or not.
                    ParentTreeBranchStates = new TreeBranchParentStates(this);

                    foreach (var child in FlatChildren)
                    {
                        child.ParentTreeBranchStates = new TreeBranchParentStates(child);
                    }

                    m_UpdateChildbranches = false;
                }
            }

            // The subscription on the previous holder is disposed before subscribing to the new
            // one, so only the current holder's Parent changes are raised.
            if (propertyName == "ParentInfo")
            {
                if (m_ParentInfoSubscription != null)
                {
                    m_ParentInfoSubscription.Dispose();
                    m_ParentInfoSubscription = null;
                }

                RaisePropertyChanged("Parent");
                if (m_ParentInfo != null)
                {
                    m_ParentInfoSubscription = WeakExtensions.AddPropertyChangedHandler(m_ParentInfo, par =>
                    {
                        RaisePropertyChanged("Parent");
                    }, "Parent");
                }
            }
        }

        /// <summary>
        /// Selecting attaches this view's lookup as a child of the editor's lookup and asks the
        /// editor to show this entry in its preview; nothing happens while detached from an editor.
        /// </summary>
        protected override void OnSelected()
        {
            base.OnSelected();
            var parentEditor = this.ParentEditor;
            if (parentEditor != null)
            {
                // The lookup manager is called with true as its second argument, the same as in
                // InitializeLookup.
                var parentLookup = GlobalContext.LookupManager.GetLookup(parentEditor, true);
                if (parentLookup != null)
                {
                    parentLookup.AddChild(m_Lookup);
                }

                parentEditor.UpdateHmiPreview(this, true);
            }
        }

        /// <summary>
        /// Mirror of OnSelected: detaches this lookup from the editor's lookup and clears the
        /// preview for this entry.
        /// </summary>
        protected override void OnDeselected()
        {
            base.OnDeselected();
            var parentEditor = this.ParentEditor;
            if (parentEditor != null)
            {
                var parentLookup = GlobalContext.LookupManager.GetLookup(parentEditor, true);
                if (parentLookup != null)
                {
                    parentLookup.RemoveChild(m_Lookup);
                }

                parentEditor.UpdateHmiPreview(this, false);
            }
        }

        /// <summary>
        /// Builds the child view collection and wires it both ways. Model changes flow in through
        /// OnWrappedItemChildrenCollectionChanged, and changes to the view collection flow out to
        /// parent links, the editor's flat list and IsExpandable.
        /// </summary>
        private SynchronizedObservableCollection<HmiTextMenuEntryView> CreateChildren()
        {
            // Set before anything else so code that checks m_ChildrenCreated treats the children
            // as built from this point on.
            m_ChildrenCreated = true;
            var childrenCollection = new SynchronizedObservableCollection<HmiTextMenuEntryView>();

            // Both old subscriptions, including the constructor's IsExpandable watcher, are
            // disposed so only the new collection tracks the model.
            if (m_ChildrenSubscription != null)
            {
                m_ChildrenSubscription.Dispose();
                m_ChildrenSubscription = null;
            }

            if (m_ChildrenSourceSubscription != null)
            {
                m_ChildrenSourceSubscription.Dispose();
                m_ChildrenSourceSubscription = null;
            }

            // The initial fill goes through the Reset branch, which adds a view from the cache for
            // each model child.
            OnWrappedItemChildrenCollectionChanged(childrenCollection, WrappedItem.Children,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            // The view-collection handler is not attached yet, so the initial children get their
            // parent set here explicitly.
            using (childrenCollection.ReadTransaction())
            {
                foreach (var ch in childrenCollection)
                {
                    ch.ParentInfo.ParentSetter = this;
                }
            }

            // The first callback runs for an added view: it sets the parent, and if this node and
            // all its ancestors are expanded it puts the view and its visible subtree into the
            // flat list.
            m_ChildrenSubscription = childrenCollection.AddCollectionChangedHandler(
                x =>
                {
                    if (x == null)
                    {
                        return;
                    }

                    x.ParentInfo.ParentSetter = this;

                    if (this.IsExpanded && this.IsParentChainExpanded())
                    {
                        var root = ParentEditor;
                        if (root != null)
                        {
                            x.AddSelfAndVisibleChildren(root);
                        }
                    }

                    // Adding any child makes the node expandable through the private setter.
                    IsExpandable = true;
                },
                x =>
                {
                    // The second callback runs for a removed view: it takes the view's subtree out
                    // of the flat list while expanded, and turns IsExpandable off once no children
                    // remain.
                    if (this.IsExpanded)
                    {
                        var root = this.ParentEditor;
                        if (root != null && x != null)
                        {
                            x.RemoveSelfAndVisibleChildren(root);
                        }
                    }

                    if (this.IsExpandable)
                    {
                        this.IsExpandable = childrenCollection.Count > 0;
                    }
                },
                () =>
                {
                    // The third callback, which has no view argument, re-adds the visible children
                    // to the flat list while expanded and then collapses the node. Collapsing with
                    // IsExpanded still true removes the children from the flat list again.
                    if (this.IsExpanded)
                    {
                        var root = this.ParentEditor;
                        if (root != null)
                        {
                            RemoveVisibleChildren(root);
                            AddVisibleChildren(root);
                        }
                    }

                    // IsExpandable is recomputed from the new item count; the private setter
                    // collapses again if it is false.
                    this.IsExpanded = false;
                    this.IsExpandable = childrenCollection.Count > 0;
                });

            // From here on, every change to the model's Children collection is applied to this
            // same view collection.
            m_ChildrenSourceSubscription = WrappedItem.Children.AddCollectionChangedHandler(
                (col, args) => OnWrappedItemChildrenCollectionChanged(childrenCollection, col, args));

            return childrenCollection;
        }

        /// <summary>
        /// Mirrors a model collection change onto the view collection. Views always come from the
        /// GetView cache with this as context, so one model entry maps to the same view instance.
        /// </summary>
        private void OnWrappedItemChildrenCollectionChanged(SynchronizedObservableCollection<HmiTextMenuEntryView> childrenCollection, INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
        {
            // Added or replacing models are appended to the end of the view collection; items that
            // are not HmiTextMenuEntry are skipped.
            if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
            {
                if (args.NewItems != null)
                {
                    using (childrenCollection.WriteTransaction())
                    {
                        for (int i = 0; i < args.NewItems.Count; i++)
                        {
                            if (args.NewItems[i] is HmiTextMenuEntry)
                            {
                                childrenCollection.Add(GetView((HmiTextMenuEntry)args.NewItems[i], this));
                            }
                        }
                    }
                }
            }

            // Each removed model removes at most one view, found by matching WrappedItem; a
            // matched model is dropped from the list so duplicates are handled one for one.
            // Example: old items [A], views [vA, vB]: vA is removed at i=0, i becomes -1, the loop
            // moves back to 0 and stops because the list is empty.
            if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
            {
                if (args.OldItems != null)
                {
                    var arg = args.OldItems.OfType<HmiTextMenuEntry>().ToList();
                    using (childrenCollection.WriteTransaction())
                    {
                        // The loop ends early once every old item is matched, and i-- keeps the
                        // index on the element that shifted into the removed slot.
                        for (int i = 0; i < childrenCollection.Count && arg.Count > 0; i++)
                        {
                            var ch = childrenCollection[i];
                            int found = arg.IndexOf(ch.WrappedItem);
                            if (found != -1)
                            {
                                arg.RemoveAt(found);
                                childrenCollection.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }

            // Reconciles the views with the whole model collection. Example: views [v1, v2], model
            // [e2, e3] gives target list [v2, v3]; v1 is removed, v2 is kept and crossed off, v3
            // is appended, giving [v2, v3].
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                using (childrenCollection.WriteTransaction())
                {
                    // GetView is called for every model child, which can re-parent or refresh
                    // existing views.
                    var restList = (col as IEnumerable).OfType<HmiTextMenuEntry>().Select(ch => GetView(ch, this)).ToList();

                    // Nested inside the write transaction; the SyncRoot monitor is re-entrant on
                    // the same thread, so this does not deadlock.
                    using (childrenCollection.ReadTransaction())
                    {
                        for (int i = 0; i < childrenCollection.Count; i++)
                        {
                            var ch = childrenCollection[i];
                            int found = restList.IndexOf(ch);
                            if (found == -1)
                            {
                                childrenCollection.RemoveAt(i);
                                i--;
                            }
                            else
                            {
                                restList.RemoveAt(found);
                            }
                        }

                        // Views left unmatched are new and are appended after the kept ones, which
                        // keep their earlier relative order.
                        foreach (var c in restList)
                        {
                            childrenCollection.Add(c);
                        }
                    }
                }
            }
        }

        #region IHmiEditable

        /// <summary>
        /// The getter reads the model's index every time and stores it in the field; the setter
        /// only raises a change for the stored value.
        /// </summary>
        public int AbsoluteOrder
        {
            get
            {
                return m_AbsoluteOrder = WrappedItem.GetIndex();
            }
            set
            {
                DoPropertyChange(ref m_AbsoluteOrder, "AbsoluteOrder", value);
            }
        }

        /// <summary>
        /// Indent step per tree level used by VisualDepth.
        /// </summary>
        public const int DEPTH_CONSTANT = 15;
        public int VisualDepth
        {
            get
            {
                // Depth is the parent's depth plus 15, with children of the root view at 0.
                // Example: child of root → 0, its child → 15, the next level → 30. A parent that
                // is not an ITreeOrder, or no parent at all, also gives 0.
                var curView = ParentInfo;
                if (curView != null)
                {
                    var order = curView.Parent as ITreeOrder<object>;
                    if (order != null && !(order is HmiTextRootMenuEntryView))
                    {
                        return order.Depth + DEPTH_CONSTANT;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// The tree-order depth is the same value as VisualDepth, which is what the recursion in
        /// VisualDepth reads on the parent.
        /// </summary>
        int ITreeOrder<object>.Depth
        {
            get
            {
                return VisualDepth;
            }
        }

        /// <summary>
        /// Setting goes through DoPropertyChange, so OnPropertyChanged sees "ParentInfo" and
        /// rewires the Parent subscription.
        /// </summary>
        public IParentInfo<object> ParentInfo
        {
            get
            {
                return m_ParentInfo;
            }
            set
            {
                DoPropertyChange(ref m_ParentInfo, "ParentInfo", value);
            }
        }

        public bool ExpandAllowed { get; set; }

        /// <summary>
        /// Null until first read; then it caches whether the model has children, and the
        /// constructor's watcher and the collection handlers keep it current.
        /// </summary>
        internal bool? m_IsExpandable;
        public bool IsExpandable
        {
            get
            {
                // The first read stores Count > 0, e.g. a model with 2 children caches true.
                return (m_IsExpandable ?? (m_IsExpandable = WrappedItem.Children.Count > 0)).Value;
            }

            private set
            {
                // A node that can no longer expand is collapsed first, so its children leave the
                // flat list.
                if (!value && this.IsExpanded)
                {
                    IsExpanded = false;
                }
                DoPropertyChange(ref m_IsExpandable, "IsExpandable", (bool?)value);
            }
        }

        private bool m_IsExpanded = false;
        /// <summary>
        /// Expanding or collapsing while attached to an editor adds the visible subtree to, or
        /// removes it from, the editor's flat list.
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return m_IsExpanded; }

            set
            {
                if (value != m_IsExpanded)
                {
                    // With no editor only the flag changes; nothing is added to or removed from a
                    // flat list.
                    var root = this.ParentEditor;
                    if (root == null)
                    {
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        return;
                    }

                    if (value)
                    {
                        // The flag is set before adding because AddVisibleChildren only works
                        // while IsExpanded is true; children are shown only if every ancestor is
                        // expanded too.
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        if (IsParentChainExpanded())
                        {
                            AddVisibleChildren(root);
                        }
                    }
                    else
                    {
                        // Children are removed while IsExpanded is still true, because
                        // RemoveVisibleChildren does nothing once it is false; only then is the
                        // flag cleared.
                        RemoveVisibleChildren(root);
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                    }
                }
            }
        }

        /// <summary>
        /// Null when the parent is the editor or not set, which is how the topmost entry is
        /// recognised.
        /// </summary>
        public HmiTextMenuEntryView ParentEntryView
        {
            get
            {
                if (ParentInfo != null)
                {
                    return ParentInfo.Parent as HmiTextMenuEntryView;
                }

                return null;
            }
        }

        /// <summary>
        /// True when every entry ancestor is expanded; recurses upward and stops at the topmost
        /// entry. A parent equal to this view also counts as true, which stops a self-loop.
        /// </summary>
        public bool IsParentChainExpanded()
        {
            var view = ParentEntryView;
            if (view == null || view == this)
            {
                return true;
            }

            if (!view.IsExpanded)
            {
                return false;
            }

            return view.IsParentChainExpanded();
        }

        public void AddSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            _AddSelfAndVisibleChildren(root);
        }
        /// <summary>
        /// The topmost entry, which has no entry parent, is not put into the flat list itself; only
        /// its visible children are.
        /// </summary>
        protected virtual void _AddSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            if (ParentEntryView != null)
            {
                // The list change is passed to UIContextHelpers.InvokeOrSend; the view is added
                // before its descendants, so descendants come after their parent.
                UIContextHelpers.InvokeOrSend(() =>
                {
                    root.FlatView.Add(this);
                });
                AddVisibleChildren(root);
            }
        }

        /// <summary>
        /// Recursively adds all children while expanded; each child in turn adds its own children
        /// only if it is expanded.
        /// </summary>
        protected void AddVisibleChildren(HmiTemplateEditorView root)
        {
            if (IsExpanded)
            {
                // Takes m_ChildrenInitLock and then the collection's SyncRoot; the Children getter
                // takes m_ChildrenInitLock again, which the re-entrant lock allows.
                lock (m_ChildrenInitLock)
                {
                    var children = Children;
                    using (children.ReadTransaction())
                    {
                        foreach (var ch in children)
                        {
                            ch.AddSelfAndVisibleChildren(root);
                        }
                    }
                }
            }
        }

        public void RemoveSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            _RemoveSelfAndVisibleChildren(root);
        }
        /// <summary>
        /// Unlike adding, there is no entry-parent check, so any view can be removed from the flat
        /// list.
        /// </summary>
        protected virtual void _RemoveSelfAndVisibleChildren(HmiTemplateEditorView root)
        {
            // Descendants are removed before this view itself.
            RemoveVisibleChildren(root);
            UIContextHelpers.InvokeOrSend(() =>
            {
                root.FlatView.Remove(this);
            });
        }

        /// <summary>
        /// Only expanded nodes have children in the flat list, so collapsed nodes stop the
        /// recursion.
        /// </summary>
        protected void RemoveVisibleChildren(HmiTemplateEditorView root)
        {
            if (IsExpanded)
            {
                lock (m_ChildrenInitLock)
                {
                    var children = Children;
                    using (children.ReadTransaction())
                    {
                        foreach (var ch in children)
                        {
                            ch.RemoveSelfAndVisibleChildren(root);
                        }
                    }
                }
            }
        }

        #endregion IHmiEditable

        #region IFocusSelectOnLoad

        /// <summary>
        /// After adding this view to the front-end's flat list, we need to focus
        /// on this view (for the 'Edit text on OK'-type feature).  This is only
        /// used from the backend when adding a new entry.
        /// 
        /// The reason this is here (instead of somewhere else that interacts directly
        /// with the focus/selection on the front-end) is because the front-end is never
        /// notified of a the new entry until the backend's _InitChildren() is called
        /// which doesn't happen until the namespace is re-inited (with the new entry).
        /// </summary>
        public bool FocusOnLoad
        {
            get
            {
                return m_FocusOnLoad;
            }

            set
            {
                m_FocusOnLoad = value;
            }
        }

        /// <summary>
        /// After adding this view to the front-end's flat list, we need to selectm
        /// this view (for DragAndDrop).  This is only used from the backend when adding
        /// a new entry via drag and drop.
        /// 
        /// The reason this is here (instead of somewhere else that interacts directly
        /// with the focus/selection on the front-end) is because the front-end is never
        /// notified of a the new entry until the backend's _InitChildren() is called
        /// which doesn't happen until the namespace is re-inited (with the new entry).
        /// </summary>
        public bool SelectOnLoad
        {
            get
            {
                return m_SelectOnLoad;
            }

            set
            {
                m_SelectOnLoad = value;
            }
        }

        #endregion IFocusSelectOnLoad

        #region IHmiDragSource

        /// <summary>
        /// Always true for entry views.
        /// </summary>
        public bool TranslateDragStartMousePosition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Drops receive the model entry, not the view; Drop reads this to find the entries to move
        /// or copy.
        /// </summary>
        public object DragTarget { get { return WrappedItem; } }

        #endregion IHmiDragSource

        #region ITreeBranch

        private bool m_IsLastChild;
        public bool IsLastChild
        {
            get
            {
                return m_IsLastChild;
            }

            // After the change is raised the new value is pushed into the branch states of every
            // built descendant, with this view as the parent branch.
            set
            {
                DoPropertyChange(ref m_IsLastChild, "IsLastChild", value);
                UpdateParentTreeBranchStateForChildren(this, value);
            }
        }
        
        /// <summary>
        /// The parent branch is the parent entry view, or null for the topmost entry.
        /// </summary>
        public ITreeBranch ParentTreeBranch
        {
            get
            {
                return ParentEntryView;
            }
        }

        private TreeBranchParentStates m_ParentTreeBranchStates;
        /// <summary>
        /// Created lazily; ResetTreeBranchInfo clears it and OnPropertyChanged replaces it when an
        /// entry parent appears.
        /// </summary>
        public TreeBranchParentStates ParentTreeBranchStates
        {
            get
            {
                if (m_ParentTreeBranchStates == null)
                {
                    // CompareExchange stores a new instance only if the field is still null and
                    // returns the old value; when it returns null this thread won, and ?? then
                    // reads the instance just stored, so concurrent first reads share one object.
                    m_ParentTreeBranchStates = Interlocked.CompareExchange(ref m_ParentTreeBranchStates, new TreeBranchParentStates(this), null) ?? m_ParentTreeBranchStates;
                }

                return m_ParentTreeBranchStates;
            }

            set
            {
                DoPropertyChange(ref m_ParentTreeBranchStates, "ParentTreeBranchStates", value);
            }
        }

        #endregion ITreeBranch

        /// <summary>
        /// Non-null only inside a terminal template, for linked gadgets whose link is a DeviceLink.
        /// </summary>
        public string Plc
        {
            get
            {
                // IsInTerminalTemplate caches its answer once the parent template is known.
                if (IsInTerminalTemplate)
                {
                    var gadget = Gadget as IHmiLinkedGadget;
                    if (gadget != null)
                    {
                        var deviceLink = gadget.Link as DeviceLink;
                        if (deviceLink != null)
                        {
                            return deviceLink.DeviceName;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Depth-first pre-order over all descendants, expanded or not; every level builds its
        /// child views on demand.
        /// </summary>
        public IEnumerable<HmiTextMenuEntryView> FlatChildren
        {
            get
            {
                var children = Children;
                using (children.ReadTransaction())
                {
                    // The read transaction stays held while the enumeration is suspended at a
                    // yield, until it ends or the enumerator is disposed.
                    foreach (var ch in children)
                    {
                        yield return ch;
                        foreach (var descendant in ch.FlatChildren)
                        {
                            yield return descendant;
                        }
                    }
                }
            }
        }

        #region ICopyPaste

        /// <summary>
        /// Copying needs the default editing mode and an unlocked entry.
        /// </summary>
        public bool CanCopy()
        {
            if (!ModeManagerExtensions.IsCurrent(EditingModes.Default))
                return false;

            return !IsLocked;
        }

        #endregion ICopyPaste

        #region IDeletable

        /// <summary>
        /// Deleting needs the default editing mode and an unlocked entry.
        /// </summary>
        public bool CanDelete()
        {
            if (!ModeManagerExtensions.IsCurrent(EditingModes.Default))
                return false;

            return !IsLocked;
        }

        #endregion IDeletable

        #region IHmiDragAndDrop.HmiDragSource

        /// <summary>
        /// Dragging a copy has the same conditions as copying.
        /// </summary>
        public bool CanDragCopy()
        {
            if (!ModeManagerExtensions.IsCurrent(EditingModes.Default))
                return false;

            return CanCopy();
        }

        /// <summary>
        /// Dragging a move has the same conditions as dragging a copy.
        /// </summary>
        public bool CanDragMove()
        {
            if (!ModeManagerExtensions.IsCurrent(EditingModes.Default))
                return false;

            return CanDragCopy();
        }
        #endregion IHmiDragAndDrop.HmiDragSource

        #region IHmiDragAndDrop.HmiDropTarget

        /// <summary>
        /// Accepts a paste only in the default editing mode, into a model that can take children,
        /// when unlocked, and only for an entry copy helper or a text gadget.
        /// </summary>
        public bool CanPaste(IRalrovoSerializable o)
        {
            if (!ModeManagerExtensions.IsCurrent(EditingModes.Default))
                return false;

            // The model decides whether children are allowed at all; that is checked before the
            // lock state.
            if(!WrappedItem.CanAddChildren)
            {
                return false;
            }

            if (IsLocked)
            {
                return false;
            }

            // Paste handles exactly these two kinds of object.
            if (o is HmiTextMenuEntryCopyPasteHelper)
            {
                return true;
            }

            if (o is IHmiTextGadget)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reduces a drag selection to distinct entry views whose ancestors are not also being
        /// dragged, so a subtree moves once with its root. Example: [A, child of A, B] becomes [A,
        /// B], sorted by AbsoluteOrder.
        /// </summary>
        public IHmiDragSource[] CleanupDraggedItems(IHmiDragSource[] dirtyItems)
        {
            // Each item is compared against the dragged items other than itself, so its own
            // presence in ParentsAndSelf does not exclude it.
            var result = dirtyItems.OfType<HmiTextMenuEntryView>().Distinct()
                .Select(
                entry => new { self = entry, parentsAndSelf = entry.ParentsAndSelf().OfType<HmiTextMenuEntryView>() })
                .Where(item => !item.parentsAndSelf.Intersect(dirtyItems.Where(entry => entry != item.self)).Any())
                .Select(item => item.self).OrderBy(item => item.AbsoluteOrder)
                .ToArray();

            return result;
        }

        /// <summary>
        /// Copying and deleting are both passed to the model.
        /// </summary>
        public IRalrovoSerializable Copy()
        {
            return WrappedItem.Copy();
        }

        /// <summary>
        /// Delete calls RemoveFromParent with false.
        /// </summary>
        public void Delete()
        {
            WrappedItem.RemoveFromParent(false);
        }

        /// <summary>
        /// Allows a drop only in the default editing mode onto an unlocked entry, for a non-empty,
        /// single-kind payload, with exactly one of Move or Copy, into a target that can take
        /// children.
        /// </summary>
        public bool CanDrop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects)
        {
            if (!ModeManagerExtensions.IsCurrent(EditingModes.Default))
                return false;

            if (IsLocked)
            {
                return false;
            }
            
            // The array should never be empty
            if (dragged.Length == 0)
            {
                return false;
            }

            // The payload must be all gadget views or all entry views; a mix is refused.
            if (!dragged.All(item => item is HmiTextGadgetView)
                && !dragged.All(item => item is HmiTextMenuEntryView))
            {
                return false;
            }

            // Onto targets this entry's model; Above and Below target its parent entry, so for an
            // entry with no parent entry the target is null and the drop is refused.
            HmiTextMenuEntry target = null;
            switch (dropMode)
            {
                // If dropMode is onto the current HmiEntry, make it a child of the current item
                case HmiDragAndDropMode.Onto:
                    target = this.WrappedItem;
                    break;
                // If dropMode is above the current HmiEntry, set the target to it's parent
                case HmiDragAndDropMode.Above:
                case HmiDragAndDropMode.Below:
                    target = this.WrappedItem.ParentEntry;
                    break;
            }

            if (target == null || !target.CanAddChildren)
            {
                return false;
            }

            // Effects naming both Move and Copy, or neither, are refused.
            bool move = effects.HasFlag(DragDropEffects.Move);
            bool copy = effects.HasFlag(DragDropEffects.Copy);
            if (!move && !copy)
            {
                return false;
            }

            // If I can't do both at once
            if (move && copy)
            {
                return false;
            }

            // Move adds two checks: entry views must come from the same editor, judged by the
            // first dragged item, and the target must not be a dragged item or lie inside one.
            if (move)
            {
                // If we are dealing with textmenuentryviews, and they aren't 
                // in the same editor (aka move between editor + terminal)
                // then it should be a copy action, NOT a move
                if (dragged.All(item => item is HmiTextMenuEntryView)
                    && (dragged[0] as HmiTextMenuEntryView).ParentEditor != this.ParentEditor)
                {
                    return false;
                }

                // The target cannot be the draggee, or a child of the draggee
                // There is no parAndsSelf implementation that takes a generator
                foreach (var item in this.ParentsAndSelf())
                {
                    // Dropping onto a dragged entry or one of its descendants would put a node
                    // under itself.
                    if (dragged.Contains(item))
                    {
                        
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Performs the drop in the model inside a ChangeContext, then marks the last resulting
        /// entry's view FocusOnLoad. Gadget views create new entries from their definitions; entry
        /// views are copied or moved.
        /// </summary>
        public void Drop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects, bool selectOnDrop)
        {
            if (dragged == null || dragged.Length == 0)
            {
                return;
            }

            // The target's index within its parent, used to place siblings in Above and Below
            // drops.
            int originalPosition = this.WrappedItem.GetIndex();

            var editor = ParentEditor;
            // Everything in the editor is deselected before the model changes.
            if (editor != null)
            {
                editor.DeselectAll();
            }

            // If Copy
            if (dragged.All(item => item is HmiTextGadgetView))
            {
                // Get the definitions from the templateView
                var templateGadgets = dragged.Select(item => item.DragTarget)
                                        .OfType<IHmiTextGadgetDefinition>()
                                        .ToArray();

                // The gadget branch opens its own ChangeContext around the paste.
                using (var changes = new ChangeContext("HmiTemplateEditor-DragAndDrop"))
                {
                    // Send them off to the model
                    if (templateGadgets.Any())
                    {
                        HmiTextMenuEntry newLastEntry = null;

                        // PasteGadgets is given one template on each pass, and the position moves
                        // on after every pass so the templates keep their dragged order.
                        foreach (var template in templateGadgets)
                        {
                            switch (dropMode)
                            {
                                // Paste after the target, we need to paste it to the parent
                                // and +1 so it is directly after the target
                                case HmiDragAndDropMode.Below:
                                    // Pre-increment places templates after the target. Example:
                                    // target at 3, two templates → first pasted at 4, second at 5.
                                    newLastEntry = this.WrappedItem.ParentEntry.PasteGadgets(new[] { template }, selectOnDrop, ++originalPosition).LastOrDefault();
                                    break;
                                // Paste before the target, we need to paste it to the parent
                                // at the original position of the target
                                case HmiDragAndDropMode.Above:
                                    // Post-increment places templates before the target. Example:
                                    // target at 3 → first at 3, pushing the target to 4; second at
                                    // 4, just before it.
                                    newLastEntry = this.WrappedItem.ParentEntry.PasteGadgets(new[] { template }, selectOnDrop, originalPosition++).LastOrDefault();
                                    break;
                                // Paste onto the target, paste to this location with no absolute pos
                                case HmiDragAndDropMode.Onto:
                                    // Onto passes no index to PasteGadgets, so placement inside
                                    // the target is left to the model.
                                    newLastEntry = this.WrappedItem.PasteGadgets(new[] { template }, selectOnDrop).LastOrDefault();
                                    break;
                            }
                        }

                        // Only the last created entry gets focus; GetView returns null if nothing
                        // was pasted.
                        var entryView = GetView(newLastEntry, null);
                        if (entryView != null)
                        {
                            entryView.FocusOnLoad = true;
                        }
                    }
                }
            }
            else if (dragged.All(item => item is HmiTextMenuEntryView))
            {
                // Entry drops also run inside a ChangeContext.
                using (var changes = new ChangeContext("HmiTemplateEditor-DragAndDrop"))
                {
                    // Get the definitions from the templateView
                    var entriesToMove = dragged.Select(item => item.DragTarget)
                                            .OfType<HmiTextMenuEntry>()
                                            .ToArray();

                    if (entriesToMove.Length != 0)
                    {
                        // Send them off to the model
                        HmiTextMenuEntry lastPastedEntry = null;
                        // Only an effects value exactly equal to Copy takes the copy path; any
                        // other value takes the move path.
                        switch (dropMode)
                        {
                            // If we are dragging directly on top, it should be converted
                            case HmiDragAndDropMode.Onto:
                                // There is no need to reverse the copy/ move entries because it
                                // is pasted the same way as the target already exists
                                // So no reordering has to be done
                                if (effects == DragDropEffects.Copy)
                                {
                                    // Copies into the target with a null position argument.
                                    lastPastedEntry = this.WrappedItem.ReceiveCopiedEntries(entriesToMove, null, selectOnDrop).LastOrDefault();
                                }
                                else
                                {
                                    this.WrappedItem.ReceiveMovedEntries(entriesToMove);
                                }
                                break;
                            // If we are dragging below, convert to sibling but after target
                            case HmiDragAndDropMode.Below:
                                // Reverse the order so they paste in the same order they appear
                                Array.Reverse(entriesToMove);

                                // If = Copy -> Make new items @ position, while only inc position
                                if (effects == DragDropEffects.Copy)
                                {
                                    // Reversed entries are copied starting just after the target,
                                    // at originalPosition + 1.
                                    lastPastedEntry = this.WrappedItem.ParentEntry.ReceiveCopiedEntries(entriesToMove, originalPosition + 1, selectOnDrop).LastOrDefault();
                                }
                                // If = Move -> Move them after this entry in the same order they are
                                else
                                {
                                    // Moves are placed relative to the target entry rather than by
                                    // index.
                                    this.WrappedItem.ParentEntry.ReceiveMovedEntries(entriesToMove, this.WrappedItem);
                                }
                                break;
                            // If dragging above, convert to sibling but before target
                            case HmiDragAndDropMode.Above:
                                // Reverse the order so they paste in the same order they appear
                                Array.Reverse(entriesToMove);

                                // If = Copy -> Make new items @ position, while keeping this position fixed
                                if (effects == DragDropEffects.Copy)
                                {
                                    // Copies start at the target's own index, so they land before
                                    // it.
                                    lastPastedEntry = this.WrappedItem.ParentEntry.ReceiveCopiedEntries(entriesToMove, originalPosition, selectOnDrop).LastOrDefault();
                                }
                                // If = Move -> Move them before this entry
                                else
                                {
                                    // The extra true argument is the only difference from the
                                    // Below move.
                                    this.WrappedItem.ParentEntry.ReceiveMovedEntries(entriesToMove, this.WrappedItem, true);
                                }
                                break;
                        }

                        // A move creates no new entries, so focus goes to the last element of the
                        // possibly reversed array: the first dragged entry for Above and Below,
                        // the last for Onto.
                        if (effects == DragDropEffects.Move)
                        {
                            lastPastedEntry = entriesToMove.LastOrDefault();
                        }

                        // For a copy the last pasted entry gets focus; nothing happens if there is
                        // none.
                        var entryView = GetView(lastPastedEntry, null);
                        if (entryView != null)
                        {
                            entryView.FocusOnLoad = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set on dragged entries by GetExtraPreviewItems.
        /// </summary>
        public bool IsDragDropPreview { get; private set; }

        /// <summary>
        /// Returns each dragged entry view plus its currently visible descendants, in pre-order,
        /// for the drag preview; gadget views are ignored.
        /// </summary>
        public IHmiDragSource[] GetExtraPreviewItems(IHmiDragSource[] draggedItems)
        {
            var result = new List<HmiTextMenuEntryView>();

            foreach (var entry in draggedItems.OfType<HmiTextMenuEntryView>())
            {
                entry.IsDragDropPreview = true;
                entry.AddSelfAndVisibleChildrenToCollection(result);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Collects this view, then recurses only into expanded nodes, matching what the flat list
        /// shows.
        /// </summary>
        private void AddSelfAndVisibleChildrenToCollection(List<HmiTextMenuEntryView> collection)
        {
            collection.Add(this);
            if (!IsExpanded)
            {
                return;
            }

            foreach (var ch in Children.OfType<HmiTextMenuEntryView>())
            {
                ch.AddSelfAndVisibleChildrenToCollection(collection);
            }
        }

        /// <summary>
        /// An entry copy is pasted into the model and, for template gadgets, their links are
        /// refreshed; a text gadget is initialised and wrapped in a new entry with this model as
        /// its first argument.
        /// </summary>
        public void Paste(IRalrovoSerializable o)
        {
            // Unpack the Ralrovo object to do something with it
            // If it is copy/paste (do the heavy lifting)
            if (o is HmiTextMenuEntryCopyPasteHelper)
            {
                // The pasted entry is used right away, so PasteEntry must return a non-null entry
                // here.
                var pasted = WrappedItem.PasteEntry((o as HmiTextMenuEntryCopyPasteHelper));
                if (pasted.Gadget is HmiTemplateGadget)
                {
                    // Okay so what it appears to be doing is that it waits for the parent
                    // We need to load a template while updating the use count but we do not
                    // trigger the update use count and so the dynamicness stops working
                    // Forcing a load solves the problem
                    // Also disconnects the clone haven't confirmed it but it seems to work
                    (pasted.Gadget as HmiTemplateGadget).ForceUpdateLinks();
                }
            }
            // If it's a template gadget, teach it how to paste
            else if (o is IHmiTextGadget)
            {
                // The gadget is initialised by the manager before it is wrapped in an entry.
                HmiTextGadgetManager.Current.InitHmiTextGadget(o as IHmiTextGadget);
                new HmiTextMenuEntry(this.WrappedItem, o as IHmiTextGadget);
            }
        }
        #endregion IHmiDragAndDrop.HmiDropTarget

        #region ITreeBranch members

        /// <summary>
        /// Pushes a parent branch state down through built children only; unbuilt children are left
        /// alone and get fresh state when created.
        /// </summary>
        public void UpdateParentTreeBranchStateForChildren(ITreeBranch parentBranch, bool isLastChild)
        {
            // Checking m_ChildrenCreated first keeps the Children getter from building views here.
            if (m_ChildrenCreated)
            {
                var children = Children;
                using (children.ReadTransaction())
                {
                    foreach (var child in children)
                    {
                        child.UpdateParentTreeBranchStateForChildrenAndSelf(parentBranch, isLastChild);
                    }
                }
            }
        }

        /// <summary>
        /// Updates this view's branch state, then the states of its descendants, with the same
        /// parent branch and flag.
        /// </summary>
        public void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parentBranch, bool isLastChild)
        {
            ParentTreeBranchStates.UpdateParentState(parentBranch, isLastChild);
            UpdateParentTreeBranchStateForChildren(parentBranch, isLastChild);
        }

        #endregion ITreeBranch members

        #region HmiActions

        /// <summary>
        /// Marks the node expandable even if it has no children yet, then expands it; this bypasses
        /// the private IsExpandable setter.
        /// </summary>
        public void ForceExpand()
        {
            m_IsExpandable = true;
            RaisePropertyChanged("IsExpandable");
            IsExpanded = true;
        }

        #endregion HmiActions

        #region Member Variables

        /// <summary>
        /// Static cache of views keyed by model GlobalId, shared by every editor; GetView adds to
        /// it and ReleaseViews removes from it, both under a lock on the dictionary.
        /// </summary>
        private static Dictionary<int, HmiTextMenuEntryView> m_CachedViews = new Dictionary<int, HmiTextMenuEntryView>();
        /// <summary>
        /// Shared counter behind m_CacheIndex, only changed through Interlocked.Increment.
        /// </summary>
        private static int m_CacheIndexer = 0;

        /// <summary>
        /// Per-view lookup created in InitializeLookup and attached to the editor's lookup while
        /// selected.
        /// </summary>
        private LookupBase m_Lookup;

        private IDisposable m_GadgetPropertyChangedSubscription;
        private IDisposable m_LinkSubscription;
        private IHmiTextGadget m_Gadget;

        private IDisposable m_ParentInfoSubscription;

        private BitmapSource m_Icon;

        /// <summary>
        /// Null until first accessed; replaced on refresh under m_ChildrenInitLock.
        /// </summary>
        private SynchronizedObservableCollection<HmiTextMenuEntryView> m_Children = null;
        /// <summary>
        /// Stays true once CreateChildren has run, so it also covers refreshed collections.
        /// </summary>
        private bool m_ChildrenCreated = false;
        private IDisposable m_ChildrenSubscription;
        /// <summary>
        /// Watches the model's Children collection: first the constructor's IsExpandable watcher,
        /// later the forwarding handler from CreateChildren.
        /// </summary>
        private IDisposable m_ChildrenSourceSubscription;

        /// <summary>
        /// Set when the entry parent is lost so branch states are rebuilt on the next entry parent.
        /// </summary>
        private bool m_UpdateChildbranches = false;
        /// <summary>
        /// Last index read from the model by AbsoluteOrder.
        /// </summary>
        private int m_AbsoluteOrder;
        private bool m_FocusOnLoad;
        private bool m_SelectOnLoad;

        /// <summary>
        /// Cached terminal-template answer; stays null until a parent template is found.
        /// </summary>
        private bool? m_IsInTerminalTemplate;
        /// <summary>
        /// True only when the model's parent template is of the Terminal type.
        /// </summary>
        private bool IsInTerminalTemplate
        {
            get
            {
                if (!m_IsInTerminalTemplate.HasValue)
                {
                    HmiTextTemplate template = WrappedItem.ParentTemplate;
                    if (template != null)
                    {
                        m_IsInTerminalTemplate = template.TemplateType == HmiTemplateType.Terminal;
                    }
                    else
                    {
                        // With no parent template the answer is false but not cached, so a later
                        // read checks again.
                        return false;
                    }
                }

                return m_IsInTerminalTemplate.Value;
            }
        }
        #endregion Member Variables
    }
}
