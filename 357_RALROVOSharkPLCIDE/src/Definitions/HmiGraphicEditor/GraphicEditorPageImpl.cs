/*
 * Tracks which gadgets a graphic template page owns and, for pages inside a device template, which
 * HMI links those gadgets use. Assigning the Gadgets list, and every later change to that list,
 * runs through one lock: ownership is set on each gadget, link-property subscriptions are created
 * or disposed, and each link is registered with or unregistered from HmiTemplateManager.Current.
 * The two dictionaries remember, per gadget, its current links and its subscription handle, so
 * claim, restore and delete can rebuild, re-register or release those links without reading the
 * gadgets again. IsEmpty is recomputed after every list change and published through
 * DoPropertyChange.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// 
    /// The base class for a graphical template page of any type and with any gadgets. 
    /// 
    /// </summary>
    public abstract class GraphicEditorPageImpl : GraphicEditorPageBase
    {
        /// <summary>
        /// Written only through SetGadgetsCollection, which also moves the change handler from the
        /// old list to the new one.
        /// </summary>
        private IObservableList<GadgetBase> m_Gadgets;

        /// <summary>
        /// Guards m_Gadgets and both gadget dictionaries; the link-change handlers created in
        /// RegisterGadgetLinkSubscriptions take it as well.
        /// </summary>
        protected object m_GadgetsLocker = new object();

        // Memorizes gadget - link mappings
        private readonly Dictionary<GadgetBase, List<HmiLinkBase>> m_GadgetLinks =
            new Dictionary<GadgetBase, List<HmiLinkBase>>();

        // Memorizes property subscriptions for gadgets
        private readonly Dictionary<GadgetBase, IDisposable> m_GadgetLinkSubscriptions =
            new Dictionary<GadgetBase, IDisposable>();

        protected GraphicEditorPageImpl()
        { }

        /// <summary>
        /// Called if the z indexes of gadgets have to be updated
        /// </summary>
        protected abstract void UpdateZIndexes();

        public IObservableList<GadgetBase> Gadgets
        {
            get => m_Gadgets;
            // Assigning a list here releases everything held for the previous list before taking
            // over the new one.
            protected set => SetGadgetsCollection(value);
        }

        /// <summary>
        /// Cached emptiness, set only after a list assignment or list change.
        /// </summary>
        private bool m_IsEmpty;

        public override bool IsEmpty => m_IsEmpty;

        #region Gadget list handling

        /// <summary>
        /// Swaps the observed list: it releases the old list first, then adopts the new one, and
        /// finally reports whether the page holds any gadgets; a null list counts as empty.
        /// </summary>
        private void SetGadgetsCollection(IObservableList<GadgetBase> newCollection)
        {
            bool isEmpty;

            lock (m_GadgetsLocker)
            {
                // Delete old attached list
                {
                    var oldCollection = m_Gadgets;
                    if (oldCollection != null)
                    {
                        // Detach event handler
                        oldCollection.CollectionChanged -= OnGadgetsCollectionChanged;

                        // Dispose link subscriptions of gadgets
                        foreach (var pair in m_GadgetLinkSubscriptions)
                        {
                            if (pair.Value != null)
                                pair.Value.Dispose();
                        }
                        m_GadgetLinkSubscriptions.Clear();

                        foreach (var pair in m_GadgetLinks)
                        {
                            if (pair.Value != null)
                            {
                                foreach (var gadgetLink in pair.Value)
                                {
                                    if (gadgetLink != null)
                                    {
                                        // Each memorized link was registered once when recorded,
                                        // so it is unregistered once here.
                                        HmiTemplateManager.Current.UnregisterHmiUsedLink(gadgetLink);
                                    }
                                }
                            }
                        }
                        m_GadgetLinks.Clear();

                        // Reset ownership of gadgets
                        foreach (var gadget in oldCollection)
                        {
                            gadget.ParentItem = null;
                            gadget.ParentPage = null;
                        }
                    }
                }

                // Attach new collection and take ownership
                m_Gadgets = newCollection;
                if (m_Gadgets != null)
                {
                    // Take ownership and create link subscriptions
                    foreach (var gadget in m_Gadgets)
                    {
                        // Gadgets take the page's ParentItem and the page itself as parents; link
                        // tracking happens only when IsInDeviceTemplate is true.
                        gadget.ParentItem = ParentItem;
                        gadget.ParentPage = this;

                        if(IsInDeviceTemplate)
                            RegisterGadgetLinkSubscriptions(gadget);
                    }

                    // The handler is attached after the current items are adopted, so items
                    // already in the list are never handled twice.
                    m_Gadgets.CollectionChanged += OnGadgetsCollectionChanged;
                }

                // Is the page empty?
                isEmpty = m_Gadgets == null || m_Gadgets.Count == 0;
            }

            // Notify if the page changed
            DoPropertyChange(ref m_IsEmpty, nameof(IsEmpty), isEmpty);
        }

        /// <summary>
        /// Finds every HMI link property defined for the gadget and records its current link. It
        /// subscribes to changes of each property so the memorized link stays in step. A gadget
        /// with no such properties gets no dictionary entries at all.
        /// </summary>
        private void RegisterGadgetLinkSubscriptions(GadgetBase gadget)
        {
            if(gadget == null)
                return;

            // Detect all link properties
            var linkProperties = HmiGadgetManager.Current.HmiLinkProperties
                .Where(prop => prop.IsDefinedFor(gadget))
                .ToList();

            if (linkProperties.Count == 0)
                return;

            // Upper limit is the current count
            var upperLimit = linkProperties.Count;

            // Memorize initial values and subscribe to modifications
            var subscriptions = new List<IDisposable>(upperLimit);

            // The foreach declares a new link variable on each pass, so every handler below
            // captures and updates the last link of its own property only.
            foreach (var prop in linkProperties)
            {
                // Memorize initial values
                var link = prop.Get(gadget);

                // Subscribe to changes of link property
                subscriptions.Add(gadget.AddPropertyChangedHandler(obj =>
                {
                    // Runs when the property changes, possibly later, so it takes the page lock
                    // itself.
                    lock (m_GadgetsLocker)
                    {
                        // Remove last memorized link
                        if (link != null)
                        {
                            // The old link was added to this gadget's list when first seen, so the
                            // entry exists while the subscription is alive.
                            m_GadgetLinks[gadget].Remove(link);
                            HmiTemplateManager.Current.UnregisterHmiUsedLink(link);
                        }

                        // Get new link and memorize it
                        link = prop.Get(gadget);

                        if (link != null)
                        {
                            // Memorize the link
                            m_GadgetLinks.GetCreate(gadget, () => new List<HmiLinkBase>(upperLimit)).Add(link);
                            // Registration mirrors the removal above: one register per memorized
                            // link. If a link value goes null, the link is only removed.
                            HmiTemplateManager.Current.RegisterHmiUsedLink(link, false);
                        }
                    }
                }, prop.Name));

                // Memorize the initial link
                if (link != null)
                {
                    // GetCreate with the factory supplies the gadget's list, so the first non-null
                    // link creates it.
                    m_GadgetLinks.GetCreate(gadget, () => new List<HmiLinkBase>(upperLimit)).Add(link);
                    HmiTemplateManager.Current.RegisterHmiUsedLink(link, false);
                }
            }

            // The assignment replaces any earlier handle without disposing it, which is why
            // OnClaimed unregisters before registering again.
            m_GadgetLinkSubscriptions[gadget] = subscriptions.ToDisposable();
        }

        /// <summary>
        /// Reverses RegisterGadgetLinkSubscriptions for one gadget: it disposes the subscriptions
        /// first so no handler can re-add a link, then unregisters every memorized link and drops
        /// both entries.
        /// </summary>
        private void UnregisterGadgetLinkSubscriptions(GadgetBase gadget)
        {
            if (gadget == null)
                return;

            // Remove property subscriptions
            if (m_GadgetLinkSubscriptions.TryGetValue(gadget, out var pSubscription))
            {
                if (pSubscription != null)
                {
                    pSubscription.Dispose();
                    pSubscription = null;
                }

                m_GadgetLinkSubscriptions.Remove(gadget);
            }

            // Remove and unregister gadget links
            if (m_GadgetLinks.TryGetValue(gadget, out var pList))
            {
                if (pList != null)
                {
                    foreach (var link in pList)
                    {
                        HmiTemplateManager.Current.UnregisterHmiUsedLink(link);
                    }
                }

                m_GadgetLinks.Remove(gadget);
            }
        }

        /// <summary>
        /// Keeps ownership and link tracking in step with list edits. Add and Remove handle only
        /// the items in the event args. Replace and Reset work from the difference between the
        /// list's current content and every gadget the page still tracks, because a Reset may carry
        /// no OldItems. Move changes no item, so only IsEmpty is recomputed.
        /// </summary>
        private void OnGadgetsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            bool isEmpty;

            lock (m_GadgetsLocker)
            {
                // Add and Remove are handled per item; Replace and Reset release gadgets no longer
                // in the list and own the current ones; Move changes neither.
                if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                {
                    foreach (var gadget in args.NewItems.OfType<GadgetBase>())
                    {
                        gadget.ParentItem = ParentItem;
                        gadget.ParentPage = this;

                        if (IsInDeviceTemplate)
                            RegisterGadgetLinkSubscriptions(gadget);
                    }

                    UpdateZIndexes();
                }

                if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
                {
                    foreach (var gadget in args.OldItems.OfType<GadgetBase>())
                    {
                        gadget.ParentItem = null;
                        gadget.ParentPage = null;

                        if (IsInDeviceTemplate)
                            UnregisterGadgetLinkSubscriptions(gadget);
                    }

                    UpdateZIndexes();
                }

                if (args.Action == NotifyCollectionChangedAction.Replace || args.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Example: the list held A and B, both tracked, and a Reset leaves B and C.
                    // Then current is {B, C} and removed is {A}. A is released, B keeps its
                    // existing subscription, and only C is registered.
                    var current = new HashSet<GadgetBase>((IEnumerable<GadgetBase>)m_Gadgets ?? Enumerable.Empty<GadgetBase>());
                    // The dictionary keys are added so gadgets that were tracked but are missing
                    // from OldItems still get unregistered; Distinct keeps a gadget found in
                    // several sources from being released twice.
                    var removed = (args.OldItems?.OfType<GadgetBase>() ?? Enumerable.Empty<GadgetBase>())
                        .Concat(m_GadgetLinkSubscriptions.Keys)
                        .Concat(m_GadgetLinks.Keys)
                        .Where(gadget => !current.Contains(gadget))
                        .Distinct()
                        .ToList();

                    foreach (var gadget in removed)
                    {
                        gadget.ParentItem = null;
                        gadget.ParentPage = null;

                        if (IsInDeviceTemplate)
                            UnregisterGadgetLinkSubscriptions(gadget);
                    }

                    foreach (var gadget in current)
                    {
                        gadget.ParentItem = ParentItem;
                        gadget.ParentPage = this;

                        // The ContainsKey check skips gadgets that were already subscribed, which
                        // would otherwise have their links counted twice. A gadget with no link
                        // properties has no key and is simply checked again at no cost.
                        if (IsInDeviceTemplate && !m_GadgetLinkSubscriptions.ContainsKey(gadget))
                            RegisterGadgetLinkSubscriptions(gadget);
                    }

                    UpdateZIndexes();
                }

                // Is the page empty?
                isEmpty = m_Gadgets == null || m_Gadgets.Count == 0;
            }

            // Notify if the page changed
            DoPropertyChange(ref m_IsEmpty, nameof(IsEmpty), isEmpty);
        }

        #endregion Gadget list handling

        /// <summary>
        /// Whenever the page is claimed, the gadgets receive the current ParentItem again. Their
        /// subscriptions are rebuilt by unregistering first, so each link stays registered once.
        /// </summary>
        protected override void OnClaimed(HmiGraphicTemplate owner)
        {
            // Take ownership of gadgets
            lock (m_GadgetsLocker)
            {
                if (m_Gadgets != null)
                {
                    foreach (var gadget in m_Gadgets)
                    {
                        gadget.ParentItem = ParentItem;
                        gadget.ParentPage = this;

                        if (IsInDeviceTemplate)
                        {
                            UnregisterGadgetLinkSubscriptions(gadget);
                            RegisterGadgetLinkSubscriptions(gadget);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers again every link that is still memorized in the dictionary; subscriptions are
        /// left as they are.
        /// </summary>
        protected override void OnRestored()
        {
            // Register all links
            lock (m_GadgetsLocker)
            {
                var links = m_GadgetLinks.SelectMany(pair => pair.Value).ToList();
                foreach (var link in links)
                {
                    HmiTemplateManager.Current.RegisterHmiUsedLink(link, false);
                }
            }
        }

        /// <summary>
        /// Unregisters memorized links but keeps the dictionary, so OnRestored can register the
        /// same links again.
        /// </summary>
        protected override void OnDeleted()
        {
            // Unregister all links
            lock (m_GadgetsLocker)
            {
                var links = m_GadgetLinks.SelectMany(pair => pair.Value).ToList();
                foreach (var link in links)
                {
                    HmiTemplateManager.Current.UnregisterHmiUsedLink(link);
                }
            }
        }

        /// <summary>
        /// Resets the error and warning flags on every gadget, and on the non-persistent child
        /// property holders kept by mirroring gadgets.
        /// </summary>
        public override void ClearErrorsAndWarning()
        {
            foreach (var gadget in Gadgets)
            {
                gadget.HasError = false;
                gadget.HasWarning = false;

                // Clear persistent values at mirroring containers
                if (GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty.IsDefinedFor(gadget))
                {
                    var mirroringMap = GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty.Get(gadget);

                    if (mirroringMap != null)
                    {
                        // The values are copied into an array before the holders are written to.
                        var mirrors = mirroringMap.Values.ToArray();
                        for (var i = 0; i < mirrors.Length; ++i)
                        {
                            GadgetProperties.HasErrorProperty.Set(mirrors[i], false);
                            GadgetProperties.HasWarningProperty.Set(mirrors[i], false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps a gadget into the page, then snaps its left and top edges to the page grid. Size
        /// is clamped first so the position fix afterwards can always fit. Example on an 800-wide
        /// page: width 200 at left 700 gives 700+200 &gt; 800, so left becomes 600 before snapping.
        /// A width of 900 first shrinks to 800, which moves left to 0.
        /// </summary>
        protected static void ArrangeGadget(GadgetBase gadget, int pageWidth, int pageHeight, int pageGrid)
        {
            var width  = GadgetProperties.WidthProperty.Get(gadget);
            var height = GadgetProperties.HeightProperty.Get(gadget);
            var top    = GadgetProperties.TopProperty.Get(gadget);
            var left   = GadgetProperties.LeftProperty.Get(gadget);

            // We do both, resize to page and enforce inside
            if (width > pageWidth)
                width = pageWidth;
            if (height > pageHeight)
                height = pageHeight;

            // Enforce inside
            if (top + height > pageHeight)
                top = pageHeight - height;
            if (left + width > pageWidth)
                left = pageWidth - width;

            // Runs after the right-edge fix, so a gadget that is as wide as the page is pinned to
            // the left edge.
            if (left < 0)
                left = 0;

            if (top < 0)
                top = 0;

            // The snap gets the gadget size and the page extent together with the edge.
            left = PageGridHelpers.SnapEdgeToGrid(left, width, pageGrid, pageWidth);
            top = PageGridHelpers.SnapEdgeToGrid(top, height, pageGrid, pageHeight);

            // Update properties
            GadgetProperties.LeftProperty.Set(gadget, left);
            // All four values are written back, including ones that did not change.
            GadgetProperties.WidthProperty.Set(gadget, width);
            GadgetProperties.TopProperty.Set(gadget, top);
            GadgetProperties.HeightProperty.Set(gadget, height);
        }
    }

    /// <summary>
    /// Definition of known properties of the <see cref="GraphicEditorPageBase"/> class
    /// </summary>
    public static class GraphicEditorPageBaseProperties
    {
        /// <summary>
        /// Binds ItemProperties.IdProperty to GraphicEditorPageBase through the attributes; the
        /// field is not read anywhere here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageBase))]
        // ReSharper disable once UnusedMember.Local
        private static readonly PropertyDefinitionBase<Guid> m_Id = ItemProperties.IdProperty;

        /// <summary>
        /// Each definition is keyed by its string name; the title starts as null, the visible flag
        /// as true and the user group as 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageBase))]
        public static readonly SimplePropertyDefinition<string> TitleProperty = new SimplePropertyDefinition<string>(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.Title", null);

        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageBase))]
        public static readonly PropertyDefinitionBase<bool> VisibleProperty = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.Visible", true);

        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageBase))]
        public static readonly SimplePropertyDefinition<int> UserGroupProperty = new SimplePropertyDefinition<int>(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.UserGroup", 0);

        /// <summary>
        /// Page height and width default to the size in
        /// GraphicEditorPageResolutionDefinition.Default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageBase))]
        public static readonly PropertyDefinitionBase<double> HeightProperty = PropertyDefinitions.DefineSimple<double>(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.Height",
            GraphicEditorPageResolutionDefinition.Default.Height);

        [ItemDefinition]
        [Definition(typeof(GraphicEditorPageBase))]
        public static readonly PropertyDefinitionBase<double> WidthProperty = PropertyDefinitions.DefineSimple<double>(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.Width",
            GraphicEditorPageResolutionDefinition.Default.Width);
    }
}
