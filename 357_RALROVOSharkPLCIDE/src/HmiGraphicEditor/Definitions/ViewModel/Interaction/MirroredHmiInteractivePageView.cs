/*
 * View model wrapping a mirrored graphic editor page for the interactive template view. The
 * constructor resolves the source page from the template link, derives scale factors from the two
 * page sizes, and builds a background image view. It then registers a lookup and subscribes to
 * ParentInfo. When the parent becomes an HmiGraphicTemplateEditorView, the page publishes its
 * ISelectable entries and calls OnFocused. Dispose drops the subscription and detaches the lookup
 * from the parent's lookup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using Color = System.Windows.Media.Color;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public sealed class MirroredHmiInteractivePageView : ModelViewModel<MirroredGraphicEditorPage>, IHmiPageView
    {
        private LookupBase m_Lookup;
        private IDisposable m_ParentInfoSubscription;

        private double m_ScaleX;
        private double m_ScaleY;

        public MirroredHmiInteractivePageView(
            MirroredGraphicEditorPage mirroredPage,
            HmiCommissioningContext context,
            IHmiGadgetViewFactory<ILiveGadgetView> gadgetFactory
        )
            : base(HmiGraphicTemplateEditorView.InteractiveViewKey, mirroredPage)
        {
            this.Context = context;
            this.ParentInfo = new ParentInfo();

            // Resolution reads TemplateLink and SourcePageId from WrappedItem, so it must run
            // after the base constructor has stored the page.
            this.SourcePage = this.ResolvePageOrNull(mirroredPage);
            if (this.SourcePage != null)
            {
                // Scale maps source page units to this page. Example: a width of 800 against a
                // source width of 400 gives 2. Both scales are left unset when no source page is
                // found.
                this.ScaleX = this.Width / this.SourcePage.Width;
                this.ScaleY = this.Height / this.SourcePage.Height;
            }

            // Depends on SourcePage, so it must come after the resolution above.
            this.BackgroundImage = this.InitializeBackgroundImageOrNull();

            this.InitializeCommands();
            // The lookup is created before the subscription because the parent handler writes into
            // m_Lookup.
            this.InitializeLookup();
            this.InitializeSubscriptions();
        }

        public IParentInfo<object> ParentInfo { get; }
        public GraphicEditorPage SourcePage { get; }
        public ILiveGadgetView[] Gadgets { get; }
        public HmiCommissioningContext Context { get; }
        public ImageGadgetView BackgroundImage { get; }

        public double ScaleX { get => this.m_ScaleX; set => this.ChangeProperty(ref this.m_ScaleX, value); }
        public double ScaleY { get => this.m_ScaleY; set => this.ChangeProperty(ref this.m_ScaleY, value); }

        public string Title => this.WrappedItem.Title;
        public Guid Id => this.WrappedItem.Id;
        public string PageName => this.WrappedItem.ParentItem.GetName();
        public Guid SourcePageId => MirroredGraphicEditorPageProperties.SourcePageIdProperty.Get(this.WrappedItem);

        public GraphicTemplateLink TemplateLink =>
            MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Get(this.WrappedItem);

        public HmiLinkBase Variable => MirroredGraphicEditorPageProperties.VariableProperty.Get(this.WrappedItem);

        // IHmiGadgetView implementation.
        public int Width => (int)this.WrappedItem.Width;
        public int Height => (int)this.WrappedItem.Height;

        public int HeaderHeight => (int)this.WrappedItem.HeaderHeight;

        private GraphicEditorPage ResolvePageOrNull(MirroredGraphicEditorPage mirroredPage)
        {
            // Returns null when the link or reference is missing, or when the referenced document
            // is not an HmiGraphicTemplate.
            if (!(this.TemplateLink?.TemplateReference?.Element.GetDocument() is HmiGraphicTemplate template))
                return null;

            // Takes the first editor page whose Id matches SourcePageId, or null when none
            // matches.
            return template.EditorPages.OfType<GraphicEditorPage>().FirstOrDefault(p => p.Id == this.SourcePageId);
        }

        private ImageGadgetView InitializeBackgroundImageOrNull()
        {
            if (this.SourcePage == null)
                return null;

            ItemReference imageRef =
                GraphicEditorPageProperties.BackgroundImageSourceProperty.Get(this.SourcePage);
            if (imageRef == null)
                return null;

            GadgetImageStretch stretch =
                GraphicEditorPageProperties.BackgroundImageStretchProperty.Get(this.SourcePage);

            // Setup the gadget structure.
            GadgetBase bgImage = new GadgetBase("image") { ParentPage = this.WrappedItem };
            // A synthetic image gadget covering the whole mirrored page from 0,0. It cannot be
            // selected and sits at z-index 1.
            GadgetProperties.LeftProperty.Set(bgImage, 0);
            GadgetProperties.TopProperty.Set(bgImage, 0);
            GadgetProperties.WidthProperty.Set(bgImage, this.Width);
            GadgetProperties.HeightProperty.Set(bgImage, this.Height);
            GadgetProperties.StretchProperty.Set(bgImage, stretch);
            GadgetProperties.SourceProperty.Set(bgImage, imageRef);
            GadgetProperties.NameProperty.Set(bgImage, "bgImage");
            GadgetProperties.CanBeSelectedProperty.Set(bgImage, false);
            GadgetProperties.ZIndexProperty.Set(bgImage, 1);

            // Size, stretch and source are also set directly on the view, besides on its
            // definition.
            return new ImageGadgetView(bgImage, this)
                { Width = this.Width, Height = this.Height, Stretch = stretch, Source = imageRef };
        }

        private void InitializeCommands()
        {
        }

        private void InitializeLookup()
        {
            // Requests a lookup keyed on this view, passing a factory that builds a
            // CompositeLookup.
            this.m_Lookup = GlobalContext.LookupManager.GetLookup(this,
                (MirroredHmiInteractivePageView _) => new CompositeLookup(), true);

            // Both the view model and the wrapped page are added as contexts.
            this.ContextsList.AddRange(new object[] { this, this.WrappedItem });
        }

        private void InitializeSubscriptions()
        {
            // Runs whenever ParentInfo.Parent changes. A parent of any other type casts to null,
            // and OnAddedToParent then returns without doing anything.
            this.m_ParentInfoSubscription =
                this.ParentInfo.AddPropertyChangedHandler(info =>
                    this.OnAddedToParent(info.Parent as HmiGraphicTemplateEditorView), nameof(ParentInfo.Parent));
        }

        private void OnAddedToParent(HmiGraphicTemplateEditorView editorView)
        {
            if (editorView == null)
                return;

            // Selectable for messages.
            this.m_Lookup.SetValue("ISelectable",
                new object[]
                {
                    this, this.WrappedItem,
                    editorView.EditorMultiTool
                }
            );

            // Called only after the ISelectable entries are published.
            OnFocused();
        }

        public void Dispose()
        {
            // The null check and reset let Dispose run more than once without disposing the
            // subscription twice.
            if (this.m_ParentInfoSubscription != null)
            {
                this.m_ParentInfoSubscription.Dispose();
                this.m_ParentInfoSubscription = null;
            }

            // Detaches this page's lookup from the lookup of its current parent. The
            // null-conditional call skips removal when the parent has no lookup.
            GlobalContext.LookupManager.GetLookup(this.ParentInfo.Parent, true)?.RemoveChild(this.m_Lookup);
            this.m_Lookup = null;
        }
    }
}
