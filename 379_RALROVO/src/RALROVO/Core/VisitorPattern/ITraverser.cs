using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// Walks an object graph from a root, getting children from ChildSelector and calling Visitor
    /// on each object.
    /// </summary>
    public interface ITraverser
    {
        /// <summary>
        /// Visitor
        /// </summary>
        IVisitor Visitor { get; }
        /// <summary>
        /// Child selector
        /// </summary>
        Func<object, IEnumerable<object>> ChildSelector { get; }
        /// <param name="root">Root objekt</param>
        void RunOn(object root);
    }
}
