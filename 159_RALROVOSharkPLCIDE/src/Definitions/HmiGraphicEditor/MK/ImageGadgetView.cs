/*
 * Shows an image gadget in the HMI graphic editor as one layout panel that holds a single image
 * view. The constructor runs InitializeView, which builds the image, resolves its source through
 * UpdateImage, wraps the image in the panel and makes the panel the View. Later changes on the
 * wrapped gadget are copied onto the panel. A change of image source resolves the resource again.
 * While a resource is resolved, a subscription keeps the shown picture in step with it.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using System.Windows.Markup;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class ImageGadgetView : GadgetBaseView
	{
		private RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.ImageView m_Part_Image;
		private RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.LayoutPanelView m_Part_LayoutPanel;
		/// <summary>
		/// Subscription handle returned for the current image resource. At most one is held, and it
		/// is disposed before a new one is taken and when the view is disposed.
		/// </summary>
		private IDisposable m_ImageResourceSubscription;



		#region Constructors and Initialization

		/// <summary>
		/// Builds the view over a new GadgetBase with type id ew_Image.
		/// </summary>
		public ImageGadgetView(object parent)
		   : this(new GadgetBase("ew_Image"), parent)
		{
		}

        public ImageGadgetView(GadgetBase gadgetBase, object parent)
		   : base(gadgetBase, parent)
		{
			// This is set before InitializeView runs. Any change notification it raises therefore
			// finds View still null and is ignored by OnWrappedItemPropertyChanged.
			GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
			InitializeView();
		}

		protected override void InitializeView()
		{
			base.InitializeView();

			m_Part_Image = new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
			m_Part_Image.HorizontalAlignment = HorizontalAlignment.Stretch;
			m_Part_Image.VerticalAlignment = VerticalAlignment.Stretch;
			m_Part_Image.ImageStretch = false;
			// Runs before the panel exists, which works because UpdateImage only touches
			// m_Part_Image, created just above.
			UpdateImage();

			m_Part_LayoutPanel = new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.LayoutPanelView(new RALROVO.SharkPLC.IDE.HmiData.LayoutPanel());
			// Position and size are copied once here; later changes arrive through
			// OnWrappedItemPropertyChanged.
			m_Part_LayoutPanel.Top = this.Top;
			m_Part_LayoutPanel.Left = this.Left;
			m_Part_LayoutPanel.Width = this.Width;
			m_Part_LayoutPanel.Height = this.Height;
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

			// Guards against notifications that arrive before InitializeView has built the panel.
			if (View == null)
				return;


			// Each name matches at most one branch. For example, a Width change copies only Width
			// to the panel, and names not listed are left to the base class.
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
			else if (propertyName.Equals(EwMkGadgetProperties.ImageSourceProperty.Name))
			{
				UpdateImage();
			}
		}

		private void UpdateImage()
		{
			// If the reference is null or the manager returns no resource, m_ImageResource stays
			// null. Any earlier subscription is then dropped and the image is cleared.
			ItemReference itemReference = EwMkGadgetProperties.ImageSourceProperty.Get(WrappedItem);
			HmiImageResource? m_ImageResource = null;
			if (itemReference is not null)
            {
				m_ImageResource = HmiResourcesManager.Current.GetImageResource(itemReference);
            }

			if (m_ImageResource is null)
            {
				DisposeImageResourceSubscription();
            }

			if (m_ImageResource is not null)
			{
				DisposeImageResourceSubscription();
				// The old subscription is disposed first, so only the handler for the current
				// resource stays attached. The handler checks m_Part_Image for null because
				// OnDisposing clears that field before releasing the subscription.
				m_ImageResourceSubscription = m_ImageResource.AddPropertyChangedHandler(obj =>
				{
					if (m_Part_Image is not null)
					{
						m_Part_Image.Source = m_ImageResource.Source;
					}
				}, "Image");

				// Applies the resource's current source now rather than waiting for a change
				// notification.
				m_Part_Image.Source = m_ImageResource.Source;
			}
			else
			{
				m_Part_Image.Source = null;
			}
		}

		private void DisposeImageResourceSubscription()
        {
			m_ImageResourceSubscription?.Dispose();
			m_ImageResourceSubscription = null;
        }

        #region Disposing

        protected override void OnDisposing()
		{
			// The image source is cleared and the field nulled before the subscription is
			// released, and base disposing runs last.
			m_Part_Image?.SetImageSource(null);
			m_Part_Image = null;
			DisposeImageResourceSubscription();

			base.OnDisposing();
		}

		#endregion
	}
}
