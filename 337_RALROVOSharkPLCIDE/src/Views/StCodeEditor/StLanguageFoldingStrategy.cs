using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    /// <summary>
    /// The walk of the ST folding strategy (its other half, in CodeViews.cs, calls it; this one never
    /// came): a folding for each namespace, declaring block (program, function block, function, method), variable
    /// section, structure and compound statement (IF, CASE, FOR, WHILE, REPEAT) whose text spans lines, nested ones
    /// included.
    /// </summary>
    partial class StLanguageFoldingStrategy
    {
        void WalkTree(STNode node, TextDocument document, ref List<NewFolding> list)
        {
            if (node == null)
                return;
            if (node is NamespaceNode || node is ExecutableBlockNode || node is VarDeclGroupNode || node is StructureTypeSpecNode
                || node is IfElseStatementNode || node is CaseStatementNode || node is IterStatementNode)
            {
                // a node's end offset is its last token's last character
                int start = node.StartOffset, end = node.EndOffset + 1;
                if (start >= 0 && start < end && end <= document.TextLength && document.GetLineByOffset(start) != document.GetLineByOffset(end))
                    list.Add(new NewFolding(start, end));
            }
            foreach (var child in node.Children)
                WalkTree(child, document, ref list);
        }
    }
}
