/*
 * Shows a text gadget on the Oceanic HMI canvas with its characters stacked one per line inside a
 * layout panel. InitializeView builds a TextBlockView for the converted text and a LayoutPanelView
 * that holds it and carries the gadget's position and metadata. It then sets font weight, style,
 * size and width through UpdateFontSizeAndWidth. Width is not free here: it is derived from the
 * FontSize setting and the grid size, so width, font size, bold and italic changes all re-run that
 * method. Unlike the image gadgets, this view turns AutoUpdateSize off.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.Oceanic
{
  public class VerticalTextGadgetView : GadgetBaseView
  {
    /// <summary>
    /// Reads and writes the text stored on the wrapped gadget, not on the text block; the block
    /// always shows the converted, one-character-per-line form.
    /// </summary>
    public string Text
    {
      get => GadgetProperties.TextProperty.Get(WrappedItem);
      set => GadgetProperties.TextProperty.Set(WrappedItem, value);
    }

    public VerticalTextGadgetView(object parent)
      : this(new GadgetBase("ew_VerticalText_Oceanic"), parent)
    {
    }

    public VerticalTextGadgetView(GadgetBase gadgetBase, object parent)
      : base(gadgetBase, parent)
    {
      GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
      InitializeView();
    }

    protected override void InitializeView()
    {
      base.InitializeView();

      m_Part_TextBlock = new TextBlockView(new TextBlock());
      m_Part_TextBlock.Text = ConvertTextToVertical(Text);
      m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment.Center;
      // Horizontal alignment is fixed at Center, while vertical alignment follows the gadget's
      // setting and is refreshed when that setting changes.
      m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
      m_Part_TextBlock.FontFamily = FontFamiliesMK.GothamBook;
      m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));

      // The panel, not the text block, carries position, size and metadata, and it becomes the
      // View.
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

      // This call must come after both parts exist, because it writes to the text block and to the
      // panel. View is still null at this point, so any Width change notice it causes is ignored
      // by the guard.
      UpdateFontSizeAndWidth();

      View = m_Part_LayoutPanel;
      // Size is driven by UpdateFontSizeAndWidth rather than updated automatically from the view.
      GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
    }

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.OnWrappedItemPropertyChanged(propertyName);

      if (View == null)
      {
        return;
      }
      else if (propertyName.Equals(ItemProperties.NameProperty.Name))
      {
        m_Part_LayoutPanel.MetadataName = Name;
      }
      else if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
      {
        m_Part_LayoutPanel.MetadataTooltip = Tooltip;
      }
      else if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
      {
        // A Width edit does not keep its value: it re-runs UpdateFontSizeAndWidth, which sets
        // Width again from the font size and the grid size.
        UpdateFontSizeAndWidth();
      }
      else if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
      {
        // Height is not derived like width; it is copied straight to the panel.
        m_Part_LayoutPanel.Height = Height;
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
        m_Part_TextBlock.Text = ConvertTextToVertical(Text);
      }
      else if (propertyName.Equals(GadgetProperties.VerticalAlignmentProperty.Name))
      {
        m_Part_TextBlock.VerticalAlignment = VerticalAlignment;
      }
      else if (propertyName.Equals(EwMkGadgetProperties.ColorProperty.Name))
      {
        m_Part_TextBlock.Color = GetBrush(EwMkGadgetProperties.ColorProperty.Get(WrappedItem));
      }
      else if (propertyName.Equals(EwMkGadgetProperties.FontSizeProperty.Name))
      {
        UpdateFontSizeAndWidth();
      }
      else if (propertyName.Equals(EwMkGadgetProperties.BoldTextProperty.Name))
      {
        UpdateFontSizeAndWidth();
      }
      else if (propertyName.Equals(EwMkGadgetProperties.ItalicTextProperty.Name))
      {
        UpdateFontSizeAndWidth();
      }
    }

    /// <summary>
    /// Puts each character on its own line by appending Environment.NewLine after every character
    /// except the last. For example, "ab1" becomes a, newline, b, newline, 1, with no trailing
    /// newline. Null, empty and whitespace-only text is returned unchanged, so null stays null. A
    /// space inside the text gets a line of its own.
    /// </summary>
    internal static string ConvertTextToVertical(string text)
    {
      if (string.IsNullOrWhiteSpace(text))
      {
        return text;
      }

      // convert it to chars
      var chars = text.ToCharArray();
      var toDisplay = new StringBuilder();

      // display vertical
      for (var i = 0; i < chars.Length; i++)
      {
        if (i < chars.Length - 1)
        {
          toDisplay.Append(chars[i] + Environment.NewLine);
        }
        else
        {
          toDisplay.Append(chars[i].ToString());
        }
      }

      return toDisplay.ToString();
    }

    /// <summary>
    /// Applies bold, italic and FontSize from the wrapped gadget and derives the width. Title gives
    /// font size 33 and Header gives 21, each with Width of 2 × GetGridSize(). Caption gives 11,
    /// and any other value gives 14, each with Width of one GetGridSize(). For example, with a grid
    /// size of 20, Header yields Width 40.
    /// </summary>
    private void UpdateFontSizeAndWidth()
    {
      // font weight
      var boldText = EwMkGadgetProperties.BoldTextProperty.Get(WrappedItem);
      // Text that is not bold uses FontWeightsMK.Book rather than FontWeights.Normal.
      m_Part_TextBlock.FontWeight = boldText ? FontWeights.Bold : FontWeightsMK.Book;

      // font style
      var italicText = EwMkGadgetProperties.ItalicTextProperty.Get(WrappedItem);
      m_Part_TextBlock.FontStyle = italicText ? FontStyles.Italic : FontStyles.Normal;

      // font width and font size
      var fontSize = EwMkGadgetProperties.FontSizeProperty.Get(WrappedItem);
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

        default:
          m_Part_TextBlock.FontSize = 14;
          Width = WrappedItem.GetGridSize();
          break;
      }

      // The panel width is copied from Width only after Width has been recomputed, so the panel
      // always matches the derived width.
      m_Part_LayoutPanel.Width = Width;
    }

    #region Private Fields

    private LayoutPanelView m_Part_LayoutPanel;
    private TextBlockView m_Part_TextBlock;

    #endregion Private Fields
  }
}
