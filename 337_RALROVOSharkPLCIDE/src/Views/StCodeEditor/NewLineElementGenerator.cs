/*
 * Adds a blank row at the start of a document line when four conditions hold: remote debugging is
 * active, debug values are enabled in the settings, the line contains an expression node, and the
 * document has a debug scope with a controller. AvalonEdit asks GetFirstInterestedOffset where the
 * generator wants an element, then calls ConstructElement at that offset. A null result leaves the
 * line unchanged. Otherwise a NewLineTextElement ends the visual row without consuming any
 * document text. TryFind locates the expression nodes by walking the parse trees that cover the
 * line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using Variable=RALROVO.SharkPLC.Compiler.STLib.Variable;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    /// <summary>
    /// Element generator that inserts a line break at the start of lines
    /// for which debug values are displayed.
    /// </summary>
    public sealed class NewLineElementGenerator : VisualLineElementGenerator
    {
        private StDocument m_Document;
        private CodeEditorView m_DocumentView;

        /// <summary>
        /// Yields every node of type T under each root without descending into TypeSpecNode or
        /// VarDeclNode subtrees, so declarations never match. The results of all roots are
        /// concatenated. SelectMany is deferred, so each root is visited only when the result is
        /// enumerated.
        /// </summary>
        private static IEnumerable<T> TryFind<T>(IEnumerable<STNode> roots)
            where T : STNode
        {
            return roots.SelectMany(
                ast =>
                {
                    var tv2 = new SelectVisitor<T>
                                  {
                                      SkipChildren = (n, v) => (n is TypeSpecNode) || (n is VarDeclNode),
                                      Match = (n, v) => n is T,
                                      Function = (node, v) => (T)node
                                  };
                    new SimpleTraverser(tv2).RunVisitorOn(ast);
                    return tv2.Result;
                });
        }

        public NewLineElementGenerator(CodeEditorView docview)
        {
            // The wrapped StDocument supplies both the parse-tree lookup and the debug scope used
            // below.
            m_Document = docview.WrappedItem;
            m_DocumentView = docview;
        }

        /// <summary>
        /// Gets the first interested offset.
        /// </summary>
        /// <returns>The first interested offset.</returns>
        /// <param name="startOffset">Start offset.</param>
        public override int GetFirstInterestedOffset(int startOffset)
        {
            // Only visual lines whose last document line ends with a delimiter ask for an element.
            // The document's final line has DelimiterLength 0, so it gets -1, meaning no element
            // is wanted there.
            if (CurrentContext.VisualLine.LastDocumentLine.DelimiterLength > 0)
            {
                return startOffset;
            }
            else
            {
                return -1;
            }
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            var docline = CurrentContext.Document.GetLineByOffset(offset);

            //get the document line for the last position
            TextLocation lastDocumentPosition = CurrentContext.Document.GetLocation(offset);

            DocumentLine line = CurrentContext.Document.GetLineByOffset(offset);
            // A mode or setting that is switched off gives null, so AvalonEdit lays the line out
            // normally.
            if (!EditingModes.RemoteDebug.IsCurrent() || !SettingsService.Current.Settings.ShowDebugValuesInStEditor)
            {
                return null;
            }
            if (lastDocumentPosition.Column != 1 || lastDocumentPosition.IsEmpty)
            {
                return null;
            }
            IEnumerable<ExpressionNode> expressionNodes =
                TryFind<ExpressionNode>(m_Document.FindNodeInRange(line.Offset, line.EndOffset));
            // FirstOrDefault stops the lazy traversal at the first match, because one expression
            // is enough to decide.
            STNode node = expressionNodes.FirstOrDefault();
            if (node == null)
            {
                return null;
            }
            DebugScope debugscope = WatchingProperties.DebugScopeProperty.Get(m_Document);
            if ((debugscope == null) || (debugscope.Controller == null))
            {
                return null;
            }

            return new NewLineTextElement();
        }

        /// <summary>
        /// VisualLength 1 with DocumentLength 0 takes one visual column but no document characters,
        /// so the line's text is still laid out after it.
        /// </summary>
        private sealed class NewLineTextElement : VisualLineElement
        {
            public NewLineTextElement()
                : base(1, 0)
            {
            }

            public override System.Windows.Media.TextFormatting.TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
            {
                // The end-of-line run's length of 1 matches the element's visual length.
                return new System.Windows.Media.TextFormatting.TextEndOfLine(1);
            }
        }
    }
}
