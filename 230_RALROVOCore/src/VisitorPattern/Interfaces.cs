using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// OnVisiting returns a bool; OnVisited is called after a node.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>
        /// runtime hook for visit node
        /// </summary>
        /// <param name="o">node</param>
        bool OnVisiting(object o);

        /// <summary>
        /// runtime hook for visited node
        /// </summary>
        /// <param name="o">node</param>
        void OnVisited(object o);
    }

    /// <summary>
    /// ChildSelector supplies the children of each node; RunOn starts from the given root.
    /// </summary>
    public interface ITraverser
    {
        /// <summary>
        /// selector for parent-child traversable node
        /// </summary>
        Func<object, IEnumerable<object>> ChildSelector { get; }

        /// <summary>
        /// used visitor
        /// </summary>
        IVisitor Visitor { get; }

        /// <summary>
        /// a node tree to visit (go pattern)
        /// </summary>
        void RunOn(object root);
    }
}
