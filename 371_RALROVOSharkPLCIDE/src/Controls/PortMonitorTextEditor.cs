using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// Text editor whose scroll-to-end also works when word wrap is on.
    /// </summary>
    public sealed class PortMonitorTextEditor : TextEditor
    {
        public void ScrollToEndFixed()
        {
            if (WordWrap)
            {
                ScrollToEndWithWordWrap();
            }
            else
            {
                ScrollToEnd();
            }
        }

        private void ScrollToEndWithWordWrap()
        {
            // Applying the template first lets PART_ScrollViewer be found even before the control
            // has been loaded.
            ApplyTemplate(); // ensure template is applied
            ScrollViewer scrollViewer = Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
            if (scrollViewer == null)
            {
                // we are out of luck, no scrollviewer to use
                return;
            }

            TextArea textArea = TextArea;
            TextView textView = textArea.TextView;
            // Document is read below without a null check.
            var document = textView.Document; // could be null when TextArea is uninitialized

            // find the visual line shown at the last line in the viewport
            int documentLineCount = document.LineCount;

            // Building visual lines from the end back until the viewport height is used up makes
            // sure the line heights needed by GetVisualPosition are known.
            if (!((IScrollInfo)textView).CanHorizontallyScroll)
            {
                // scroll so that the bottom of the last visual line in the document is shown
                VisualLine lastVisualLine = textView.GetOrConstructVisualLine(document.GetLineByNumber(documentLineCount));
                double spaceLeft = scrollViewer.ViewportHeight - lastVisualLine.Height;
                // enumerate visual lines back until no space left
                while (spaceLeft > 0)
                {
                    var prevLine = lastVisualLine.FirstDocumentLine.PreviousLine;
                    if (prevLine == null)
                    {
                        break; // top reached, nothing more to do
                    }

                    lastVisualLine = textView.GetOrConstructVisualLine(prevLine);
                    spaceLeft -= lastVisualLine.Height;
                }
            }

            // determine desired vertical offset
            Point endOfDocument = textArea.TextView.GetVisualPosition(
                new TextViewPosition(documentLineCount, 1), VisualYPosition.LineBottom);
            double desiredVerticalOffset = endOfDocument.Y;
            // Scrolls only when the jump is over 30% of the viewport height, which avoids small
            // jitters while text is appended.
            if (Math.Abs(desiredVerticalOffset - scrollViewer.VerticalOffset) > 0.3 * scrollViewer.ViewportHeight)
            {
                scrollViewer.ScrollToVerticalOffset(desiredVerticalOffset);
            }

            // desired horizontal offset: the end of the line,
            // unless that position is very close to the left border of the viewport
            if (endOfDocument.X > scrollViewer.ViewportWidth - 60)
            {
                // Example: end X 900 and viewport width 400 give offset 700, so the end sits
                // mid-viewport.
                double desiredHorizontalOffset = Math.Max(0, endOfDocument.X - scrollViewer.ViewportWidth / 2);
                if (Math.Abs(desiredHorizontalOffset - scrollViewer.HorizontalOffset) > 0.3 * scrollViewer.ViewportWidth)
                {
                    scrollViewer.ScrollToHorizontalOffset(desiredHorizontalOffset);
                }
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset(0);
            }
        }
    }
}
