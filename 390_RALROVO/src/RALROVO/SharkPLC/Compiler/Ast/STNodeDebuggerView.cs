using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.Ast
{
    /// <summary>
    /// Debugger view of a constant node that shows whichever value is set first: integer,
    /// floating-point, string, then enumeration.
    /// </summary>
    [DebuggerDisplay("value = {Value}")]
    internal class ConstantNodeDebuggerView
    {
        private ConstantNode m_Node;

        public String Value
        {
            get
            {
                object value = m_Node.IntegerValue;
                if (value == null)
                {
                    value = m_Node.FPValue;
                    if (value == null)
                    {
                        value = m_Node.StringValue;
                        if (value == null)
                        {
                            value = m_Node.EnumValue;
                            if (value == null)
                                value = String.Empty;
                        }
                    }
                }
                return value.ToString();
            }
        }

        public ConstantNodeDebuggerView(ConstantNode node)
        {
            m_Node = node;
        }
    }


    /// <summary>
    /// Provides STNode visualization capabilities for Visual Studio Debugger
    /// </summary>
    public class STNodeDebuggerView
    {
        private STNode m_Node;

        /// <summary>
        /// Gets a sequence of node children.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public STNode[] Children { get { return m_Node.Children.ToArray(); } }
        /// <summary>
        /// Gets STNode string representation.
        /// </summary>
        public String StringTree { get { return ToStringTree(new StringBuilder(), 0, m_Node).ToString(); } }
        /// <summary>
        /// Gets the scope introduced by a node.
        /// </summary>
        public LibraryElement IntroducedScope { get { return Frontend.ScopeRules.GetIntroducedScope(m_Node); } }
        
        /// <summary>
        /// Initializes a new instance of the STNodeDebuggerView class.
        /// </summary>
        public STNodeDebuggerView(STNode node)
        {
            m_Node = node;
        }

        /// <summary>
        /// Produce string representation of the node tree.
        /// </summary>
        private StringBuilder ToStringTree(StringBuilder buf, int level, STNode node)
        {
            // Nil nodes print no line of their own; their children are still printed, one level
            // deeper.
            if (!node.IsNil)
            {
                buf.Append('\t', level);
                // Only the innermost introducing scope is shown, chosen by ToString below.
                buf.AppendFormat("type = {0}, start = {1}, end = {2}, scope = {3}", node.GetType().Name, node.StartOffset, node.EndOffset, ToString(Frontend.ScopeRules.GetIntroducingScopes(node)));
            }
            foreach (var c in node.Children)
            {
                buf.AppendLine();
                ToStringTree(buf, level + 1, c);
            }
            return buf;
        }

        /// <summary>
        /// Produce string representation of scope stack.
        /// </summary>
        private String ToString(IEnumerable<LibraryElement> scope)
        {
            // An empty scope sequence becomes the null element, so First never throws.
            scope = scope.DefaultIfEmpty(LibraryElement.NullElement);
            return scope.First().FullNameIdentifier.OptEscapedValue;
        }

        /// <summary>
        /// Outputs string representation of the node.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("type = {0}, start = {1}, end = {2}", m_Node.GetType().Name, m_Node.StartOffset, m_Node.EndOffset);
        }
    }

    /// <summary>
    /// Provides STNode visualization capabilities for Visual Studio Debugger
    /// </summary>
    public class STNodeReuseInfoDebuggerView
    {
        private STNode m_Node;

        /// <summary>
        /// Gets a sequence of node children.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public STNode[] Children { get { return m_Node.Children.ToArray(); } }
        /// <summary>
        /// Gets ReuseInfo string representation.
        /// </summary>
        public String StringTree { get { return ToStringTree(new StringBuilder(), 0, m_Node).ToString(); } }
        /// <summary>
        /// Gets the scope introduced by a node.
        /// </summary>
        public LibraryElement IntroducedScope { get { return Frontend.ScopeRules.GetIntroducedScope(m_Node); } }

        /// <summary>
        /// Initializes a new instance of the STNodeReuseInfoDebuggerView class.
        /// </summary>
        public STNodeReuseInfoDebuggerView(STNode node)
        {
            m_Node = node;
        }

        /// <summary>
        /// Produce string representation of the node tree.
        /// </summary>
        private StringBuilder ToStringTree(StringBuilder buf, int level, STNode node)
        {
            if (!node.IsNil)
            {
                // The reuse marker is printed before the indentation, so it stays in the left
                // column.
                buf.Append(Core.Extensions.AstExtensions.GetReuseInfo(node).Reuse);
                buf.Append('\t', level);
                buf.AppendFormat(
                    "type = {0}, ri = {{{1}}}, ii = {2}, metadata = {3}", 
                    node.GetType().Name, 
                    Core.Extensions.AstExtensions.GetReuseInfo(node), 
                    node.IgnoreIn, 
                    node.Metadata == null ? 
                        Core.Extensions.AstExtensions.GetIntroducedScope(node) == null ? "<empty>" : Utilities.Formatters.StringTemplateFormatter.Format("p", Core.Extensions.AstExtensions.GetIntroducedScope(node)) : 
                        Utilities.Formatters.StringTemplateFormatter.Format("p", node.Metadata));
            }
            foreach (var c in node.Children)
            {
                buf.AppendLine();
                ToStringTree(buf, level + 1, c);
            }
            return buf;
        }

        /// <summary>
        /// Produce string representation of scope stack.
        /// </summary>
        private String ToString(IEnumerable<LibraryElement> scope)
        {
            scope = scope.DefaultIfEmpty(LibraryElement.NullElement);
            return scope.First().FullNameIdentifier.OptEscapedValue;
        }
    }
}
