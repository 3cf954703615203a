using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.VisitorPattern;

namespace RALROVO.DataModel.VisitorPattern
{
    /// <summary>Runs a traverser over a data model graph (a node's children are its Successors).</summary>
    public static class DataModelTraversal
    {
        public static IEnumerable<object> Successors(object node)
        {
            var n = node as NodeDataModel;
            return n == null ? Enumerable.Empty<object>() : n.Successors.Cast<object>().ToList();
        }

        public static void RunVisitorOn(this ITraverser traverser, object root)
        {
            traverser.RunOn(root);
        }
    }
}

namespace RALROVO.DataModel.VisitorPattern
{
    /// <summary>The interruptible traverser over a data model graph (children are Successors).</summary>
    public class InterruptibleTraverser : RALROVO.Core.VisitorPattern.InterruptibleTraverser
    {
        public InterruptibleTraverser(IVisitor visitor, bool interruptible, TimeSpan continuousRunSpan)
            : base(visitor, DataModelTraversal.Successors, interruptible, continuousRunSpan)
        {
        }
    }
}
