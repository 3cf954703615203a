using System;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// ITraverser tells visitor.
    /// Its *input is an object and
    /// visitor visits all objects that are provided using ChildSelector.
    /// </summary>
    public interface ITraverser
    {
        /// <summary>
        /// Gets a trnsform function that returns child objects
        /// </summary>
        Func<object, IEnumerable<object>> ChildSelector { get; }
        
        /// <summary>
        /// Returns a visitor that can be used in run method of ITraverser.
        /// </summary>
        IVisitor Visitor { get; }


        /// <summary>
        /// traverse the graph of objects
        /// </summary>
        /// <param name="root">Root node of he tree</param>
        void RunOn(object root);
    }
}
