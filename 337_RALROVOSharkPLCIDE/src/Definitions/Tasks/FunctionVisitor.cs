/*
 * Keeps in Result the value Function returned for the latest matched node, overwriting values from
 * earlier matches.
 */
using RALROVO.SharkPLC.Compiler.Ast;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal class FunctionVisitor<T> : ActionVisitor
    {
        public T Result { get; private set; }
        public Func<STNode, ActionVisitor, T> Function;

        public FunctionVisitor()
        {
            base.Action = (n, v) => Result = Function(n, v);
        }
    }
}
