using System;

namespace RALROVO.SharkPLC.IDE.Views.SelectVariableDialog
{
    /// <summary>Tells the variable picker's listeners that a node (the sender) was selected or deselected.</summary>
    public class ChildrenSelectionEventArgs : EventArgs
    {
        public ChildrenSelectionEventArgs(bool isSelected)
        {
            IsSelected = isSelected;
        }

        public bool IsSelected { get; private set; }
    }
}
