/*
 * Shows a timer gadget in the HMI graphic editor as a layout panel that holds a rounded background
 * rectangle and an image from a packaged resource. The constructor turns on the gadget border and
 * calls InitializeView. InitializeView builds both parts, adds them to the panel and makes the
 * panel the gadget's View. Only the panel takes the wrapped item's position, size, name, tooltip
 * and type id; the rectangle and image are set to stretch and get no geometry of their own.
 * OnWrappedItemPropertyChanged then passes each single property change to the panel alone.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
#nullable enable

using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using System.Windows;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class TimerGadgetView : GadgetBaseView
    {
        /// <summary>
        /// Rounded background fill; its brush comes from BrushesMK_Oceanic.GadgetBackground.
        /// </summary>
        private RectangleView m_Part_BackgroundRectangle;
        private ImageView m_Part_Image;
        /// <summary>
        /// Outer container that becomes the View; it is the only part the change handler updates.
        /// </summary>
        private LayoutPanelView m_Part_LayoutPanel;

        /// <summary>
        /// Wraps a new GadgetBase with the "ew_Timer" type id.
        /// </summary>
        public TimerGadgetView(object parent) : this(new GadgetBase("ew_Timer"), parent) { }

        public TimerGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            // Create virtual (no wrapped item) rectangle to use in a panel; surroudning panel will detect and remove.
            m_Part_BackgroundRectangle = new RectangleView(new RALROVO.SharkPLC.IDE.HmiData.Rectangle())
            {
                Fill = BrushesMK_Oceanic.GadgetBackground,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                CornerRadius = 5
            };

            // Create virtual (no wrapped item) image element.
            m_Part_Image = new ImageView(new RALROVO.SharkPLC.IDE.HmiData.Image());
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/timer_75x75.png"));
            // Stretch in both directions, like the rectangle, so neither child is given a Width or
            // Height here.
            m_Part_Image.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_Image.VerticalAlignment = VerticalAlignment.Stretch;

            // Create layout panel to contain image and place into view.
            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel()) {
                Top = Top,
                Left = Left,
                Width = Width,
                Height = Height
            };

            // The panel receives its children in this order: background first, then image.
            m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
            m_Part_LayoutPanel.AddChild(m_Part_Image);

            // Type id, name and tooltip go on the panel because the panel, not the image, is the
            // View.
            m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
            
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;

            View = m_Part_LayoutPanel;

            // Set only after View points at the panel.
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // View is assigned at the end of InitializeView, after the panel is built, so changes
            // that arrive earlier are ignored.
            if (View == null)
                return;

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
                m_Part_LayoutPanel.MetadataName = Name;

            else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;

            else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
                m_Part_LayoutPanel.Width = Width;

            else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
                m_Part_LayoutPanel.Height = Height;

            else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
                m_Part_LayoutPanel.Top = Top;

            else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
                m_Part_LayoutPanel.Left = Left;
        }
    }
}
