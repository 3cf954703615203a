/*
 * Mirrors the child entries of a linked template's root menu entry into the menu entry that owns
 * this gadget, and exposes an observable Children list that is emptied whenever mirroring stops.
 * TakeOwnership stores a weak reference to the owner and runs OnTemplateChanged. That method
 * resubscribes to the template reference's IsResolved and the template's RootMenuEntry changes,
 * then disposes the HmiTextEntryMirror and creates a new one when the root differs.
 * OnParentDeleted and OnParentUndeleted drive SupressMirroring, which tears the mirror down and,
 * when lifted, rebuilds it through OnTemplateChanged. Nothing is mirrored until an owner has been
 * taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Template gadget that simply mirrors all entries from the root entry of a
    /// <see cref="HmiTextTemplate" /> into its owning <see cref="HmiTextMenuEntry" />.
    /// </summary>
    [SerializationGuid("59AC0072-A6E1-410A-AEDF-DCA0A37C0658")]
    public class HmiTemplateGadget : LinkedGadgetBase, ICustomChildrenTextGadget
    {
        #region Members: Fields

        /// <summary>
        /// Active mirror from the template root into the owner; null while no usable template is
        /// linked or mirroring is suppressed.
        /// </summary>
        private HmiTextEntryMirror m_Mirror;
        /// <summary>
        /// Set while the parent row is deleted; TakeOwnership re-runs template handling while it is
        /// set, and OnTemplateChanged clears it once a live template is found.
        /// </summary>
        private bool m_SupressMirroring;
        /// <summary>
        /// Weak, so the gadget does not keep its owning entry alive; Owner yields null when this
        /// was never set or the target was collected.
        /// </summary>
        private WeakReference<HmiTextMenuEntry> m_Owner;
        private IDisposable m_TemplateSubscription;
        private MirrorCollection m_MirroredEntries;
        private IDisposable m_RootEntryChangedSubscription;

        #endregion

        #region Members: Construction/Destruction

        public HmiTemplateGadget() { }

        #endregion

        #region Members: Custom PropertyChangedHandlers

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == HmiTextGadgetProperties.Template.Name)
            {
                OnTemplateChanged();
            }

            // Keeps the cached LCD format in step with DisplayNameLcd, the only property in
            // FormatForProperties.
            if (FormatForProperties.Contains(propertyName))
            {
                FormatForLcd = CreateFormatForLcd();
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region Members: Methods

        private HmiTextMenuEntry Owner
        {
            get
            {
                HmiTextMenuEntry owner;

                return m_Owner != null && m_Owner.TryGetTarget(out owner) ? owner : null;
            }
        }

        public TemplateLink TemplateLink => HmiTextGadgetProperties.Template.Get(this);

        public void SupressMirroring(bool value)
        {
            // Repeated calls with the same value are no-ops, so deleting or undeleting twice does
            // not rebuild the mirror.
            if (m_SupressMirroring == value)
            {
                return;
            }

            if (m_RootEntryChangedSubscription != null)
            {
                m_RootEntryChangedSubscription.Dispose();
                m_RootEntryChangedSubscription = null;
            }

            if (m_Mirror != null)
            {
                m_Mirror.Dispose();
                m_Mirror = null;
            }

            if (value)
            {
                m_SupressMirroring = true;
            }

            // Children are emptied in both directions; when suppression is lifted,
            // OnTemplateChanged below fills them again. The flag is not cleared here for false;
            // OnTemplateChanged clears it only if the template is still live.
            ResetChildren();

            if (!value)
            {
                OnTemplateChanged();
            }
        }

        public bool GetIsParentRowDeleted()
        {
            var owner = Owner;

            return owner == null || owner.IsDeleted;
        }

        public HmiTextTemplate GetParentTemplate()
        {
            return Owner?.ParentTemplate;
        }

        protected virtual void OnTemplateChanged()
        {
            var parentMenuEntry = Owner;
            if (parentMenuEntry == null)
            {
                return;
            }

            var templateLink = TemplateLink;

            // The old subscription is disposed before a new one is added, so each call leaves one
            // IsResolved handler, and that handler re-enters this method.
            m_TemplateSubscription?.Dispose();
            var templateReference = templateLink?.TemplateReference;
            m_TemplateSubscription = templateReference?.AddPropertyChangedHandler(_ => OnTemplateChanged(), nameof(ItemReference.IsResolved));

            // Disposed here and replaced below only when the template has a root entry.
            m_RootEntryChangedSubscription?.Dispose();

            // Empty template link
            if (templateLink == null)
            {
                if (m_Mirror != null)
                {
                    m_Mirror.Dispose();
                    m_Mirror = null;
                }

                ResetChildren();

                return;
            }

            // If the template became <Empty> or not accessible, reset copied entries
            if (!(templateLink.Template is HmiTextTemplate template) || template.IsDeleted)
            {
                if (m_Mirror != null)
                {
                    m_Mirror.Dispose();
                    m_Mirror = null;
                }
                ResetChildren();
                return;
            }
            else
            {
                // After unlinking back to a link, we have to clear the flag
                if (m_SupressMirroring)
                {
                    m_SupressMirroring = false;
                }
            }
            
            var root = template.RootMenuEntry;
            if (root != null)
            {
                // A replaced RootMenuEntry re-runs this method, which then reaches the root
                // comparison below and rebuilds the mirror.
                m_RootEntryChangedSubscription = template.AddPropertyChangedHandler(_ => OnTemplateChanged(), nameof(HmiTextTemplate.RootMenuEntry));
            }

            if (root == null)
            {
                return;
            }

            // If the same root is already mirrored, the existing mirror and children are kept
            // instead of being cleared and recreated.
            if ((m_Mirror != null) && m_Mirror.SourceEntry == root)
            {
                return;
            }

            m_Mirror?.Dispose();
            ResetChildren();

            m_Mirror = HmiTextEntryMirror.MirrorEntryChildren(root, parentMenuEntry, false);
        }

        private void ResetChildren()
        {
            // The first call creates the collection through DoPropertyChange so a Children change
            // is raised. Later calls iterate a ToList snapshot, because removing from the live
            // collection while enumerating it would throw, and they remove items one at a time.
            if (m_MirroredEntries == null)
            {
                DoPropertyChange(ref m_MirroredEntries, nameof(Children), new MirrorCollection());
            }
            else
            {
                foreach (var t in m_MirroredEntries.ToList())
                {
                    m_MirroredEntries.Remove(t);
                }
            }
        }

        public void TakeOwnership(HmiTextMenuEntry parent)
        {
            var updateRequired = false;
            // A refresh runs only on first ownership or while suppressed; re-parenting a normally
            // mirrored gadget only swaps the weak reference.
            if ((m_Owner == null) || m_SupressMirroring)
            {
                updateRequired = true;
            }
            m_Owner = new WeakReference<HmiTextMenuEntry>(parent);
            if (updateRequired)
            {
                OnTemplateChanged();
            }
        }

        public void ForceUpdateLinks()
        {
            m_Mirror?.ForceUpdateLinks();
        }

        #endregion
        
        private static readonly IEnumerable<string> FormatForProperties = new[]
        {
            HmiTextGadgetProperties.DisplayNameLcd.Name
        };

        protected override string CreateFormatForLcd()
        {
            return GenerateFormatFor(HmiTextGadgetProperties.DisplayNameLcd.Get(this));
        }

        private static string GenerateFormatFor(string displayName)
        {
            return displayName ?? string.Empty;
        }

        public override string GetUpdatedLcdFormatString(PropertyDefinitionBase prop, object newValue)
        {
            // Previews the format for a pending DisplayNameLcd value without changing state; any
            // other property returns the current cached format.
            if (prop.Equals(HmiTextGadgetProperties.DisplayNameLcd))
            {
                return newValue as string ?? string.Empty;
            }

            return m_FormatForLcd;
        }
        
        public void OnParentDeleted()
        {
            SupressMirroring(true);
        }

        public void OnParentUndeleted()
        {
            SupressMirroring(false);
        }

        /// <summary>
        /// Same instance as MirroredChildren, which is created lazily on first access if
        /// ResetChildren has not run yet.
        /// </summary>
        public IObservableList<object> Children => MirroredChildren;

        public class MirrorCollection : ObservableCollectionImpl<object>, IImmutable
        {
            public MirrorCollection() { }
        }

        public IObservableList<object> MirroredChildren
        {
            get
            {
                if (m_MirroredEntries == null)
                {
                    m_MirroredEntries = new MirrorCollection();
                }
                return m_MirroredEntries;
            }
        }

        public override IHmiTextGadgetDefinition GadgetDefinition => HmiTextGadgetDefinitions.HmiTemplateGadget;
    }
}
