/*
 * Shows one line of editable text inside a layout panel on the HMI editor canvas. The text uses
 * the Gotham Book family, and its colour, alignment, weight and slant come from the wrapped
 * gadget. The constructor turns on the gadget border and then calls InitializeView, which builds
 * the text block, puts it in the layout panel, sizes both and only then exposes the panel as View.
 * Later edits to the wrapped item arrive through OnWrappedItemPropertyChanged, which copies each
 * changed property onto the part that shows it. Font size, bold, italic and height edits all go
 * through UpdateFontSizeAndHeight, which keeps the height a whole multiple of the grid size.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Windows;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.HmiData.EmbeddedWizard.MK;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
    public class HorizontalTextGadgetView : GadgetBaseView
    {
        /// <summary>
        /// Outer container that becomes View; it carries position, size and metadata, and
        /// m_Part_TextBlock is the one child added to it.
        /// </summary>
        private LayoutPanelView m_Part_LayoutPanel;
        private TextBlockView m_Part_TextBlock;

        /// <summary>
        /// Reads and writes the text on the wrapped item rather than in a field of this view, so
        /// the item stays the single place the text lives.
        /// </summary>
        public string Text
        {
            get { return GadgetProperties.TextProperty.Get(WrappedItem); }
            set { GadgetProperties.TextProperty.Set(WrappedItem, value); }
        }

        /// <summary>
        /// Creates a new gadget with the type id shown and hands it to the main constructor.
        /// </summary>
        public HorizontalTextGadgetView(object parent) : this(new GadgetBase("ew_HorizontalText_Oceanic"), parent)
        {
        }

        public HorizontalTextGadgetView(GadgetBase gadgetBase, object parent) : base(gadgetBase, parent)
        {
            // The border flag is set on the wrapped item before any part is built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            // Part_TextBlock
            m_Part_TextBlock = new TextBlockView(new TextBlock());
            // The text block is built first because the layout panel below takes it as its child.
            m_Part_TextBlock.Text = Text;
            // Horizontal alignment follows the gadget, while vertical alignment is fixed to
            // Center.
            m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
            m_Part_TextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_Part_TextBlock.FontFamily = FontFamiliesMK.GothamBook;
            // Colour is read from the wrapped item's colour property and turned into a brush by
            // GetBrush.
            m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));

            // Part_LayoutPanel
            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
            // The panel copies the gadget's position, width and current height;
            // UpdateFontSizeAndHeight replaces that height a few steps later.
            m_Part_LayoutPanel.Top = Top;
            m_Part_LayoutPanel.Left = Left;
            m_Part_LayoutPanel.Width = Width;
            m_Part_LayoutPanel.Height = Height;
            m_Part_LayoutPanel.VerticalAlignment = VerticalAlignment.Center;
            // The type id, name and tooltip go to the panel as metadata, and the handler below
            // keeps the name and tooltip up to date.
            m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            m_Part_LayoutPanel.AddChild(m_Part_TextBlock);

            // This call must come after both parts exist, because it writes to the text block and
            // to the panel.
            UpdateFontSizeAndHeight();

            // View is set only at this point, and until then OnWrappedItemPropertyChanged ignores
            // notifications because the part fields may still be null.
            View = m_Part_LayoutPanel;
            // Automatic size updating is turned off on the wrapped item once the view is in place.
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // This guard covers notifications that arrive before InitializeView has finished
            // building the parts.
            if(View == null)
            {
                return;
            }

            // Each branch copies one changed property onto the part that shows it, and properties
            // not listed are left to the base handler.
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
                // A height edit is not copied directly; UpdateFontSizeAndHeight recomputes Height
                // from the font size, so a height set by hand is replaced by one or two grid
                // units.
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
            else if(propertyName.Equals(GadgetProperties.TextProperty.Name))
            {
                m_Part_TextBlock.Text = Text;             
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
                // Font size, bold and italic each rerun the whole update, because weight, style,
                // size and height are set together.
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
        /// Applies weight, style and size to the text block and derives Height from the font size
        /// class. Title and Header get two grid units, and Caption and every other value get one.
        /// With a grid size of 20, Title gives font size 33 and height 40, while a value not listed
        /// falls to the default of font size 14 and height 20.
        /// </summary>
        private void UpdateFontSizeAndHeight()
        {
            bool boldText = EwMkGadgetProperties.BoldTextProperty.Get(WrappedItem);
            // When the text is not bold, the weight is FontWeightsMK.Book rather than the standard
            // Normal weight.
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
            // Height is written to the gadget first and then copied to the panel so the two agree.
            m_Part_LayoutPanel.Height = Height;
        }
    }
}
