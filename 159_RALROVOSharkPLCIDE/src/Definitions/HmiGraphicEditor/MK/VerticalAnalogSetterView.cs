/*
 * Shows the editor view of a vertical analog setter gadget as one of two bitmaps, chosen by the
 * gadget's DisplayIcons property. The constructor sets the border flag and builds an ImageView
 * from the gadget's position, size, name, tooltip and type id. UpdateImage picks the bitmap, both
 * on creation and whenever DisplayIcons changes. The change handler copies later name, tooltip,
 * size and position changes onto the image.
 */
using System;
using RALROVO.SharkPLC.IDE.HmiData;
using S = RALROVO.SharkPLC.IDE.HmiEditor.MK.Resources.Strings;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// WPF View for Image.
    /// </summary>
    public class VerticalAnalogSetterView : GadgetBaseView
    {
        #region Private members
        /// <summary>
        /// The only child view. It is created in InitializeView and used by UpdateImage and the
        /// change handler, so it is null until InitializeView has run.
        /// </summary>
        private ImageView         m_Part_Image;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public VerticalAnalogSetterView(object parent) :
             this(new GadgetBase("ew_VerticalAnalogSetter"), parent)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public VerticalAnalogSetterView(GadgetBase gadgetBase, object parent) :
            base(gadgetBase, parent)
        {
            // Sets the border flag on the wrapped item before the view is built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

            // Called from the constructor after the base constructor has finished and the border
            // flag is set.
            InitializeView();
        }

        /// <summary>
        /// Initializes view.
        /// </summary>
        protected override void InitializeView()
        {

            base.InitializeView();

            // A new, separate HmiData.Image backs the view. The gadget's values stay in
            // WrappedItem.
            m_Part_Image = new ImageView(new HmiData.Image());

            // Must follow the line above, because UpdateImage writes into m_Part_Image. It picks
            // the bitmap from the current DisplayIcons value.
            UpdateImage();

            // Copies the current geometry and metadata so the image starts where the gadget is.
            m_Part_Image.Top            = Top;
            m_Part_Image.Left           = Left;
            m_Part_Image.Width          = Width;
            m_Part_Image.Height         = Height;
            m_Part_Image.MetadataName   = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            m_Part_Image.GadgetName     = WrappedItem.TypeId;

            // View is assigned only after m_Part_Image is ready, which the null check in the
            // change handler relies on.
            View = m_Part_Image;

            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        /// <summary>
        /// These fields are static, so each bitmap is loaded once for the type and shared by every
        /// instance. Static initializers run before the first constructor, so both are ready when
        /// InitializeView calls UpdateImage.
        /// </summary>
        static BitmapImage m_VerticalAnalogSetterBitmapImage_Icons      = BitmapHelpers.TryGetBitmapImage(@"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalAnalogSetter_30x165_Icons.png");
        static BitmapImage m_VerticalAnalogSetterBitmapImage_NoIcons    = BitmapHelpers.TryGetBitmapImage(@"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalAnalogSetter_30x165_NoIcons.png");

        /// <summary>
        /// Sets the image source from the DisplayIcons value. It requires m_Part_Image to be
        /// non-null, so it is called only from InitializeView and after the View check in the
        /// change handler.
        /// </summary>
        private void UpdateImage()
        {
            BitmapImage imageSource;

            // True selects the bitmap with icons and false the one without. Only the reference
            // changes, and no image is loaded here.
            if (EwMkGadgetProperties.DisplayIconsProperty.Get(WrappedItem))
            {
                imageSource = m_VerticalAnalogSetterBitmapImage_Icons;
            }
            else
            {
                imageSource = m_VerticalAnalogSetterBitmapImage_NoIcons;
            }

            m_Part_Image.SetImageSource(imageSource);
        }

        /// <summary>
        /// Handles changes on wrapped item.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Notifications that arrive before View is assigned are dropped. This also keeps
            // UpdateImage from running on a null m_Part_Image.
            if (View == null)
            {
                return;
            }

            // Only the first matching branch runs for each notification.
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
                // Width and ObjectWidth both take the gadget width here, while InitializeView sets
                // only Width.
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
            else if (propertyName.Equals(EwMkGadgetProperties.DisplayIconsProperty.Name))
            {
                // Toggling DisplayIcons swaps between the two cached bitmaps without rebuilding
                // the view.
                UpdateImage();
            }
        }

    }
}
