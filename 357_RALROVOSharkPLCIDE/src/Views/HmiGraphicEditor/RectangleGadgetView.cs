/*
 * Shows a rectangle gadget in the HMI graphic editor by wrapping a single RectangleView part
 * around a new HmiData.Rectangle. InitializeView copies the gadget's position, size, fill, capped
 * corner radius, name and tooltip onto that part and makes it the View.
 * OnWrappedItemPropertyChanged then pushes each later change to the matching part property.
 * GetHmiData hands out the part's wrapped rectangle, so it relies on InitializeView having run
 * first.
 */
using System;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class RectangleGadgetView : GadgetBaseView
    {
        private RectangleView m_Part_Rectangle;

        #region Constructors

        /// <summary>
        /// Builds a fresh GadgetBase keyed "rectangle", the same key set as the part's GadgetName.
        /// </summary>
        public RectangleGadgetView(Object parent) :
            this(new RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase("rectangle"), parent)
        {
        }

        public RectangleGadgetView(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase gadgetBase, Object parent) :
            base(gadgetBase, parent)
        {
            // Creates the part, which GetHmiData and the change handler read.
            InitializeView();
        }
        #endregion

        public override HmiData.HmiElement GetHmiData()
        {
            // Returns the HmiData.Rectangle created in InitializeView, not a copy built here.
            return m_Part_Rectangle.WrappedItem;
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            // Create Visual "Part" Objects

            m_Part_Rectangle = new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.RectangleView(new HmiData.Rectangle());
            m_Part_Rectangle.Top = Top;
            m_Part_Rectangle.Left = Left;
            m_Part_Rectangle.Fill = GadgetBaseView.GetBrush(Background);
            m_Part_Rectangle.Width = Width;
            m_Part_Rectangle.Height = Height;
            m_Part_Rectangle.CornerRadius = CappedCornerRadius;
            m_Part_Rectangle.MetadataName = Name;
            m_Part_Rectangle.MetadataTooltip = Tooltip;

            m_Part_Rectangle.GadgetName = "rectangle";

            // Assigned last, so the view is published only after every part property is set.
            View = m_Part_Rectangle;
        }
        
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Base handling runs first, so the gadget's own values (Width, Name and so on) are
            // current before they are copied to the part.
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Name)) m_Part_Rectangle.MetadataName = Name;
            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.TooltipProperty.Name)) m_Part_Rectangle.MetadataTooltip = Tooltip;

            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.BackgroundProperty.Name)) m_Part_Rectangle.Fill = GadgetBaseView.GetBrush(Background);
            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.CornerRadiusProperty.Name)) m_Part_Rectangle.CornerRadius = CappedCornerRadius;

            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.WidthProperty.Name))
            {
                m_Part_Rectangle.Width = Width;
                // A resize re-runs this handler for CornerRadius, re-applying CappedCornerRadius.
                // Only the corner-radius branch matches that nested call, so the recursion stops
                // after one level.
                OnWrappedItemPropertyChanged(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.CornerRadiusProperty.Name);
            }
            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.HeightProperty.Name))
            {
                m_Part_Rectangle.Height = Height;
                OnWrappedItemPropertyChanged(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.CornerRadiusProperty.Name);
            }

            if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.TopProperty.Name)) m_Part_Rectangle.Top = Top;
            else if (propertyName.Equals(RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.LeftProperty.Name)) m_Part_Rectangle.Left = Left;
        }
    }
}
