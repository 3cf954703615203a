/*
 * Renders a gadget that embeds a graphic template page in live view. It reads the template link
 * from the definition, takes the template's first graphic editor page, derives scale factors from
 * the size ratio, and builds a child view for each page gadget through the injected factory. Each
 * child is wrapped in a LiveMirroredGadget with this view as its mirror provider, so nested
 * templates form a chain that FindMirrorRoot walks and that the mirroring hash folds together. The
 * constructor order matters: SourcePage must exist before scaling and children, and Children
 * before InitializeView.
 */
using System;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    public sealed class LiveTemplateGadgetView : LiveGadgetBaseView, ILiveTemplateView
    {
        #region Construction

        /// <summary>
        /// Identity of this mirrored instance, fixed at construction and returned by
        /// CreateMirroringHash. Children created here fold it into their own hash.
        /// </summary>
        private readonly int m_MirroringHash;
        private readonly IHmiGadgetViewFactory<ILiveGadgetView> m_Factory;

        public LiveTemplateGadgetView(GadgetBase definition, IHmiPageView parent, IHmiGadgetViewFactory<ILiveGadgetView> factory)
            : base(definition, parent, null)
        {
            m_Factory = factory;
            // For a mirrored definition the hash is the source gadget's hash XOR the provider's
            // hash; for example, G ^ H, where H is the enclosing template's hash. Identical source
            // gadgets under different template instances therefore get different values. A plain
            // definition uses its own hash.
            m_MirroringHash = definition is LiveMirroredGadget mirroredDefinition
                    ? mirroredDefinition.SourceGadget.GetHashCode() ^
                      mirroredDefinition.MirrorProvider.CreateMirroringHash()
                    : definition.GetHashCode();

            // Scale is the ratio of this gadget's size to the template page size; with no resolved
            // page, ScaleX and ScaleY stay at 0.
            void InitializeScaling()
            {
                if (SourcePage == null)
                    return;

                var width = Width;
                var height = Height;
                var sourceWidth = SourcePage.Width;
                var sourceHeight = SourcePage.Height;
                ScaleX = width / sourceWidth;
                ScaleY = height / sourceHeight;
            }

            // TemplateLink must be read before ResolvePageOrNull, which depends on it, and
            // SourcePage must be set before InitializeScaling, InitializeChildren and
            // InitializeView use it.
            Variable = GadgetProperties.VariableProperty.Get(Definition);
            TemplateLink = GadgetProperties.TemplateProperty.Get(Definition);
            SourcePage = ResolvePageOrNull();
            InitializeScaling();
            MirrorPredecessor = FindMirrorPredecessor(Definition);
            MirrorRoot = FindMirrorRoot(Definition);
            // Children are built before InitializeView because the view puts them into a
            // LiveTemplateCanvasView.
            Children = InitializeChildren();
            InitializeView();
        }

        #endregion


        #region Properties

        private HmiLinkBase Variable { get;}
        private GraphicTemplateLink TemplateLink { get;}
        private GraphicEditorPage SourcePage { get;}

        #endregion


        #region ILiveTemplateView Members

        public ILiveGadgetView[] Children { get; private set; }

        public GadgetBase MirrorRoot { get; }

        public ILiveMirrorProvider MirrorPredecessor { get; }

        private double m_ScaleX;

        public double ScaleX
        {
            get => m_ScaleX;
            set => ChangeProperty(ref m_ScaleX, value);
        }

        private double m_ScaleY;

        public double ScaleY
        {
            get => m_ScaleY;
            set => ChangeProperty(ref m_ScaleY, value);
        }

        public int ChildrenOffsetX => 0;
        public int ChildrenOffsetY => 0;

        #endregion


        #region LiveGadgetBaseView

        /// <summary>
        /// Layers a panel at this gadget's position, in this order: a rectangle filled with the
        /// template page's background, the page's background image if one resolves, and a canvas
        /// holding the mirrored children.
        /// </summary>
        protected override void InitializeView()
        {
            var ret = new LayoutPanelView(new LayoutPanel())
                      {
                              Width = Width, 
                              Height = Height, 
                              Top = Top,
                              Left = Left,
                              GadgetName = @"gadgetTemplate"
                      };

            var background = new RectangleView(new Rectangle())
                             {
                                     Width = Width, 
                                     Height = Height, 
                                     Fill = GetBrush(GraphicEditorPageProperties.BackgroundProperty.Get(SourcePage))
                             };
            ret.AddChild(background);

            // Either a missing page or a missing image reference leaves out the image layer.
            var sourcePageBackgroundImageReference = SourcePage?.Get(GraphicEditorPageProperties.BackgroundImageSourceProperty);
            var backgroundImage = sourcePageBackgroundImageReference != null
                    ? HmiResourcesManager.Current.GetImageResource(sourcePageBackgroundImageReference)
                    : null;

            if (backgroundImage != null)
            {
                var imageStretch = SourcePage.Get(GraphicEditorPageProperties.BackgroundImageStretchProperty);
                var image = new ImageView(new Image())
                            {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                    ImageStretch = imageStretch.IsStretch(),
                                    ShowAlternateText = false,
                                    Source = backgroundImage.Source
                            };
                // The image is sized against this gadget's Width and Height rather than the
                // template page size, with no rotation.
                UpdateImageSize(image, Width, Height, backgroundImage, imageStretch, ImageRotation.Degrees0);

                ret.AddChild(image);
            }

            var childrenContainer = new LiveTemplateCanvasView(Children) { Width = Width, Height = Height };
            ret.AddChild(childrenContainer);
            View = ret;
        }


        /// <summary>
        /// Returns the hash computed in the constructor; a mirrored child template calls this on
        /// its provider and XORs the result into its own hash.
        /// </summary>
        public int CreateMirroringHash()
        {
            return m_MirroringHash;
        }
        /// <summary>
        /// Disposes only the children that implement IDisposable. Children is not null here because
        /// InitializeChildren falls back to an empty array.
        /// </summary>
        public void Dispose()
        {
            foreach (var child in Children.OfType<IDisposable>())
                child.Dispose();
        }

        #endregion


        #region Utility methods

        /// <summary>
        /// Returns null when there is no link, when the reference is unresolved, or when its
        /// document is not an HmiGraphicTemplate. Otherwise it returns the template's first
        /// GraphicEditorPage, or null if the template has none.
        /// </summary>
        private GraphicEditorPage ResolvePageOrNull()
        {
            var templateReference = TemplateLink?.TemplateReference;
            if (templateReference == null || !templateReference.IsResolved)
                return null;

            var template = templateReference.Element.GetDocument() as HmiGraphicTemplate;
            if (template == null)
                return null;

            var page = template.EditorPages.OfType<GraphicEditorPage>().FirstOrDefault();
            return page;
        }

        #region Mirroring

        private static ILiveMirrorProvider FindMirrorPredecessor(GadgetBase definition)
        {
            return definition is LiveMirroredGadget mirroredDefinition
                    ? mirroredDefinition.MirrorProvider
                    : null;
        }

        /// <summary>
        /// Follows mirrored definitions to their provider's MirrorRoot until it reaches null or a
        /// definition that is not a LiveMirroredGadget; a plain definition is its own root.
        /// </summary>
        private static GadgetBase FindMirrorRoot(GadgetBase definition)
        {
            GadgetBase ret = definition;
            while (ret != null)
            {
                if (!(ret is LiveMirroredGadget liveGadget))
                    break;

                ret = liveGadget.MirrorProvider.MirrorRoot;
            }

            return ret;
        }

        /// <summary>
        /// A null page or a null Gadgets collection yields an empty array, so Children is never
        /// null.
        /// </summary>
        private ILiveGadgetView[] InitializeChildren()
        {
            return SourcePage
                   ?.Gadgets
                   ?.Select(
                           definition =>
                           {
                               return CreateMirroredInstance(definition);
                           })
                   .ToArray() ?? Array.Empty<ILiveGadgetView>();

        }

        /// <summary>
        /// Wraps the page gadget with this view as mirror provider, so the created view sees this
        /// instance as its predecessor, then lets the factory build it on this view's page.
        /// </summary>
        private ILiveGadgetView CreateMirroredInstance(GadgetBase def)
        {
            var mirroredDefinition = new LiveMirroredGadget(def, this);

            var ret = m_Factory.CreateGadgetView(mirroredDefinition, PageView);
            return ret;
        }


        #endregion

        #endregion
    }
}
