/*
 * Renders the second value block gadget in the HMI editor as a single static bitmap. The
 * constructor turns on the gadget border and then creates the image view. Edits to the wrapped
 * item's name, tooltip, size and position are then mirrored onto that image by the property-change
 * handler.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.HmiData;
	using RALROVO.SharkPLC.IDE.HmiEditor.MK;
	using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
	using System;
	using RALROVO.Controls.Wpf;

	public class ValueBlock2GadgetView : GadgetBaseView
	{
		#region Fields

		/// <summary>
		/// The gadget's only visual part, which InitializeView also assigns to View.
		/// </summary>
		private ImageView m_Part_Image;

		#endregion Fields

		#region Properties

		#endregion Properties

		#region Constructors

		public ValueBlock2GadgetView(object parent)
			: this(new GadgetBase("ew_ValueBlock2"),
				   parent)
		{ }

		public ValueBlock2GadgetView(GadgetBase gadgetBase, object parent)
			: base(gadgetBase, parent)
		{
			// This comes before InitializeView, so the border is enabled by the time the view is
			// built.
			GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

			InitializeView();
		}

		#endregion Constructors

		#region Methods

		protected override void InitializeView()
		{
			base.InitializeView();

			#region Outer Panel

			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			// The image is read from an embedded resource of the MK editor assembly through a WPF
			// pack URI.
			m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/valueBlock2_75x30.png"));
			m_Part_Image.Top = Top;
			m_Part_Image.Left = Left;
			m_Part_Image.Width = Width;
			m_Part_Image.Height = Height;
			m_Part_Image.MetadataName = Name;
			m_Part_Image.MetadataTooltip = Tooltip;
			m_Part_Image.GadgetName = WrappedItem.TypeId;

			#endregion Outer Panel

			View = m_Part_Image;

			// This is set once View exists, so any change notification it triggers is not skipped
			// by the View null check.
			GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			// Notifications that arrive before View is assigned have nothing to update and are
			// ignored.
			if (View == null)
			{
				return;
			}

			if (propertyName.Equals(ItemProperties.NameProperty.Name))
			{
				m_Part_Image.MetadataName = Name;
			}
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
			{
				m_Part_Image.MetadataTooltip = Tooltip;
			}
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
			{
				// Both the layout size and the object size are kept equal to the gadget size,
				// while position changes touch only Top or Left. Other property names fall through
				// unhandled.
				m_Part_Image.Width = Width;
				m_Part_Image.ObjectWidth = Width;
			}
			else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
			{
				m_Part_Image.Height = Height;
				m_Part_Image.ObjectHeight = Height;
			}
			else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
			{
				m_Part_Image.Top = Top;
			}
			else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
			{
				m_Part_Image.Left = Left;
			}
		}

		#endregion Methods
	}
}
