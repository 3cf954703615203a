/*
 * Implements the editing helpers behind the ST code editor adapter: keyboard gestures for
 * completion, line duplication, commenting and uncommenting, plus syncing the caret position with
 * the CodeEditorView in both directions. Each AddGesture method attaches one handler or
 * CommandBinding to an AvalonEdit TextEditor and returns an IDisposable that detaches it, so the
 * caller can undo every registration at teardown. Comment and uncomment work on the caret line or
 * on the lines of a selection, using the line marker "//" or the block delimiters "(*" and "*)"
 * located by the two FindMultiComment scanners. Document edits run between BeginUpdate and
 * EndUpdate so each command is grouped as one update. UpdatePosition reports the caret to the view
 * while holding a keyed activity context, and the view-side handler checks that key so it does not
 * echo the change back through SyncCaretWithView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.Controls.Wpf.Adapters
{
    internal static partial class CustomAdapters
    {
        /// <summary>
        /// Intercepts one trigger character (the caller passes '.' and '(') before the editor
        /// inserts it, and hands it to completion instead; the returned IDisposable removes the
        /// handler again.
        /// </summary>
        private static IDisposable AddGestureCompleteAndInsert(TextEditor editor, CodeEditorView editorView, char @char)
        {
            TextCompositionEventHandler handler =
                (sender, args) =>
                {
                    // Completion runs only in the default editing mode and only for the focused
                    // editor; otherwise the character is typed normally.
                    if (!EditingModes.Default.IsCurrent())
                        return;

                    if (!editor.IsFocused)
                        return;

                    if (args.Text == @char.ToString())
                    {
                        // Marking the input handled stops the editor from inserting the character
                        // itself, and CompleteCurrentWordOnSpecialChar receives the character so
                        // it can deal with it.
                        args.Handled = true;
                        Completion.CompleteCurrentWordOnSpecialChar(editor, editorView, @char);
                    }
                };
            // The final true subscribes to already-handled input as well, so the trigger still
            // fires when an earlier handler marked the text handled.
            editor.AddHandler(TextCompositionManager.PreviewTextInputEvent, handler, true);

            return new ActionDisposable(
                () => editor.RemoveHandler(TextCompositionManager.PreviewTextInputEvent, handler));
        }
        /// <summary>
        /// Binds the given command (Ctrl+Space at the caller) on the editor itself rather than on
        /// its TextArea; the command does nothing outside the default editing mode.
        /// </summary>
        private static IDisposable AddGestureComplete(RoutedCommand command, TextEditor editor, CodeEditorView editorView)
        {
            CommandBinding binding = new CommandBinding(command,
                (s, e) =>
                {
                    if (!EditingModes.Default.IsCurrent())
                        return;

                    Completion.CompleteCurrentWord(editor, editorView);
                });

            editor.CommandBindings.Add(binding);
            return new ActionDisposable(() => editor.CommandBindings.Remove(binding));
        }
        /// <summary>
        /// Bound on the TextArea, so the handler receives the TextArea as sender; the cast guard
        /// skips any other sender.
        /// </summary>
        private static IDisposable AddGestureDuplicate(RoutedCommand command, TextEditor editor,
            CodeEditorView editorView)
        {
            CommandBinding binding = new CommandBinding(command,
                (sender, args) =>
                {
                    var textArea = sender as TextArea;
                    if (textArea != null)
                        DuplicateImplementation(textArea);
                });

            editor.TextArea.CommandBindings.Add(binding);
            return new ActionDisposable(() => editor.TextArea.CommandBindings.Remove(binding));
        }
        /// <summary>
        /// Same pattern as the duplicate gesture, routed to UncommentImplementation.
        /// </summary>
        private static IDisposable AddGestureUncomment(RoutedCommand command, TextEditor editor,
            CodeEditorView editorView)
        {
            CommandBinding binding = new CommandBinding(command,
                (sender, args) =>
                {
                    var textArea = sender as TextArea;
                    if (textArea != null)
                        UncommentImplementation(textArea);
                });

            editor.TextArea.CommandBindings.Add(binding);
            return new ActionDisposable(() => editor.TextArea.CommandBindings.Remove(binding));
        }
        /// <summary>
        /// Same pattern as the duplicate gesture, routed to CommentImplementation.
        /// </summary>
        private static IDisposable AddGestureComment(RoutedCommand command, TextEditor editor, CodeEditorView editorView)
        {
            CommandBinding binding = new CommandBinding(command,
                (sender, args) =>
                {
                    var textArea = sender as TextArea;
                    if (textArea != null)
                        CommentImplementation(textArea);
                });

            editor.TextArea.CommandBindings.Add(binding);
            return new ActionDisposable(() => editor.TextArea.CommandBindings.Remove(binding));
        }

        /// <summary>
        /// Removes comment markers. With no selection it strips a leading "//" from the caret line,
        /// or failing that unwraps the block comment around the caret. A one-line selection only
        /// strips a leading "//". A multi-line selection strips "//" from each line whose text
        /// starts with it, and only if no line had one does it unwrap a block comment inside or
        /// around the selection.
        /// </summary>
        private static void UncommentImplementation(TextArea textArea)
        {
            TextDocument doc = textArea.Document;
            Caret caret = textArea.Caret;
            int offset = caret.Offset;
            var selection = textArea.Selection;
            if (selection == null || selection.IsEmpty)
            {
                DocumentLine line = doc.GetLineByOffset(offset);
                bool found = false;
                int textStart = FindTextStart(doc, line);
                // A result of -1 means the line is blank or whitespace only, so found stays false
                // and the block-comment path is tried.
                if (textStart != -1)
                {
                    found = true;
                    for (int i = 0; i < Comment.Length; i++)
                    {
                        // The bounds test stops the match at the end of the document, for example
                        // on a last line whose only text is a single '/'.
                        if (line.Offset + textStart + i >= doc.TextLength ||
                            !Equals(doc.Text[line.Offset + textStart + i], Comment[i]))
                        {
                            found = false;
                            break;
                        }
                    }
                }
                if (found)
                {
                    doc.BeginUpdate();
                    try
                    {
                        // Example: a line "  // x" at offset 10 has textStart 2, so the two
                        // characters at offset 12 are removed, leaving "  x", and the whole line
                        // is then selected.
                        doc.Remove(textStart + line.Offset, Comment.Length);
                        // move caret and selection
                        textArea.Selection = Selection.Create(textArea, line.Offset, line.EndOffset);
                        caret.Offset = line.EndOffset;
                    }
                    finally
                    {
                        doc.EndUpdate();
                    }
                    return;
                }
                // The scan starts one character left of the caret; with the caret at offset 0 the
                // start is -1, the scan does not run, null comes back and nothing changes.
                var tuple = FindMultiComment(doc, caret.Offset - 1);
                if (tuple == null)
                    return;
                doc.BeginUpdate();
                try
                {
                    // Removing the opener shifts the closer left by CommentStart.Length, hence the
                    // adjusted offset. Example: "a(*b*)" yields (1, 4); after removing "(*" the
                    // closer sits at 2, removing it leaves "ab", and the former body "b" (1..2) is
                    // selected.
                    doc.Remove(tuple.Item1, CommentStart.Length);
                    doc.Remove(tuple.Item2 - CommentStart.Length, CommentEnd.Length);

                    textArea.Selection = Selection.Create(textArea, tuple.Item1, tuple.Item2 - CommentStart.Length);
                    textArea.Caret.Offset = tuple.Item2 - CommentStart.Length;
                }
                finally
                {
                    doc.EndUpdate();
                }
                return;
            }
            // A selection can be made backwards, so the offsets are swapped to keep startOffset <=
            // endOffset.
            int startOffset = doc.GetOffset(selection.StartPosition.Location);
            int endOffset = doc.GetOffset(selection.EndPosition.Location);
            if (startOffset > endOffset)
            {
                int sl = startOffset;
                startOffset = endOffset;
                endOffset = sl;
            }
            DocumentLine startLine = doc.GetLineByOffset(startOffset);
            DocumentLine endLine = doc.GetLineByOffset(endOffset);
            int lineCount = endLine.LineNumber - startLine.LineNumber + 1;
            if (lineCount == 1)
            {
                int startOfTextOnTheLine = FindTextStart(doc, startLine);
                if (startOfTextOnTheLine == -1)
                {
                    return;
                }
                bool found = true;
                for (int i = 0; i < Comment.Length; i++)
                {
                    if (startLine.Offset + startOfTextOnTheLine + i >= doc.TextLength ||
                        !Equals(doc.Text[startLine.Offset + startOfTextOnTheLine + i], Comment[i]))
                    {
                        found = false;
                        break;
                    }
                }
                if (!found)
                    return;
                doc.BeginUpdate();
                try
                {
                    doc.Remove(startOfTextOnTheLine + startLine.Offset, Comment.Length);
                    textArea.Selection = Selection.Create(textArea, startLine.Offset, startLine.EndOffset);
                    caret.Offset = startLine.EndOffset;
                }
                finally
                {
                    doc.EndUpdate();
                }
                return;
            }
            // localLine records the first line actually changed and doubles as the flag that
            // BeginUpdate was called, so EndUpdate in the finally block runs only when an update
            // was opened.
            DocumentLine localLine = null;
            try
            {
                for (int i = 0; i < lineCount; i++)
                {
                    // Lines are looked up by number on every pass, so characters removed from
                    // earlier lines do not invalidate the later lookups.
                    DocumentLine lineWithTextOnIt = doc.GetLineByNumber(startLine.LineNumber + i);
                    int offsetOfaTextOnTheLine = FindTextStart(doc, lineWithTextOnIt);
                    // Blank lines are skipped, and a line whose text does not start with the
                    // marker is left as it is.
                    if (offsetOfaTextOnTheLine == -1)
                        continue;

                    bool found = true;
                    for (int j = 0; j < Comment.Length; j++)
                    {
                        if (lineWithTextOnIt.Offset + offsetOfaTextOnTheLine + j >= doc.TextLength)
                        {
                            found = false;
                            break;
                        }
                        var compareChar = doc.Text[lineWithTextOnIt.Offset + offsetOfaTextOnTheLine + j];
                        if (!Equals(compareChar, Comment[j]))
                        {
                            found = false;
                            break;
                        }
                    }

                    if (!found)
                        continue;

                    if (localLine == null)
                    {
                        doc.BeginUpdate();
                        localLine = lineWithTextOnIt;
                    }

                    doc.Remove(lineWithTextOnIt.Offset + offsetOfaTextOnTheLine, Comment.Length);
                }

                if (localLine != null)
                {
                    // AvalonEdit DocumentLine objects follow the edits, so these offsets bound the
                    // shortened lines.
                    textArea.Selection = Selection.Create(textArea, startLine.Offset, endLine.EndOffset);
                    caret.Offset = endLine.EndOffset;
                }
            }
            finally
            {
                if (localLine != null)
                {
                    doc.EndUpdate();
                }
            }

            // The block-comment fallback is reached only when no line in the selection carried
            // "//".
            if (localLine != null)
                return;

            // First looks for a block that opens inside the selection, then for one that opens at
            // or before the selection start.
            Tuple<int, int> blockComment = FindMultiComment(doc, startOffset, endOffset) ?? FindMultiComment(doc, startOffset);
            if (blockComment == null)
                return;
            int finalOffset = blockComment.Item1;
            int endOf = blockComment.Item2;
            // The block is removed only when it fully contains the selection or lies fully inside
            // it; a partial overlap leaves the text unchanged.
            if (!(finalOffset <= startOffset && endOf >= endOffset) &&
                !(finalOffset >= startOffset && endOf <= endOffset))
                return;

            doc.BeginUpdate();
            try
            {
                doc.Remove(blockComment.Item1, CommentStart.Length);
                doc.Remove(blockComment.Item2 - CommentStart.Length, CommentEnd.Length);

                textArea.Selection = Selection.Create(textArea, blockComment.Item1, blockComment.Item2 - CommentStart.Length);
                textArea.Caret.Offset = blockComment.Item2 - CommentStart.Length;
            }
            finally
            {
                doc.EndUpdate();
            }
        }
        /// <summary>
        /// Scans backward from startOffset for the nearest block opener and returns its offset
        /// paired with the offset of the first closer found after it. Meeting a complete closer
        /// before any opener means the position is past a finished block, so null is returned; null
        /// also comes back when no opener, or no closer after it, exists.
        /// </summary>
        private static Tuple<int, int> FindMultiComment(TextDocument document, int startOffset)
        {
            char enL = CommentEnd[CommentEnd.Length - 1];
            char statL = CommentStart[0];

            for (int i = startOffset; i >= 0; i--)
            {
                char chI = document.Text[i];
                // Tests whether chI ends a closer by comparing the characters before it with the
                // rest of CommentEnd; for the two-character "*)" that is just the character at i -
                // 1.
                if (Equals(chI, enL) && (i > CommentEnd.Length))
                {
                    bool endFound = true;
                    for (int j = 0; j < CommentEnd.Length - 1; j++)
                    {
                        if (!Equals(document.Text[i - 1 - j], CommentEnd[j]))
                        {
                            endFound = false;
                            break;
                        }
                    }
                    if (endFound)
                        return null;
                }

                // An opener is accepted only when at least one character follows it in the
                // document.
                if (!Equals(chI, statL) || (document.TextLength <= i + CommentStart.Length))
                    continue;
                bool found = true;
                for (int j = 1; j < CommentStart.Length; j++)
                {
                    if (!Equals(CommentStart[j], document.Text[i + j]))
                    {
                        found = false;
                        break;
                    }
                }
                if (!found)
                    continue;
                // The closer search begins right after the opener or one character before
                // startOffset, whichever is later. Example: opener at 1 and startOffset 5 give
                // Math.Max(3, 4), so the search starts at 4.
                for (int j = Math.Max(i + CommentStart.Length, startOffset - CommentEnd.Length + 1);
                    j < document.TextLength;
                    j++)
                {
                    if (!Equals(CommentEnd[0], document.Text[j]))
                        continue;

                    // Stops when the remaining text is too short to hold a full closer.
                    if (CommentEnd.Length + j > document.TextLength)
                        break;

                    bool endFound = true;
                    for (int z = 1; z < CommentEnd.Length; z++)
                    {
                        if (!Equals(CommentEnd[z], document.Text[z + j]))
                        {
                            endFound = false;
                            break;
                        }
                    }
                    // Item2 is the offset of the closer's first character, not the position after
                    // it.
                    if (endFound)
                        return Tuple.Create(i, j);
                }
            }
            return null;
        }
        /// <summary>
        /// Forward counterpart of the scanner above: walks startOffset..endOffset for the first
        /// opener and pairs it with the first closer after it, returning null if a closer appears
        /// before any opener. endOffset is clamped to the last character of the document.
        /// </summary>
        private static Tuple<int, int> FindMultiComment(TextDocument document, int startOffset, int endOffset)
        {
            char enL = CommentEnd[CommentEnd.Length - 1];
            char statL = CommentStart[0];
            if (endOffset >= document.TextLength)
                endOffset = document.TextLength - 1;
            for (int i = startOffset; i <= endOffset; i++)
            {
                char chI = document.Text[i];
                if (Equals(chI, enL) && (i > CommentEnd.Length))
                {
                    bool endFound = true;
                    for (int j = 0; j < CommentEnd.Length - 1; j++)
                    {
                        if (!Equals(document.Text[i - 1 - j], CommentEnd[j]))
                        {
                            endFound = false;
                            break;
                        }
                    }
                    if (endFound)
                        return null;
                }

                if (!Equals(chI, statL) || (document.TextLength <= i + CommentStart.Length))
                    continue;
                bool found = true;
                for (int j = 1; j < CommentStart.Length; j++)
                {
                    if (!Equals(CommentStart[j], document.Text[i + j]))
                    {
                        found = false;
                        break;
                    }
                }
                if (!found)
                    continue;
                // Only the opener has to lie inside the range; the closer may be found beyond
                // endOffset.
                for (int j = Math.Max(i + CommentStart.Length, startOffset - CommentEnd.Length + 1);
                    j < document.TextLength;
                    j++)
                {
                    if (!Equals(CommentEnd[0], document.Text[j]))
                        continue;

                    if (CommentEnd.Length + j > document.TextLength)
                        break;

                    bool endFound = true;
                    for (int z = 1; z < CommentEnd.Length; z++)
                    {
                        if (!Equals(CommentEnd[z], document.Text[z + j]))
                        {
                            endFound = false;
                            break;
                        }
                    }
                    if (endFound)
                        return Tuple.Create(i, j);
                }
            }
            return null;
        }

        /// <summary>
        /// Adds comment markers. With no selection the caret line gets "//" before its first text.
        /// A one-line selection is wrapped in block delimiters when it starts after the line's
        /// first text, and otherwise gets "//". A multi-line selection gets "//" on every line that
        /// has text. Blank lines never receive a marker.
        /// </summary>
        private static void CommentImplementation(TextArea textArea)
        {
            TextDocument doc = textArea.Document;
            Caret caret = textArea.Caret;
            int offset = caret.Offset;
            var selection = textArea.Selection;
            if (selection == null || selection.IsEmpty)
            {
                DocumentLine line = doc.GetLineByOffset(offset);
                int textStart = FindTextStart(doc, line);
                if (textStart != -1)
                {
                    doc.BeginUpdate();
                    try
                    {
                        doc.Insert(line.Offset + textStart, Comment);
                        // move caret and selection
                        textArea.Selection = Selection.Create(textArea, line.Offset, line.EndOffset);
                        caret.Offset = line.EndOffset;
                    }
                    finally
                    {
                        doc.EndUpdate();
                    }
                }
                return;
            }
            int startOffset = doc.GetOffset(selection.StartPosition.Location);
            int endOffset = doc.GetOffset(selection.EndPosition.Location);
            if (startOffset > endOffset)
            {
                int sl = startOffset;
                startOffset = endOffset;
                endOffset = sl;
            }
            DocumentLine startLine = doc.GetLineByOffset(startOffset);
            DocumentLine endLine = doc.GetLineByOffset(endOffset);
            int lineCount = endLine.LineNumber - startLine.LineNumber + 1;
            if (lineCount == 1)
            {
                int startOfTextOnTheLine = FindTextStart(doc, startLine);
                if (startOfTextOnTheLine == -1)
                {
                    return;
                }
                doc.BeginUpdate();
                try
                {
                    // Example: line "  x := 1;" at offset 0 has text at 2; selecting "1" (7..8)
                    // gives 2 < 7, so "(*" goes in at 7, "*)" at 10, producing "  x := (*1*);"
                    // with 7..12 selected.
                    if (startOfTextOnTheLine + startLine.Offset < startOffset)
                    {
                        doc.Insert(startOffset, CommentStart);
                        // endOffset is shifted by the opener just inserted in front of it.
                        doc.Insert(endOffset + CommentStart.Length, CommentEnd);
                        int delta = endOffset + CommentStart.Length + CommentEnd.Length;
                        textArea.Selection = Selection.Create(textArea, startOffset, delta);
                        caret.Offset = delta;
                    }
                    else
                    {
                        doc.Insert(startLine.Offset + startOfTextOnTheLine, Comment);
                        textArea.Selection = Selection.Create(textArea, startLine.Offset, startLine.EndOffset);
                        caret.Offset = startLine.EndOffset;
                    }
                }
                finally
                {
                    doc.EndUpdate();
                }
                return;
            }
            DocumentLine localLine = null;
            try
            {
                for (int i = 0; i < lineCount; i++)
                {
                    DocumentLine lineWithTextOnIt = doc.GetLineByNumber(startLine.LineNumber + i);
                    int offsetOfaTextOnTheLine = FindTextStart(doc, lineWithTextOnIt);
                    if (offsetOfaTextOnTheLine == -1)
                        continue;
                    // BeginUpdate is opened lazily on the first line with text, so a selection of
                    // only blank lines changes nothing, not even the selection.
                    if (localLine == null)
                    {
                        doc.BeginUpdate();
                        localLine = lineWithTextOnIt;
                    }
                    doc.Insert(lineWithTextOnIt.Offset + offsetOfaTextOnTheLine, Comment);
                }

                if (localLine != null)
                {
                    textArea.Selection = Selection.Create(textArea, startLine.Offset, endLine.EndOffset);
                    caret.Offset = endLine.EndOffset;
                }
            }
            finally
            {
                if (localLine != null)
                {
                    doc.EndUpdate();
                }
            }
        }
        /// <summary>
        /// Duplicates lines: a multi-line selection copies every line it touches, anything else
        /// copies the caret line, and the copy is inserted directly below with the caret placed at
        /// its end.
        /// </summary>
        private static void DuplicateImplementation(TextArea textArea)
        {
            TextDocument doc = textArea.Document;
            string text;
            int insertionOffset;
            Caret caret = textArea.Caret;
            var selection = textArea.Selection;
            // A selection inside one line still duplicates the whole caret line, not just the
            // selected text.
            if (selection != null && !selection.IsEmpty && selection.IsMultiline)
            {
                int startLineNumber = selection.StartPosition.Line;
                int endLineNumber = selection.EndPosition.Line;
                if (startLineNumber > endLineNumber)
                {
                    int change = startLineNumber;
                    startLineNumber = endLineNumber;
                    endLineNumber = change;
                }

                DocumentLine startLineToDuplicate = doc.GetLineByNumber(startLineNumber);
                DocumentLine endLineToDuplicate = doc.GetLineByNumber(endLineNumber);
                // The copied text runs from the first line's start to the last line's EndOffset,
                // so it excludes the last line's delimiter.
                text = doc.GetText(startLineToDuplicate.Offset,
                    endLineToDuplicate.EndOffset - startLineToDuplicate.Offset);
                insertionOffset = endLineToDuplicate.EndOffset;
            }
            else
            {
                DocumentLine lineoToDuplicate = doc.GetLineByOffset(caret.Offset);
                text = textArea.Document.GetText(lineoToDuplicate);
                insertionOffset = lineoToDuplicate.EndOffset;
            }
            textArea.Document.BeginUpdate();
            try
            {
                // The newline goes first at the end of the last copied line, then the text after
                // it, so the copy becomes the following lines. Example: "ab" followed by "cd",
                // caret on the first line, inserts at 2 and yields "ab", "ab", "cd".
                textArea.Document.Insert(insertionOffset, Environment.NewLine);
                textArea.Document.Insert(insertionOffset + Environment.NewLine.Length, text);
                textArea.Caret.Offset = insertionOffset + Environment.NewLine.Length + text.Length;
            }
            finally
            {
                textArea.Document.EndUpdate();
            }
        }

        /// <summary>
        /// Returns the index, relative to the line start, of the first non-whitespace character, or
        /// -1 for a blank line. TotalLength includes the line delimiter, whose characters count as
        /// whitespace. Example: "  x" gives 2.
        /// </summary>
        private static int FindTextStart(TextDocument document, DocumentLine line)
        {
            int retVal = -1;
            for (int i = 0; i < line.TotalLength; i++)
            {
                if (!char.IsWhiteSpace(document.Text[line.Offset + i]))
                {
                    retVal = i;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Removes the first TextArea binding for the command and returns it through binding with
        /// true; returns false with binding null when the TextArea has none.
        /// </summary>
        private static bool TryRemoveBinding(RoutedCommand command, TextEditor editor,
            CodeEditorView editorView, out CommandBinding binding)
        {
            binding = null;
            for (int i = 0; i < editor.TextArea.CommandBindings.Count; i++)
                if (editor.TextArea.CommandBindings[i].Command == command)
                {
                    binding = editor.TextArea.CommandBindings[i];
                    editor.TextArea.CommandBindings.RemoveAt(i);
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Reports the caret's offset, line and visual column to the view, with tabs advancing the
        /// column to the next multiple of IndentationSize.
        /// </summary>
        private static void UpdatePosition(TextEditor editor, CodeEditorView editorView)
        {
            // CanBeCreated is false while a context with this key is active, so a nested call is
            // skipped; holding the context during the view update lets the Line/Column handler
            // recognise the change as coming from here.
            if (!KeyedSingletonActivityContext.CanBeCreated(m_LineColumnPositionUpdateKey))
                return;

            using (KeyedSingletonActivityContext.Create(m_LineColumnPositionUpdateKey))
            {
                var caretLocation = editor.Document.GetLocation(editor.CaretOffset);
                int startLineOffset = editor.Document.GetLineByNumber(caretLocation.Line).Offset;

                int col = 0;
                // Example with IndentationSize 4, line "\tab" and caret column 3: the tab moves
                // col from 0 to 4, 'a' makes it 5, and 6 is reported. A tab after two characters
                // moves col from 2 to 4.
                for (int i = 0; i < caretLocation.Column - 1; i++)
                {
                    if (editor.Document.GetCharAt(startLineOffset + i) == '\t')
                    {
                        col = (col + editor.Options.IndentationSize) /
                            editor.Options.IndentationSize * editor.Options.IndentationSize;
                    }
                    else
                        col++;
                }

                // col counts whole visual positions before the caret, so adding 1 gives the
                // 1-based column.
                editorView.UpdatePosition(editor.CaretOffset, caretLocation.Line, col + 1);
            }
        }
        /// <summary>
        /// Moves the editor caret to the view's Line and Column and scrolls there. The line is
        /// clamped to 1..LineCount first; an ArgumentOutOfRangeException from the lookup, caret
        /// update or scroll is swallowed and the rest of the sync is skipped.
        /// </summary>
        private static void SyncCaretWithView(TextEditor editor, CodeEditorView editorView)
        {
            try
            {
                var line = Math.Max(1, Math.Min(editor.Document.LineCount, editorView.Line));
                editor.CaretOffset = editor.Document.GetOffset(line, editorView.Column);
                editor.ScrollToLine(line);
            }
            catch (ArgumentOutOfRangeException)
            {
                //Catch to prevent crushes on a very fast caret pressed keys sequence
            }
        }
    }
}
