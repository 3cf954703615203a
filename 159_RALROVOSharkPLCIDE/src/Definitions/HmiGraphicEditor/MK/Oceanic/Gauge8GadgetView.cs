/*
 * Displays the Oceanic Gauge8 gadget in the HMI graphic editor as a static image bound to the
 * wrapped gadget item. The constructor turns on the selection border and calls InitializeView,
 * which creates the ImageView, copies the item's geometry and metadata into it and assigns it to
 * View. OnWrappedItemPropertyChanged keeps that ImageView in step with later edits.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    /// <summary>
    /// Gauge8 View
    /// </summary>
    public class Gauge8GadgetView
      : GadgetBaseView
    {
        #region Constructors

        /// <summary>
        /// Creates a new GadgetBase with the Oceanic Gauge8 type id for callers that have only a
        /// parent, then chains to the full constructor.
        /// </summary>
        public Gauge8GadgetView(object parent)
            : this(new GadgetBase("ew_Gauge8_Oceanic"), parent)
        { }

        public Gauge8GadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // Show the border when gadget selected, TRUE by default
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        #endregion Constructors

        #region Protected/Private Members

        /// <summary>
        /// Runs during construction: base setup first, then the image is created and given the
        /// gadget's current position, size, name, tooltip and type id.
        /// </summary>
        protected override void InitializeView()
        {
            base.InitializeView();

            m_Part_Image = new ImageView(new Image());
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/gauge8_120x120.png"));
            m_Part_Image.Top = Top;
            m_Part_Image.Left = Left;
            m_Part_Image.Width = Width;
            m_Part_Image.Height = Height;
            m_Part_Image.MetadataName = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            m_Part_Image.GadgetName = WrappedItem.TypeId;
            // View is set only after the image holds all initial values, and auto size update is
            // enabled last.
            View = m_Part_Image;

            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        /// <summary>
        /// After the base handler, propertyName is matched case-sensitively with String.Equals, so
        /// it must not be null. At most one branch applies.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (View == null) return;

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
                // Width and Height also update ObjectWidth/ObjectHeight on the image, whereas Top
                // and Left change only its position. Other names change nothing.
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

        #region Children

        private ImageView m_Part_Image;
        #endregion Children

        #region Resources
        #endregion Resources

        #endregion Protected/Private Members
    }
}
