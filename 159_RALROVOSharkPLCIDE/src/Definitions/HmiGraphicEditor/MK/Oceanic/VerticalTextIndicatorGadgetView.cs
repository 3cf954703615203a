/*
 * Builds the editor view of a vertical text indicator gadget: a layout panel holding one text
 * block whose text is converted to vertical form. The constructor switches the gadget border on
 * and then builds the parts from the wrapped item's position, size, name, tooltip, colour and font
 * settings. Later property change notices from the wrapped item are matched by name, and only the
 * matching part is updated. Changes to width, font size, bold or italic all go through
 * UpdateFontSizeAndWidth, so the gadget's width is set from its font size and the grid size.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic;

public class VerticalTextIndicatorGadgetView : GadgetBaseView
{
    /// <summary>
    /// Both parts are created in InitializeView and stay null until then.
    /// </summary>
    private LayoutPanelView m_Part_LayoutPanel;
    private TextBlockView m_Part_TextBlock;

    public string Text
    {
        get
        {
            return GadgetProperties.TextProperty.Get(WrappedItem);
        }

        set
        {
            GadgetProperties.TextProperty.Set(WrappedItem, value);
        }
    }

    /// <summary>
    /// Wraps a new gadget of the Oceanic vertical text indicator type id.
    /// </summary>
    public VerticalTextIndicatorGadgetView(object parent)
        : this(new GadgetBase("ew_VerticalTextIndicator_Oceanic"), parent)
    {
    }

    public VerticalTextIndicatorGadgetView(GadgetBase gadgetBase, object parent)
        : base(gadgetBase, parent)
    {
        // Set before InitializeView, so the flag is already on when the view is built.
        GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
        InitializeView();
    }

    protected override void InitializeView()
    {
        base.InitializeView();
        m_Part_TextBlock = new TextBlockView(new TextBlock());
        // Placeholder text, passed through GT._ and converted with the same routine used for the
        // Text property.
        m_Part_TextBlock.Text = VerticalTextGadgetView.ConvertTextToVertical(RALROVO.Core.Gettext.GT._("V Text I"));
        m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment.Center;
        // Uses the gadget's own vertical alignment, which is re-applied when
        // VerticalAlignmentProperty changes.
        m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
        m_Part_TextBlock.FontFamily = FontFamiliesMK.GothamBook;
        m_Part_TextBlock.Color = (Brush)GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
        m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
        m_Part_LayoutPanel.Top = Top;
        m_Part_LayoutPanel.Left = Left;
        m_Part_LayoutPanel.Width = Width;
        m_Part_LayoutPanel.Height = Height;
        m_Part_LayoutPanel.HorizontalAlignment = HorizontalAlignment.Center;
        m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
        m_Part_LayoutPanel.MetadataName = Name;
        m_Part_LayoutPanel.MetadataTooltip = Tooltip;
        m_Part_LayoutPanel.AddChild(m_Part_TextBlock);
        // Must run after both parts exist, since it writes the text block's font and the panel's
        // width.
        UpdateFontSizeAndWidth();
        View = m_Part_LayoutPanel;
        // Turns off automatic sizing on the wrapped item once the view is built.
        GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
        base.OnWrappedItemPropertyChanged(propertyName);
        // Notices that arrive before InitializeView has assigned View are ignored, because the
        // parts may still be null.
        if (View == null)
        {
            return;
        }

        if (propertyName.Equals(ItemProperties.NameProperty.Name))
        {
            m_Part_LayoutPanel.MetadataName = Name;
            return;
        }

        if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
        {
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;
            return;
        }

        // A width change does not keep the new value; the width is computed again from the font
        // size.
        if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
        {
            UpdateFontSizeAndWidth();
            return;
        }

        if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
        {
            m_Part_LayoutPanel.Height = Height;
            return;
        }

        if (propertyName.Equals(GadgetProperties.TopProperty.Name))
        {
            m_Part_LayoutPanel.Top = Top;
            return;
        }

        if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
        {
            m_Part_LayoutPanel.Left = Left;
            return;
        }

        if (propertyName.Equals(GadgetProperties.TextProperty.Name))
        {
            m_Part_TextBlock.Text = VerticalTextGadgetView.ConvertTextToVertical(Text);
            return;
        }

        if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
        {
            m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
            return;
        }

        if (propertyName.Equals(EwMkGadgetProperties.ColorProperty.Name))
        {
            m_Part_TextBlock.Color = (Brush)GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
            return;
        }

        if (propertyName.Equals(EwMkGadgetProperties.FontSizeProperty.Name))
        {
            UpdateFontSizeAndWidth();
            return;
        }

        if (propertyName.Equals(EwMkGadgetProperties.BoldTextProperty.Name))
        {
            UpdateFontSizeAndWidth();
            return;
        }

        if (propertyName.Equals(EwMkGadgetProperties.ItalicTextProperty.Name))
        {
            UpdateFontSizeAndWidth();
        }
    }

    private void UpdateFontSizeAndWidth()
    {
        var bold = EwMkGadgetProperties.BoldTextProperty.Get(WrappedItem);
        m_Part_TextBlock.FontWeight = bold ? FontWeights.Bold : FontWeightsMK.Book;
        var italic = EwMkGadgetProperties.ItalicTextProperty.Get(WrappedItem);
        m_Part_TextBlock.FontStyle = italic ? FontStyles.Italic : FontStyles.Normal;
        var fontSize = EwMkGadgetProperties.FontSizeProperty.Get(WrappedItem);
        // The font size picks both the point size and how many grid cells wide the gadget is. For
        // example, Header with a grid size of 20 gives a font size of 21 and a width of 40.
        switch (fontSize)
        {
            case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Title:
                m_Part_TextBlock.FontSize = 33;
                Width = 2 * WrappedItem.GetGridSize();
                break;
            case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Header:
                m_Part_TextBlock.FontSize = 21;
                Width = 2 * WrappedItem.GetGridSize();
                break;
            case RALROVO.HmiData.EmbeddedWizard.MK.FontSize.Caption:
                m_Part_TextBlock.FontSize = 11;
                Width = WrappedItem.GetGridSize();
                break;
            // Any other value, including ones not listed, gets font size 14 and a width of one
            // grid cell.
            default:
                m_Part_TextBlock.FontSize = 14;
                Width = WrappedItem.GetGridSize();
                break;
        }

        // Copies the computed width to the panel, which is not updated from the Width setter here.
        m_Part_LayoutPanel.Width = Width;
    }
}
