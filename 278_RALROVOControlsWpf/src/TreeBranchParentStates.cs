using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Written from its callers (the tree rows of 262, 312, 357, 371, 375 and 419, which implement
    /// ITreeBranch). For one row, whether each of its ancestor branches is the last child of its own parent
    /// (the tree lines drawn through the row depend on it): taken from the ancestors when made, kept up to
    /// date by UpdateParentState, which an ancestor passes down when its IsLastChild changes. A change is
    /// announced as "ParentState". Built in RALROVO.AppCore, beside ITreeBranch (both rest on its ITreeOrder).
    /// </summary>
    public class TreeBranchParentStates : INotifyPropertyChanged
    {
        private readonly Dictionary<ITreeBranch, bool> m_States = new Dictionary<ITreeBranch, bool>();

        public TreeBranchParentStates(ITreeBranch owner)
        {
            for (var parent = owner == null ? null : owner.ParentTreeBranch; parent != null; parent = parent.ParentTreeBranch)
                m_States[parent] = parent.IsLastChild;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateParentState(ITreeBranch parentBranch, bool isLastChild)
        {
            bool current;
            if (m_States.TryGetValue(parentBranch, out current) && current == isLastChild)
                return;
            m_States[parentBranch] = isLastChild;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("ParentState"));
        }
    }
}
