using System;
using System.Linq;
using RALROVO.Core.Extensions;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using HmiElement = RALROVO.SharkPLC.IDE.HmiData.HmiElement;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: the editor view of a gadget that shows the first page of another
    /// graphic template (the template gadget, the pop-up). Its <see cref="Children"/> are views of
    /// <see cref="GraphicGadgetMirror"/>s of that page's gadgets, scaled by
    /// <see cref="ScaleX"/>/<see cref="ScaleY"/>; a mirrored link is the source gadget's link seen
    /// through this gadget's <see cref="Variable"/>, as <see cref="LinkHelpers.TryGetInheritedLink"/> combines them.
    /// </summary>
    public abstract class MirroringGadgetViewBase : GadgetBaseView, IMirrorProvider
    {
        private readonly IObservableList<IGraphicGadgetView> m_Children = new ObservableCollectionImpl<IGraphicGadgetView>();

        protected MirroringGadgetViewBase(GadgetBase gadget, object parent)
            : base(gadget, parent)
        {
            InitializeChildren();
        }

        public GraphicTemplateLink TemplateLink => GadgetProperties.TemplateProperty.Get(WrappedItem);

        public HmiLinkBase Variable => GadgetProperties.VariableProperty.Get(WrappedItem);

        /// <summary>The first page of the referenced template, null while it doesn't resolve.</summary>
        public GraphicEditorPage SourcePage =>
            (TemplateLink?.TemplateItem?.GetDocument() as HmiGraphicTemplate)?.EditorPages.OfType<GraphicEditorPage>().FirstOrDefault();

        /// <summary>The outermost gadget of a chain of mirrors: the one the mirrors' editor-only values are kept on.</summary>
        public object MirrorRoot => WrappedItem is GraphicGadgetMirror mirror ? mirror.MirrorProvider.MirrorRoot : WrappedItem;

        public IObservableList<IGraphicGadgetView> Children => m_Children;

        public virtual int ChildrenOffsetX => 0;
        public virtual int ChildrenOffsetY => 0;

        /// <summary>The width the mirrored page is shown at.</summary>
        protected virtual int MirrorWidth => Width;
        protected virtual int MirrorHeight => Height;

        public decimal ScaleX => SourcePage is { } page && page.Width > 0 ? (decimal)MirrorWidth / (decimal)page.Width : 1m;
        public decimal ScaleY => SourcePage is { } page && page.Height > 0 ? (decimal)MirrorHeight / (decimal)page.Height : 1m;

        public Color BackgroundColor => SourcePage is { } page ? GraphicEditorPageProperties.BackgroundProperty.Get(page) : Colors.Transparent;

        public ItemReference BackgroundImageSource => SourcePage?.Get(GraphicEditorPageProperties.BackgroundImageSourceProperty);

        public GadgetImageStretch BackgroundImageStretch => SourcePage is { } page ? GraphicEditorPageProperties.BackgroundImageStretchProperty.Get(page) : GadgetImageStretch.Stretch;

        public HmiLinkBase GetInheritedLink(MirroredLinkKey linkKey)
        {
            if (linkKey.SourceLink == null || linkKey.Variable == null)
                return linkKey.SourceLink;
            var template = TemplateLink?.Template;
            return template == null ? null : LinkHelpers.TryGetInheritedLink(linkKey.Variable, linkKey.SourceLink, template);
        }

        public int CreateMirroringHash() =>
            WrappedItem is GraphicGadgetMirror mirror ? mirror.SourceGadget.GetHashCode() ^ mirror.MirrorProvider.CreateMirroringHash() : WrappedItem.GetHashCode();

        public override HmiElement GetHmiData() => View?.GetDataModel();

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            if (propertyName == GadgetProperties.TemplateProperty.Name)
                InitializeChildren();
            RaisePropertyChanged(nameof(ScaleX));
            RaisePropertyChanged(nameof(ScaleY));
            InitializeView();
        }

        /// <summary>One mirror view for each gadget of the source page, made by the gadget views' factory.</summary>
        private void InitializeChildren()
        {
            foreach (var child in m_Children.ToList())
                child.Dispose();
            m_Children.Clear();
            var page = SourcePage;
            if (page?.Gadgets == null)
                return;
            foreach (var gadget in page.Gadgets)
            {
                var view = GadgetViewModelFactory.Instance.CreateGadgetView(new GraphicGadgetMirror(gadget, this), ParentInfo.Parent as IHmiPageView);
                if (view != null)
                    m_Children.Add(view);
            }
        }

        protected override void OnDisposing()
        {
            foreach (var child in m_Children.ToList())
                child.Dispose();
            m_Children.Clear();
            base.OnDisposing();
        }
    }

    /// <summary>Written from its callers: the template gadget, showing the referenced template's first page in its bounds.</summary>
    public class GadgetTemplateView : MirroringGadgetViewBase
    {
        public GadgetTemplateView(object parent)
            : this(new GadgetBase("gadgetTemplate"), parent)
        {
        }

        public GadgetTemplateView(GadgetBase gadget, object parent)
            : base(gadget, parent)
        {
            InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();
            // The page's background, then the mirrored gadgets' parts, in the gadget's bounds.
            var panel = new LayoutPanelView(new HmiData.LayoutPanel()) { Left = Left, Top = Top, Width = Width, Height = Height, GadgetName = "gadgetTemplate" };
            panel.AddChild(new RectangleView(new HmiData.Rectangle()) { Width = Width, Height = Height, Fill = GetBrush(BackgroundColor) });
            foreach (var child in Children.OrderBy(c => c.ZIndex))
                if (child.View != null)
                    panel.AddChild(child.View);
            View = panel;
        }
    }

    /// <summary>
    /// Written from its callers: the pop-up gadget, a button that opens the referenced template's
    /// first page; its children are that page's gadgets at the pop-up's size.
    /// </summary>
    public class PopupGadgetView : MirroringGadgetViewBase
    {
        public PopupGadgetView(object parent)
            : this(new GadgetBase("popup"), parent)
        {
        }

        public PopupGadgetView(GadgetBase gadget, object parent)
            : base(gadget, parent)
        {
            InitializeView();
        }

        protected override int MirrorWidth => GadgetProperties.PopupWidthProperty.Get(WrappedItem);
        protected override int MirrorHeight => GadgetProperties.PopupHeightProperty.Get(WrappedItem);

        protected override void InitializeView()
        {
            base.InitializeView();
            View = new TextBlockView(new HmiData.TextBlock())
            {
                Left = Left,
                Top = Top,
                Width = Width,
                Height = Height,
                Text = GadgetProperties.TextProperty.Get(WrappedItem),
                Color = GetBrush(Foreground),
                GadgetName = "popup",
            };
        }
    }
}
