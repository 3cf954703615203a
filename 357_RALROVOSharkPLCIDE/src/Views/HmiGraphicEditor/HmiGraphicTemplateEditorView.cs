using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Factory;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: the editor of a graphic HMI template. Its <see cref="Pages"/> are
    /// the views of the template's pages, made by its page factory and kept in the template's
    /// order: editable page views when the template is opened from the solution (and for the
    /// export, which builds one with the default factory), live ones when a device's commissioning
    /// template is opened for the device. It registers with the deploy platforms as the display
    /// platform's editor, adds pages (<see cref="HmiGraphicEditorCommands.AddPage"/>) and removes
    /// them, and is locked while the IDE is not in the default editing mode.
    /// </summary>
    public class HmiGraphicTemplateEditorView : ModelViewModel<HmiGraphicTemplate>, IEditorView, IDeployPlatformSensitiveEditor, IChild<object>
    {
        /// <summary>The view key of the editable page views.</summary>
        public const string DefaultViewKey = "HmiGraphicTemplateEditorView_Default";

        /// <summary>The view key of the live (commissioning) page views.</summary>
        public const string InteractiveViewKey = "HmiGraphicTemplateEditorView_Interactive";

        private readonly Func<GraphicEditorPageBase, IHmiPageView> m_CreatePageView;
        private readonly IObservableList<IHmiPageView> m_Pages = new ObservableCollectionImpl<IHmiPageView>();
        private IDisposable m_Subscriptions;
        private LookupBase m_Lookup;
        private BitmapSource m_Icon;
        private object m_ReclaimFocus;

        /// <summary>The editor of a template opened from the solution.</summary>
        public HmiGraphicTemplateEditorView(HmiGraphicTemplate template)
            : this(template, GraphicEditorViewFactoryDefault.Instance)
        {
            IsExporting = false;
        }

        /// <summary>The editor the graphic export builds (never shown): its page views report they export.</summary>
        public HmiGraphicTemplateEditorView(HmiGraphicTemplate template, IGraphicEditorViewFactory<IGraphicEditorPageView, IGraphicGadgetView> factory)
            : base("editor", template)
        {
            SupportsEditing = true;
            IsExporting = true;
            m_CreatePageView = factory.CreatePageView;
            Initialize(new EditorRegistrationParameters(this, ResolutionBehaviour.UseDefault, true, true,
                HmiGraphicTemplateItemProperties.LastDeployDeviceProperty.Get(template.ParentItem)?.Element,
                HmiGraphicTemplateItemProperties.LastDeployPlatformKeyProperty.Get(template.ParentItem)));
        }

        /// <summary>
        /// A device's commissioning template, opened for the device: live page views bound to the
        /// device through the display platform that accepts it (none throws).
        /// </summary>
        public HmiGraphicTemplateEditorView(Item device, HmiGraphicTemplate template)
            : base("editor", template)
        {
            SupportsEditing = false;
            var platform = DeployPlatformsManager.Current.GetPlatformsForEditor(typeof(HmiGraphicTemplateEditorView))
                .FirstOrDefault(dp => dp.TargetFilter(device));
            if (platform == null)
                throw new ArgumentException("No deploy platforms support device: " + device.GetName(), nameof(device));
            IGraphicEditorViewFactory<IHmiPageView, IHmiGadgetView> factory = null;
            m_CreatePageView = page => factory.CreatePageView(page);
            Initialize(new EditorRegistrationParameters(this, ResolutionBehaviour.UseDefault, true, false, device, platform.Key),
                context => factory = new GraphicEditorViewFactoryCommissioning(context));
        }

        private void Initialize(EditorRegistrationParameters registration, Action<IEditorDeployContext> onRegistered = null)
        {
            ParentInfo = new ParentInfo { Parent = WrappedItem.ParentItem };
            EditorMultiTool = new EditorMultiTool(this);
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());
            m_Lookup.SetValue("ActiveDocument", WrappedItem);
            ContextsList.Add(this);
            CommandList.Add(new RoutedCommandModel<object>(HmiGraphicEditorCommands.AddPage, _ => AddPage(), _ => SupportsEditing && !IsLocked));

            // The deploy platforms are told of the editor before its pages exist: the template
            // validators follow the pages from the first change of Pages on.
            DeployContext = DeployPlatformsManager.Current.RegisterEditor(registration);
            onRegistered?.Invoke(DeployContext);

            m_Subscriptions = CompoundDisposable.Create(
                WrappedItem.EditorPages.AddCollectionChangedHandler(OnEditorPagesChanged),
                WrappedItem.ParentItem.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Name)), ItemProperties.NameProperty.Name));
            OnEditorPagesChanged(WrappedItem.EditorPages, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            RaisePropertyChanged(nameof(Pages));
            var first = m_Pages.FirstOrDefault();
            if (first != null)
                first.IsSelected = true;
        }

        /// <summary>The deploy target and platform the editor was registered with.</summary>
        public IEditorDeployContext DeployContext { get; private set; }

        public IParentInfo<object> ParentInfo { get; private set; }

        /// <summary>The views of the template's pages, in its order.</summary>
        public IObservableList<IHmiPageView> Pages => m_Pages;

        /// <summary>Routes copy, paste and delete to the selected page (and pastes whole pages).</summary>
        public EditorMultiTool EditorMultiTool { get; private set; }

        /// <summary>False for a device's commissioning view: its pages are live, not edited.</summary>
        public bool SupportsEditing { get; }

        /// <summary>True for the editor the export builds: its page views skip what only a shown editor needs.</summary>
        public bool IsExporting { get; private set; }

        /// <summary>Editing is possible only in the IDE's default editing mode.</summary>
        public bool IsLocked => !EditingModes.Default.IsCurrent();

        /// <summary>The styles the template's gadgets take their style values from.</summary>
        public GadgetStyles CurrentStyles =>
            GadgetStyleManager.Current.GetStyles(HmiGraphicTemplateItemProperties.GadgetStylesProperty.Get(WrappedItem.ParentItem) as Definitions.SolutionModel.ItemReference);

        /// <summary>The page (or other view) to give the focus back to, as the drag adapters and the delete set it.</summary>
        public object ReclaimFocus
        {
            get => m_ReclaimFocus;
            set => DoPropertyChange(ref m_ReclaimFocus, nameof(ReclaimFocus), value);
        }

        public string Name => ItemProperties.NameProperty.Get(WrappedItem.ParentItem);

        public BitmapSource Icon => m_Icon ?? (m_Icon = BitmapCache.GetCreate(
            new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/Gadgets/graphicTemplate_16.png"),
            BitmapCachingOptions.None, true));

        /// <summary>Reports an error of the graphic editor's export in the IDE's error output.</summary>
        public static void EmitError(string message, Item item)
        {
            CommonTaskHelpers.EmitError(new CommonTraceEntryContent
            {
                Category = GT._("HMI Graphic Editor"),
                Item = item,
                Message = message,
                SubItems = Array.Empty<object>(),
            });
        }

        /// <summary>Adds a page of the template's page size after the last one and selects it.</summary>
        public void AddPage()
        {
            var page = WrappedItem.AddPage();
            var view = m_Pages.FirstOrDefault(p => PageOf(p) == page);
            if (view != null)
            {
                foreach (var other in m_Pages)
                    other.IsSelected = false;
                view.IsSelected = true;
            }
        }

        /// <summary>Removes the page from the template (its view goes with it).</summary>
        public void RemovePage(IGraphicEditorPageView page)
        {
            WrappedItem.EditorPages.Remove(page.WrappedItem);
        }

        private void OnEditorPagesChanged(INotifyCollectionChanged sender, NotifyCollectionChangedEventArgs args)
        {
            // The views are rebuilt in the template's order; a page keeps its view.
            var views = WrappedItem.EditorPages
                .Select(page => m_Pages.FirstOrDefault(v => PageOf(v) == page) ?? CreatePageView(page))
                .Where(v => v != null)
                .ToList();
            foreach (var removed in m_Pages.Except(views).ToList())
            {
                m_Pages.Remove(removed);
                (removed as IDisposable)?.Dispose();
            }
            for (int i = 0; i < views.Count; i++)
            {
                var at = m_Pages.IndexOf(views[i]);
                if (at < 0)
                    m_Pages.Insert(i, views[i]);
                else if (at != i)
                {
                    m_Pages.RemoveAt(at);
                    m_Pages.Insert(i, views[i]);
                }
            }
        }

        /// <summary>The page a view shows (the editable and the live page views wrap it).</summary>
        private static GraphicEditorPageBase PageOf(IHmiPageView view) =>
            (view as IGraphicEditorPageView)?.WrappedItem ?? (view as ModelViewModel<GraphicEditorPage>)?.WrappedItem;

        private IHmiPageView CreatePageView(GraphicEditorPageBase page)
        {
            var view = m_CreatePageView(page);
            if (view is IChild<object> child)
                child.ParentInfo.ParentSetter = this;
            return view;
        }

        public void Dispose()
        {
            m_Subscriptions?.Dispose();
            m_Subscriptions = null;
            DeployPlatformsManager.Current.DeregisterEditor(this);
            foreach (var page in m_Pages.ToList())
                (page as IDisposable)?.Dispose();
            m_Pages.Clear();
        }
    }
}
