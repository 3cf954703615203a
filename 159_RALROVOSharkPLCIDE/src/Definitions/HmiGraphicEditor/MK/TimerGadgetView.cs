/*
 * Renders a timer gadget as a rounded background rectangle with a timer icon, both held in one
 * layout panel. InitializeView builds the two parts, adds them to the panel and makes the panel
 * the gadget's View. Later edits to the wrapped item's name, tooltip, size and position are copied
 * onto the panel. The children are set to stretch, so they are not resized one by one.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.HmiData;
	using RALROVO.SharkPLC.IDE.HmiEditor.MK;
	using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
	using System.Windows;
	using HorizontalAlignment = System.Windows.HorizontalAlignment;
	using VerticalAlignment = System.Windows.VerticalAlignment;
	using RALROVO.Controls.Wpf;

	public class TimerGadgetView : GadgetBaseView
	{
		#region Fields

		/// <summary>
		/// Its fill is taken from Background once, in InitializeView, and the handler below does
		/// not update it.
		/// </summary>
		private RectangleView m_Part_BackgroundRectangle;
		private ImageView m_Part_Image;
		private LayoutPanelView m_Part_LayoutPanel;

		#endregion Fields

		#region Properties

		#endregion Properties

		#region Constructors

		public TimerGadgetView(object parent)
			: this(new GadgetBase("ew_Timer"),
				   parent)
		{ }

		public TimerGadgetView(GadgetBase gadgetBase, object parent)
			: base(gadgetBase, parent)
		{
			GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

			InitializeView();
		}

		#endregion Constructors

		#region Methods

		protected override void InitializeView()
		{
			base.InitializeView();

			// Background is assigned first because the rectangle's fill brush is built from it on
			// the next lines.
			Background = ColorsMK.GadgetBackground;

			m_Part_BackgroundRectangle = new RectangleView(new Rectangle());
			m_Part_BackgroundRectangle.Fill = GadgetBaseView.GetBrush(Background);
			m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
			m_Part_BackgroundRectangle.CornerRadius = 5;

			m_Part_Image = new ImageView(new Image());
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/timer_75x75.png"));
			m_Part_Image.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_Image.VerticalAlignment = VerticalAlignment.Stretch;

			#region Outer Panel

			// Position and size are applied to the outer panel only, and the stretched children
			// take their size from it.
			m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
			m_Part_LayoutPanel.Top = Top;
			m_Part_LayoutPanel.Left = Left;
			m_Part_LayoutPanel.Width = Width;
			m_Part_LayoutPanel.Height = Height;

			// Children are added in this order, rectangle first and image second.
			m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
			m_Part_LayoutPanel.AddChild(m_Part_Image);

			m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
			m_Part_LayoutPanel.MetadataName = Name;
			m_Part_LayoutPanel.MetadataTooltip = Tooltip;

			#endregion Outer Panel

			View = m_Part_LayoutPanel;

			// This is set after View is assigned, so a resulting change notification is not
			// dropped by the View null check below.
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			// Notifications raised before InitializeView has assigned View are skipped.
			if (View == null)
			{
				return;
			}

			// Only these six property names are handled, and any other name leaves the panel
			// untouched.
			if (propertyName.Equals(ItemProperties.NameProperty.Name))
			{
				m_Part_LayoutPanel.MetadataName = Name;
			}
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
			{
				m_Part_LayoutPanel.MetadataTooltip = Tooltip;
			}
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
			{
				// Only the panel is resized here. Unlike the single-image gadgets, no ObjectWidth
				// or ObjectHeight is set.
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

		#endregion Methods
	}
}
