using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    // The editor views of the standard set's gadgets that never came, written from
    // their definitions (EwMkGraphicGadgetDefinitions) and the factory that makes a view through
    // its (gadget, parent) constructor. Where the Oceanic set has the same gadget, the standard
    // view is the Oceanic one (as the two sets' vertical text indicators are).

    public class AutoModeIndicatorGadgetView : Oceanic.AutoModeIndicatorGadgetView
    {
        public AutoModeIndicatorGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }
    }

    public class AnalogClock11GadgetView : Oceanic.AnalogClock11GadgetView
    {
        public AnalogClock11GadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }
    }

    public class BipolarDynamicBarGraphGadgetView : Oceanic.BipolarDynamicBarGraphGadgetView
    {
        public BipolarDynamicBarGraphGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }
    }

    public class HorizontalTextIndicatorGadgetView : Oceanic.HorizontalTextIndicatorGadgetView
    {
        public HorizontalTextIndicatorGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }
    }

    /// <summary>
    /// A gadget previewed as one picture that follows the gadget's name, tooltip, size and
    /// position, and is read again when <see cref="ImageProperty"/> changes.
    /// </summary>
    public abstract class ImagePreviewGadgetView : GadgetBaseView
    {
        protected ImageView m_Part_Image;

        protected ImagePreviewGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        /// <summary>The property the picture is read from.</summary>
        protected abstract PropertyDefinitionBase ImageProperty { get; }

        /// <summary>Shows the picture of the gadget's current <see cref="ImageProperty"/>.</summary>
        protected abstract void UpdateImage();

        protected override void InitializeView()
        {
            base.InitializeView();
            m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image())
            {
                Top = Top,
                Left = Left,
                Width = Width,
                Height = Height,
                MetadataName = Name,
                MetadataTooltip = Tooltip,
                GadgetName = WrappedItem.TypeId
            };
            UpdateImage();
            View = m_Part_Image;
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            if (View == null) return;

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
                m_Part_Image.MetadataName = Name;
            else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
                m_Part_Image.MetadataTooltip = Tooltip;
            else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
                m_Part_Image.Width = Width;
            else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
                m_Part_Image.Height = Height;
            else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
                m_Part_Image.Top = Top;
            else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
                m_Part_Image.Left = Left;
            else if (propertyName.Equals(ImageProperty.Name))
                UpdateImage();
        }
    }

    /// <summary>The fixed icon (<see cref="EwMkGadgetProperties.IconIdProperty"/>) from the icon catalogue.</summary>
    public class IconStaticGadgetView : ImagePreviewGadgetView
    {
        public IconStaticGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }

        protected override PropertyDefinitionBase ImageProperty => EwMkGadgetProperties.IconIdProperty;

        protected override void UpdateImage() =>
            m_Part_Image.SetImageSource(IconManager.Current.GetIconInfo(EwMkGadgetProperties.IconIdProperty.Get(WrappedItem))?.Image);
    }

    /// <summary>The icon of the default state mapping (else the first).</summary>
    public class IconDynamicGadgetView : ImagePreviewGadgetView
    {
        public IconDynamicGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }

        protected override PropertyDefinitionBase ImageProperty => EwMkGadgetProperties.StateMappingsProperty;

        protected override void UpdateImage()
        {
            var mappings = EwMkGadgetProperties.StateMappingsProperty.Get(WrappedItem);
            var mapping = mappings?.FirstOrDefault(m => m.IsDefaultState) ?? mappings?.FirstOrDefault();
            m_Part_Image.SetImageSource(mapping == null ? null : IconManager.Current.GetIconInfo(mapping.IconId)?.Image);
        }
    }

    /// <summary>The image resource of the default image state mapping (else the first).</summary>
    public class ImageDynamicGadgetView : ImagePreviewGadgetView
    {
        public ImageDynamicGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent) { }

        protected override PropertyDefinitionBase ImageProperty => EwMkGadgetProperties.ImageStateMappingsProperty;

        protected override void UpdateImage()
        {
            var mappings = EwMkGadgetProperties.ImageStateMappingsProperty.Get(WrappedItem);
            var source = (mappings?.FirstOrDefault(m => m.IsDefaultState) ?? mappings?.FirstOrDefault())?.ImageSource;
            m_Part_Image.Source = source == null ? null : HmiResourcesManager.Current.GetImageResource(source)?.Source;
        }
    }
}
