/*
 * Manages the function-block schemas of one PLC project. It owns the SchemaRoot tree loaded from
 * and saved to XML, a clipboard of copied boxes shared by all its schemas, and the schema editor
 * windows found among the main form's MDI children. Most queries walk the tree with GetSchemas and
 * then look at each schema's GadgetsStore; window queries match editor forms by schema GUID. As
 * the tree node's action handler, it offers adding schemas on right-click and refuses renaming.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.UI.Dock;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.MDIForms;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.IDE.FUPLA
{
    /// <summary>
    /// The FUPLA part of a project: the tree of its schemas (SchemaRoot, the .fupla file), the
    /// box clipboard shared by the schemas, and the schema editor windows it opens.
    /// </summary>
    public class FUPLAEditor : ITreeNodeAction
    {
        /// <summary>
        /// A copied box: the description it was made from and its node, both kept by reference.
        /// </summary>
        private struct ClipboardItem
        {
            public FBDDescription Description;
            public FunctionNode Node;
        }

        private PLCProject m_project;
        private Automation.IIDEAutomation m_ide_automation;
        private SchemaRoot m_schema_root;
        /// <summary>
        /// Keyed by a fresh GUID per copy, so copying the same box twice makes two entries;
        /// ClearClipboard empties it for all schemas at once.
        /// </summary>
        private Dictionary<Guid, ClipboardItem> m_clipboard = new Dictionary<Guid, ClipboardItem>();

        public FUPLAEditor(PLCProject project, Automation.IIDEAutomation ide_automation)
        {
            m_project = project;
            m_ide_automation = ide_automation;
            // Starts with an empty tree; LoadFromXML replaces it.
            m_schema_root = new SchemaRoot(this);
        }

        public PLCProject Project { get { return m_project; } }

        public Automation.IIDEAutomation IDEAutomation
        {
            get { return m_ide_automation; }
            set { m_ide_automation = value; }
        }

        public SchemaNode RootNode { get { return m_schema_root.RootNode; } }

        /// <summary>Adds a new top-level schema named SchemaN.</summary>
        public SchemaNode AddSchemaNode()
        {
            // The number is the root's child count plus one, so three schemas give Schema4.
            return RootNode.AddSchemaNode("Schema" + (RootNode.Count + 1));
        }

        public void FillTreeNode(TreeNode p_node, Font normal_font)
        {
            m_schema_root.FillTreeNode(p_node, m_project, normal_font);
        }

        public void SaveToXML(string file_name, string project_path, bool save_as)
        {
            m_schema_root.SaveToXML(file_name, project_path, save_as);
        }

        public void FillEvaluation(Evaluation evaluation)
        {
            m_schema_root.FillEvaluation(evaluation);
            // Reordering runs only after every schema has filled the evaluation, so it sees all
            // boxes at once.
            m_schema_root.ReorderEvaluation();
        }

        public void LoadFromXML(string file_name)
        {
            // A fresh root is made before loading, so no schema from an earlier load stays in the
            // tree.
            m_schema_root = new SchemaRoot(this);
            m_schema_root.LoadFromXML(file_name, m_ide_automation);
        }

        private List<FUPLASchema> GetSchemas()
        {
            List<FUPLASchema> schemas = new List<FUPLASchema>();
            // Collects the schemas of all tree nodes reached by Walk, skipping nodes without one.
            RootNode.Walk(delegate(SchemaNode node) { if (node.Schema != null) schemas.Add(node.Schema); });
            return schemas;
        }

        /// <summary>A schema shown in an editor has unsaved changes.</summary>
        internal bool IsChanged()
        {
            // Only schemas with a VisualDocument can report a change; all others count as
            // unchanged.
            foreach (FUPLASchema schema in GetSchemas())
                if (schema.GadgetsStore.VisualDocument != null && schema.GadgetsStore.VisualDocument.SchemaChanged)
                    return true;
            return false;
        }

        /// <param name="opened_only">Only a schema shown in an editor window.</param>
        public FUPLASchema GetSchema(Guid guid, bool opened_only)
        {
            // With opened_only, a schema with a matching GUID is returned only if some editor
            // window currently shows that GUID.
            foreach (FUPLASchema schema in GetSchemas())
                if (schema.GUID == guid && (!opened_only || IsSchemaWindowOpened(guid, null)))
                    return schema;
            return null;
        }

        private FUPLAEditorForm FindSchemaWindow(Guid guid, Form[] mdi_children, Form except)
        {
            foreach (Form child in mdi_children)
            {
                FUPLAEditorForm form = child as FUPLAEditorForm;
                // Matches by schema GUID, skipping the excepted form and forms without a schema.
                if (form != null && form != except && form.Schema != null && form.Schema.GUID == guid)
                    return form;
            }
            return null;
        }

        /// <summary>An editor window other than except shows the schema.</summary>
        public bool IsSchemaWindowOpened(Guid guid, Form except)
        {
            // Returns false when there is no main form yet.
            return m_ide_automation.MainForm != null && FindSchemaWindow(guid, m_ide_automation.MainForm.MdiChildren, except) != null;
        }

        public FUPLASchema GetSchemaWithNode(Guid node_guid)
        {
            // The first schema whose gadget store holds a gadget for the node is returned; null if
            // none does.
            foreach (FUPLASchema schema in GetSchemas())
                if (schema.GadgetsStore.GetNodeGadget(node_guid) != null)
                    return schema;
            return null;
        }

        public bool IsSchemaWithNodeOpened(Guid node_guid)
        {
            FUPLASchema schema = GetSchemaWithNode(node_guid);
            // False when no schema holds the node, or when one does but no window shows it.
            return schema != null && IsSchemaWindowOpened(schema.GUID, null);
        }

        /// <summary>
        /// Counts, over all schemas, the uses of the given variables (their links when
        /// only_connected, else any access) into the dictionary; returns the total.
        /// </summary>
        public int GetVariablesReferences(bool only_connected, Dictionary<Guid, int> variables)
        {
            int total = 0;
            // The keys are copied into a list so the counts can be written while looping. Each
            // schema adds at most one per variable: a variable linked in two schemas gets +2 and
            // adds 2 to the total, however many links each schema has.
            foreach (FUPLASchema schema in GetSchemas())
                foreach (Guid guid in new List<Guid>(variables.Keys))
                    if (only_connected ? schema.GadgetsStore.IsVariableConnected(guid) : schema.GadgetsStore.HasVariableAccessor(guid))
                    {
                        variables[guid]++;
                        total++;
                    }
            return total;
        }

        /// <summary>Prints every schema shown in an editor.</summary>
        public void PrintProject()
        {
            foreach (FUPLASchema schema in GetSchemas())
                if (schema.GadgetsStore.VisualDocument != null && schema.GadgetsStore.VisualDocument.PrintDocument != null)
                    schema.GadgetsStore.VisualDocument.PrintDocument.Print();
        }

        /// <summary>Takes the schema out of the tree and its boxes out of the engine.</summary>
        public void RemoveSchema(FUPLASchema schema)
        {
            // Removes the schema from whichever node's child list holds it, at any depth.
            RootNode.Walk(delegate(SchemaNode node) { node.Nodes.RemoveAll(delegate(SchemaNode child) { return child.Schema == schema; }); });
            schema.GadgetsStore.RemoveExpressionList();
            // Only the concrete IDEAutomation is asked to refresh the solution tree.
            if (m_ide_automation is Automation.IDEAutomation)
                (m_ide_automation as Automation.IDEAutomation).RefreshSolutionTree();
        }

        /// <summary>Locks (run) or unlocks the project's schema editors.</summary>
        public void SetEditMode(bool run, Form[] mdi_children)
        {
            foreach (Form child in mdi_children)
            {
                FUPLAEditorForm form = child as FUPLAEditorForm;
                // Editors belonging to other projects keep their mode.
                if (form != null && form.Project == m_project)
                    form.SetEditMode(run);
            }
        }

        /// <summary>
        /// Shows the schema holding the node, opening an editor window for it when none shows it,
        /// and marks the node's box.
        /// </summary>
        public void ShowSchemaWithGuid(Guid node_guid, Form[] mdi_children, Automation.IIDEAutomation ide_automation, TreeView fbd_boxes_tree_view, UIPanel fbd_boxes_panel, Form main_form,
            bool activate, bool maximize, bool select_node, bool center, bool show_highlighted)
        {
            FUPLASchema schema = GetSchemaWithNode(node_guid);
            if (schema == null)
                return;
            // An already open window is reused. A new one becomes an MDI child of main_form and
            // takes its icon.
            FUPLAEditorForm form = FindSchemaWindow(schema.GUID, mdi_children, null);
            if (form == null)
            {
                form = new FUPLAEditorForm(ide_automation, m_project, schema, fbd_boxes_tree_view, fbd_boxes_panel);
                form.Icon = main_form.Icon;
                form.MdiParent = main_form;
                form.Show();
            }
            // Each step runs only when its flag is set, in this order: maximize, activate, select
            // the node.
            if (maximize)
                form.WindowState = FormWindowState.Maximized;
            if (activate)
                form.Activate();
            if (select_node)
                form.ShowNodeSelected(node_guid, show_highlighted);
        }

        public void ClearClipboard()
        {
            m_clipboard.Clear();
        }

        public Guid AddToClipboard(Gadget gadget)
        {
            Guid key = Guid.NewGuid();
            ClipboardItem item;
            item.Description = gadget.NodeDescription;
            item.Node = gadget.Node;
            // Add cannot collide because the key was just generated.
            m_clipboard.Add(key, item);
            return key;
        }

        /// <summary>The copied node (and the node it came from); the paste makes its own clone.</summary>
        public void PasteFromClipboard(Guid guid, out FBDDescription description, out FunctionNode node, out FunctionNode original_node)
        {
            ClipboardItem item;
            // An unknown GUID leaves item at its default, so all three outputs are null.
            m_clipboard.TryGetValue(guid, out item);
            description = item.Description;
            node = item.Node;
            // Both outputs are the same stored node, so any change made through either one before
            // cloning also alters the clipboard entry.
            original_node = item.Node;
        }

        public IFBDEditor GetVisualEditor(Type node_type)
        {
            // Looks up the editor by node type among the IDE's box editor plug-ins.
            return m_ide_automation.BoxEditorPlugins.GetEditor(node_type);
        }

        /// <summary>The FUPLA node keeps its name.</summary>
        public bool Rename(string new_name)
        {
            return false;
        }

        /// <summary>Offers a new schema.</summary>
        public void RightClick(int x, int y, TreeNode node)
        {
            ContextMenu menu = new ContextMenu();
            // The new schema shows in the tree only after a refresh, which runs only with the
            // concrete IDEAutomation.
            menu.MenuItems.Add("Add schema", delegate
            {
                AddSchemaNode();
                if (m_ide_automation is Automation.IDEAutomation)
                    (m_ide_automation as Automation.IDEAutomation).RefreshSolutionTree();
            });
            // x and y are relative to the node's tree view.
            menu.Show(node.TreeView, new Point(x, y));
        }
    }
}
