using System;

namespace RALROVO.ApplicationModel.View.Filtering
{
    [Flags]
    public enum TreeStructureFilterAbilities
    {
        /// <summary>
        /// Values are bits and can be combined with |. For example, ParentOverChild |
        /// ModifyExpandFlag is 3.
        /// </summary>
        None = 0,

        /// <summary>
        /// If there is no match, skip this item but accept this item if at least one child is match.
        /// This creates a passage up through the tree
        /// </summary>
        ParentOverChild = 1,

        /// <summary>
        /// Normally true.
        /// Expand all filter item?expandall or active item?expand until activ
        /// </summary>
        ModifyExpandFlag = 2,

        /// <summary>
        /// Respect the is expanded flag by not filtering hidden sub items
        /// Better performance but wrong result when combine with ModifyExpandFlag
        /// </summary>
        RespectIsExpandedFlag = 4,
    }
}
