/*
 * Builds the editor views for five gadgets of the Oceanic set, each showing a fixed bitmap that
 * tracks the wrapped gadget's position, size, name and tooltip. Each class follows the same call
 * order: the full constructor sets the border flag on the wrapped item and calls InitializeView,
 * which builds the visual part from the gadget's current values and publishes it as View.
 * OnWrappedItemPropertyChanged then copies each later property change onto that same part by
 * property name. Four views use a single ImageView; AutoModeIndicatorGadgetView places a rounded
 * background rectangle and an image inside a LayoutPanelView.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    /// <summary>
    /// Shows the gadget as one bitmap whose geometry and metadata are kept equal to the wrapped
    /// gadget's.
    /// </summary>
    public class AnalogClock11GadgetView : GadgetBaseView
    {
		/// <summary>
		/// The only visual part; it is null until InitializeView runs, then becomes View and is the
		/// target of every later property update.
		/// </summary>
		private ImageView m_Part_Image;

        /// <summary>
        /// Creates a fresh GadgetBase of this type id and passes it to the full constructor, so a
        /// view built this way always wraps a new item.
        /// </summary>
        public AnalogClock11GadgetView(Object parent) : this(new GadgetBase("ew_AnalogClock11_Oceanic"), parent) { }

		public AnalogClock11GadgetView(GadgetBase gadgetBase, Object parent) : base(gadgetBase, parent)
        {
            // The border flag is set on the wrapped item, not on the view part, before the part
            // exists.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            // The part is created here rather than in the base constructor, so it becomes non-null
            // only once this call returns.
            InitializeView();
        }

		protected override void InitializeView()
        {
			// Base setup runs first, so the gadget values read below (Top, Width, Name and so on)
			// come after it.
			base.InitializeView();
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/analogClock11_165x165.png"));
			// Geometry is copied once here; later moves and resizes reach the part only through
			// OnWrappedItemPropertyChanged.
			m_Part_Image.Top = Top; 
			m_Part_Image.Left = Left; 
			m_Part_Image.Width = Width; 
			m_Part_Image.Height = Height; 
			m_Part_Image.MetadataName = Name; 
			m_Part_Image.MetadataTooltip = Tooltip; 
			// With the one-argument constructor this is "ew_AnalogClock11_Oceanic".
			m_Part_Image.GadgetName = WrappedItem.TypeId;
			// View is assigned only after the part is fully set up; the property handler relies on
			// it being non-null.
			View = m_Part_Image;
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

		protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
			// The base handler runs before this view copies the change onto its own part.
			base.OnWrappedItemPropertyChanged(propertyName);
            // Returns early while the part is not yet built, since every branch below writes to
            // m_Part_Image.
            if (View == null) return;

			// Only the first matching name is handled; names outside these six are ignored. For
			// example, a "Width" change writes both Width and ObjectWidth of the image.
			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
				m_Part_Image.MetadataName = Name;
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
				m_Part_Image.MetadataTooltip = Tooltip;
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name)) {
				// A resize writes both Width and ObjectWidth, while InitializeView writes only
				// Width.
				m_Part_Image.Width = Width; 
				m_Part_Image.ObjectWidth = Width;
			}
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name)) {
				m_Part_Image.Height = Height; 
				m_Part_Image.ObjectHeight = Height;
			}
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
				m_Part_Image.Top = Top; 
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
				m_Part_Image.Left = Left; 
        }
	}

    /// <summary>
    /// Same structure as AnalogClock11GadgetView, differing only in type id and bitmap.
    /// </summary>
    public class AnalogClock16GadgetView : GadgetBaseView
    {
		private ImageView m_Part_Image;

        /// <summary>
        /// The type id here is "ew_AnalogClock16_Oceanic", which also becomes the image's
        /// GadgetName.
        /// </summary>
        public AnalogClock16GadgetView(Object parent) : this(new GadgetBase("ew_AnalogClock16_Oceanic"), parent) { }

		public AnalogClock16GadgetView(GadgetBase gadgetBase, Object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

		protected override void InitializeView()
        {
			base.InitializeView();
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/analogClock16_240x240.png"));
			m_Part_Image.Top = Top; 
			m_Part_Image.Left = Left; 
			m_Part_Image.Width = Width; 
			m_Part_Image.Height = Height; 
			m_Part_Image.MetadataName = Name; 
			m_Part_Image.MetadataTooltip = Tooltip; 
			m_Part_Image.GadgetName = WrappedItem.TypeId;
			View = m_Part_Image;
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

		protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
			base.OnWrappedItemPropertyChanged(propertyName);
            // Guards against updates before InitializeView has assigned View and the image.
            if (View == null) return;

			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
				m_Part_Image.MetadataName = Name;
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
				m_Part_Image.MetadataTooltip = Tooltip;
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name)) {
				m_Part_Image.Width = Width; 
				// Both width values change together on a resize, as in the other single-image
				// views.
				m_Part_Image.ObjectWidth = Width;
			}
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name)) {
				m_Part_Image.Height = Height; 
				m_Part_Image.ObjectHeight = Height;
			}
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
				m_Part_Image.Top = Top; 
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
				m_Part_Image.Left = Left; 
        }
	}

    /// <summary>
    /// Draws a rounded background rectangle with an image inside a layout panel; only the panel
    /// carries the gadget's position, size and metadata.
    /// </summary>
    public class AutoModeIndicatorGadgetView : GadgetBaseView
    {
		/// <summary>
		/// Fills the whole panel as the gadget background.
		/// </summary>
		private RectangleView m_Part_BackgroundRectangle;
		private ImageView m_Part_Image;
		/// <summary>
		/// Root of the view; it holds both children and receives every geometry and metadata
		/// update.
		/// </summary>
		private LayoutPanelView m_Part_LayoutPanel;

        public AutoModeIndicatorGadgetView(Object parent) : this(new GadgetBase("ew_AutoModeIndicator_Oceanic"), parent) { }

		public AutoModeIndicatorGadgetView(GadgetBase gadgetBase, Object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

		protected override void InitializeView()
        {
			base.InitializeView();
			m_Part_BackgroundRectangle = new RectangleView(new RALROVO.SharkPLC.IDE.HmiData.Rectangle());
			// The fill brush comes from the Oceanic brush set rather than from a gadget property,
			// so it does not change with edits.
			m_Part_BackgroundRectangle.Fill = RALROVO.SharkPLC.IDE.HmiEditor.MK.BrushesMK_Oceanic.GadgetBackground;
			// Both children stretch instead of taking explicit geometry, so resizing the panel
			// alone resizes them.
			m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
			m_Part_BackgroundRectangle.CornerRadius = 5;
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/autoModeIndicator_75x75.png"));
			m_Part_Image.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_Image.VerticalAlignment = VerticalAlignment.Stretch;
			m_Part_LayoutPanel = new LayoutPanelView(new RALROVO.SharkPLC.IDE.HmiData.LayoutPanel());
			m_Part_LayoutPanel.Top = Top; 
			m_Part_LayoutPanel.Left = Left; 
			m_Part_LayoutPanel.Width = Width; 
			m_Part_LayoutPanel.Height = Height;
			// The rectangle is added before the image.
			m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
			m_Part_LayoutPanel.AddChild(m_Part_Image);
			// Name, tooltip and type id are set on the panel, the published View, rather than on
			// its children.
			m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
			m_Part_LayoutPanel.MetadataName = Name; 
			m_Part_LayoutPanel.MetadataTooltip = Tooltip;
			View = m_Part_LayoutPanel;
			// Set only after View exists, as in the other views.
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

		protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
			base.OnWrappedItemPropertyChanged(propertyName);
            // Guards against updates before the panel has been built.
            if (View == null) return;

			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
				m_Part_LayoutPanel.MetadataName = Name;
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
				m_Part_LayoutPanel.MetadataTooltip = Tooltip;
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
				m_Part_LayoutPanel.Width = Width; 
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
				m_Part_LayoutPanel.Height = Height; 
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
				m_Part_LayoutPanel.Top = Top; 
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
				m_Part_LayoutPanel.Left = Left; 
        }
	}

    /// <summary>
    /// Single-image view with the same construction and update path as AnalogClock11GadgetView.
    /// </summary>
    public class BarDigitalSetterGadgetView : GadgetBaseView
    {
		private ImageView m_Part_Image;

        /// <summary>
        /// The type id "ew_BarDigitalSetter_Oceanic" selects this gadget kind when no GadgetBase is
        /// supplied.
        /// </summary>
        public BarDigitalSetterGadgetView(Object parent) : this(new GadgetBase("ew_BarDigitalSetter_Oceanic"), parent) { }

		public BarDigitalSetterGadgetView(GadgetBase gadgetBase, Object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

		protected override void InitializeView()
        {
			base.InitializeView();
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/barDigitalSetter_120x45.png"));
			m_Part_Image.Top = Top; 
			m_Part_Image.Left = Left; 
			m_Part_Image.Width = Width; 
			m_Part_Image.Height = Height; 
			m_Part_Image.MetadataName = Name; 
			m_Part_Image.MetadataTooltip = Tooltip; 
			m_Part_Image.GadgetName = WrappedItem.TypeId;
			View = m_Part_Image;
			// Marks the wrapped item for automatic size updates once the image is in place.
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

		protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
			base.OnWrappedItemPropertyChanged(propertyName);
            if (View == null) return;

			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
				m_Part_Image.MetadataName = Name;
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
				m_Part_Image.MetadataTooltip = Tooltip;
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name)) {
				m_Part_Image.Width = Width; 
				// Width and ObjectWidth stay equal after every width change.
				m_Part_Image.ObjectWidth = Width;
			}
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name)) {
				m_Part_Image.Height = Height; 
				m_Part_Image.ObjectHeight = Height;
			}
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
				m_Part_Image.Top = Top; 
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
				m_Part_Image.Left = Left; 
        }
	}

    /// <summary>
    /// Single-image view with the same construction and update path as AnalogClock11GadgetView.
    /// </summary>
    public class BipolarDynamicBarGraphGadgetView : GadgetBaseView
    {
		private ImageView m_Part_Image;

        /// <summary>
        /// The type id "ew_BipolarDynamicBarGraph_Oceanic" is stored on the new GadgetBase and
        /// later copied to the image's GadgetName.
        /// </summary>
        public BipolarDynamicBarGraphGadgetView(Object parent) : this(new GadgetBase("ew_BipolarDynamicBarGraph_Oceanic"), parent) { }

		public BipolarDynamicBarGraphGadgetView(GadgetBase gadgetBase, Object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

		protected override void InitializeView()
        {
			base.InitializeView();
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/bipolarDynamicBarGraph_75x210.png"));
			m_Part_Image.Top = Top; 
			m_Part_Image.Left = Left; 
			m_Part_Image.Width = Width; 
			m_Part_Image.Height = Height; 
			m_Part_Image.MetadataName = Name; 
			m_Part_Image.MetadataTooltip = Tooltip; 
			m_Part_Image.GadgetName = WrappedItem.TypeId;
			View = m_Part_Image;
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

		protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
			base.OnWrappedItemPropertyChanged(propertyName);
            // Returns without any update while View is still null.
            if (View == null) return;

			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
				m_Part_Image.MetadataName = Name;
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
				m_Part_Image.MetadataTooltip = Tooltip;
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name)) {
				m_Part_Image.Width = Width; 
				// Keeps ObjectWidth equal to the gadget width after a resize.
				m_Part_Image.ObjectWidth = Width;
			}
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name)) {
				m_Part_Image.Height = Height; 
				// Keeps ObjectHeight equal to the gadget height after a resize.
				m_Part_Image.ObjectHeight = Height;
			}
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
				m_Part_Image.Top = Top; 
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
				m_Part_Image.Left = Left; 
        }
	}
}
