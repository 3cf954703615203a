/*
 * Draws a preview of a text indicator gadget on the HMI editor canvas as a fixed placeholder
 * string inside a layout panel. The colour, alignment, bold, italic and font size of the text come
 * from the wrapped gadget. The constructor turns on the gadget border and runs InitializeView,
 * which builds the text block, adds it to the panel, sizes both and then publishes the panel as
 * View. OnWrappedItemPropertyChanged later copies edited properties onto the parts and sends font
 * and height edits through UpdateFontSizeAndHeight, so the height stays one or two grid units. The
 * shown string is set once, and no handler changes it.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Windows;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class HorizontalTextIndicatorGadgetView : GadgetBaseView
    {
        /// <summary>
        /// Outer container that becomes View and holds the text block as its child.
        /// </summary>
        private LayoutPanelView m_Part_LayoutPanel;
        private TextBlockView m_Part_TextBlock;

        /// <summary>
        /// Creates a new gadget with the type id shown and passes it to the main constructor.
        /// </summary>
        public HorizontalTextIndicatorGadgetView(object parent) : this(new GadgetBase("ew_HorizontalTextIndicator_Oceanic"), parent)
        {
        }

        public HorizontalTextIndicatorGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            // The border flag is set on the wrapped item before InitializeView builds the parts.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            // Part_TextBlock
            m_Part_TextBlock = new TextBlockView(new TextBlock());
            // The placeholder goes through the gettext lookup _ and is set only here; no branch
            // below touches the text.
            m_Part_TextBlock.Text = _(@"H Text I");
            m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            // Vertical alignment is fixed to Center, while horizontal alignment follows the gadget
            // and is refreshed by the handler.
            m_Part_TextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_Part_TextBlock.FontFamily = FontFamiliesMK.GothamBook;
            // GetBrush turns the wrapped item's colour value into the brush for the text.
            m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));

            // Part_LayoutPanel
            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
            // The panel takes the gadget's position and size, and its height is overwritten by
            // UpdateFontSizeAndHeight below.
            m_Part_LayoutPanel.Top = Top;
            m_Part_LayoutPanel.Left = Left;
            m_Part_LayoutPanel.Width = Width;
            m_Part_LayoutPanel.Height = Height;
            m_Part_LayoutPanel.VerticalAlignment = VerticalAlignment.Center;
            m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            // The text block must exist before this call, which is why it is built first.
            m_Part_LayoutPanel.AddChild(m_Part_TextBlock);

            // This runs after both part fields are assigned, because it writes to each of them.
            UpdateFontSizeAndHeight();

            // Publishing View last lets the null check in OnWrappedItemPropertyChanged hold back
            // updates until every part exists.
            View = m_Part_LayoutPanel;
            // Automatic size updating is turned off on the wrapped item after the view is built.
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // Notifications that arrive before InitializeView completes are dropped here.
            if(View == null)
            {
                return;
            }

            // Each recognised property name updates one part, and any other name is left to the
            // base handler.
            if(propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_LayoutPanel.MetadataName = Name;
            }
            else if(propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            }
            else if(propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                m_Part_LayoutPanel.Width = Width;
            }
            else if(propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                // Height is recomputed from the font size class instead of being copied, so a
                // manual height is snapped back to one or two grid units.
                UpdateFontSizeAndHeight();
            }
            else if(propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_LayoutPanel.Top = Top;
            }
            else if(propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_LayoutPanel.Left = Left;
            }
            else if(propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
            {
                m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            }
            else if(propertyName.Equals(EwMkGadgetProperties.ColorProperty.Name))
            {
                m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
            }
            else if(propertyName.Equals(EwMkGadgetProperties.FontSizeProperty.Name))
            {
                // Font size, bold and italic all rerun the full update, because these settings and
                // the height are applied together.
                UpdateFontSizeAndHeight();
            }
            else if(propertyName.Equals(EwMkGadgetProperties.BoldTextProperty.Name))
            {
                UpdateFontSizeAndHeight();
            }
            else if(propertyName.Equals(EwMkGadgetProperties.ItalicTextProperty.Name))
            {
                UpdateFontSizeAndHeight();
            }
        }

        /// <summary>
        /// Sets the weight, style and font size of the text block and picks Height from the font
        /// size class. For example, with a grid size of 16, Header gives font size 21 and height
        /// 32, and Caption gives font size 11 and height 16. Any value not listed gets font size 14
        /// and one grid unit.
        /// </summary>
        private void UpdateFontSizeAndHeight()
        {
            bool boldText = EwMkGadgetProperties.BoldTextProperty.Get(WrappedItem);
            // FontWeightsMK.Book is used for non-bold text in place of the standard Normal weight.
            m_Part_TextBlock.FontWeight = boldText ? FontWeights.Bold : FontWeightsMK.Book;

            bool italicText = EwMkGadgetProperties.ItalicTextProperty.Get(WrappedItem);
            m_Part_TextBlock.FontStyle = italicText ? FontStyles.Italic : FontStyles.Normal;

            FontSize fontSize = EwMkGadgetProperties.FontSizeProperty.Get(WrappedItem);
            switch(fontSize)
            {
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Title:
                    m_Part_TextBlock.FontSize = 33;
                    Height = 2 * WrappedItem.GetGridSize();
                    break;
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Header:
                    m_Part_TextBlock.FontSize = 21;
                    Height = 2 * WrappedItem.GetGridSize();
                    break;
                case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption:
                    m_Part_TextBlock.FontSize = 11;
                    Height = WrappedItem.GetGridSize();
                    break;
                default:
                    m_Part_TextBlock.FontSize = 14;
                    Height = WrappedItem.GetGridSize();
                    break;
            }
            // The panel height is copied from the gadget after the switch so both match.
            m_Part_LayoutPanel.Height = Height;
        }
    }
}
