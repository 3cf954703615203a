/*
 * Combines several child filters so a target passes only when no non-null child rejects it; an
 * empty or null child list lets every target through.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.View.PropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View.Filtering
{
    public class AndFilter : ChildrenFilterBase
    {
        public AndFilter()
            : this((FilterBase[])null)
        { }

        public AndFilter(IEnumerable<FilterBase> children)
            : base(children)
        {
            m_Name = "AND";
        }

        public AndFilter(params FilterBase[] children)
            : base(children)
        {
            m_Name = "AND";
        }

        public override bool Filter(object target)
        {
            var ret = true;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child == null) continue;
                    // The && short-circuits, so after the first child returns false the remaining
                    // children are not called; null children are ignored rather than counted as
                    // failures.
                    ret = ret && child.Filter(target);
                }
            }
            return ret;
        }
    }
}
