/*
 * Holds the list of data point table items behind a template document and moves it to and from
 * XML. A template made for a solution item holds that item in a weak key and reads its type and
 * associated terminal from it; the type selects the file suffix. The items collection is built on
 * the UI context with a handler that sets each added item's ParentTemplate to this template and
 * clears it on removal. LoadFrom deserializes a separate template, copies its items in, then
 * enables undo through a new document context; ReadFrom and WriteTo put data points ahead of other
 * items via OrderIndex.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.ViewModel.Shell;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;
using RALROVO.Core.Collections.Generic;
using RALROVO.ApplicationModel.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    [SerializationGuid("{45C74221-BFE2-4CBA-9CB7-38066C954680}")]
    public class DpTableTemplate : PropertyChangedNotifierBase, IPersistentDocument, IDocument, IDocumentContextAware, IHmiTemplate, IDisposable, IRalrovoSerializable
    {
        public const string XML_ELEMENT_dpTableTemplate = "dpTableTemplate";
        public const string XML_ELEMENT_items = "items";
        public const string XML_ELEMENT_item = "item";

        /// <summary>
        /// Returns the file suffix for the template's type; any type not listed yields null.
        /// </summary>
        public string Postfix
        {
            get
            {
                switch (this.TemplateType)
                {
                    case HmiTemplateType.FbTemplate: return ".fb.dptable";
                    case HmiTemplateType.PlcTemplate: return ".plc.dptable";
                    case HmiTemplateType.ProgramTemplate: return ".program.dptable";
                    case HmiTemplateType.TerminalTemplate: return ".terminal.dptable";
                    default: return null;
                }
            }
        }
        /// <summary>
        /// The setter is private and only InitializeItemsCollection assigns it, so holders of the
        /// collection see every later Clear and AddRange.
        /// </summary>
        public UndoableCollection<DpTableItem> Items { get { return m_Items; } private set { m_Items = value; } }

        /// <summary>
        /// Clears the error and warning marks the last deploy validation left on the data points (a build's
        /// start calls it, BuildEventsHandlers.Scada).
        /// </summary>
        public void ClearErrorsAndWarnings()
        {
            foreach (var dataPoint in Items.GetDescendantDataPoints())
            {
                DpTableItemProperties.HasErrorProperty.Set(dataPoint, false);
                DpTableItemProperties.HasWarningProperty.Set(dataPoint, false);
            }
        }

        /// <summary>
        /// Token for the ParentTemplate handler on Items; Dispose releases it.
        /// </summary>
        private IDisposable m_Subscription;
        private UndoableCollection<DpTableItem> m_Items;

        public DpTableTemplate()
        {
            this.InitializeItemsCollection();
        }
        private void InitializeItemsCollection()
        {
            // Creation goes through the UI context, the same context LoadFrom uses when it
            // replaces the items.
            GlobalContext.UIContext.SendInContext(state =>
            {
                this.Items = new UndoableCollection<DpTableItem>();
                // Keeps each item's ParentTemplate in step with membership. Old items of a change
                // are set to null before new items receive this template, so an item that is both
                // removed and added in one change ends up pointing here.
                m_Subscription = this.Items.AddCollectionChangedHandler((source, args) =>
                {
                    if (args.OldItems != null)
                    {
                        foreach (var o in args.OldItems)
                        {
                            DpTableItemProperties.ParentTemplate.Set(o, (DpTableTemplate)null);
                        }
                    }
                    if (args.NewItems != null)
                    {
                        foreach (var i in args.NewItems)
                        {
                            DpTableItemProperties.ParentTemplate.Set(i, this);
                        }
                    }
                });
            }, null);
        }

        /// <summary>
        /// Compose new dptable for given item.
        /// </summary>
        /// <param name="parentItem"></param>
        public DpTableTemplate(Item parentItem)
            : this()
        {
            // m_ParentItem is assigned only here. A template built with the parameterless
            // constructor has no parent item set, yet ParentItem, TemplateType and
            // AssociatedTerminal all read through this key.
            m_ParentItem = WeakExtensions.AsWeakKey(parentItem);
        }


        /// <summary>
        /// Enable the undoable/redoable mode, useful when the document is user editable.
        /// </summary>
        public void EnableUndoRedo()
        {
            // Each call builds a new context, which adapts this template, its current items and
            // later additions. Undo is allowed only after that adaptation.
            this.m_Context = new DpTableTemplateDocumentContext();
            this.m_Context.AdaptDocumentPart(this);
            this.m_Context.AllowUndo = true;
        }


        private DpTableTemplateDocumentContext m_Context;
        public IDocumentContext Context { get { return m_Context; } }

        public void LoadFrom(Stream documentData)
        {
            var deserializer = new RalrovoXmlSerializer(documentData);
            // ReadRoot returns a new template whose ReadFrom has filled its own Items. On null
            // this template is left unchanged and undo is not enabled by this call.
            var dpTableTemplate = deserializer.ReadRoot<DpTableTemplate>("http://dev.vendor.example/shark-ide-2", XML_ELEMENT_dpTableTemplate);
            if (dpTableTemplate != null)
            {
                GlobalContext.UIContext.Send(state =>
                {
                    // Clearing and adding run the ParentTemplate handler, so each copied item ends
                    // up pointing at this template rather than the temporary one.
                    this.Items.Clear();
                    this.Items.AddRange(dpTableTemplate.Items);
                }, null);
                // Called after the copy, so the new context adapts the loaded items.
                this.EnableUndoRedo();
            }
        }

        public void StoreTo(Stream documentData)
        {
            var serializer = new RalrovoXmlSerializer(documentData);
            serializer.WriteRoot("http://dev.vendor.example/shark-ide-2", XML_ELEMENT_dpTableTemplate, this);
        }


        #region Fields
        private bool m_IsDeleted;
        private WeakReferenceKey<Item> m_ParentItem;

        #endregion


        #region Properties

        public bool IsDeleted
        {
            get { return this.m_IsDeleted; }
            set { this.DoPropertyChange(ref m_IsDeleted, "IsDeleted", value); }
        }

        /// <summary>
        /// Read from a property stored on the parent item, not kept on the template.
        /// </summary>
        public HmiTemplateType TemplateType { get { return SolutionModel.DpTableTemplateSolutionItemProperties.TypeProperty.Get(ParentItem); } }

        public Item ParentItem { get { return m_ParentItem.Target; } }
        public ItemReference AssociatedTerminal { get { return SolutionModel.DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty.Get(ParentItem); } }
        /// <summary>
        /// True only when an associated terminal reference exists and reports itself resolved; a
        /// missing reference gives false.
        /// </summary>
        internal bool HasResolvedAssociatedObject()
        {
            var item = this.AssociatedTerminal;
            return item != null && item.IsResolved;
        }
        #endregion
        internal void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// Releases only the Items subscription; the undo context is a separate object.
        /// </summary>
        public void Dispose()
        {
            if (m_Subscription != null)
                m_Subscription.Dispose();
        }

        public string DefaultName { get { return XML_ELEMENT_dpTableTemplate; } }

        /// <summary>
        /// Taken from the SerializationGuid attribute of this instance's runtime type.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public void ReadFrom(IReader reader)
        {
            var items = reader.ReadListOfObjects<DpTableItem>("http://dev.vendor.example/shark-ide-2", XML_ELEMENT_items, XML_ELEMENT_item, null);
            // OrderBy is stable, so data points keep their file order and come before all other
            // items. Example: file order A (other), B, C (data points) gives OrderIndex B=0, C=1,
            // A=2.
            var orderedItems = items.OrderBy(item => item.IsItem("dpt_data_point") ? 0 : 1).ToArray();
            int index = 0;
            foreach (var item in orderedItems)
            {
                DpTableItemProperties.OrderIndex.Set(item, index++);
            }
            // Items receives the file order (A, B, C in the example); the sort fixes only
            // OrderIndex.
            this.Items.AddRange(items);
        }

        public void WriteTo(IWriter writer)
        {
            // Writes in OrderIndex order, so after ReadFrom the file is saved with data points
            // first. OfType also drops null entries.
            var orderedItems = this.Items.OfType<DpTableItem>().OrderBy(item => DpTableItemProperties.OrderIndex.Get(item)).ToArray();
            writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", XML_ELEMENT_items, XML_ELEMENT_item, orderedItems);
        }
    }
}
