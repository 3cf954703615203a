/*
 * Wraps a text-menu graphic editor page for the view, follows the text template that the page
 * links to, and builds LCD menu export data from that template. Setup waits until
 * ParentInfo.Parent becomes an HmiGraphicTemplateEditorView; at that point the view stores the
 * editor, fills its own lookup, resolves the template and registers the go-to-template command.
 * Template tracking reacts to the reference becoming resolved and to the template's IsDeleted
 * flag, and holds the template only weakly. Export needs a set order: ExportStarted builds an
 * exporter tree and may rewrite its links, then CreateExportMenu, GetGadgetCount and
 * GetVariableHolders read that tree, and Dispose drops it together with the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel.Composition;

using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;

using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using System.ComponentModel;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.Text {
    /// <summary>
    /// The command is published through MEF by the Export attribute, and each page view binds its
    /// handlers to it in InitializeCommands.
    /// </summary>
    public static class TextMenuGraphicEditorPageCommands {
        [Export]
        public static readonly RoutedCommand GoToSourceTemplate = new RoutedCommand("GoToSourceTemplate", typeof(TextMenuGraphicEditorPageCommands));
    }

    public class TextMenuGraphicEditorPageView : ModelViewModel<TextMenuGraphicEditorPage>, IGraphicEditorPageView, ITextGadgetExportHandler {

        #region Private Fields

        private IParentInfo<object> m_ParentInfo;
        private LookupBase m_Lookup;
        private HmiGraphicTemplateEditorView m_Editor;

        private IDisposable m_ParentInfoSubscription;

        /// <summary>
        /// Static, so the icon is loaded once and shared by every page view.
        /// </summary>
        private static readonly ImageSource m_GoToTextTemplateIcon = SvgCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor.Text;component/Resources/Images/goToTextTemplate_32_enabled.svg", true);

        /// <summary>
        /// Held weakly, so this view does not keep the template alive; null means nothing is being
        /// mirrored.
        /// </summary>
        private WeakReference<HmiTextTemplate> m_SourceTemplate;
        /// <summary>
        /// Both subscriptions are dropped and re-created on every UpdateTemplateMirror call, so at
        /// most one handler of each kind is live.
        /// </summary>
        private IDisposable m_TemplateResolvedSubscription;
        private IDisposable m_TemplateDeletedSubscription;

        /// <summary>
        /// Null until ExportStarted runs, and set back to null by Dispose.
        /// </summary>
        private List<TextGadgetExporterBase> m_GadgetExporters;

        #endregion

        #region Properites

        public ImageSource TemplateIcon => m_GoToTextTemplateIcon;
        public HmiGraphicTemplateEditorView Editor => m_Editor;
        /// <summary>
        /// Returns null if mirroring never started or was stopped, or if the template has already
        /// been garbage collected.
        /// </summary>
        public HmiTextTemplate SourceTemplate {
            get {
                if (m_SourceTemplate != null && m_SourceTemplate.TryGetTarget(out var _result))
                    return _result;
                return null;
            }
        }
        public TemplateLink TemplateLink => TextMenuGraphicEditorPageProperties.TextTemplateProperty.Get(WrappedItem);
        public HmiLinkBase AssociatedPlcLink => TextMenuGraphicEditorPageProperties.AssociatedPlcProperty.Get(WrappedItem);
        /// <summary>
        /// The cast truncates toward zero, so a model width of 120.7 is reported as 120; Height and
        /// HeaderHeight behave the same way.
        /// </summary>
        public int Width {
            get => (int)WrappedItem.Width;
        }
        public int Height {
            get => (int)WrappedItem.Height;
        }

        public int HeaderHeight => (int)WrappedItem.HeaderHeight;

        public IEnumerable<TextGadgetExporterBase> Exporters => m_GadgetExporters;

        bool IGraphicEditorPageView.IsEmpty => WrappedItem.IsEmpty;
        GraphicEditorPageBase IGraphicEditorPageView.WrappedItem => WrappedItem;

        public string Title => GraphicEditorPageBaseProperties.TitleProperty.Get(WrappedItem);

        public IParentInfo<object> ParentInfo => m_ParentInfo;

        public Guid Id => ItemProperties.IdProperty.Get(WrappedItem);

        public int? UserGroup => GraphicEditorPageBaseProperties.UserGroupProperty.Get(WrappedItem);

        #endregion

        /// <summary>
        /// Most setup is deferred, because the editor is not known yet; only the lookup, the
        /// contexts and the Parent subscription are created here.
        /// </summary>
        public TextMenuGraphicEditorPageView(TextMenuGraphicEditorPage page, IGraphicEditorViewFactory<IGraphicEditorPageView, IGraphicGadgetView> gadgetFactory)
            : base(HmiGraphicTemplateEditorView.DefaultViewKey, page) {

            this.m_ParentInfo = new ParentInfo();
            this.m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(), true);

            ContextsList.AddRange(this, base.WrappedItem);

            // The handler runs on every Parent change, but only a parent that is an
            // HmiGraphicTemplateEditorView triggers OnAddedToParent.
            m_ParentInfoSubscription = ParentInfo.AddPropertyChangedHandler(parInfo => {
                if (parInfo.Parent is HmiGraphicTemplateEditorView editor) {
                    OnAddedToParent(editor);
                }
            }, nameof(IParentInfo<object>.Parent));
        }

        private void OnAddedToParent(HmiGraphicTemplateEditorView editor) {

            // Editor must be assigned before the lookup values are set, because the next line
            // reads Editor.EditorMultiTool through it.
            this.m_Editor = editor;
            // Selection consumers see three objects: this view, the wrapped page and the editor's
            // multi tool.
            m_Lookup.SetValue("ISelectable", new object[] { this, WrappedItem, Editor.EditorMultiTool });
            m_Lookup.SetValue("ActiveDocument", Editor.WrappedItem);

            UpdateTemplateMirror();

            this.InitializeCommands();

            this.OnFocused();
        }

        /// <summary>
        /// The can-execute check repeats the execute guard, so the command is enabled only while
        /// the weakly held template is alive and has a ParentItem that can open its editor.
        /// </summary>
        private void InitializeCommands() {
            CommandList.AddRange(
                new RoutedCommandModel<object>(TextMenuGraphicEditorPageCommands.GoToSourceTemplate
                    , async (x) => {

                        var _template = SourceTemplate;
                        if (_template?.ParentItem != null) {
                            await _template.ParentItem.Invoke(SolutionItemCommands.OpenEditor);
                        }
                    }
                    , (x) => {
                        var _template = SourceTemplate;
                        return _template != null && _template.ParentItem != null;
                    }
                ));
        }

        /// <summary>
        /// Translates model property names into view notifications; a Height change also raises
        /// HeaderHeight, and a template link change re-resolves the mirrored template.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName) {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(GraphicEditorPageBaseProperties.TitleProperty.Name)) {
                RaisePropertyChanged(nameof(Title));
            }
            if (propertyName.Equals(TextMenuGraphicEditorPageProperties.TextTemplateProperty.Name)) {
                UpdateTemplateMirror();
            }
            if (propertyName.Equals(GraphicEditorPageBaseProperties.HeightProperty.Name)) {
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(HeaderHeight));
            }
            if (propertyName.Equals(GraphicEditorPageBaseProperties.WidthProperty.Name)) {
                RaisePropertyChanged(nameof(Width));
            }
        }

        /// <summary>
        /// Adding this page's lookup as a child of the editor's lookup makes its ISelectable and
        /// ActiveDocument values visible through the editor; OnDeselected removes it again.
        /// </summary>
        protected override void OnSelected() {
            var lookup = m_Lookup;

            if (this.ParentInfo.Parent is HmiGraphicTemplateEditorView editor && lookup != null) {
                GlobalContext.LookupManager.GetLookup(editor, true).AddChild(m_Lookup);
            }
        }

        protected override void OnDeselected() {
            var lookup = m_Lookup;

            if (this.ParentInfo.Parent is HmiGraphicTemplateEditorView editor && lookup != null) {
                GlobalContext.LookupManager.GetLookup(editor, true).RemoveChild(m_Lookup);
            }
        }

        #region Preview Support

        /// <summary>
        /// Each branch that gives up calls StopMirroring, so SourceTemplate is null whenever the
        /// link is missing, unresolved, not a text template, or deleted.
        /// </summary>
        private void UpdateTemplateMirror() {

            if (m_TemplateResolvedSubscription != null) {
                m_TemplateResolvedSubscription.Dispose();
                m_TemplateResolvedSubscription = null;
            }
            if (m_TemplateDeletedSubscription != null) {
                m_TemplateDeletedSubscription.Dispose();
                m_TemplateDeletedSubscription = null;
            }

            var templRef = TemplateLink?.TemplateReference;
            if (templRef == null) {

                StopMirroring();
                return;
            }
            if (!templRef.IsResolved) {

                // While the reference is unresolved, the method waits for IsResolved to turn true
                // and then runs itself again; until then, nothing is mirrored.
                m_TemplateResolvedSubscription = templRef.AddPropertyChangedHandler(_refer => {
                    if (_refer.IsResolved) {
                        UpdateTemplateMirror();
                    }
                }, nameof(ItemReference.IsResolved));

                StopMirroring();
                return;
            }

            // A resolved element whose document is not an HmiTextTemplate is treated like a
            // missing link.
            var templ = templRef.Element.GetDocument() as HmiTextTemplate;
            if (templ == null) {
                StopMirroring();
                return;
            }

            // The subscription is made before the IsDeleted check, so a template that is deleted
            // now still re-triggers this method when its flag changes back.
            m_TemplateDeletedSubscription = templ.AddPropertyChangedHandler(_ => {
                UpdateTemplateMirror();
            }, nameof(HmiTextTemplate.IsDeleted));

            if (templ.IsDeleted) {

                StopMirroring();
                return;
            }
            // If the same template instance is already mirrored, the existing weak reference is
            // kept instead of being rebuilt.
            if (SourceTemplate == templ) return;

            StopMirroring();
            StartMirroring(templ);
        }

        private void StartMirroring(HmiTextTemplate sourceTemplate) {
            m_SourceTemplate = new WeakReference<HmiTextTemplate>(sourceTemplate);
        }

        private void StopMirroring() {
            m_SourceTemplate = null;
        }

        #endregion

        #region Command Support

        /// <summary>
        /// Gadget-level delete is always refused. Removing the whole page goes through DeletePage,
        /// which needs an editor and the Default editing mode.
        /// </summary>
        bool IGraphicEditorPageView.CanDelete() => false;
        void IGraphicEditorPageView.Delete() { }

        bool IGraphicEditorPageView.CanDeletePage() => Editor != null && EditingModes.Default.IsCurrent();
        void IGraphicEditorPageView.DeletePage() {

            var editor = Editor;
            if (editor == null) return;

            editor.RemovePage(this);
        }

        #endregion

        /// <summary>
        /// The reference copies only the page id, title and user group.
        /// </summary>
        public PageReferenceBase CreatePageReference() {
            var _menu = new MenuReference();
            _menu.Id = base.WrappedItem.GetId();
            _menu.Title = this.Title;
            _menu.UserGroup = this.UserGroup;
            return _menu;
        }

        #region Export Support

        /// <summary>
        /// CurrentLanguage and CurrentNormalizer are read when exporters call back through
        /// ITextGadgetExportHandler, since this view is passed to each exporter as it is created.
        /// </summary>
        public string CurrentLanguage { get; set; }
        public HmiTextNormalizer CurrentNormalizer { get; set; }

        /// <summary>
        /// The list is always replaced with a new empty one. With no mirrored template it stays
        /// empty, so the later export calls produce no gadgets and a count of zero.
        /// </summary>
        public void ExportStarted() {

            m_GadgetExporters = new List<TextGadgetExporterBase>();

            var sourceTemplate = SourceTemplate;
            if (sourceTemplate == null) return;

            m_GadgetExporters.AddRange(CreateExportHandlers(sourceTemplate.RootMenuEntry.ChildrenEx));

            var linkTransform = GetLinkTransform(sourceTemplate);

            if (linkTransform != null) {
                ApplyLinkTransforms(m_GadgetExporters, linkTransform);
            }
        }

        /// <summary>
        /// Walks the tree depth-first and overwrites each non-null link in place with the transform
        /// result, which may itself be null.
        /// </summary>
        private void ApplyLinkTransforms(IEnumerable<TextGadgetExporterBase> exporters, Func<HmiLinkBase, HmiLinkBase> linkTransform) {

            foreach (var exporter in exporters) {

                if(exporter is ILinkedVariables linkedVariablesExporter) {

                    foreach (var variable in linkedVariablesExporter.LinkedVariables) {

                        if(variable != null && variable.HmiLinkBase != null) {
                            variable.HmiLinkBase = linkTransform(variable.HmiLinkBase);
                        }
                    }
                }


                if(exporter.Children != null && exporter.Children.Length > 0) {
                    ApplyLinkTransforms(exporter.Children, linkTransform);
                }
            }
        }

        /// <summary>
        /// Only an LCD source template placed on an LcdLogic page gets a transform; every other
        /// combination returns null, and the links are left as they are.
        /// </summary>
        private Func<HmiLinkBase, HmiLinkBase> GetLinkTransform(HmiTextTemplate sourceTemplate) {
            var pageTemplate = WrappedItem.ParentTemplate;
            if (sourceTemplate.TemplateType == HmiTemplateType.LCD
                && pageTemplate != null
                && pageTemplate.TemplateType == HmiTemplateType.LcdLogic) {

                DeviceLink sourcePlcLink;
                if ((sourcePlcLink = AssociatedPlcLink as DeviceLink) != null) {

                    var sourceDeviceRef = sourcePlcLink.ItemReference;
                    // A link that can be adapted against the page's device reference is replaced
                    // by its adapted form, a DeviceRTCLink becomes the page's own PLC link, and
                    // any other link becomes null.
                    return (link) => {
                        if (LinkHelpers.TryAdaptForTerminalTemplate(link, sourceDeviceRef, out var newDevLink)
                            ) {
                            return newDevLink;
                        }
                        else if (link is DeviceRTCLink) {
                            return sourcePlcLink;
                        }
                        return null;
                    };
                }
                else {
                    // Without a DeviceLink on the page, every linked variable's link is cleared to
                    // null.
                    return (link) => {
                        return null;
                    };
                }
            }
            return null; //No transformation
        }

        /// <summary>
        /// Gadgets are taken from the tree built by the last ExportStarted, and only while the
        /// linked template exists and is not deleted; otherwise the menu is returned empty.
        /// </summary>
        public LcdMenu CreateExportMenu() {

            var lcdMenu = new LcdMenu();

            var templLink = this.TemplateLink;
            if (templLink?.Template != null && templLink.Template.IsDeleted == false) {
                lcdMenu.Menu.AddRange(BuildGadgets(m_GadgetExporters));
            }

            return lcdMenu;
        }

        /// <summary>
        /// A lazy iterator: each exporter's HMI data receives its children's gadgets as sub-items,
        /// built recursively, and a null children array yields nothing.
        /// </summary>
        private IEnumerable<LcdMenuGadget> BuildGadgets(IList<TextGadgetExporterBase> exporters) {

            if (exporters == null) yield break;

            for (int i = 0; i < exporters.Count; i++) {
                var item = exporters[i];

                var hmiGadget = item.GetHmiData();
                hmiGadget.SubItems.AddRange(BuildGadgets(item.Children));

                yield return hmiGadget;
            }
        }

        /// <summary>
        /// Before ExportStarted, the count comes from the template's flat children; afterwards it
        /// counts exporter nodes. For example, two top-level exporters, one of them with three
        /// children, give 5.
        /// </summary>
        public int GetGadgetCount() {
            if (m_GadgetExporters != null) {
                return GetGadgetCount(m_GadgetExporters);
            }
            else {
                var _template = this.SourceTemplate;
                if (_template is null) return 0;
                return _template.FlatChildren.Count();
            }
        }

        /// <summary>
        /// Counts every node at every depth, visiting each exporter and then its children.
        /// </summary>
        public int GetGadgetCount(IList<TextGadgetExporterBase> exporters) {

            int _result = 0;
            for (int i = 0; i < exporters.Count; i++) {

                _result++;
                if (exporters[i].Children != null && exporters[i].Children.Length > 0) {
                    _result += GetGadgetCount(exporters[i].Children);
                }
            }

            return _result;
        }


        /// <summary>
        /// A menu entry without an exporter is skipped together with its whole subtree, because
        /// recursion happens only after a successful TryCreateExporter; children are materialized
        /// with ToArray.
        /// </summary>
        private IEnumerable<TextGadgetExporterBase> CreateExportHandlers(IEnumerable<HmiTextMenuEntry> children) {

            foreach (var child in children) {

                if(TextGadgetExportManager.Current.TryCreateExporter(child, this, out var exporter)) {

                    exporter.Children = this.CreateExportHandlers(child.ChildrenEx).ToArray();

                    yield return exporter;
                }
            }
        }

        /// <summary>
        /// This page reports no related resource files.
        /// </summary>
        public IEnumerable<IRelatedFiles> GetResourceHolders() {
            yield break;
        }

        public IEnumerable<ILinkedVariables> GetVariableHolders() {

            if (m_GadgetExporters is null) yield break;

            foreach (var item in GetVariableHolders(m_GadgetExporters)) {
                yield return item;
            }
        }

        /// <summary>
        /// Pre-order: a holder is yielded before any holders among its descendants.
        /// </summary>
        private IEnumerable<ILinkedVariables> GetVariableHolders(IEnumerable<TextGadgetExporterBase> exporters) {

            foreach (var item in exporters) {

                if (item is ILinkedVariables holder) {
                    yield return holder;
                }

                foreach (var child in GetVariableHolders(item.Children)) {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Resolves the text for whichever language the export caller set in CurrentLanguage.
        /// </summary>
        string ITextGadgetExportHandler.GetLanguagedText(string text) {
            return HmiTemplateExportHelpers.GetLanguagedText(text, CurrentLanguage);
        }

        /// <summary>
        /// With no normalizer set, the text is returned unchanged; the normalizer's out value is
        /// discarded.
        /// </summary>
        string ITextGadgetExportHandler.NormalizeString(string text) {
            var _norm = CurrentNormalizer;
            if (_norm != null) {
                return _norm.Normalize(text, out var _);
            }
            return text;
        }

        #endregion

        #region Dispose




        /// <summary>
        /// Releases the parent, deletion and resolution subscriptions, drops the exporter tree, and
        /// clears the focus and selection flags.
        /// </summary>
        public void Dispose() {

            if (m_ParentInfoSubscription != null) {
                m_ParentInfoSubscription.Dispose();
                m_ParentInfoSubscription = null;
            }

            if (m_TemplateDeletedSubscription != null) {
                m_TemplateDeletedSubscription.Dispose();
                m_TemplateDeletedSubscription = null;
            }
            if (m_TemplateResolvedSubscription != null) {
                m_TemplateResolvedSubscription.Dispose();
                m_TemplateResolvedSubscription = null;
            }

            m_GadgetExporters = null;

            this.IsFocused = this.IsSelected = false;
        }



        #endregion

        #region Copy

        public bool CanCopy() => true;

        /// <summary>
        /// The serializer carries the page and the associated reference of the nearest
        /// HmiGraphicTemplateEditorView ancestor, or null if there is none, plus an empty resource
        /// list.
        /// </summary>
        public IRalrovoSerializable Copy() {

            var sourceTemplate = this.GetPredecessor<HmiGraphicTemplateEditorView>();

            return new GraphicPageSerializer() {
                Page = WrappedItem,
                AssociatedSourceReference = sourceTemplate?.WrappedItem.AssociatedReference,
                ResourceInfo = new HmiResourceInfo[] { }
            };
        }

        public bool CanPaste(IRalrovoSerializable o) {
            //Paste not supported
            return false;
        }

        /// <summary>
        /// Never reached through normal checks, because CanPaste always returns false.
        /// </summary>
        public void Paste(IRalrovoSerializable o) => throw new NotSupportedException();

        public void OnPasted(GraphicPageSerializer pageSerializer, Dictionary<Guid, ItemReference> resourceGuidChanges) {
        }

        #endregion
    }
}
