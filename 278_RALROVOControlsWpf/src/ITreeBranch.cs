/*
 * Extends the tree-order and child contracts with branch bookkeeping: a last-child flag, a parent
 * branch reference, and parent state flags that updates push down to children.
 */
using System;
namespace RALROVO.Controls.Wpf
{
    public interface ITreeBranch : RALROVO.ApplicationModel.ITreeOrder<Object>, RALROVO.ApplicationModel.IChild<Object>
    {
        bool IsLastChild { get; set; }
        void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parent, Boolean value);
        void UpdateParentTreeBranchStateForChildren(ITreeBranch parent, Boolean value);
        ITreeBranch ParentTreeBranch { get;  }
        TreeBranchParentStates ParentTreeBranchStates { get; set; }
        
    }
}
