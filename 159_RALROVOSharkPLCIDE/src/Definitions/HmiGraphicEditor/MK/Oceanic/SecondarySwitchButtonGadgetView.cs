using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    /// <summary>
    ///   Represents a view of the secondary switch button gadget.
    /// </summary>
    public class SecondarySwitchButtonGadgetView
        : ButtonGadgetBaseView
    {
        /// <summary>
        /// Stays null until UpdateGadget runs; until then the overrides give an icon button with id
        /// 0 and no text.
        /// </summary>
        private ButtonStateMapping? m_PreviewState; // The state used for the gadgets preview

        /// <inheritdoc/>
        public override ButtonType ButtonType => m_PreviewState?.ButtonType ?? ButtonType.Icon;

        /// <inheritdoc/>
        public override uint IconId => m_PreviewState?.IconId ?? 0;

        /// <inheritdoc/>
        public override ItemReference? ImageSourceReference => m_PreviewState?.ImageSource;

        /// <inheritdoc/>
        public override string? Text => m_PreviewState?.Text;

        /// <summary>
        ///   Initializes a new instance of the <see cref="SecondarySwitchButtonGadgetView"/> class.
        /// </summary>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public SecondarySwitchButtonGadgetView(object parent)
            : this(new GadgetBase("ew_SecondarySwitchButton_Oceanic"), parent)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SecondarySwitchButtonGadgetView"/> class.
        /// </summary>
        /// <param name="gadgetBase">
        ///   The wrapped item for this view.
        /// </param>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public SecondarySwitchButtonGadgetView(GadgetBase gadgetBase, object parent)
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
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Ignores changes that arrive before the parts exist, since refreshing would
            // dereference null parts.
            if (View is null)
                return;

            // The preview depends only on the state list, so a change to it triggers a full
            // refresh.
            if (propertyName.Equals(EwMkGadgetProperties.ButtonStateMappingsProperty.Name))
                UpdateGadget();
        }

        /// <summary>
        /// Prefers the first state flagged as default, else the first state; a null or empty list
        /// leaves no preview state.
        /// </summary>
        private void UpdatePreviewState()
        {
            var available = EwMkGadgetProperties.ButtonStateMappingsProperty.Get(WrappedItem);
            var previewState = available?.Where(m => m.IsDefaultState).FirstOrDefault();
            m_PreviewState = previewState ?? available?.FirstOrDefault();
        }

        /// <inheritdoc/>
        protected override void UpdateGadget()
        {
            // Must precede the base update, which reads the state-driven overrides.
            UpdatePreviewState();
            base.UpdateGadget();
        }

        /// <inheritdoc/>
        protected override void UpdateGadget_Text()
        {
            // Shows the preview state's text; with no state the label is empty.
            m_Part_TextBlock!.Text = Text;
        }

        /// <inheritdoc/>
        protected override void UpdateGadget_Icon()
        {
            // Lookup the icon info for the icon
            var iconInfo = IconManager.Current.GetIconInfo(IconId);

            // Set the image source
            m_Part_Image!.SetImageSource(iconInfo?.Image);

            // The gadget size is not changed here; an unknown icon id only clears the image.
            if (iconInfo is not null)
            {
                // Change the size of the icon image
                SetSize_Part_Image(
                    iconInfo.GridWidth * WrappedItem.GetGridSize(),
                    iconInfo.GridHeight * WrappedItem.GetGridSize());
            }
        }
    }
}
