/*
 * Shows the circle digital setter gadget as one bordered image and keeps it matched to the wrapped
 * gadget. The constructor sets the border flag, then InitializeView loads the packaged picture,
 * copies the gadget's geometry, name, tooltip and type id onto it, installs it as View and turns
 * on automatic size updates. Each later property change copies the one matching value onto the
 * image, and names that match no branch change nothing here after the base handler runs.
 */
using System;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Controls.Wpf;

using RALROVO.SharkPLC.IDE.HmiData;

using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Displays "ew_CircleDigitalSetter" gadget.
    /// </summary>
    public class CircleDigitalSetterGadgetView : GadgetBaseView
    {
        #region Definitions

        /// <summary>
        /// Same image that View holds; all updates write to this object rather than replacing it.
        /// </summary>
        private ImageView    m_Part_Image;

        #endregion

        #region Constructor

        public CircleDigitalSetterGadgetView(object parent)
            : this(new GadgetBase("ew_CircleDigitalSetter"), parent)
        {
        }

        /// <summary>
        /// Main constructor, which also handles an existing GadgetBase; the image is ready once it
        /// returns, because InitializeView runs at its end.
        /// </summary>
        public CircleDigitalSetterGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

            InitializeView();
        }

        #endregion

        protected override void InitializeView()
        {
            base.InitializeView();

            m_Part_Image = new ImageView(new Image());
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/circleDigitalSetter_165x165.png"));
            m_Part_Image.Top = Top;
            m_Part_Image.Left = Left;
            m_Part_Image.Width = Width;
            m_Part_Image.Height = Height;
            m_Part_Image.MetadataName = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            m_Part_Image.GadgetName = WrappedItem.TypeId;
            
            View = m_Part_Image;

            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Returns early while no View is set, so a change raised before the image is built has
            // no m_Part_Image to reach.
            if (View == null)
                return;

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
                // A width change writes both Width and ObjectWidth, while InitializeView sets only
                // Width.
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

        }
    }
}
