using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    /// <summary>
    ///   Represents a view of the secondary push button gadget.
    /// </summary>
    public class SecondaryPushButtonGadgetView
        : ButtonGadgetBaseView
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="SecondaryPushButtonGadgetView"/> class.
        /// </summary>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public SecondaryPushButtonGadgetView(object parent)
            : this(new GadgetBase("ew_SecondaryPushButton_Oceanic"), parent)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SecondaryPushButtonGadgetView"/> class.
        /// </summary>
        /// <param name="gadgetBase">
        ///   The wrapped item for this view.
        /// </param>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public SecondaryPushButtonGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        /// <inheritdoc/>
        protected override void InitializeView_Part_BackgroundRectangle()
        {
            base.InitializeView_Part_BackgroundRectangle();
            // The base call creates the rectangle, so it must run before the fill is set.
            m_Part_BackgroundRectangle!.Fill = BrushesMK_Oceanic.GadgetBackground;
        }

        /// <inheritdoc/>
        protected override void InitializeView_Part_TextBlock()
        {
            base.InitializeView_Part_TextBlock();
            // The base call creates the text block, so it must run before the colour is set.
            m_Part_TextBlock!.Color = BrushesMK_Oceanic.White;
        }

        /// <inheritdoc/>
        protected override void UpdateGadget_Icon()
        {
            // Lookup the icon info for the icon
            var iconInfo = IconManager.Current.GetIconInfo(EwMkGadgetProperties.IconIdProperty.Get(WrappedItem));

            // Set the image source
            m_Part_Image!.SetImageSource(iconInfo?.Image);

            // The icon id comes straight from the gadget property, not from a state list, and the
            // gadget is resized to fit the icon.
            if (iconInfo is not null)
            {
                // A 2x2 icon is placed in a 3x3 gadget; with a grid of 10 the button is 30x30 and
                // the image 20x20.
                if (iconInfo.GridWidth == 2 && iconInfo.GridHeight == 2)
                {
                    // Special case: A icon which has 2x2 layout, does not fit to the button gadget
                    // which will need 3x3.
                    Width = 3 * WrappedItem.GetGridSize();
                    Height = 3 * WrappedItem.GetGridSize();
                }
                else
                {
                    // Any other icon size is used as is; a 1x1 icon on a grid of 10 gives a 10x10
                    // gadget.
                    Width = iconInfo.GridWidth * WrappedItem.GetGridSize();
                    Height = iconInfo.GridHeight * WrappedItem.GetGridSize();
                }

                // Change the size of the icon image
                SetSize_Part_Image(
                    iconInfo.GridWidth * WrappedItem.GetGridSize(),
                    iconInfo.GridHeight * WrappedItem.GetGridSize());
            }
            else
            {
                // Use the default size in case there is no icon with the specified id
                Width = GadgetProperties.WidthProperty.DefaultValue;
                // With no matching icon the image is cleared and the gadget falls back to the
                // property defaults.
                Height = GadgetProperties.HeightProperty.DefaultValue;
            }
        }
    }
}
