/*
 * Gives the primary button gadget its Oceanic look on top of the shared button view. The
 * background hook uses the gradient gadget brush, the text hook paints the label white, and the
 * icon hook sizes the gadget from the chosen icon. Each hook calls its base version first, so the
 * part it recolours already exists.
 */
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using System.Windows;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;

using BrushesMK_Oceanic = RALROVO.SharkPLC.IDE.HmiEditor.MK.BrushesMK_Oceanic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class PrimaryButtonGadgetView : ButtonGadgetBaseView
    {
        public PrimaryButtonGadgetView(object parent) : this(new GadgetBase("ew_PrimaryButton_Oceanic"), parent)
        {
        }

        public PrimaryButtonGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
        }

        protected override void InitializeView_Part_BackgroundRectangle()
        {
            base.InitializeView_Part_BackgroundRectangle();
            m_Part_BackgroundRectangle.Fill = BrushesMK_Oceanic.GadgetBackgroundGradient;
        }

        protected override void InitializeView_Part_TextBlock()
        {
            base.InitializeView_Part_TextBlock();          
            m_Part_TextBlock.Color = BrushesMK_Oceanic.White;
        }

        protected override void UpdateGadget_Icon()
        {
            // The icon is looked up by the id on the wrapped item; when none is found, the image
            // source is set to null and the default sizes apply.
            IconInfo iconInfo = IconManager.Current.GetIconInfo(EwMkGadgetProperties.IconIdProperty.Get(WrappedItem));
            m_Part_Image.SetImageSource(iconInfo?.Image);

            if(iconInfo != null)
            {
                // A 2 by 2 icon is given one extra grid unit each way, so with grid size 12 the
                // gadget is 36 by 36 around a 24 by 24 image. Other icons make the gadget exactly
                // the icon's size.
                if (iconInfo.GridWidth == 2 && iconInfo.GridHeight == 2)
                {
                    Width = 3 * WrappedItem.GetGridSize();
                    Height = 3 * WrappedItem.GetGridSize();
                }
                else
                {                                                 
                    Width = iconInfo.GridWidth * WrappedItem.GetGridSize();
                    Height = iconInfo.GridHeight * WrappedItem.GetGridSize();
                }
                // The image is always sized to the icon's own grid size through
                // SetSize_Part_Image, whichever branch set the gadget size.
                SetSize_Part_Image(iconInfo.GridWidth * WrappedItem.GetGridSize(), iconInfo.GridHeight * WrappedItem.GetGridSize());
            }
            else
            {
                // With no icon, only the gadget falls back to its defaults; the image size is not
                // changed here.
                Width = GadgetProperties.WidthProperty.DefaultValue;
                Height = GadgetProperties.HeightProperty.DefaultValue;
            }
        }
    }
}
