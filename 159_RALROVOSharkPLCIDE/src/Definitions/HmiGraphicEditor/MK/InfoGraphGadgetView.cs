/*
 * Shows an info graph gadget in the HMI graphic editor as a rounded background rectangle and a
 * fixed, centred graph image, both inside one layout panel that becomes the View. The constructor
 * runs InitializeView once to build these parts. Afterwards OnWrappedItemPropertyChanged copies
 * name, tooltip, position and size changes onto the panel. No gadget property feeds the picture,
 * so it stays the same for every instance.
 */
using RALROVO.Core.Extensions;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using System.Windows.Markup;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class InfoGraphGadgetView : GadgetBaseView
	{
		private RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.RectangleView m_Part_BackgroundRectangle;
		private RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.ImageView m_Part_Image;
		private RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.LayoutPanelView m_Part_LayoutPanel;



        #region Constructors and Initialization

        /// <summary>
        /// Builds the view over a new GadgetBase with type id ew_InfoGraph.
        /// </summary>
        public InfoGraphGadgetView(object parent)
		   : this(new GadgetBase("ew_InfoGraph"), parent)
		{
		}

        public InfoGraphGadgetView(GadgetBase gadgetBase, object parent)
		   : base(gadgetBase, parent)
		{
			// Set before InitializeView runs, so any notification it raises arrives while View is
			// still null and is ignored.
			GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
			InitializeView();
		}

		protected override void InitializeView()
		{
			base.InitializeView();

			// Background is assigned first because the rectangle fill below is built from it
			// through GetBrush.
			Background = ColorsMK.GadgetBackground;

			m_Part_BackgroundRectangle = new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.RectangleView(new RALROVO.SharkPLC.IDE.HmiData.Rectangle());
			m_Part_BackgroundRectangle.Fill = GetBrush(Background);
			m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
			m_Part_BackgroundRectangle.CornerRadius = 5;

			m_Part_Image = new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			// The picture is loaded from a fixed pack resource rather than from a gadget property,
			// so it is set only here.
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/graph_75x75.png"));
			m_Part_Image.HorizontalAlignment = HorizontalAlignment.Center;
			m_Part_Image.VerticalAlignment = VerticalAlignment.Center;
			m_Part_Image.ImageStretch = false;

			m_Part_LayoutPanel = new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.LayoutPanelView(new RALROVO.SharkPLC.IDE.HmiData.LayoutPanel());
			// Position and size are copied once; later edits come through
			// OnWrappedItemPropertyChanged.
			m_Part_LayoutPanel.Top = this.Top;
			m_Part_LayoutPanel.Left = this.Left;
			m_Part_LayoutPanel.Width = this.Width;
			m_Part_LayoutPanel.Height = this.Height;
			m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
			m_Part_LayoutPanel.AddChild(m_Part_Image);
			m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
			m_Part_LayoutPanel.MetadataName = Name;
			m_Part_LayoutPanel.MetadataTooltip = Tooltip;


			View = m_Part_LayoutPanel;
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
		}

        #endregion





        protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			// Skips notifications that arrive before InitializeView has created the panel.
			if (View == null)
				return;


			// Only the panel's metadata and geometry follow the gadget. Background is not handled
			// here, so the rectangle keeps the fill given in InitializeView. Each name matches at
			// most one branch; for example, a Top change updates only the panel's Top.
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
}
