using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// The document of a graphic HMI template item ("hmi_graphic_template", stream "&lt;id&gt;.ghmi"):
    /// its pages (<see cref="EditorPages"/>, each holding its gadgets), saved and loaded through
    /// <see cref="HmiGraphicTemplateSerializer"/> (root "hmiGraphicTemplate"), as the text
    /// template <c>HmiTextTemplate</c> is for text menus. Written from its callers (the class
    /// never came): the serializer, <see cref="HmiGraphicTemplateManager"/>, the page's
    /// <c>ParentTemplate</c>/<c>ClaimPage</c>, the document context's adaptation of the pages and
    /// the exporters' paths.
    /// </summary>
    public class HmiGraphicTemplate : PropertyChangedNotifierBase, IPersistentDocument, IDocumentContextAware, IHmiTemplate, IExposedChangedNotificationMethod
    {
        private const string ProjectNamespace = "http://dev.example/shark-ide-2";

        /// <summary>A weak reference, so the template does not keep its item alive.</summary>
        private readonly System.WeakReference<Item> m_ParentItem;
        private readonly IDocumentContext m_Context;
        private readonly ObservableCollectionImpl<GraphicEditorPageBase> m_EditorPages = new ObservableCollectionImpl<GraphicEditorPageBase>();
        private bool m_IsDeleted;

        public HmiGraphicTemplate(Item parentItem)
        {
            m_ParentItem = new System.WeakReference<Item>(parentItem);
            m_Context = new HmiGraphicTemplateDocumentContext();
            // Every page added to the template (loaded, pasted, restored) is claimed by it, so the
            // page finds its template and item.
            m_EditorPages.CollectionChanged += EditorPages_CollectionChanged;
        }

        public bool IsDeleted
        {
            get => m_IsDeleted;
            set => DoPropertyChange(ref m_IsDeleted, nameof(IsDeleted), value);
        }

        public Item ParentItem => m_ParentItem.TryGetTarget(out var item) ? item : null;

        public HmiTemplateType TemplateType => ParentItem.Get(HmiGraphicTemplateItemProperties.TypeProperty);

        public string TemplateName => ParentItem.Get(ItemProperties.NameProperty);

        /// <summary>
        /// The solution tree's name postfix, the kind of element the template is made for followed by the
        /// graphic template's document extension (as the text template's ".fb.text"…); none for another kind.
        /// </summary>
        public string Postfix
        {
            get
            {
                switch (TemplateType)
                {
                    case HmiTemplateType.FunctionBlock: return ".fb.ghmi";
                    case HmiTemplateType.Plc: return ".plc.ghmi";
                    case HmiTemplateType.Program: return ".program.ghmi";
                    case HmiTemplateType.Terminal: return ".terminal.ghmi";
                    default: return null;
                }
            }
        }

        /// <summary>
        /// The page size of a terminal template's display, from the terminal's hardware capabilities
        /// (capabilities.hmi.graphicaldisplay.width/height); else, and for other templates, the default resolution's.
        /// </summary>
        public int HwCapsPageWidth => GetHwCapsPageSize("width", GraphicEditorPageResolutionDefinition.Default.Width);

        public int HwCapsPageHeight => GetHwCapsPageSize("height", GraphicEditorPageResolutionDefinition.Default.Height);

        private int GetHwCapsPageSize(string side, int fallback)
        {
            var terminal = TemplateType == HmiTemplateType.Terminal ? (AssociatedReference as ItemReference)?.Element : null;
            var capabilities = terminal != null ? TerminalProperties.HwCapabilities.Get(terminal) : null;
            return capabilities?.TryGetValue("capabilities.hmi.graphicaldisplay." + side, fallback) ?? fallback;
        }

        /// <summary>
        /// The element the template is made for, by its type (as the text template's): the function
        /// block, controller, program or terminal; none for another type.
        /// </summary>
        public IDeferredReference AssociatedReference
        {
            get
            {
                switch (TemplateType)
                {
                    case HmiTemplateType.FunctionBlock: return ParentItem.Get(HmiGraphicTemplateItemProperties.AssociatedFunctionBlockProperty);
                    case HmiTemplateType.Plc: return ParentItem.Get(HmiGraphicTemplateItemProperties.AssociatedPlcProperty);
                    case HmiTemplateType.Program: return ParentItem.Get(HmiGraphicTemplateItemProperties.AssociatedProgramProperty);
                    case HmiTemplateType.Terminal: return ParentItem.Get(HmiGraphicTemplateItemProperties.AssociatedTerminalProperty);
                    default: return null;
                }
            }
        }

        /// <summary>The template's pages in their order.</summary>
        public IObservableList<GraphicEditorPageBase> EditorPages => m_EditorPages;

        public IDocumentContext Context => m_Context;

        /// <summary>A page of the template item's page size added after the last one (the editor's and the solution's add page).</summary>
        public GraphicEditorPage AddPage()
        {
            var item = ParentItem;
            var page = new GraphicEditorPage(HmiGraphicTemplateItemProperties.PageWidth.Get(item), HmiGraphicTemplateItemProperties.PageHeight.Get(item));
            m_EditorPages.Add(page);
            return page;
        }

        private void EditorPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null || ParentItem == null)
                return;
            foreach (var page in e.NewItems.OfType<GraphicEditorPage>())
                page.ClaimPage(this);
        }

        /// <summary>"&lt;target id&gt;_&lt;name&gt;.bin", the file the display's export writes for the target.</summary>
        public string CreateRelativeExportPath(Item target)
        {
            return CreateRelativeWorkingDirectoryPath(target) + ".bin";
        }

        /// <summary>"&lt;target id&gt;_&lt;name&gt;", the folder the export works in for the target.</summary>
        public string CreateRelativeWorkingDirectoryPath(Item target)
        {
            return string.Format("{0}_{1}", target.Get(ItemProperties.IdProperty).ToString(), TemplateName);
        }

        /// <summary>
        /// The lowest gadget edge (top + height) over the template's pages: a page height below it
        /// would move or resize gadgets (the page-height validation warns).
        /// </summary>
        public double GetMinimalHeightBeforeMove()
        {
            var bottoms = m_EditorPages.OfType<GraphicEditorPageImpl>()
                .SelectMany(page => page.Gadgets)
                .Select(gadget => GadgetProperties.TopProperty.Get(gadget) + GadgetProperties.HeightProperty.Get(gadget));
            return bottoms.DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The rightmost gadget edge (left + width) over the template's pages: a page width below it would move or
        /// resize gadgets (the page-width validation warns).
        /// </summary>
        public int GetMinimalWidthBeforeMove()
        {
            return m_EditorPages.OfType<GraphicEditorPageImpl>()
                .SelectMany(page => page.Gadgets)
                .Select(gadget => GadgetProperties.LeftProperty.Get(gadget) + GadgetProperties.WidthProperty.Get(gadget))
                .DefaultIfEmpty(0).Max();
        }

        private static readonly SimplePropertyDefinition<HmiLinkBase>[] m_AdaptableLinkProperties =
        {
            GadgetProperties.VariableProperty,
            GadgetProperties.AlarmStatusVariableProperty,
            GadgetProperties.AlarmPointStateVariableProperty,
            GadgetProperties.ResetVariableProperty,
            GadgetProperties.AcknowledgeVariableProperty,
        };

        /// <summary>
        /// (written from the page view's paste, as the text template's AdaptPastedEntry): the links of a pasted
        /// gadget are rewritten for this template's type (a terminal template keeps device links and adapts a link from
        /// the source's device); a link that can't be adapted is cleared, so no link foreign to this template stays.
        /// </summary>
        public void AdaptPastedGadget(GadgetBase gadget, IDeferredReference originalAssociatedSourceReference)
        {
            if (gadget == null)
                return;

            foreach (var property in m_AdaptableLinkProperties)
            {
                if (!property.IsDefinedFor(gadget) || !(property.Get(gadget) is HmiLinkBase link))
                    continue;

                HmiLinkBase adapted = null;
                bool valueChanged = false, kept;
                switch (TemplateType)
                {
                    case HmiTemplateType.FunctionBlock:
                        kept = LinkHelpers.TryAdaptForFunctionBlockTemplate(link, out adapted, out valueChanged);
                        break;
                    case HmiTemplateType.Program:
                        kept = LinkHelpers.TryAdaptForProgramTemplate(link, ParentItem.Get(HmiGraphicTemplateItemProperties.AssociatedProgramProperty), out adapted, out valueChanged);
                        break;
                    case HmiTemplateType.Plc:
                        kept = LinkHelpers.TryAdaptForPlcTemplate(link, out adapted, out valueChanged);
                        break;
                    case HmiTemplateType.Terminal:
                        kept = link is DeviceLink || (valueChanged = LinkHelpers.TryAdaptForTerminalTemplate(link, originalAssociatedSourceReference as ItemReference, out adapted));
                        break;
                    default:
                        kept = false;
                        break;
                }

                if (!kept)
                    property.Set(gadget, null);
                else if (valueChanged)
                    property.Set(gadget, adapted);
            }
        }

        public void ClearErrorsAndWarnings()
        {
            foreach (var page in m_EditorPages)
                page.ClearErrorsAndWarning();
        }

        /// <summary>
        /// Recreates, in this template's HMI project, the image resources the read template lists
        /// (a template copied from another project names resources this one lacks), and points the
        /// gadgets' and pages' image properties at the items made anew for them.
        /// </summary>
        public void ResolveImages(IEnumerable<HmiResourceInfo> resources)
        {
            var resourcesFolder = ParentItem?.ParentsFirstOrDefault("hmi_project")?.Children.OfType<Item>()
                .FirstOrDefault(child => child.IsItem("hmi_resources_root_directory"));
            if (resourcesFolder == null)
                return;

            var recreated = HmiResourceInfo.RecreateResources(resources, resourcesFolder);
            if (recreated == null)
                return;

            var pages = m_EditorPages.OfType<GraphicEditorPageImpl>().ToList();
            HmiResourcesManager.Current.UpdateGadgetImages(recreated, pages.SelectMany(page => page.Gadgets));
            foreach (var page in pages)
            {
                var background = GraphicEditorPageProperties.BackgroundImageSourceProperty.Get(page);
                if (background != null && recreated.TryGetValue(background.ItemId, out var reference))
                    GraphicEditorPageProperties.BackgroundImageSourceProperty.Set(page, reference);
            }
        }

        #region IPersistentDocument

        public void LoadFrom(Stream documentData)
        {
            DisableUndo();
            var serializer = new RalrovoXmlSerializer(documentData);
            // The serializer adds the pages it reads to EditorPages and reads the template's own
            // properties.
            serializer.ReadRoot<HmiGraphicTemplateSerializer>(ProjectNamespace, "hmiGraphicTemplate", this);
            EnableUndo();
        }

        public void StoreTo(Stream documentData)
        {
            var serializer = new RalrovoXmlSerializer(documentData);
            serializer.WriteRoot(ProjectNamespace, "hmiGraphicTemplate", HmiGraphicTemplateManager.SerializeTemplate(this));
        }

        #endregion

        #region Undo

        internal void DisableUndo()
        {
            if (m_Context is SolutionDocumentContext context)
                context.AllowUndo = false;
        }

        /// <summary>The template, the page list and every page are adapted to the context (undo).</summary>
        internal void EnableUndo()
        {
            if (!(m_Context is SolutionDocumentContext context))
                return;

            context.AllowUndo = true;
            context.AdaptDocumentPart(this);
        }

        #endregion

        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
