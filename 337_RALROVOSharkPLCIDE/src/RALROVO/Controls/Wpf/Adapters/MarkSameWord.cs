/*
 * Highlights every occurrence of a given text on each rendered line, except the one starting at
 * the selected offset. Matches are found by ordinal search and recoloured with brushes from
 * application resources.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Adapters
{
  public class MarkSameWord : DocumentColorizingTransformer
  {
    private readonly string m_SelectedText;
    private readonly int m_SelectedOffset;

    public MarkSameWord(string selectedText, int selectedOffset)
    {
      m_SelectedText = selectedText;
      m_SelectedOffset = selectedOffset;
    }

    protected override void ColorizeLine(DocumentLine line)
    {
      if (string.IsNullOrEmpty(m_SelectedText))
      {
        return;
      }
      int lineStartOffset = line.Offset;
      string lineText = CurrentContext.Document.GetText(line);

      int start = 0;
      int index;

      // Matches may overlap, because the search resumes one character after each hit: in "aaa",
      // the text "aa" is found at 0 and 1.
      while ((index = lineText.IndexOf(m_SelectedText, start, StringComparison.Ordinal)) >= 0)
      {
        // The line-relative index is converted to a document offset to skip the original
        // occurrence.
        if (index + lineStartOffset != m_SelectedOffset)
        {
          ChangeLinePart(lineStartOffset + index,
            lineStartOffset + index + m_SelectedText.Length,
            element =>
            {
              element.TextRunProperties.SetBackgroundBrush(Application.Current.FindResource("TE_MaskSameWordBackground") as Brush);
              element.TextRunProperties.SetForegroundBrush(Application.Current.FindResource("TE_MaskSameWordForeground") as Brush);
            });
        }
        start = index + 1; // search for next occurrence
      }
    }
  }
}
