/*
 * Wraps a TemplateLink as a selectable, disposable view model that exposes deletion state, a
 * display name, the template type and the object the template is tied to. The constructor sets
 * IsDeleted from whether the link's template reference resolves, then computes FullName and
 * subscribes to changes. When the reference's IsResolved changes, the handler refreshes IsDeleted
 * and the name, then rebuilds the subscriptions. Name changes on the template item or its
 * hmi_project ancestor recompute FullName. Dispose releases both subscriptions, and equality and
 * hashing follow the wrapped link.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class TemplateLinkView : RALROVO.Core.Utility.PropertyChangedNotifierBase, RALROVO.ApplicationModel.ISelectable, IDisposable
    {
        /// <summary>
        /// Handle for the IsResolved handler on the template reference; it is replaced each time
        /// UpdateSubscriptions runs.
        /// </summary>
        private IDisposable m_DeletedSubscription;
        /// <summary>
        /// Handle for the Name handlers on the template item and, when one exists, its hmi_project
        /// ancestor; with both present they are combined into one disposable.
        /// </summary>
        private IDisposable m_NameSubscription;
        private bool m_IsDeleted;
        private bool m_IsSelected;
        private TemplateLink m_WrappedItem;
        /// <summary>
        /// Backing field for FullName, the notified display name; Name instead reads the template
        /// item on every access.
        /// </summary>
        private string m_Name;

        public TemplateLink WrappedItem => m_WrappedItem;
        
        public bool IsDeleted
        {
            get => m_IsDeleted;
            set => DoPropertyChange(ref m_IsDeleted, nameof(IsDeleted), value);
        }

        /// <summary>
        /// Computed on each read and raises no change notification of its own.
        /// </summary>
        public string Name => TemplateItem?.GetName() ?? string.Empty;

        /// <summary>
        /// Falls back to Undefined when the link, its reference or the resolved element is null.
        /// </summary>
        public HmiTemplateType TemplateType => TemplateItem?.Get(HmiTextTemplateItemProperties.TypeProperty) ?? HmiTemplateType.Undefined;

        /// <summary>
        /// When TemplateItem is null, TemplateType is Undefined, so the default branch returns null
        /// and item is never dereferenced; each other listed type reads its own associated-object
        /// property.
        /// </summary>
        public IDeferredReference AssociatedObject
        {
            get
            {
                Item item = TemplateItem;

                switch (TemplateType)
                {
                    case HmiTemplateType.Function:

                        return item.Get(HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty);

                    case HmiTemplateType.Program:

                        return item.Get(HmiTextTemplateItemProperties.AssociatedProgramProperty);

                    case HmiTemplateType.Plc:

                        return item.Get(HmiTextTemplateItemProperties.AssociatedPlcProperty);

                    case HmiTemplateType.Terminal:

                        return item.Get(HmiTextTemplateItemProperties.AssociatedTerminalProperty);

                    default:

                        return null;
                }
            }
        }

        public string FullName
        {
            get => m_Name;
            set => DoPropertyChange(ref m_Name, nameof(FullName), value);
        }

        public bool IsSelected
        {
            get => m_IsSelected;
            set => DoPropertyChange(ref m_IsSelected, nameof(IsSelected), value);
        }

        public Item TemplateItem
        {
            // The null-conditional chain yields null if the link, its reference or the resolved
            // element is missing.
            get => m_WrappedItem?.TemplateRef?.Element;
        }

        /// <summary>
        /// A null link counts as deleted; otherwise the view is deleted when the reference is
        /// missing or unresolved.
        /// </summary>
        public TemplateLinkView(TemplateLink link)
        {
            m_WrappedItem = link;

            if (link == null)
            {
                IsDeleted = true;
            }
            else
            {
                ItemReference refer = link.TemplateRef;

                IsDeleted = refer == null || !refer.IsResolved;
            }

            // The name is set before subscribing, so FullName has a value even when no handler can
            // be attached.
            UpdateName();
            UpdateSubscriptions();
        }

        /// <summary>
        /// A null template passes a null link, giving a deleted view with an empty FullName.
        /// </summary>
        public TemplateLinkView(HmiTextTemplate template)
            : this(template == null ? null : new TemplateLink(template))
        {

        }
        
        /// <summary>
        /// Existing handles are disposed first so repeated calls do not stack handlers. The
        /// IsResolved handler needs only a reference; name handlers also need a resolved element.
        /// </summary>
        private void UpdateSubscriptions()
        {
            if (m_DeletedSubscription != null)
            {
                m_DeletedSubscription.Dispose();
                m_DeletedSubscription = null;
            }

            if (m_NameSubscription != null)
            {
                m_NameSubscription.Dispose();
                m_NameSubscription = null;
            }

            if (m_WrappedItem != null)
            {
                ItemReference refer = m_WrappedItem.TemplateRef;

                if (refer != null)
                {
                    m_DeletedSubscription = refer.AddPropertyChangedHandler
                    (
                        (ItemReference changedRefer) =>
                        {
                            IsDeleted = !changedRefer.IsResolved;
                            // The reference can be re-resolved to a different element, so the name
                            // handlers are rebuilt against the current element and its panel
                            // project, and the name is recomputed for the current element.
                            UpdateName();
                            UpdateSubscriptions();
                        }, 
                        nameof(ItemReference.IsResolved)
                    );

                    Item templateItem = refer.Element;

                    if (templateItem != null)
                    {
                        // The first ancestor matched by "hmi_project" supplies the project prefix
                        // of FullName, so its renames must also trigger UpdateName.
                        Item projectItem = templateItem.ParentsFirstOrDefault("hmi_project");

                        if (projectItem != null)
                        {
                            m_NameSubscription = new IDisposable[]
                            {
                                projectItem.AddPropertyChangedHandler((Item _) => { UpdateName(); }, ItemProperties.NameProperty.Name),
                                templateItem.AddPropertyChangedHandler((Item _) => { UpdateName(); }, ItemProperties.NameProperty.Name)
                            }.ToDisposable();
                        }
                        else
                        {
                            m_NameSubscription = templateItem.AddPropertyChangedHandler((Item _) => { UpdateName(); }, ItemProperties.NameProperty.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, template "Alarm" under project "Panel1" gives "Panel1.Alarm", no project
        /// ancestor gives "Alarm", an unresolved reference gives the translated "Unresolved ({0})"
        /// filled with its ItemId, and a null link or reference gives an empty string.
        /// </summary>
        private void UpdateName()
        {
            if (m_WrappedItem == null)
            {
                FullName = string.Empty;
            }
            else
            {
                ItemReference refer = m_WrappedItem.TemplateRef;

                if (refer == null)
                {
                    FullName = string.Empty;
                }
                else
                {
                    Item templateItem = refer.Element;

                    if (templateItem != null)
                    {
                        Item projectItem = templateItem.ParentsFirstOrDefault("hmi_project");

                        if (projectItem != null)
                        {
                            FullName = RALROVO.Core.Gettext.SH.Format("{0}.{1}", projectItem.GetName(), templateItem.GetName());
                        }
                        else
                        {
                            FullName = templateItem.GetName();
                        }
                    }
                    else
                    {
                        FullName = RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Unresolved ({0})"), refer.ItemId);
                    }
                }
            }
        }

        /// <summary>
        /// Each field is nulled after disposal, so a second call finds both null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_DeletedSubscription != null)
            {
                m_DeletedSubscription.Dispose();
                m_DeletedSubscription = null;
            }

            if (m_NameSubscription != null)
            {
                m_NameSubscription.Dispose();
                m_NameSubscription = null;
            }
        }

        /// <summary>
        /// Consistent with Equals: views of equal links share the link's hash, and a null link
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (m_WrappedItem == null)
            {
                return 0;
            }
            else
            {
                return m_WrappedItem.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            // Equality depends only on the wrapped link, so two views of equal links compare equal
            // even though each holds its own subscriptions; two views with null links are also
            // equal.
            return obj is TemplateLinkView && object.Equals(((TemplateLinkView)obj).m_WrappedItem, m_WrappedItem);
        }

        /// <summary>
        /// Unlike the constructor, which builds a deleted view for a null link, this returns null.
        /// </summary>
        public static TemplateLinkView Create(TemplateLink link)
        {
            if (link != null)
            {
                return new TemplateLinkView(link);
            }
            else
            {
                return null;
            }
        }
    }
}
