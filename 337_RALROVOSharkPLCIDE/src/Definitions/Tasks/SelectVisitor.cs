/*
 * Collects Function's value for each matched node, in visit order. InitAction starts a new list at
 * the beginning of each walk.
 */
using RALROVO.SharkPLC.Compiler.Ast;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal class SelectVisitor<T> : ActionVisitor
    {
        private List<T> m_Result;
        /// <summary>
        /// Returns an array copy, so callers cannot change the internal list.
        /// </summary>
        public IEnumerable<T> Result { get { return m_Result.ToArray(); } }
        public Func<STNode, ActionVisitor, T> Function;

        public SelectVisitor()
        {
            base.InitAction = _ => m_Result = new List<T>();
            base.Action = (n, v) => m_Result.Add(Function(n, v));
        }
    }
}
