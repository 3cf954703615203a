/*
 * Displays the Oceanic horizontal analog setter in the HMI graphic editor as a single image bound
 * to the wrapped gadget item. Unlike a fixed-image gadget, the picture is one of two cached
 * bitmaps, chosen by the item's DisplayIcons flag. InitializeView creates the ImageView, selects
 * the bitmap through UpdateImage and publishes the ImageView as View. OnWrappedItemPropertyChanged
 * then syncs name, tooltip, size and position. A DisplayIcons change reselects the bitmap.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Windows.Media.Imaging;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    /// <summary>
    /// HorizontalAnalogSetter View
    /// </summary>
    public class HorizontalAnalogSetterView
      : GadgetBaseView
    {
        #region Constructors

        /// <summary>
        /// Creates a new GadgetBase with the Oceanic horizontal analog setter type id and chains to
        /// the full constructor.
        /// </summary>
        public HorizontalAnalogSetterView(Object parent)
            : this(new GadgetBase("ew_HorizontalAnalogSetter_Oceanic"), parent)
        { }

        public HorizontalAnalogSetterView(GadgetBase gadgetBase, Object parent)
            : base(gadgetBase, parent)
        {
            // Show the border when gadget selected, TRUE by default
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        #endregion Constructors

        #region Protected/Private Members

        #region Nested Classes
        #endregion Nested Classes

        #region Children

        /// <summary>
        /// Holds the single image shown for this gadget; UpdateImage and the property handler both
        /// write to it.
        /// </summary>
        private ImageView m_Part_Image;

        #endregion Children


        /// <summary>
        /// Called from the constructor; base setup runs first, then the image is built and filled
        /// from the item's current values.
        /// </summary>
        protected override void InitializeView()
        {
            base.InitializeView();
            m_Part_Image = new ImageView(new Image());

            // Must follow the creation of m_Part_Image, since UpdateImage sets the source on that
            // object.
            UpdateImage();
            m_Part_Image.Top = Top;
            m_Part_Image.Left = Left;
            m_Part_Image.Width = Width;
            m_Part_Image.Height = Height;
            m_Part_Image.MetadataName = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            m_Part_Image.GadgetName = WrappedItem.TypeId;
            // View is assigned only after the image is complete, and auto size update is enabled
            // after that.
            View = m_Part_Image;

            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        /// <summary>
        /// Reads DisplayIcons from the wrapped item on each call: true selects the icons bitmap and
        /// false the no-icons bitmap. It swaps only the image source, so size and position stay as
        /// they were.
        /// </summary>
        private void UpdateImage()
        {
            BitmapImage image = EwMkGadgetProperties.DisplayIconsProperty.Get(WrappedItem) ? m_HorizontalAnalogSetterBitmapImage_Icons : m_HorizontalAnalogSetterBitmapImage_NoIcons;
            m_Part_Image.SetImageSource(image);
        }


        /// <summary>
        /// Base handling runs first, then propertyName is matched case-sensitively and must be
        /// non-null. Only the first matching branch runs.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (View == null) { return; }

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
                // Width and Height also set ObjectWidth/ObjectHeight, while Top and Left only move
                // the image.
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
                // Switching DisplayIcons on the item swaps the shown bitmap without rebuilding the
                // image.
                UpdateImage();
            }
        }

        #region Resources

        /// <summary>
        /// Static, so each bitmap is loaded once per type and shared by every instance. Static
        /// initializers run before the first instance constructor, so UpdateImage already sees them
        /// during construction.
        /// </summary>
        private static BitmapImage m_HorizontalAnalogSetterBitmapImage_Icons = BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/horizontalAnalogSetter_180x45_Icons.png");
        private static BitmapImage m_HorizontalAnalogSetterBitmapImage_NoIcons = BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/horizontalAnalogSetter_180x45_NoIcons.png");

        #endregion Resources

        #endregion Protected/Private Members
    }
}
