/*
 * Visits a tree by plain recursion: OnVisiting on a node, then its children in selector order only
 * if that returned true, then OnVisited whatever OnVisiting returned.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
  public class SimpleTraverser : TraverserBase
  {
    public SimpleTraverser(IVisitor visitor, Func<object, IEnumerable<object>> selector)
      : base(visitor, selector)
    {
    }

    private void CastAndRecurse(Object root)
    {
      if (this.Visitor.OnVisiting(root))
      {
        foreach (object child in this.ChildSelector(root))
        {
          CastAndRecurse(child);
        }
      }
      this.Visitor.OnVisited(root);
    }
    public override void RunOn(Object root)
    {
      CastAndRecurse(root);
    }
  }
}
