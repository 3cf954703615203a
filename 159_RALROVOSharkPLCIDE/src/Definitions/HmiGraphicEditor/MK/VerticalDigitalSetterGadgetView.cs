/*
 * Shows a fixed bitmap as the editor view of a vertical digital setter gadget. The constructor
 * sets the border flag on the wrapped item and builds an ImageView from the gadget's position,
 * size, name, tooltip and type id. OnWrappedItemPropertyChanged then copies later changes to name,
 * tooltip, size and position onto that image, one property per notification.
 */
using System;
using RALROVO.SharkPLC.IDE.HmiData;
using S = RALROVO.SharkPLC.IDE.HmiEditor.MK.Resources.Strings;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Windows.Controls;
using System.Windows;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// WPF View for Image.
    /// </summary>
    public class VerticalDigitalSetterGadgetView : GadgetBaseView
    {
        #region Private members
        /// <summary>
        /// The only child view. It is created in InitializeView and read by the change handler, so
        /// it stays null until InitializeView has run.
        /// </summary>
        private ImageView         m_Part_Image;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public VerticalDigitalSetterGadgetView(object parent) :
             this(new GadgetBase("ew_VerticalDigitalSetter"), parent)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public VerticalDigitalSetterGadgetView(GadgetBase gadgetBase, object parent) :
            base(gadgetBase, parent)
        {
            // The border flag is set before InitializeView, so it is already in place when the
            // view is built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

            // Called from the constructor after the base constructor has finished and the border
            // flag has been set.
            InitializeView();
        }

        /// <summary>
        /// Initializes view.
        /// </summary>
        protected override void InitializeView()
        {

            base.InitializeView();

            // A new, separate HmiData.Image backs the view. The gadget's data stays in WrappedItem
            // and is copied across below.
            m_Part_Image = new ImageView(new HmiData.Image());

            m_Part_Image.SetImageSource(
                BitmapHelpers.TryGetBitmapImage(@"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/verticalDigitalSetter_30x75.png")
                );

            // Starts the image at the gadget's current geometry and metadata. Later edits reach it
            // through OnWrappedItemPropertyChanged.
            m_Part_Image.Top            = Top;
            m_Part_Image.Left           = Left;
            m_Part_Image.Width          = Width;
            m_Part_Image.Height         = Height;
            m_Part_Image.MetadataName   = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            m_Part_Image.GadgetName     = WrappedItem.TypeId;

            // View is assigned only after m_Part_Image is fully set up, and the null check in the
            // change handler depends on that.
            View = m_Part_Image;

            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        /// <summary>
        /// Handles changes on wrapped item.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Changes that arrive before View is assigned are dropped. Since View is set only
            // after m_Part_Image is created, passing this check means the field can be used.
            if (View == null)
            {
                return;
            }

            // The else-if chain applies at most one update per notification. Unlisted property
            // names change nothing.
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
                // Both Width and ObjectWidth follow the gadget width here, while InitializeView
                // sets only Width.
                m_Part_Image.Width = Width;
                m_Part_Image.ObjectWidth = Width;
            }
            else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                // Height is handled like width, updating both Height and ObjectHeight.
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
        }

    }
}
