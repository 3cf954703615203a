using System.Collections.Generic;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.VariablesManager
{
    /// <summary>
    /// Tree view whose selection may hold several nodes: a click selects one node, a click with
    /// Ctrl held adds the node to (or takes it from) the selection.
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        private List<TreeNode> m_selected_nodes = new List<TreeNode>();

        public List<TreeNode> SelectedNodes
        {
            get { return m_selected_nodes; }
            set { m_selected_nodes = value ?? new List<TreeNode>(); }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) == 0)
            {
                m_selected_nodes.Clear();
            }
            if (e.Node != null)
            {
                if (m_selected_nodes.Contains(e.Node) && (ModifierKeys & Keys.Control) != 0)
                {
                    m_selected_nodes.Remove(e.Node);
                }
                else
                {
                    m_selected_nodes.Add(e.Node);
                }
            }
            base.OnAfterSelect(e);
        }
    }
}
