using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.IDE.Auxiliary;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.IDE.FUPLA
{
    /// <summary>
    /// A node of a project's FUPLA tree: it holds one schema (all but the root do) and the nodes
    /// under it. Saved in the project's .fupla file as nested FUPLANode elements.
    /// </summary>
    public class SchemaNode : ITreeNodeAction
    {
        private string m_name;
        private FUPLAEditor m_editor;
        private SchemaNode m_parent;
        private FUPLASchema m_schema;
        private List<SchemaNode> m_nodes = new List<SchemaNode>();

        public SchemaNode(string name, bool with_schema, FUPLAEditor editor, SchemaNode parent)
            : this(name, with_schema ? Guid.NewGuid() : Guid.Empty, editor, parent)
        {
            if (m_schema != null)
                m_schema.NewSchema = true;
        }

        private SchemaNode(string name, Guid schema_guid, FUPLAEditor editor, SchemaNode parent)
        {
            m_name = name;
            m_editor = editor;
            m_parent = parent;
            if (schema_guid != Guid.Empty)
                m_schema = new FUPLASchema(editor.IDEAutomation, name, parent, schema_guid, editor.Project.Evaluation);
        }

        public string Name { get { return m_name; } }
        public FUPLASchema Schema { get { return m_schema; } }
        public FUPLAEditor Editor { get { return m_editor; } }
        public int Count { get { return m_nodes.Count; } }
        public List<SchemaNode> Nodes { get { return m_nodes; } }

        /// <summary>The dotted path of the node: "" for the root, ".Main" for a top-level schema.</summary>
        public string FullName { get { return m_parent == null ? "" : m_parent.FullName + "." + m_name; } }

        public SchemaNode AddSchemaNode(string name)
        {
            SchemaNode node = new SchemaNode(name, true, m_editor, this);
            m_nodes.Add(node);
            return node;
        }

        /// <summary>Visits this node and all nodes under it.</summary>
        internal void Walk(Action<SchemaNode> action)
        {
            action(this);
            foreach (SchemaNode node in m_nodes)
                node.Walk(action);
        }

        public void FillTreeNode(TreeNode p_node, PLCProject p_project, Font normal_font)
        {
            foreach (SchemaNode node in m_nodes)
            {
                TreeNode child_node = p_node.Nodes.Add(node.m_name);
                child_node.NodeFont = normal_font;
                child_node.ImageIndex = 3;
                child_node.SelectedImageIndex = 3;
                child_node.Tag = new SolutionTreeMetadata(node, p_project, NodeType.FUPLA);
                (child_node.Tag as SolutionTreeMetadata).NodeData = node;
                node.FillTreeNode(child_node, p_project, normal_font);
            }
        }

        private ExpressionItemsList GetExpressionList()
        {
            if (m_schema == null)
                return null;
            foreach (ExpressionGroup group in m_editor.Project.Evaluation.ExpressionGroups)
                if (group[m_schema.GUID.ToString()] != null)
                    return group[m_schema.GUID.ToString()];
            return null;
        }

        /// <summary>Index among the child nodes (those with an engine expression list only, if asked); -1 if none.</summary>
        public int GetSchemaNodeIndex(Guid guid, bool only_with_expression_list)
        {
            int index = 0;
            foreach (SchemaNode node in m_nodes)
            {
                if (only_with_expression_list && node.GetExpressionList() == null)
                    continue;
                if (node.m_schema != null && node.m_schema.GUID == guid)
                    return index;
                index++;
            }
            return -1;
        }

        public void GetSchemaGuids(List<Guid> list)
        {
            Walk(delegate(SchemaNode node) { if (node.m_schema != null) list.Add(node.m_schema.GUID); });
        }

        /// <summary>The engine evaluates the schemas' expression lists in the order of the tree.</summary>
        public void ReorderEvaluation()
        {
            int order = 0;
            Walk(delegate(SchemaNode node)
            {
                ExpressionItemsList list = node.GetExpressionList();
                if (list != null)
                    foreach (ExpressionGroup group in m_editor.Project.Evaluation.ExpressionGroups)
                        if (group[list.Name] != null)
                            group.SetExpressionListOrder(list, order++);
            });
        }

        public void FillEvaluation(Evaluation evaluation)
        {
            Walk(delegate(SchemaNode node) { if (node.m_schema != null) node.m_schema.GadgetsStore.FillEngine(evaluation); });
        }

        /// <summary>Writes the child nodes as FUPLANode elements and saves each shown schema's drawing into the project folder.</summary>
        public void SaveToXML(XmlTextWriter writer, string p_project_path, string prefix, bool save_as)
        {
            foreach (SchemaNode node in m_nodes)
            {
                writer.WriteStartElement("FUPLANode");
                writer.WriteAttributeString("Name", node.m_name);
                if (node.m_schema != null)
                {
                    writer.WriteAttributeString("SchemaGUID", XmlConvert.ToString(node.m_schema.GUID));
                    node.m_schema.SaveToXML(p_project_path + Path.DirectorySeparatorChar + XmlConvert.ToString(node.m_schema.GUID) + ".schema");
                }
                node.SaveToXML(writer, p_project_path, prefix + node.m_name + ".", save_as);
                writer.WriteEndElement();
            }
        }

        /// <summary>Adds the node a FUPLANode element describes (with the nodes under it); its schema takes its boxes from the engine.</summary>
        public void LoadFromXML(XmlNode p_node, string p_project_path, string prefix, Automation.IIDEAutomation ide_automation)
        {
            XmlAttribute guid = p_node.Attributes["SchemaGUID"];
            SchemaNode node = new SchemaNode(p_node.Attributes["Name"].Value, guid != null ? XmlConvert.ToGuid(guid.Value) : Guid.Empty, m_editor, this);
            m_nodes.Add(node);
            if (node.m_schema != null)
            {
                // a schema never shown in an editor has no drawing yet: it counts as new
                node.m_schema.NewSchema = !File.Exists(p_project_path + Path.DirectorySeparatorChar + XmlConvert.ToString(node.m_schema.GUID) + ".schema");
                node.m_schema.GadgetsStore.EasyFillGadgets(m_editor.Project.Evaluation, false);
            }
            foreach (XmlNode child in p_node.ChildNodes)
                if (child.Name == "FUPLANode")
                    node.LoadFromXML(child, p_project_path, prefix + node.m_name + ".", ide_automation);
        }

        public bool Rename(string new_name)
        {
            if (m_schema == null || new_name == null || new_name == "")
                return false;
            m_name = new_name;
            m_schema.Name = new_name;
            m_schema.GadgetsStore.RenameExpressionList(m_schema.FullName.Trim('.'));
            return true;
        }

        public void RightClick(int x, int y, TreeNode node)
        {
            m_editor.RightClick(x, y, node);
        }
    }
}
