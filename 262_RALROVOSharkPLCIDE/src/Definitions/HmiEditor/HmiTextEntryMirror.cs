using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Provides synchronization between a <see cref="HmiTextMenuEntry"/> and a tree
    /// of <see cref="HmiMirroredTextMenuEntry"/> objects.
    /// </summary>
    public class HmiTextEntryMirror : IDisposable
    {
        #region Static creation helper methods

        /// <summary>
        /// Creates a mirror of a <see cref="HmiTextMenuEntry"/> under a target parent entry.
        /// The target parent entry is cleared when <paramref name="clearTargetParentEntry"/> is set.
        /// </summary>
        public static HmiTextEntryMirror MirrorEntry(HmiTextMenuEntry sourceEntry, HmiTextMenuEntry targetParentEntry,
            bool clearTargetParentEntry = false)
        {
            return GetCreateMirror(sourceEntry, false, targetParentEntry, clearTargetParentEntry, 0);
        }

        /// <summary>
        /// Mirrors just the children of a given <see cref="HmiTextMenuEntry"/> object.
        /// No mirror will be created for the parent entry itself.
        /// To add the mirrored children directly under the target parent entry,
        /// <paramref name="clearTargetParentEntry"/> must be set.
        /// If it is false, a mirror of the entry is added under the target parent
        /// and the children are added under the mirror itself.
        /// </summary>
        public static HmiTextEntryMirror MirrorEntryChildren(HmiTextMenuEntry sourceEntry, HmiTextMenuEntry targetParentEntry,
            bool clearTargetParentEntry = false)
        {
            return GetCreateMirror(sourceEntry, true, targetParentEntry, clearTargetParentEntry, 0);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="mirrorOnlyChildren">
        /// Determines whether a mirror will be created for <paramref name="sourceEntry"/> as well or only
        /// mirrors of its children.
        /// </param>
        protected HmiTextEntryMirror(HmiTextMenuEntry sourceEntry, bool mirrorOnlyChildren,
            HmiTextMenuEntry targetParentEntry, bool clearTargetParentEntry, int insertionIndex, bool mirrorJustSelf = false)
        {
            // Both entries are required. TargetEntry must exist before the gadget copy runs, so
            // StartMirroring always comes before any gadget or link handling below.
            if (sourceEntry == null || targetParentEntry == null)
            {
                throw new ArgumentNullException();
            }

            m_GadgetPropertyMirrors = new Dictionary<PropertyDefinitionBase, IDisposable>();
            m_ChildrenMirrors = new List<HmiTextEntryMirror>();

            m_MirrorOnlyChildren = mirrorOnlyChildren;
            m_DummyMirror = mirrorJustSelf;

            SourceEntry = sourceEntry;
            TargetParentEntry = targetParentEntry;
            if (clearTargetParentEntry)
            {
                // Clearing runs before StartMirroring so the new mirrored entry is not removed
                // along with the older children.
                ClearTargetParentEntry();
            }
            StartMirroring(insertionIndex);

            // A dummy mirror (mirrorJustSelf) creates only its own entry. It never copies a
            // gadget, mirrors children or subscribes to links.
            if (m_DummyMirror == false)
            {
                if (mirrorOnlyChildren)
                {
                    StartMirroringChildren();
                }
                else
                {

                    // MirrorRoot is resolved once here. If no gadget is found at that moment,
                    // parent link changes are not followed until ForceUpdateLinks is called.
                    IHmiTextGadget mirroredParentGadget = MirrorRoot.Gadget;
                    if (mirroredParentGadget != null)
                    {
                        m_ParentLinkSubscription = mirroredParentGadget.AddPropertyChangedHandler(
                            (gadget) =>
                            {
                                OnParentLinkChanged();
                            }, HmiTextGadgetProperties.Link.Name);
                    }

                    m_SourceGadgetChangedSubscription = sourceEntry.AddPropertyChangedHandler(OnSourceGadgetChanged, HmiTextProperties.TextGadget.Name);
                    // This initial call with a null sender performs the first gadget copy. The
                    // handler ignores the sender and reads SourceEntry directly.
                    OnSourceGadgetChanged(null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Re-resolves mirrored links for this mirror and its whole subtree. This is needed when an
        /// ancestor's link changes without raising the subscribed notification.
        /// </summary>
        internal void ForceUpdateLinks()
        {
            OnParentLinkChanged();
            foreach (var child in ChildrenMirrors)
            {
                child.ForceUpdateLinks();
            }
        }

        /// <summary>
        /// Reacts to changes to the <see cref="HmiTextProperties.TextGadget"/> property.
        /// Since the gadget instance can be completely changed there, the previous gadget
        /// instances of property mirrors need to be released and recreated.
        /// </summary>
        protected virtual void OnSourceGadgetChanged(HmiTextMenuEntry sender)
        {
            // The values are read into locals so the check and the copy work on the same
            // instances.
            HmiTextMenuEntry sourceEntry = SourceEntry;
            HmiMirroredTextMenuEntry targetEntry = TargetEntry;
            if (sourceEntry == null || targetEntry == null)
            {
                return;
            }

            IHmiTextGadget sourceGadget = sourceEntry.Gadget;
            if (sourceGadget == null)
            {
                targetEntry.Gadget = null;
            }
            else
            {
                // The mirror holds its own instance of the same concrete type, which that type's
                // parameterless constructor creates. Property values are copied onto it afterwards
                // by InitGadgetPropertyMirror.
                IHmiTextGadget mirroredGadget = Activator.CreateInstance(sourceGadget.GetType()) as IHmiTextGadget;
                //mirrored gadgets are read-only
                mirroredGadget.IsLocked = true;
                targetEntry.Gadget = mirroredGadget;
            }

            // A template gadget supplies its content through its template, so source children are
            // not mirrored under it. Switching to a non-template gadget starts child mirroring,
            // and switching back stops it. m_IsMirroringChildren prevents starting twice.
            HmiTemplateGadget gadgetOfKindTemplate = targetEntry.Gadget as HmiTemplateGadget;
            if (gadgetOfKindTemplate is HmiTemplateGadget)
            {
                if (m_IsMirroringChildren)
                {
                    m_IsMirroringChildren = false;
                    if (m_CollectionChangedSubscription != null)
                    {
                        m_CollectionChangedSubscription.Dispose();
                        m_CollectionChangedSubscription = null;
                    }
                    StopAllChildMirrors();
                }
            }
            else
            {
                // Dummy mirrors never mirror children, whatever gadget they carry.
                if (!m_DummyMirror && !m_IsMirroringChildren)
                {
                    m_IsMirroringChildren = true;
                    StartMirroringChildren();
                }
            }

            // This must run after targetEntry.Gadget has been replaced, because the property
            // copies are written to TargetEntry.Gadget.
            InitGadgetPropertyMirror(sourceEntry, sourceGadget);
        }

        /// <summary>
        /// Initializes mirroring of properties of a mirrored gadget instance.
        /// </summary>
        protected virtual void InitGadgetPropertyMirror(HmiTextMenuEntry sourceEntry, IHmiTextGadget sourceGadget)
        {
            // The existing subscriptions belong to the previous source gadget. They are released
            // before new ones are made, so the old gadget no longer writes into the mirror.
            foreach (var subscription in m_GadgetPropertyMirrors.Values)
            {
                subscription.Dispose();
            }
            m_GadgetPropertyMirrors.Clear();
            // The link list is rebuilt below. OnParentLinkChanged only updates properties that are
            // valid for the current gadget.
            m_MirroredLinkProperties.Clear();

            IHmiTextGadget targetGadget = TargetEntry.Gadget;
            if (sourceGadget == null || targetGadget == null)
            {
                //nothing to mirror
                return;
            }

            // Only writable, copyable properties defined for the source gadget's type are taken,
            // and those flagged DontExportProperty are skipped.
            List<PropertyDefinitionBase> copiableProps = DefinitionManager.Current.Properties
                .Where(x => x.IsCopyable && !x.IsReadonly && x.IsDefinedFor(sourceGadget) &&
                !MetadataBaseProperties.DontExportProperty.Get(x)).ToList();
            foreach (PropertyDefinitionBase prop in copiableProps)
            {
                //copy the value and create a dynamic connection
                if (prop.Equals(HmiTextGadgetProperties.PropertyInheritanceInfo))
                {
                    // The inheritance info is copied once with no change subscription. Later edits
                    // to it on the source are not followed until the gadget is replaced.
                    prop.Set(targetGadget, prop.Get(sourceGadget));
                }
                else if (typeof(HmiLinkBase).IsAssignableFrom(prop.PropertyValueType) 
                    //do not mirror TemplateLinks since we set these specifically.
                    && !typeof(TemplateLink).IsAssignableFrom(prop.PropertyValueType))
                {
                    // This list lets OnParentLinkChanged recompute every mirrored link when the
                    // parent link changes.
                    m_MirroredLinkProperties.Add(prop);
                    //links need to be modified so they point to the parent of the
                    //copy pointed by the parent link of this mirror
                    UpdateLinkPropertyMirror(sourceEntry, sourceGadget, prop);
                    // The handler ignores the gadget argument and re-reads SourceEntry.Gadget, so
                    // it always works on the current source gadget.
                    m_GadgetPropertyMirrors[prop] = sourceGadget.AddPropertyChangedHandler((gadget) =>
                        {
                            var se = SourceEntry;
                            var sg = se.Gadget;
                            UpdateLinkPropertyMirror(se, sg, prop);
                        }, prop.Name);
                }
                else
                {
                    prop.Set(targetGadget, prop.Get(sourceGadget));

                    m_GadgetPropertyMirrors[prop] = sourceGadget.AddPropertyChangedHandler((gadget) =>
                    {
                        // The target gadget is looked up when the change happens, not captured
                        // now, so the value lands on whatever gadget the mirror currently holds.
                        prop.Set(TargetEntry.Gadget, prop.Get(gadget));
                    }, prop.Name);
                }
            }

            // The set of link properties is fixed until the next gadget change, so spare capacity
            // is released.
            m_MirroredLinkProperties.TrimExcess();
        }

        /// <summary>
        /// Updates a link property of a mirror and changes the target of mirrored links accordingly
        /// to point to correct place in the mirror tree, if possible.
        /// </summary>
        protected virtual void UpdateLinkPropertyMirror(HmiTextMenuEntry sourceEntry, IHmiTextGadget sourceGadget,
            PropertyDefinitionBase prop)
        {
            // Both early returns leave the target property with its previous value rather than
            // clearing it.
            HmiTextTemplate targetParentTemplate = TargetParentEntry.ParentTemplate;
            if (targetParentTemplate == null)
            {
                //no parent template to link to? no link at all...
                return;
            }

            IHmiTextGadget parentMirroredGadget = MirrorRoot.Gadget;
            if (parentMirroredGadget == null)
            {
                //we don't have the right parent?
                return;
            }

            // The mirrored link is derived from the Link of the nearest mirror root, not from the
            // source entry's own parent.
            var mirroredParentLink = parentMirroredGadget.Get(HmiTextGadgetProperties.Link);
            var sourcePropertyValue = prop.Get(sourceGadget) as HmiLinkBase;
            IHmiTextGadget targetGadget = TargetEntry.Gadget;

            //since this is used also for mirroring property values of the parent's gadget,
            //we naturally do not want the links to update in any way
            using (new SupressHmiTextLinkedVariableUpdate(targetGadget))
            {
                // With no parent link, every mirrored link property is cleared, including
                // SystemDateTimeConnection.
                if (mirroredParentLink == null)
                {
                    //parent has no device link (yet)...so we do not either
                    prop.Set(targetGadget, null);
                }
                else if (prop == HmiTextGadgetProperties.SystemDateTimeConnection && mirroredParentLink is DeviceLink)
                {
                    //DateTimeConnection can only be connected to system variables. We don't want to connect it to the
                    //PV, so we will create an empty connection.
                    if (mirroredParentLink.GetType().Equals(typeof(DeviceLink)))
                    {
                        prop.Set(targetGadget, (mirroredParentLink.Clone() as HmiLinkBase));
                    }
                    else
                    {
                        prop.Set(targetGadget,
                                new DeviceLink((mirroredParentLink as DeviceLink).ItemReference));
                    }
                }
                else if (sourcePropertyValue == null)
                {
                    prop.Set(targetGadget, null);
                }
                else
                {
                    // This maps the source link into the structure the parent link points to,
                    // relative to the target parent template.
                    prop.Set(targetGadget, LinkHelpers.TryGetInheritedLink(mirroredParentLink, sourcePropertyValue, targetParentTemplate));
                }
            }
        }

        /// <summary>
        /// Invokes update of all mirrored links in one gadget instance when the link we're derived from changes.
        /// </summary>
        private void OnParentLinkChanged()
        {
            HmiTextMenuEntry sourceEntry = SourceEntry;
            // The gadget is read once and reused for every property in this pass.
            IHmiTextGadget sourceGadget = sourceEntry.Gadget;
            foreach (PropertyDefinitionBase prop in m_MirroredLinkProperties)
            {
                UpdateLinkPropertyMirror(sourceEntry, sourceGadget, prop);
            }
        }

        #region Auxiliary properties

        /// <summary>
        /// The entry that this instance mirrors.
        /// </summary>
        public HmiTextMenuEntry SourceEntry { get; private set; }

        /// <summary>
        /// The real mirrored parent entry (even for <see cref="m_MirrorOnlyChildren"/>) of the
        /// replicated <see cref="SourceEntry"/>.
        /// </summary>
        public HmiTextMenuEntry TargetParentEntry { get; private set; }

        /// <summary>
        /// The entry, whose properties (even for <see cref="m_MirrorOnlyChildren"/>) have been replicated.
        /// This is the <see cref="HmiMirroredTextMenuEntry"/> counterpart of <see cref="SourceEntry"/>.
        /// This may be null in case of <see cref="m_MirrorOnlyChildren" />.
        /// </summary>
        public HmiMirroredTextMenuEntry TargetEntry { get; private set; }

        /// <summary>
        /// Returns the parent of mirrored children.
        /// In case of <see cref="m_MirrorOnlyChildren"/>, this is just <see cref="TargetParentEntry"/>,
        /// which usually corresponds to the parent <see cref="HmiTextMenuEntry"/> object of <see cref="SourceEntry"/>.
        /// Alternatively this stands for <see cref="TargetEntry"/> - the remapped <see cref="SourceEntry"/>.
        /// </summary>
        private HmiTextMenuEntry ChildrenParentEntry
        {
            // When only children are mirrored there is no TargetEntry, so new children are placed
            // directly under TargetParentEntry.
            get { return (m_MirrorOnlyChildren) ? TargetParentEntry : TargetEntry; }
        }

        /// <summary>
        /// The root of the entries to be mirrored. This is normally the <see cref="HmiTextMenuEntry"/>
        /// for which this mirror was created.
        /// </summary>
        private HmiTextMenuEntry MirrorRoot
        {
            get
            {
                // A non-mirrored root, such as TargetParentEntry when only children are mirrored,
                // is returned unchanged.
                var root = ChildrenParentEntry;
                if (root is HmiMirroredTextMenuEntry)
                {
                    //gadgetless mirrors (normal folders) mirror the nearest template above them
                    root = ChildrenParentEntry;
                    // The walk skips this mirror's own entry and any mirrored entry without a
                    // template gadget. It stops at the first non-mirrored entry or the first
                    // mirrored template entry. For example, folder mirror → mirrored folder →
                    // mirrored template resolves to the mirrored template.
                    while (root == TargetEntry || root is HmiMirroredTextMenuEntry && !(root.Gadget is HmiTemplateGadget))
                    {
                        root = root.ParentEntry;
                    }
                }

                return root;
            }
        }

        /// <summary>
        /// List of created mirrors of children of <see cref="SourceEntry"/>.
        /// </summary>
        public IEnumerable<HmiTextEntryMirror> ChildrenMirrors
        {
            // A snapshot is returned, so callers can enumerate it while StopChildMirror or the
            // collection handler changes the list.
            get { return m_ChildrenMirrors.ToArray(); }
        }

        #endregion


        #region Misc mirroring helpers

        /// <summary>
        /// Clears the mirrored parent entry from eventual
        /// children that were not created by this instance.
        /// </summary>
        private void ClearTargetParentEntry()
        {
            // Entries are removed one at a time from the front, so each removal goes through the
            // collection's normal remove path and notifications.
            var children = TargetParentEntry.Children;
            while (children.Count > 0)
            {
                children.RemoveAt(0);
            }
        }

        /// <summary>
        /// Initiates mirroring of all <see cref="HmiTextMenuEntry"/> instances.
        /// </summary>
        private void StartMirroring(int insertionIndex)
        {
            if (m_MirrorOnlyChildren == false)
            {
                // The mirrored entry is placed at insertionIndex, which keeps mirrors in the same
                // order as the source children.
                TargetEntry = HmiMirroredTextMenuEntry.Create(TargetParentEntry, this, insertionIndex, false);
                // Deleting the source triggers StopMirroring. Only a mirror that owns a
                // TargetEntry subscribes to this.
                m_SourceEntryDeletedSubscription = SourceEntry.AddPropertyChangedHandler(OnSourceIsDeletedChanged, "IsDeleted");
            }
        }

        /// <summary>
        /// Invokes deinitiation of mirroring of all <see cref="HmiTextMenuEntry"/> instances.
        /// </summary>
        private void OnSourceIsDeletedChanged(HmiTextMenuEntry obj)
        {
            if (obj.IsDeleted)
            {
                StopMirroring();
            }
        }

        /// <summary>
        /// Starts synchronization of child entries in one mirror entry.
        /// </summary>
        private void StartMirroringChildren()
        {
            // A mirrored entry is never used as a source of children, so mirrors of mirrors do not
            // grow without end.
            if (SourceEntry is HmiMirroredTextMenuEntry)
            {
                //avoid endless recursion
                return;
            }

            int insertionIndex = 0;
            IEnumerable<HmiTextMenuEntry> children = SourceEntry.Children.OfType<HmiTextMenuEntry>();
            foreach (var primaryEntry in children)
            {
                // When the source already contains this mirror's own entry, the return skips the
                // remaining children and also skips the collection subscription below.
                if (primaryEntry == TargetEntry)
                {
                    //avoid endless recursion
                    return;
                }

                StartChildMirror(primaryEntry, insertionIndex);
                insertionIndex++;
            }

            // Any earlier subscription is dropped first, so a repeated start cannot leave two
            // handlers adding each child twice.
            if (m_CollectionChangedSubscription != null)
            {
                m_CollectionChangedSubscription.Dispose();
                m_CollectionChangedSubscription = null;
            }

            //subscribe to changes of children entries in SourceEntry
            m_CollectionChangedSubscription = SourceEntry.Children.AddCollectionChangedHandler(
                (cc, args) =>
                    {
                        int shift;
                        switch (args.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                shift = 0;
                                // If the source index is past the end of the target children,
                                // shift becomes negative so the items are appended instead. For
                                // example, with 3 target children and NewStartingIndex 5, shift is
                                // -2, so the items go to 3, then 4.
                                if (ChildrenParentEntry.Children.Count < args.NewStartingIndex)
                                {
                                    shift = ChildrenParentEntry.Children.Count - args.NewStartingIndex;
                                }

                                foreach (var newItem in args.NewItems)
                                {
                                    // The same index is used for m_ChildrenMirrors and for the
                                    // target children, so the two lists must stay in step.
                                    StartChildMirror(newItem as HmiTextMenuEntry, args.NewStartingIndex + shift);
                                    shift++;
                                }

                                break;
                            case NotifyCollectionChangedAction.Remove:
                                foreach (var oldItem in args.OldItems)
                                {
                                    StopChildMirror(oldItem as HmiTextMenuEntry);
                                }

                                break;
                            case NotifyCollectionChangedAction.Reset:
                                // After a reset all mirrors are rebuilt from scratch in source
                                // order, starting at index 0.
                                StopAllChildMirrors();
                                shift = 0;
                                foreach (var child in SourceEntry.Children.OfType<HmiTextMenuEntry>())
                                {
                                    StartChildMirror(child, shift);
                                    shift++;
                                }

                                break;
                            // Replace and Move leave the existing mirrors in their current
                            // positions.
                            default: //NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Move
                                break; //no big deal here
                        }
                    });
        }

        /// <summary>
        /// Stops mirroring of all <see cref="HmiTextMenuEntry"/> instances.
        /// </summary>
        private void StopMirroring()
        {
            // Children are stopped first, so their mirrored entries are removed before this
            // mirror's own entry is taken out of the target tree.
            StopAllChildMirrors();

            // In children-only mode the target parent is not owned by this mirror, so it is left
            // in place.
            if (m_MirrorOnlyChildren == false)
            {
                foreach (var subscription in m_GadgetPropertyMirrors.Values)
                {
                    subscription.Dispose();
                }
                m_GadgetPropertyMirrors.Clear();

                if (m_SourceGadgetChangedSubscription != null)
                {
                    m_SourceGadgetChangedSubscription.Dispose();
                    m_SourceGadgetChangedSubscription = null;
                }

                // ChildrenParentEntry is TargetEntry here, because m_MirrorOnlyChildren is false.
                TargetParentEntry.Children.Remove(ChildrenParentEntry);
            }
        }

        #region Mirrors of child entries

        /// <summary>
        /// Starts mirroring a new child entry.
        /// </summary>
        private void StartChildMirror(HmiTextMenuEntry newSourceChildrenEntry, int insertionIndex)
        {
            // A template gadget whose template already appears on the target parent or any of its
            // ancestors gets only a dummy mirror. This stops a template from being expanded inside
            // itself without end.
            if (newSourceChildrenEntry.Gadget is HmiTemplateGadget)
            {
                HmiTemplateGadget gadgetOfKindTemplate = newSourceChildrenEntry.Gadget as HmiTemplateGadget;
                TemplateLink mirroredTemplate = gadgetOfKindTemplate.TemplateLink;
                if (mirroredTemplate != null)
                {
                    bool found = false;
                    if (mirroredTemplate.Template == TargetParentEntry.ParentTemplate)
                    {
                        found = true;
                    }

                    if (!found) //not the case above
                    {
                        found = TargetParentEntry.ParentsAndSelf()
                            .OfType<HmiTextMenuEntry>()
                            .Select(entry => entry.Gadget)
                            .OfType<HmiTemplateGadget>()
                            .Select(gadget => gadget.TemplateLink)
                            .OfType<TemplateLink>()
                            .Any(templateLink => templateLink.Template == mirroredTemplate.Template);
                    }

                    if (found)
                    {
                        // The trailing true creates a dummy mirror, which copies only the entry
                        // and not its gadget or children.
                        m_ChildrenMirrors.Insert(insertionIndex, GetCreateMirror(newSourceChildrenEntry, false, ChildrenParentEntry, false, insertionIndex, true));
                        return;
                    }
                }
                // A template without a TemplateLink, or with a template not found on the ancestor
                // chain, is mirrored in full.
                m_ChildrenMirrors.Insert(insertionIndex, GetCreateMirror(newSourceChildrenEntry, false, ChildrenParentEntry, false, insertionIndex));
            }
            else
            {
                m_ChildrenMirrors.Insert(insertionIndex, GetCreateMirror(newSourceChildrenEntry, false, ChildrenParentEntry, false, insertionIndex));
            }
        }

        /// <summary>
        /// Returns a new instance of <see cref="HmiTextEntryMirror"/>.
        /// </summary>
        protected static HmiTextEntryMirror GetCreateMirror(HmiTextMenuEntry source, bool mirrorOnlyChildren,
            HmiTextMenuEntry targetParentEntry, bool clearTargetParentEntry, int insertionIndex, bool mirrorJustSelf = false)
        {
            return new HmiTextEntryMirror(source, mirrorOnlyChildren, targetParentEntry, clearTargetParentEntry, insertionIndex, mirrorJustSelf);
        }

        /// <summary>
        /// Saves the <paramref name="mirror"/> to its target entry by disposing the mirror.
        /// </summary>
        protected static void SaveMirrorOnTarget(HmiTextEntryMirror mirror)
        {
            if (mirror == null)
            {
                return;
            }

            mirror.Dispose();
        }

        /// <summary>
        /// Stops mirroring a child entry whose mirror is provided.
        /// </summary>
        private void StopChildMirror(HmiTextEntryMirror childMirror)
        {
            if (childMirror != null)
            {
                m_ChildrenMirrors.Remove(childMirror);
                // Disposing the child releases its subscriptions and removes its mirrored entry
                // from the target tree.
                SaveMirrorOnTarget(childMirror);
            }
        }

        /// <summary>
        /// Stops mirroring a child entry of a given primary entry.
        /// </summary>
        private void StopChildMirror(HmiTextMenuEntry oldSourceChildrenEntry)
        {
            // A null result, where no mirror exists for that entry, is ignored by the overload
            // below.
            var existingMirror = m_ChildrenMirrors.FirstOrDefault(mirror => mirror.SourceEntry == oldSourceChildrenEntry);
            StopChildMirror(existingMirror);
        }

        /// <summary>
        /// Stops mirroring of all child entries of <see cref="SourceEntry"/> and all its descendants.
        /// </summary>
        private void StopAllChildMirrors()
        {
            // Mirrors are removed from the end, so indices of the remaining items do not shift
            // during removal.
            while (m_ChildrenMirrors.Count > 0)
            {
                StopChildMirror(m_ChildrenMirrors[m_ChildrenMirrors.Count - 1]);
            }
        }
        #endregion

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Disposes this mirroring instance.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (m_Disposed == false)
            {
                StopMirroring();

                // StopMirroring releases these only when m_MirrorOnlyChildren is false, so
                // children-only mirrors release them here.
                foreach (IDisposable disposable in m_GadgetPropertyMirrors.Values)
                {
                    disposable.Dispose();
                }
                m_GadgetPropertyMirrors.Clear();

                if (m_ParentLinkSubscription != null)
                {
                    m_ParentLinkSubscription.Dispose();
                    m_ParentLinkSubscription = null;
                }

                if (m_SourceEntryDeletedSubscription != null)
                {
                    m_SourceEntryDeletedSubscription.Dispose();
                    m_SourceEntryDeletedSubscription = null;
                }

                if (m_CollectionChangedSubscription != null)
                {
                    m_CollectionChangedSubscription.Dispose();
                    m_CollectionChangedSubscription = null;
                }

                if (m_SourceGadgetPropertyChangedSubscription != null)
                {
                    m_SourceGadgetPropertyChangedSubscription.Dispose();
                    m_SourceGadgetPropertyChangedSubscription = null;
                }

                m_Disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Specifies whether only children of <see cref="SourceEntry"/> should be mirrored under <see cref="TargetEntry"/>
        /// or both the <see cref="SourceEntry"/> and its children.
        /// </summary>
        private bool m_MirrorOnlyChildren;

        /// <summary>
        /// Set from mirrorJustSelf. When true, the mirror copies its entry only and never mirrors
        /// children or gadget properties.
        /// </summary>
        private bool m_DummyMirror;

        /// <summary>
        /// Specifies whether the children of <see cref="SourceEntry"/> are currently being mirrored.
        /// </summary>
        private bool m_IsMirroringChildren;

        /// <summary>
        /// Determines whether this object has been disposed.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// External subscriptions to mirror desired <see cref="SourceEntry"/> properties.
        /// </summary>
        protected Dictionary<PropertyDefinitionBase, IDisposable> m_GadgetPropertyMirrors;

        /// <summary>
        /// Represents list of mirrors of children of a primary entry. Needed to track
        /// one-to-one correspondence of mirrors and primary entries.
        /// </summary>
        private List<HmiTextEntryMirror> m_ChildrenMirrors;

        /// <summary>
        /// External subscriptions to mirror changes to parent gadget <see cref="HmiTextGadgetProperties.Link"/>.
        /// </summary>
        protected IDisposable m_ParentLinkSubscription;

        /// <summary>
        /// Subscription to track changes of the children collection of <see cref="SourceEntry"/>.
        /// </summary>
        private IDisposable m_CollectionChangedSubscription;

        /// <summary>
        /// Subscription to track changes of source gadget property changes.
        /// </summary>
        private IDisposable m_SourceGadgetPropertyChangedSubscription;

        /// <summary>
        /// Subscription to track changes of the gadget of <see cref="SourceEntry"/>.
        /// </summary>
        private IDisposable m_SourceGadgetChangedSubscription;

        /// <summary>
        /// Subscription to track the IsDeleted property of <see cref="SourceEntry"/>.
        /// </summary>
        private IDisposable m_SourceEntryDeletedSubscription;

        /// <summary>
        /// List of links that we mirror.
        /// </summary>
        private List<PropertyDefinitionBase> m_MirroredLinkProperties = new List<PropertyDefinitionBase>();
    } // class HmiTextEntryMirror
} // namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
