/*
 * Walks a structured text AST using delegates that callers plug in. At each node, Action runs when
 * Match holds, and SkipChildren decides the value handed back to the walk. InitAction runs once
 * before the first node after construction or Reset, so subclasses can clear per-walk state there.
 * During the walk the visitor records the compilation unit root and keeps a stack of the enclosing
 * namespace and executable-block library elements, so delegates can read the current scope.
 */
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.CodeAnalysis;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal class ActionVisitor : VisitorBase
    {
        public CompilationUnitNode RootNode { get; private set; } = null;
        public Action<ActionVisitor> InitAction;

        public Action<STNode, ActionVisitor> Action;
        public Func<STNode, ActionVisitor, bool> Match;
        public Func<STNode, ActionVisitor, bool> SkipChildren;

        public bool Initialized { get; private set; } = false;
        public readonly Stack<Compiler.STLib.LibraryElement> Scope = new Stack<Compiler.STLib.LibraryElement>();

        public ActionVisitor()
            : base(true)
        {
            // The no-op default lets EnsureInit call InitAction without a null check; Match,
            // Action and SkipChildren have no default.
            InitAction = _ => { };
        }

        /// <summary>
        /// Only the flag is cleared; Scope and RootNode keep their contents until the next walk.
        /// </summary>
        public void Reset() { Initialized = false; }

        public bool OnVisiting(CompilationUnitNode o) { EnsureInit(); RootNode = o; return OnVisiting(o as STNode); }
        /// <summary>
        /// Metadata that is not a LibraryElement pushes null, which keeps the pushes and pops
        /// paired.
        /// </summary>
        public bool OnVisiting(NamespaceNode o) { EnsureInit(); Scope.Push(o.Metadata as Compiler.STLib.LibraryElement); return OnVisiting(o as STNode); }
        public void OnVisited(NamespaceNode o) { Scope.Pop(); }
        public bool OnVisiting(ExecutableBlockNode o) { EnsureInit(); Scope.Push(o.Metadata as Compiler.STLib.LibraryElement); return OnVisiting(o as STNode); }
        public void OnVisited(ExecutableBlockNode o) { Scope.Pop(); }

        public bool OnVisiting(STNode o)
        {
            EnsureInit();
            if (Match(o, this))
                Action(o, this);
            return !SkipChildren(o, this);
        }

        private void EnsureInit()
        {
            if (Initialized)
                return;

            InitAction(this);
            Initialized = true;
        }
    }
}
