/*
 * Stores the visitor and the child-selection function for derived traversers; each subclass
 * decides in RunOn how to walk from the root.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
    public abstract class TraverserBase : ITraverser
    {
        public abstract void RunOn(object root);

        public TraverserBase(IVisitor visitor, Func<object, System.Collections.Generic.IEnumerable<object>> selector)
        {
            ChildSelector = selector;
            Visitor = visitor;
        }

        public Func<object, System.Collections.Generic.IEnumerable<object>> ChildSelector { get; private set; }

        public IVisitor Visitor { get; private set; }
    }
}
