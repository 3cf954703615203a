/*
 * Shows a second value-block gadget in the HMI graphic editor as one image from a packaged
 * resource. The constructor turns on the gadget border and then builds the image in
 * InitializeView. The image copies the wrapped item's geometry, name, tooltip and type id and
 * serves as the gadget's View. OnWrappedItemPropertyChanged then mirrors single property changes
 * onto it.
 */
#nullable enable

using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using System.Windows;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class ValueBlock2GadgetView : GadgetBaseView
    {
        /// <summary>
        /// Image part and View; set up in InitializeView and kept current by the change handler.
        /// </summary>
        private ImageView m_Part_Image;

        /// <summary>
        /// Wraps a new GadgetBase with the "ew_ValueBlock2_Oceanic" type id, which InitializeView
        /// copies into GadgetName.
        /// </summary>
        public ValueBlock2GadgetView(object parent) : this(new GadgetBase("ew_ValueBlock2_Oceanic"), parent) { }

        public ValueBlock2GadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            // Create virtual (no wrapped item) image element.
            m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/valueBlock2_75x30.png"));
            // Initial geometry is taken from the wrapped item; later moves and resizes arrive
            // through the change handler.
            m_Part_Image.Top = Top;
            m_Part_Image.Left = Left;
            m_Part_Image.Width = Width;
            m_Part_Image.Height = Height;
            m_Part_Image.MetadataName = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            m_Part_Image.GadgetName = WrappedItem.TypeId;

            View = m_Part_Image;

            // Set last, once View refers to the image.
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // View is only assigned after m_Part_Image has been created, so this check keeps early
            // changes away from an unbuilt part.
            if (View == null)
                return;

            // Matching is exact and case-sensitive; names other than these six are passed to the
            // base handler only.
            if (propertyName.Equals(ItemProperties.NameProperty.Name))
                m_Part_Image.MetadataName = Name;

            else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
                m_Part_Image.MetadataTooltip = Tooltip;

            else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // Width and ObjectWidth get the same value, as do Height and ObjectHeight below.
                m_Part_Image.Width = Width;
                m_Part_Image.ObjectWidth = Width;
            }
            else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_Image.Height = Height;
                m_Part_Image.ObjectHeight = Height;
            }
            else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
                m_Part_Image.Top = Top;

            else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
                m_Part_Image.Left = Left;
        }
    }
}
