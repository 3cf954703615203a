/*
 * Builds the editor view of an image gadget as a layout panel holding one image element, and keeps
 * both in step with the gadget's properties. Initialization creates the panel with the gadget's
 * position, size and metadata, adds the image and fills it once through UpdateImage. Later
 * property changes update only the affected panel field, or call UpdateImage again for size and
 * image settings. UpdateImage holds a subscription to the current image resource, replacing it
 * when the resource changes, and disposal releases it.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// The editor view of the image gadget ("image": the gadget definitions, the page's
    /// background image, the live pages' background), written from its callers as its live twin
    /// LiveImageGadgetView draws it: a panel holding the image resource's picture, stretched, rotated
    /// and mirrored as the gadget says, following the gadget's and the resource's changes.
    /// </summary>
    public class ImageGadgetView : GadgetBaseView
    {
        private LayoutPanelView m_Part_LayoutPanel;
        private ImageView m_Part_Image;
        private HmiImageResource m_ImageResource;
        /// <summary>
        /// Subscription to the Image property of m_ImageResource; it always belongs to the resource
        /// held in that field.
        /// </summary>
        private IDisposable m_ImageResourceSubscription;

        /// <summary>
        /// Wraps a new gadget built from the string image.
        /// </summary>
        public ImageGadgetView(object parent)
            : this(new GadgetBase("image"), parent)
        {
        }

        public ImageGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            InitializeView();
        }

        /// <summary>The image resource shown (the gadget's image source).</summary>
        public ItemReference Source
        {
            get => GadgetProperties.SourceProperty.Get(WrappedItem);
            set => GadgetProperties.SourceProperty.Set(WrappedItem, value);
        }

        /// <summary>How the picture fills the gadget.</summary>
        public new GadgetImageStretch Stretch
        {
            get => base.Stretch;
            // Writes go to the gadget property, while reads come from the base view's value.
            set => GadgetProperties.StretchProperty.Set(WrappedItem, value);
        }

        /// <summary>
        /// The HMI data is the panel's own item, so InitializeView must have run before this is
        /// called.
        /// </summary>
        public override HmiElement GetHmiData() => m_Part_LayoutPanel.WrappedItem;

        protected override void InitializeView()
        {
            base.InitializeView();

            m_Part_Image = new ImageView(new Image()) { ShowAlternateText = false };
            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel())
            {
                Top = Top,
                Left = Left,
                Width = Width,
                Height = Height,
                GadgetName = WrappedItem.TypeId,
                MetadataName = Name,
                MetadataTooltip = Tooltip,
            };
            // The image is added to the panel before UpdateImage sizes it, and View is set last.
            m_Part_LayoutPanel.AddChild(m_Part_Image);
            UpdateImage();

            View = m_Part_LayoutPanel;
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            // Changes that arrive before InitializeView has set View are ignored, since the panel
            // and image parts do not exist yet.
            if (View == null)
                return;

            if (propertyName == ItemProperties.NameProperty.Name)
                m_Part_LayoutPanel.MetadataName = Name;
            else if (propertyName == GadgetProperties.TooltipProperty.Name)
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            else if (propertyName == GadgetProperties.TopProperty.Name)
                m_Part_LayoutPanel.Top = Top;
            else if (propertyName == GadgetProperties.LeftProperty.Name)
                m_Part_LayoutPanel.Left = Left;
            else if (propertyName == GadgetProperties.WidthProperty.Name || propertyName == GadgetProperties.HeightProperty.Name)
            {
                // Both width and height refresh the image, because its size is computed from the
                // content area.
                m_Part_LayoutPanel.Width = Width;
                m_Part_LayoutPanel.Height = Height;
                UpdateImage();
            }
            else if (propertyName == GadgetProperties.SourceProperty.Name
                || propertyName == GadgetProperties.StretchProperty.Name
                || propertyName == GadgetProperties.SourceRotationProperty.Name
                || propertyName == GadgetProperties.SourceMirrorProperty.Name
                || propertyName == GadgetProperties.ImageHorizontalAlignmentProperty.Name
                || propertyName == GadgetProperties.ImageVerticalAlignmentProperty.Name)
                UpdateImage();
        }

        /// <summary>Shows the image source's picture as the gadget's settings say; none where it names no resource.</summary>
        private void UpdateImage()
        {
            var resource = HmiResourcesManager.Current.GetImageResource(Source);
            // The subscription changes only when a different resource instance comes back, so
            // repeated calls for the same resource do not stack handlers.
            if (!ReferenceEquals(resource, m_ImageResource))
            {
                m_ImageResourceSubscription?.Dispose();
                m_ImageResource = resource;
                // A change of the resource's picture refreshes the whole image. A null resource
                // leaves no subscription.
                m_ImageResourceSubscription = resource?.AddPropertyChangedHandler(_ => UpdateImage(), "Image");
            }

            var rotation = GadgetProperties.SourceRotationProperty.Get(WrappedItem);
            m_Part_Image.Source = resource?.Source;
            m_Part_Image.SetImageSource(resource?.Image as System.Windows.Media.ImageSource);
            m_Part_Image.ImageStretch = Stretch.IsStretch();
            // The rotation is cast to int for the image element but passed unchanged to the size
            // calculation below.
            m_Part_Image.Rotation = (int)rotation;
            m_Part_Image.Mirror = GadgetProperties.SourceMirrorProperty.Get(WrappedItem);
            m_Part_Image.HorizontalAlignment = ImageHorizontalAlignment;
            m_Part_Image.VerticalAlignment = ImageVerticalAlignment;
            // Size is computed last, from the content area, the resource, stretch and rotation.
            UpdateImageSize(m_Part_Image, ContentWidth, ContentHeight, resource, Stretch, rotation);
        }

        protected override void OnDisposing()
        {
            // Releases the resource subscription so the resource no longer calls back into a
            // disposed view.
            m_ImageResourceSubscription?.Dispose();
            m_ImageResourceSubscription = null;
            base.OnDisposing();
        }
    }
}
