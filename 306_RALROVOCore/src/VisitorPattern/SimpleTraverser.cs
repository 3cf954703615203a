/*
 * Walks an object graph depth first, asking ChildSelector for each object's children. Children are
 * visited only when the visitor's OnVisiting returns true, but OnVisited is called for every
 * object reached, after its children.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// Walks the structure and calls the <see cref="IVisitor">visitor</see> methods as necessary.
    /// </summary>
    public class SimpleTraverser : TraverserBase
    {
        public SimpleTraverser(IVisitor visitor, Func<object, System.Collections.Generic.IEnumerable<object>> selector) : base(visitor, selector)
        {
        }

        private void CastAndRecurse(object root)
        {
            if (Visitor.OnVisiting(root))
            {
                foreach (object subNode in ChildSelector(root))
                {
                    CastAndRecurse(subNode);
                }
            }
            Visitor.OnVisited(root);
        }

        public override void RunOn(object root)
        {
            CastAndRecurse(root);
        }
    }
}
