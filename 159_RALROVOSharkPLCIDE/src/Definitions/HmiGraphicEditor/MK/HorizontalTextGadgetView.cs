/*
 * Shows a text gadget in the HMI graphic editor as a TextBlockView placed inside a
 * LayoutPanelView. Text, alignment, colour and font settings go to the text block, while position,
 * width, name and tooltip go to the panel. UpdateFontSizeAndHeight ties the gadget's height to its
 * font-size category: Title and Header take two grid units, and the other categories take one.
 * Every change to height, font size, bold or italic re-runs it. As a result, a manual height
 * change is replaced by the height derived from the font size. Automatic size updating is turned
 * off, so that placing the gadget changes nothing in the solution.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

public class HorizontalTextGadgetView : GadgetBaseView
{
    /// <summary>
    /// Outer container. It carries position and size, and its height follows the computed gadget
    /// height.
    /// </summary>
    private LayoutPanelView? m_Part_LayoutPanel;

    private TextBlockView? m_Part_TextBlock;

    /// <summary>
    /// Reads and writes go straight to the wrapped item, so the view keeps no separate copy of the
    /// text.
    /// </summary>
    public string Text
    {
        get => GadgetProperties.TextProperty.Get(WrappedItem);
        set => GadgetProperties.TextProperty.Set(WrappedItem, value);
    }

    /// <summary>
    /// Creates a new HorizontalTextGadgetView with the ew text HorizontalText.
    /// </summary>
    public HorizontalTextGadgetView(object? parent) : this(new GadgetBase("ew_HorizontalText"), parent) { }

    /// <summary>
    /// Creates a new HorizontalTextGadgetView with the ew text HorizontalText.
    /// </summary>
    public HorizontalTextGadgetView(GadgetBase gadgetBase, object? parent) : base(gadgetBase, parent)
    {
        GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);

        InitializeView();
    }

    protected override void InitializeView()
    {
        base.InitializeView();

        // Initialize the view
        m_Part_TextBlock = new TextBlockView(new TextBlock());
        m_Part_TextBlock.Text = Text;
        // Horizontal alignment comes from the gadget property, while vertical alignment is always
        // centered.
        m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
        m_Part_TextBlock.VerticalAlignment = VerticalAlignment.Center;
        m_Part_TextBlock.FontFamily = FontFamiliesMK.GothamBook;
        // GetBrush turns the stored colour value into the brush that the text block draws with.
        m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
        m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
        m_Part_LayoutPanel.Top = Top;
        m_Part_LayoutPanel.Left = Left;
        m_Part_LayoutPanel.Width = Width;
        m_Part_LayoutPanel.Height = Height;
        m_Part_LayoutPanel.VerticalAlignment = VerticalAlignment.Center;
        m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
        m_Part_LayoutPanel.MetadataName = Name;
        m_Part_LayoutPanel.MetadataTooltip = Tooltip;
        m_Part_LayoutPanel.AddChild(m_Part_TextBlock);
        // Must run after both parts exist and the text block has been added, because it writes to
        // both.
        UpdateFontSizeAndHeight();
        View = m_Part_LayoutPanel;

        // Using a text gadget must not change anything in the solution
        // That's one of the main reasons this gadget needs to be wrapped as
        // automatic column resize would influence the solution
        GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
        base.OnWrappedItemPropertyChanged(propertyName);

        // Both parts are created together in InitializeView, so a non-null View means both can be
        // used.
        if (View == null)
            return;

        if (propertyName.Equals(ItemProperties.NameProperty.Name))
        {
            m_Part_LayoutPanel.MetadataName = Name;
        }
        else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
        {
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;
        }
        else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
        {
            // Only the panel is resized, since the text block sits inside it.
            m_Part_LayoutPanel.Width = Width;
        }
        else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
        {
            // The height is recomputed from the font size rather than copied from the new value.
            UpdateFontSizeAndHeight();
        }
        else if (propertyName.Equals(GadgetProperties.TopProperty.Name))
        {
            m_Part_LayoutPanel.Top = Top;
        }
        else if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
        {
            m_Part_LayoutPanel.Left = Left;
        }
        else if (propertyName.Equals(GadgetProperties.TextProperty.Name))
        {
            m_Part_TextBlock.Text = Text;
        }
        else if (propertyName.Equals(GadgetProperties.HorizontalAlignmentProperty.Name))
        {
            m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment;
        }
        else if (propertyName.Equals(EwMkGadgetProperties.ColorProperty.Name))
        {
            m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
        }
        else if (propertyName.Equals(EwMkGadgetProperties.FontSizeProperty.Name))
        {
            UpdateFontSizeAndHeight();
        }
        else if (propertyName.Equals(EwMkGadgetProperties.BoldTextProperty.Name))
        {
            UpdateFontSizeAndHeight();
        }
        else if (propertyName.Equals(EwMkGadgetProperties.ItalicTextProperty.Name))
        {
            UpdateFontSizeAndHeight();
        }
    }

    private void UpdateFontSizeAndHeight()
    {
        // Set Font
        bool bold = EwMkGadgetProperties.BoldTextProperty.Get(WrappedItem);
        // Bold uses the WPF Bold weight; otherwise the custom Book weight is used, to match the
        // GothamBook family.
        m_Part_TextBlock.FontWeight = bold ? System.Windows.FontWeights.Bold : FontWeightsMK.Book;
        bool italic = EwMkGadgetProperties.ItalicTextProperty.Get(WrappedItem);
        m_Part_TextBlock.FontStyle = italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal;
        RALROVO.HmiData.EmbeddedWizard.MK.FontSize fontSize = EwMkGadgetProperties.FontSizeProperty.Get(WrappedItem);
        // Example with a grid size of 10: Title gives font 33 and height 20, Header gives 21 and
        // 20, Caption gives 11 and 10, and any other value gives 14 and 10.
        switch (fontSize)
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
            // Catches every font-size value other than Title, Header and Caption.
            default:
                m_Part_TextBlock.FontSize = 14;
                Height = WrappedItem.GetGridSize();
                break;
        }
        // Keeps the panel's height equal to the newly derived gadget height.
        m_Part_LayoutPanel.Height = Height;
    }
}
