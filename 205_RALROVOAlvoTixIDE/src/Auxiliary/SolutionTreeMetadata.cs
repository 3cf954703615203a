/*
 * Builds the solution tree shown in a WinForms TreeView and defines the metadata attached to each
 * node through its Tag. FillTreeView clears the view and adds one solution node. Under it, each
 * project gets a node with three fixed children, FUPLA, HW and Variables. Each node is tagged with
 * a SolutionTreeMetadata that holds its kind, its owning project and an optional action object.
 * Image indices 0 to 4 choose the icon for each kind from the tree view's image list. A separate
 * helper checks whether a name can be used in the file system.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.AlvoTix.IDE.Projects;
using System.IO;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

namespace RALROVO.AlvoTix.IDE.Auxiliary
{
    public class SolutionTreeMetadata
    {
        PLCProject m_project;
        ITreeNodeAction m_tree_node_action;
        NodeType m_node_type;
        TreeNode m_tree_view_node;
        object m_node_data = null;

        /// <summary>
        /// Returns true only when the name has no invalid path character and none of the directory,
        /// alternate directory, path-list or volume separators. For example, "a/b" fails, and an
        /// empty string passes.
        /// </summary>
        internal static bool CorrectNameForFileSystem(string name)
        {
            return name.IndexOfAny(Path.GetInvalidPathChars()) < 0 &&
                   name.IndexOf(Path.DirectorySeparatorChar) < 0 &&
                   name.IndexOf(Path.AltDirectorySeparatorChar) < 0 &&
                   name.IndexOf(Path.PathSeparator) < 0 &&
                   name.IndexOf(Path.VolumeSeparatorChar) < 0;
        }

        /// <summary>
        /// Leaves filling of the schema nodes to the project's FUPLA object, so a project without
        /// one gets an empty FUPLA node.
        /// </summary>
        private static void FillFUPLASchemaNodes(TreeNode p_node, PLCProject p_project, Font normal_font)
        {
            if (p_project.FUPLA != null)
                p_project.FUPLA.FillTreeNode(p_node, normal_font);
        }

        /// <summary>
        /// Adds the children in the order FUPLA, HW, Variables. Only the FUPLA node gets an action
        /// object and child nodes of its own.
        /// </summary>
        private static void FillProjectNode(TreeNode project_node, PLCProject project, string mapping_editor_path, Font normal_font)
        {
            TreeNode child_node = project_node.Nodes.Add("FUPLA");
            child_node.NodeFont = normal_font;
            child_node.Tag = new SolutionTreeMetadata(project.FUPLA, project, NodeType.FUPLA);
            child_node.SelectedImageIndex = 3;
            child_node.ImageIndex = 3;
            (child_node.Tag as SolutionTreeMetadata).NodeData = project.FUPLA;
            FillFUPLASchemaNodes(child_node, project, normal_font);

            child_node = project_node.Nodes.Add("HW");
            child_node.Tag = new SolutionTreeMetadata(null, project, NodeType.HW);
            child_node.SelectedImageIndex = 2;
            child_node.ImageIndex = 2;
            child_node.NodeFont = normal_font;


            child_node = project_node.Nodes.Add("Variables");
            child_node.SelectedImageIndex = 4;
            child_node.ImageIndex = 4;
            child_node.Tag = new SolutionTreeMetadata(null,project, NodeType.Variables);
            child_node.NodeFont = normal_font;
        }

        internal static void FillTreeView(TreeView tree_view, PLCProjectSolution solution, string mapping_editors_path)
        {
            // Clearing comes first, so a null solution leaves an empty view instead of a stale
            // tree.
            tree_view.Nodes.Clear();
            if (solution==null || tree_view == null) return;

            TreeNode solution_node = tree_view.Nodes.Add(solution.Name);
            solution_node.NodeFont = MainForm.NormalFont;
            solution_node.SelectedImageIndex = 0;
            solution_node.ImageIndex = 0;
            // The solution itself is the node action, and the project is null because this node
            // spans all projects.
            solution_node.Tag = new SolutionTreeMetadata(solution, null, NodeType.Solution);
            foreach (PLCProject project in solution)
            {
                TreeNode project_node = solution_node.Nodes.Add(project.Name);
                project_node.SelectedImageIndex = 1;
                project_node.ImageIndex = 1;
                // A project node uses its project both as the action and as the owning project.
                project_node.Tag = new SolutionTreeMetadata(project, project, NodeType.Project);
                FillProjectNode(project_node, project, mapping_editors_path, MainForm.NormalFont);
            }
            // Expands every level so all project children are visible at once.
            tree_view.ExpandAll();
            tree_view.Refresh();
        }

        public PLCProject Project
        {
            get { return m_project; }
        }

        public ITreeNodeAction NodeAction
        {
            get { return m_tree_node_action; }
        }

        public NodeType NodeType
        {
            get { return m_node_type; }
            set { m_node_type = value; }
        }

        public TreeNode TreeViewNode
        {
            get { return m_tree_view_node; }
            set { m_tree_view_node = value; }
        }

        /// <summary>
        /// The optional variable used to customize the solution tree node data
        /// or the display part/name. 
        /// </summary>
        public object NodeData
        {
            get { return m_node_data; }
            set { m_node_data = value; }
        }

        /// <summary>
        /// TreeViewNode and NodeData are not set here; callers assign them afterwards when needed.
        /// </summary>
        public SolutionTreeMetadata(ITreeNodeAction tree_node_action, PLCProject project, NodeType node_type)
        {
            m_project = project;
            m_tree_node_action = tree_node_action;
            m_node_type = node_type;
        }
    }
}
