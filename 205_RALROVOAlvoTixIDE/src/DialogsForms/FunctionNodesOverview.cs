/*
 * Shows function blocks in a three-column list and returns the selected ones. FillData rebuilds
 * the list and stores each FunctionNode in its item's Tag, and GetSelectedNodes reads the nodes
 * back from the selected items' Tags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.IDE
{
	/// <summary>
	/// The function block inspector's list of blocks (prefix.name, type, GUID); several can be
	/// selected.
	/// </summary>
	public class FunctionNodesOverview : UserControl
	{
		private ListView lvNodes;

		public FunctionNodesOverview()
		{
			lvNodes = new ListView();
			lvNodes.View = View.Details;
			lvNodes.FullRowSelect = true;
			// Keeps the selection visible when focus moves elsewhere.
			lvNodes.HideSelection = false;
			lvNodes.Dock = DockStyle.Fill;
			lvNodes.Columns.Add("Name", 220);
			lvNodes.Columns.Add("Type", 180);
			lvNodes.Columns.Add("GUID", 240);
			Controls.Add(lvNodes);
		}

		/// <summary>Lists the FunctionNodes; null empties the list.</summary>
		public void FillData(ArrayList function_nodes)
		{
			// BeginUpdate and EndUpdate suppress repainting while the items are rebuilt.
			lvNodes.BeginUpdate();
			lvNodes.Items.Clear();
			if (function_nodes != null)
				foreach (FunctionNode node in function_nodes)
				{
					// A prefix P1 and node name Add2 show as P1.Add2. The type column shows the
					// node's runtime class name.
					ListViewItem item = new ListViewItem(node.VariableNamePrefix + "." + node.NodeName);
					item.SubItems.Add(node.GetType().Name);
					item.SubItems.Add(node.GUID.ToString());
					item.Tag = node;
					lvNodes.Items.Add(item);
				}
			lvNodes.EndUpdate();
		}

		public List<FunctionNode> GetSelectedNodes()
		{
			List<FunctionNode> nodes = new List<FunctionNode>();
			// Nodes come back in the list view's selection order; the list is empty when nothing
			// is selected.
			foreach (ListViewItem item in lvNodes.SelectedItems)
				nodes.Add((FunctionNode)item.Tag);
			return nodes;
		}
	}
}
