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
    ///   Represents a view of the temperature setter 14 gadget for Oceanic.
    /// </summary>
    public class TemperatureSetter14View
        : GadgetBaseView
    {
        /// <summary>
        /// Created in InitializeView from the constructor, so it is set whenever View is non-null.
        /// </summary>
        private ImageView? m_Part_Image;

        /// <summary>
        ///   Initializes a new instance of the <see cref="TemperatureSetter14View"/> class.
        /// </summary>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public TemperatureSetter14View(object parent)
            : this(new GadgetBase("ew_TemperatureSetter14_Oceanic"), parent)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="TemperatureSetter14View"/> class.
        /// </summary>
        /// <param name="gadgetBase">
        ///   The wrapped item for this view.
        /// </param>
        /// <param name="parent">
        ///   The reference to the parent object.
        /// </param>
        public TemperatureSetter14View(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // Set before InitializeView so the border flag is present when the view is built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

            // InitializeView is virtual, so a subclass override runs before that subclass's
            // constructor body.
            InitializeView();
        }

        /// <inheritdoc/>
        protected override void InitializeView()
        {
            base.InitializeView();

            // Uses the same bitmap as the 10 variant; only the type id tells the two apart.
            m_Part_Image = new(new Image());

            // Load the gadget image
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/temperatureSetter_210x210.png"));

            // Initial geometry is copied once; later edits are applied in
            // OnWrappedItemPropertyChanged.
            m_Part_Image!.Top = Top;
            m_Part_Image!.Left = Left;
            m_Part_Image!.Width = Width;
            m_Part_Image!.Height = Height;

            m_Part_Image!.MetadataName = Name;
            m_Part_Image!.MetadataTooltip = Tooltip;

            // Records the type id, for example "ew_TemperatureSetter14_Oceanic".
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

            // Changes raised before the view exists are ignored.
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
                // Both the displayed width and the object width are updated so they stay equal.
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
                // Moving the gadget only repositions the image and leaves its size unchanged.
                m_Part_Image!.Top = Top;
            }
            else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_Image!.Left = Left;
            }
        }
    }
}
