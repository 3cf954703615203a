/*
 * Presents one GraphicTemplateLink for display and selection. It resolves the link's template
 * reference to an item, reports an absent or unresolved reference through IsDeleted, and keeps
 * FullName built from the enclosing hmi_project name and the item name. Handlers on the
 * reference's IsResolved and on the relevant Name properties keep FullName and IsDeleted current,
 * and a change in resolution rebuilds those handlers. Dispose releases them. Equality and hashing
 * go only through the wrapped link, so two views of the same link compare equal.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using System.Windows.Markup;
using RALROVO.Controls;
using RALROVO.Core;
using Bindable.Linq;
using System.IO.Compression;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class GraphicTemplateLinkView : PropertyChangedNotifierBase, ISelectable, IDisposable
    {
        /// <summary>
        /// Handler on the reference's IsResolved. It is replaced each time UpdateSubscriptions
        /// runs.
        /// </summary>
        private System.IDisposable m_DeletedSubscription = null;
        /// <summary>
        /// When the item sits under an hmi_project, this is one disposable covering both the
        /// project and item name handlers; otherwise it is the item handler alone.
        /// </summary>
        private System.IDisposable m_NameSubscription = null;
        
        private bool m_IsDeleted = false;
        private bool m_IsSelected = false;
        
        private readonly GraphicTemplateLink m_WrappedItem;
        
        /// <summary>
        /// Backing field of FullName, not of Name.
        /// </summary>
        private string m_Name = string.Empty;

        public GraphicTemplateLink WrappedItem { get { return m_WrappedItem; } }

        public bool IsDeleted
        {
            get { return m_IsDeleted; }
            set { this.DoPropertyChange(ref m_IsDeleted, "IsDeleted", value); }
        }

        /// <summary>
        /// Read from the resolved item on every get and never raised as a change; FullName is the
        /// notified, project-qualified form.
        /// </summary>
        public string Name
        {
            get
            {
                var item=this.TemplateItem;
                if (item == null)
                    return string.Empty;

                return item.GetName();
            }
        }

        public HmiTemplateType TemplateType
        {
            get
            {
                var item = this.TemplateItem;
                if (item == null)
                    return HmiTemplateType.Unset;

                return HmiGraphicTemplateItemProperties.TypeProperty.Get(item);
            }
        }

        /// <summary>
        /// Chooses which template-item property holds the linked object from TemplateType, e.g.
        /// LogicFunctionBlock reads the associated function block. A null TemplateItem makes
        /// TemplateType Unset, so null is returned before any getter sees a null item.
        /// </summary>
        public IDeferredReference AssociatedObject
        {
            get
            {
                var templateItem = this.TemplateItem;
                switch (this.TemplateType)
                {
                    case HmiTemplateType.LogicFunctionBlock:
                        return HmiGraphicTemplateItemProperties.AssociatedFunctionBlockProperty.Get(templateItem);

                    case HmiTemplateType.PrgConfigObjectTemplateProgram:
                        return HmiGraphicTemplateItemProperties.AssociatedProgramProperty.Get(templateItem);

                    case HmiTemplateType.HW_Plc_Configuration:
                        return HmiGraphicTemplateItemProperties.AssociatedPlcProperty.Get(templateItem);

                    case HmiTemplateType.HW_Terminal_Configuration:
                        return HmiGraphicTemplateItemProperties.AssociatedTerminalProperty.Get(templateItem);

                    default:
                    case HmiTemplateType.Unset:
                        return null;
                }
            }
        }

        public string FullName
        {
            get { return m_Name; }
            set { this.DoPropertyChange(ref m_Name, "FullName", value); }
        }
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { this.DoPropertyChange(ref m_IsSelected, "IsSelected", value); }
        }

        /// <summary>
        /// Null when the link, its reference or the reference's Element is null.
        /// </summary>
        public Item TemplateItem
        {
            get
            {
                if(m_WrappedItem!=null)
                {
                    var refer=m_WrappedItem.TemplateReference;
                    if(refer!=null)
                        return refer.Element;
                }

                return null;
            }
        }

        public GraphicTemplateLinkView(GraphicTemplateLink link)
        {
            m_WrappedItem = link;

            // A null link, a missing reference or an unresolved one all start the view as deleted.
            if (link == null)
                IsDeleted = true;
            else
            {
                var refer=link.TemplateReference;
                this.IsDeleted = (refer == null || !refer.IsResolved);
            }

            // The name is computed once here, so FullName has a value even if no handler ever
            // fires.
            this.UpdateName();
            
            this.UpdateSubscriptions();
        }
        /// <summary>
        /// Links to the template's parent item; a null template gives a deleted view with an empty
        /// FullName.
        /// </summary>
        public GraphicTemplateLinkView(HmiGraphicTemplate template)
            : this(template != null ? new GraphicTemplateLink(template.ParentItem.GetRef()) : null)
        {
        }

        /// <summary>
        /// Earlier handlers are disposed first, so repeated calls never stack duplicate handlers.
        /// </summary>
        private void UpdateSubscriptions()
        {
            if(m_DeletedSubscription!=null)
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
                var refer = m_WrappedItem.TemplateReference;

                if (refer != null)
                {
                    // A change in resolution can change Element, so the name is recomputed and all
                    // handlers rebuilt to watch the new element; without the rebuild, name
                    // handlers would stay on the old element or be missing.
                    m_DeletedSubscription = refer.AddPropertyChangedHandler(

                        (refr) =>
                        {
                            this.IsDeleted = !refr.IsResolved;
                            this.UpdateName();
                            this.UpdateSubscriptions();

                        }, "IsResolved");

                    var item = refer.Element;

                    if(item!=null)
                    {
                        // Same project lookup as UpdateName, so the handlers watch exactly the
                        // names FullName is built from.
                        var hmiProject = item.ParentsFirstOrDefault("hmi_project");

                        if(hmiProject !=null)
                        {
                            // Joined into one disposable so both name handlers are released
                            // together.
                            m_NameSubscription = RALROVO.Core.Extensions.Collections.ToDisposable<System.IDisposable>(
                                new System.IDisposable[]
                                {
                                    hmiProject.AddPropertyChangedHandler(
                                    (_item) => { this.UpdateName(); }, ItemProperties.NameProperty.Name),

                                    item.AddPropertyChangedHandler(
                                    (_item) => { this.UpdateName(); }, ItemProperties.NameProperty.Name)
                                });
                        }
                        else
                            m_NameSubscription = item.AddPropertyChangedHandler(
                                (_item) => { this.UpdateName(); }, ItemProperties.NameProperty.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Example: item "Valve" under project "Main" gives "Main.Valve", without a project just
        /// "Valve", and an unresolved element gives the translated "Unresolved (id)" text with the
        /// reference's ItemId.
        /// </summary>
        private void UpdateName()
        {
            if(m_WrappedItem==null)
            {
                this.FullName = string.Empty;
                return;
            }

            var refer = m_WrappedItem.TemplateReference;

            if (refer == null)
                this.FullName = string.Empty;
            else
            {
                var item = refer.Element;

                if (item != null)
                {
                    var hmiProject = item.ParentsFirstOrDefault("hmi_project");

                    if (hmiProject != null)
                        this.FullName = SH.Format("{0}.{1}", hmiProject.GetName(), item.GetName());
                    else
                        this.FullName = item.GetName();
                }
                else
                    this.FullName = SH.Format(GT._("Unresolved ({0})"), refer.ItemId);
            }
        }

        /// <summary>
        /// Fields are nulled after disposal, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_DeletedSubscription != null)
            {
                m_DeletedSubscription.Dispose();
                m_DeletedSubscription = null;
            }

            if(m_NameSubscription!=null)
            {
                m_NameSubscription.Dispose();
                m_NameSubscription = null;
            }
        }

        /// <summary>
        /// A null link hashes to 0, matching Equals, where object.Equals treats two null links as
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (m_WrappedItem == null)
                return 0;
            else
                return m_WrappedItem.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return 
                obj is GraphicTemplateLinkView &&
                object.Equals(((GraphicTemplateLinkView)obj).m_WrappedItem, m_WrappedItem);
        }

        /// <summary>
        /// Unlike the constructor, returns null for a null link instead of a deleted view.
        /// </summary>
        public static GraphicTemplateLinkView Create(GraphicTemplateLink link)
        {
            if (link == null)
                return null;
            else
                return new GraphicTemplateLinkView(link);
        }
    }
}
