using System.Windows.Forms;

namespace RALROVO.AlvoTix.IDE.Auxiliary
{
    /// <summary>
    /// What a solution tree node (solution, project, FUPLA schemas) does when it is renamed in
    /// place or right-clicked.
    /// </summary>
    public interface ITreeNodeAction
    {
        /// <summary>false keeps the old label.</summary>
        bool Rename(string new_name);
        void RightClick(int x, int y, TreeNode node);
    }
}
