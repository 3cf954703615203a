using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    /// <summary>
    ///   Represents a view of the room temperatur indicator gadget for Oceanic.
    /// </summary>
    public class RoomTemperatureIndicatorGadgetView
        : GadgetBaseView
    {
        /// <summary>
        /// Created in InitializeView, which the constructor calls, so it is non-null whenever View
        /// is set.
        /// </summary>
        private ImageView? m_Part_Image;

        /// <summary>
        ///   Initializes a new instance of the <see cref="RoomTemperatureIndicatorGadgetView"/> class.
        /// </summary>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public RoomTemperatureIndicatorGadgetView(object parent)
            : this(new GadgetBase("ew_RoomTemperatureIndicator_Oceanic"), parent)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="RoomTemperatureIndicatorGadgetView"/> class.
        /// </summary>
        /// <param name="gadgetBase">
        ///   The wrapped item for this view.
        /// </param>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public RoomTemperatureIndicatorGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // Set before InitializeView so the border flag is already in place when the view is
            // built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

            // Called explicitly here; InitializeView is virtual, so a subclass override runs
            // before the subclass constructor body.
            InitializeView();
        }

        /// <inheritdoc/>
        protected override void InitializeView()
        {
            base.InitializeView();

            // The image is fixed, so the view is a single image part with no icon or state lookup.
            m_Part_Image = new(new Image());

            // Load the gadget image
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/roomTemperatureIndicator_120x120.png"));

            // Copies the current geometry once; later changes arrive through
            // OnWrappedItemPropertyChanged.
            m_Part_Image!.Top = Top;
            m_Part_Image!.Left = Left;
            m_Part_Image!.Width = Width;
            m_Part_Image!.Height = Height;

            m_Part_Image!.MetadataName = Name;
            m_Part_Image!.MetadataTooltip = Tooltip;

            // Records the type id, for example "ew_RoomTemperatureIndicator_Oceanic", not the
            // user-visible name.
            m_Part_Image.GadgetName = WrappedItem.TypeId;

            // Assign the view
            View = m_Part_Image;

            // Automatically update the size of the wrapped item
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        /// <inheritdoc/>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Changes raised before InitializeView has assigned the view are ignored.
            if (View is null)
                return;

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_Image!.MetadataName = Name;
            }
            else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_Image!.MetadataTooltip = Tooltip;
            }
            else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                // Width is applied both as the displayed width and as the object width; updating
                // only one would leave them out of step.
                m_Part_Image!.Width = Width;
                m_Part_Image!.ObjectWidth = Width;
            }
            else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_Image!.Height = Height;
                m_Part_Image!.ObjectHeight = Height;
            }
            else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                // Position changes only move the image; its size stays the same.
                m_Part_Image!.Top = Top;
            }
            else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_Image!.Left = Left;
            }
        }
    }
}
