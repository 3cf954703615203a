/*
 * Gives the link button gadget its Oceanic look on top of the shared button view. The background
 * hook fills the rectangle with the plain gadget background brush, the text hook paints the label
 * white, and the icon hook sizes the gadget from the chosen icon. Each hook runs its base version
 * first, so the part exists before its colour is replaced.
 */
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using System.Windows;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;

using BrushesMK_Oceanic = RALROVO.SharkPLC.IDE.HmiEditor.MK.BrushesMK_Oceanic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class LinkButtonGadgetView : ButtonGadgetBaseView
    {
        public LinkButtonGadgetView(object parent) : this(new GadgetBase("ew_LinkButton_Oceanic"), parent)
        {
        }

        public LinkButtonGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
        }

        protected override void InitializeView_Part_BackgroundRectangle()
        {
            base.InitializeView_Part_BackgroundRectangle();
            m_Part_BackgroundRectangle.Fill = BrushesMK_Oceanic.GadgetBackground;
        }
        
        protected override void InitializeView_Part_TextBlock()
        {
            base.InitializeView_Part_TextBlock();          
            m_Part_TextBlock.Color = BrushesMK_Oceanic.White;
        }

        protected override void UpdateGadget_Icon()
        {
            // Looks up the icon by the id stored on the wrapped item; a null result clears the
            // image through the null-conditional and takes the default-size branch.
            IconInfo iconInfo = IconManager.Current.GetIconInfo(EwMkGadgetProperties.IconIdProperty.Get(WrappedItem));
            m_Part_Image.SetImageSource(iconInfo?.Image);

            if(iconInfo != null)
            {
                // A 2 by 2 icon gets a 3 by 3 gadget while the image stays 2 by 2, so with grid
                // size 10 a 20 by 20 image sits in a 30 by 30 gadget. Any other icon makes the
                // gadget and image the same size; for example, 3 by 1 gives 30 by 10 for both.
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
                m_Part_Image.ObjectWidth = iconInfo.GridWidth * WrappedItem.GetGridSize();
                m_Part_Image.ObjectHeight = iconInfo.GridHeight * WrappedItem.GetGridSize();
            }
            else
            {
                // Without an icon, the gadget falls back to the property defaults and the image is
                // sized to match.
                Width = GadgetProperties.WidthProperty.DefaultValue;
                Height = GadgetProperties.HeightProperty.DefaultValue;

                m_Part_Image.ObjectWidth = Width;
                m_Part_Image.ObjectHeight = Height;
            }
        }
    }
}
