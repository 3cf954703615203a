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
    ///   Represents a view of the primary switch button gadget.
    /// </summary>
    public class PrimarySwitchButtonGadgetView
        : ButtonGadgetBaseView
    {
        /// <summary>
        /// Chosen by UpdatePreviewState; stays null until the first UpdateGadget runs, so the
        /// overrides below fall back to an icon button with icon id 0 and no text.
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
        ///   Initializes a new instance of the <see cref="PrimarySwitchButtonGadgetView"/> class.
        /// </summary>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public PrimarySwitchButtonGadgetView(object parent)
            : this(new GadgetBase("ew_PrimarySwitchButton_Oceanic"), parent)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="PrimarySwitchButtonGadgetView"/> class.
        /// </summary>
        /// <param name="gadgetBase">
        ///   The wrapped item for this view.
        /// </param>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public PrimarySwitchButtonGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        /// <inheritdoc/>
        protected override void InitializeView_Part_BackgroundRectangle()
        {
            // The base call must run first, since it creates the rectangle that is dereferenced on
            // the next line.
            base.InitializeView_Part_BackgroundRectangle();
            m_Part_BackgroundRectangle!.Fill = BrushesMK_Oceanic.GadgetBackgroundGradient;
        }

        /// <inheritdoc/>
        protected override void InitializeView_Part_TextBlock()
        {
            // The base call creates the text block, so it has to run before the colour is set.
            base.InitializeView_Part_TextBlock();
            m_Part_TextBlock!.Color = BrushesMK_Oceanic.White;
        }

        /// <inheritdoc/>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Property changes can arrive before the view parts exist; updating then would
            // dereference parts that are still null.
            if (View is null)
                return;

            // Only a change to the state list needs a full refresh, because every state-driven
            // property here is read from the preview state.
            if (propertyName.Equals(EwMkGadgetProperties.ButtonStateMappingsProperty.Name))
                UpdateGadget();
        }

        /// <summary>
        /// Picks the first state flagged as default; with no default it takes the first state, and
        /// with a null or empty list the preview state becomes null.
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
            // Must run before the base update, since the base reads ButtonType, IconId, Text and
            // ImageSourceReference, which come from the preview state.
            UpdatePreviewState();
            base.UpdateGadget();
        }

        /// <inheritdoc/>
        protected override void UpdateGadget_Text()
        {
            // Text comes from the preview state, not from the gadget's own text property, so a
            // state without text shows an empty label.
            m_Part_TextBlock!.Text = Text;
        }

        /// <inheritdoc/>
        protected override void UpdateGadget_Icon()
        {
            // Lookup the icon info for the icon
            var iconInfo = IconManager.Current.GetIconInfo(IconId);

            // Set the image source
            m_Part_Image!.SetImageSource(iconInfo?.Image);

            // With no icon for the id the image part keeps its previous size and the gadget size
            // is left as is; only the image source is cleared.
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
