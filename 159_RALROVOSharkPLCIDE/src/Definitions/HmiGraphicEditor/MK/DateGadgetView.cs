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
	/// Code behind for "ew_Date" Gadget.
	/// </summary>
	public class DateGadgetView : GadgetBaseView
	{
		#region Private parts variables
		ImageView m_Part_Image;
		#endregion

		#region Constructors
		public DateGadgetView(object parent)
			: this(new GadgetBase("ew_Date"), parent)
		{
		}

		public DateGadgetView(GadgetBase gadgetBase, object parent)
			: base(gadgetBase, parent)
		{
			// The border flag is set before InitializeView, so it is already on the wrapped item
			// when the parts are built.
			GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
			InitializeView();
		}
		#endregion


		#region Private methods
		protected override void InitializeView()
		{
			base.InitializeView();

			#region Example of the part creation
			// Creation of Image part
			m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			// The preview is loaded from a pack URI in the HmiEditor.MK assembly; the file name
			// carries the image's pixel size.
			m_Part_Image.SetImageSource(RALROVO.Controls.Wpf.BitmapHelpers.TryGetBitmapImage(String.Format("pack://application:,,,/{0};component/Resources/Images/{1}", "RALROVO.SharkPLC.IDE.HmiEditor.MK", "date_120x30.png")));
			// Set layout for part
			// It is recommended to use just Top and Left propertie for "graphic only parts" - nonfunctional parts of gadget 
			m_Part_Image.Top = base.Top;
			m_Part_Image.Left = base.Left;
			m_Part_Image.Width = base.Width;					
			m_Part_Image.Height = base.Height;
			m_Part_Image.MetadataName = base.Name;
			m_Part_Image.MetadataTooltip = base.Tooltip;
			m_Part_Image.GadgetName = base.WrappedItem.TypeId;
			//Add parts to view
			View = m_Part_Image;

			#endregion
			// Auto size update is switched on only after View is assigned, so it acts on a
			// finished image part.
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
			// The base handler runs first, so Name, Tooltip and the layout values read below
			// already hold the new value.
			base.OnWrappedItemPropertyChanged(propertyName);
			// Changes raised before InitializeView has assigned View are ignored, since the image
			// part does not exist yet.
			if (View == null)
				return;
			// Only one property is handled per call; names not listed here leave the image
			// unchanged.
			if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name))
			{
				m_Part_Image.MetadataName = Name;
			}
			else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
			{
				m_Part_Image.MetadataTooltip = Tooltip;
			}
			else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
			{
				// Both Width and ObjectWidth are updated so the image and its object size stay
				// equal to the gadget width.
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
		#endregion
	}
}
