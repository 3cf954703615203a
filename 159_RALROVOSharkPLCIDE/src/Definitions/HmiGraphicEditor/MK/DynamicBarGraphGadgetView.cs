/*
 * Builds the editor view for the "ew_DynamicBarGraph" gadget as a layout panel holding a rounded
 * background rectangle with a bar graph image over it. The full constructor sets the gadget's
 * flags and calls InitializeView, which creates the parts and assigns the panel to View. Later
 * property changes on the wrapped gadget are copied onto the panel by
 * OnWrappedItemPropertyChanged, which relies on m_Part_LayoutPanel having been created by
 * InitializeView first.
 */
using System;
using System.Windows;

using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;

using CM = RALROVO.SharkPLC.IDE.HmiEditor.MK.ColorsMK;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
	/// <summary>
	/// Code behind for "ew_DynamicBarGraph" Gadget.
	/// </summary>
	public class DynamicBarGraphGadgetView : GadgetBaseView
	{
		#region Private parts variables
		/// <summary>
		/// Child parts kept so the property change handler can update them; only the layout panel
		/// is touched after creation.
		/// </summary>
		RectangleView m_Part_BackgroundRectangle;
		ImageView m_Part_Image;
		LayoutPanelView m_Part_LayoutPanel;
		#endregion

		#region Constructors
		public DynamicBarGraphGadgetView(object parent)
			: this(new GadgetBase("ew_DynamicBarGraph"), parent)
		{
		}

		public DynamicBarGraphGadgetView(GadgetBase gadgetBase, object parent)
			: base(gadgetBase, parent)
		{
			// Runs before InitializeView, so any property change this raises reaches the handler
			// while View is still null and is skipped there.
			GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
			InitializeView();
		}
		#endregion


		#region Private methods
		protected override void InitializeView()
		{
			base.InitializeView();

			#region Example of the part creation
			// Set Gadget Backgrpund
			Background = CM.GadgetBackground;
			// Creation of Rectangle part
			m_Part_BackgroundRectangle = new RectangleView(new RALROVO.SharkPLC.IDE.HmiData.Rectangle());
			// The fill is taken once from the Background value set just above.
			m_Part_BackgroundRectangle.Fill = GetBrush(Background);
			m_Part_BackgroundRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			m_Part_BackgroundRectangle.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			m_Part_BackgroundRectangle.CornerRadius = 5;
			// Creation of Image part
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			// Builds a pack URI to an image resource inside the named assembly.
			m_Part_Image.SetImageSource(RALROVO.Controls.Wpf.BitmapHelpers.TryGetBitmapImage(String.Format("pack://application:,,,/{0};component/Resources/Images/{1}", "RALROVO.SharkPLC.IDE.HmiEditor.MK", "dynamicBarGraph_75x210.png")));
			// Stretch lets the image follow the panel's size, so resizing only needs to touch the
			// panel.
			m_Part_Image.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			m_Part_Image.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			// Creation of LayoutPanel part
			m_Part_LayoutPanel = new LayoutPanelView(new RALROVO.SharkPLC.IDE.HmiData.LayoutPanel());
			// Set layout for part
			m_Part_LayoutPanel.Top = base.Top;
			m_Part_LayoutPanel.Left = base.Left;
			m_Part_LayoutPanel.Width = base.Width;
			m_Part_LayoutPanel.Height = base.Height;
			// The rectangle is added before the image.
			m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
			m_Part_LayoutPanel.AddChild(m_Part_Image);
			// Set metadata
			m_Part_LayoutPanel.GadgetName = base.WrappedItem.TypeId;
			m_Part_LayoutPanel.MetadataName = base.Name;
			m_Part_LayoutPanel.MetadataTooltip = base.Tooltip;
			// Set LayoutPanel part as result - root part for visual aspect
			View = m_Part_LayoutPanel;
			#endregion
			// Set only after View exists, so the handler can update the panel.
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
		}

		/// <summary>
		/// Handles the propertes change methode - raised in GadgetBase.
		/// OnWrappedItemPropertyChanged(...)
		/// Enable to control responses on all propertu changes in gadget.
		/// </summary>
		/// <param name="propertyName"></param>
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);
			// Guards calls made before InitializeView has created the parts.
			if (View == null)
				return;
			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
			{
				m_Part_LayoutPanel.MetadataName = Name;
			}
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
			{
				m_Part_LayoutPanel.MetadataTooltip = Tooltip;
			}
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
			{
				// Only the panel is resized; the stretched rectangle and image follow it.
				m_Part_LayoutPanel.Width = Width;
			}
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
			{
				m_Part_LayoutPanel.Height = Height;
			}
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
			{
				m_Part_LayoutPanel.Top = Top;
			}
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
			{
				m_Part_LayoutPanel.Left = Left;
			}

		}
		#endregion
	}
}
