/*
 * Common base for traversers: keeps the visitor and the function yielding a node's children, both
 * set once by the constructor, and leaves RunOn to subclasses.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
  public abstract class TraverserBase : ITraverser
  {
    public TraverserBase(IVisitor visitor, Func<object, IEnumerable<object>> selector)
    {
      this.ChildSelector = selector;
      this.Visitor = visitor;
    }
    public Func<object, IEnumerable<object>> ChildSelector { get; private set; }
    public IVisitor Visitor { get; private set; }
    public abstract void RunOn(object root);
  }
}
