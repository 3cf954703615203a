/*
 * Keeps one FBD schema's identity, its gadget store and its undo box, and moves the schema between
 * memory and XML files. The drawing file holds the visual view and the fake variable accessors. A
 * template holds the engine expression list and the ladder variables; loading one creates an
 * engine node and a gadget for each expression before wiring ports. Saving clears the view's
 * changed flag and the NewSchema and SchemaImported marks, and loading clears the changed flag and
 * the undo history. Deleted or copied boxes are parked in the undo box under fresh keys and
 * fetched back by those keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.Projects;
using RALROVO.EvaluationEngine.FBD;

namespace RALROVO.AlvoTix.IDE.FUPLA
{
    /// <summary>
    /// One FBD schema of a project: its boxes live in the engine (an expression list named after
    /// the schema GUID, saved with the engine project), its gadget store, and its drawing saved in
    /// the project folder as GUID.schema. Deleted and copied boxes wait in the undo box.
    /// </summary>
    public class FUPLASchema
    {
        /// <summary>
        /// Special options of a template import; the IDE imports templates without any (null).
        /// </summary>
        public class ImportSpecialOptions
        {
        }

        /// <summary>
        /// Pairs a box's description with its engine function node, so a parked box can be restored
        /// with both.
        /// </summary>
        private struct BoxRecord
        {
            public FBDDescription Description;
            public FunctionNode Node;
        }

        private string m_name;
        private Guid m_guid;
        private SchemaNode m_parent_node;
        private GadgetsStore m_gadgets_store;
        private Automation.IIDEAutomation m_ide_automation;
        /// <summary>
        /// Parked boxes are keyed by the GUID that PushToUndoBox hands out, not by the node's own
        /// GUID.
        /// </summary>
        private Dictionary<Guid, BoxRecord> m_undo_box = new Dictionary<Guid, BoxRecord>();

        public bool EditorOpened;
        /// <summary>Created in this session: it has no file yet.</summary>
        public bool NewSchema;
        public bool SchemaImported;

        public FUPLASchema(Automation.IIDEAutomation ide_automation, string name, SchemaNode parent_node, Guid guid, Evaluation engine)
        {
            m_ide_automation = ide_automation;
            m_name = name;
            m_parent_node = parent_node;
            m_guid = guid;
            // The gadget store shares the schema's IDE automation, and the IDEAutomation setter
            // keeps the two in step.
            m_gadgets_store = new GadgetsStore(this, ide_automation, engine);
        }

        public GadgetsStore GadgetsStore { get { return m_gadgets_store; } }
        public Guid GUID { get { return m_guid; } }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>The node path of the parent, ending with a dot ("" for a top-level schema).</summary>
        public string PrefixFullName { get { return m_parent_node != null ? m_parent_node.FullName : ""; } }
        public string FullName { get { return PrefixFullName + "." + m_name; } }

        public FUPLAEditor ParentEditor { get { return m_parent_node != null ? m_parent_node.Editor : null; } }
        public PLCProject Project { get { return ParentEditor != null ? ParentEditor.Project : null; } }

        public Automation.IIDEAutomation IDEAutomation
        {
            get { return m_ide_automation; }
            set
            {
                m_ide_automation = value;
                m_gadgets_store.IDEAutomation = value;
            }
        }

        public string FindFileName()
        {
            // Needs a parent node with an editor, since Project is null otherwise; the name is the
            // schema GUID in XmlConvert's form followed by .schema.
            return Project.ProjectFolder + Path.DirectorySeparatorChar + XmlConvert.ToString(m_guid) + ".schema";
        }

        /// <summary>The drawing is saved only while an editor shows it; else the file on disk stays.</summary>
        public void SaveToXML(string file_name)
        {
            IPLCVisualSchema visual = m_gadgets_store.VisualDocument;
            if (visual == null)
                return;
            // The using block closes the file before the flags are cleared. If writing throws, the
            // changed flag and the NewSchema and SchemaImported marks keep their values.
            using (XmlTextWriter writer = new XmlTextWriter(file_name, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("FUPLASchema");
                writer.WriteAttributeString("Version", "1.0");
                writer.WriteAttributeString("GUID", XmlConvert.ToString(m_guid));
                writer.WriteStartElement("VisualSchema");
                visual.SaveToXML(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("FakeVariableAccessors");
                // LoadFromXML finds both elements by their names, so it does not depend on their
                // order in the file.
                m_gadgets_store.SaveVariableAccessorsToXML(writer, true);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            visual.ClearSchemaChangedFlag();
            NewSchema = false;
            SchemaImported = false;
        }

        /// <summary>Reads the drawing into the schema's view; false when the file holds none.</summary>
        public bool LoadFromXML(string file_name)
        {
            IPLCVisualSchema visual = m_gadgets_store.VisualDocument;
            bool loaded = false;
            using (XmlTextReader reader = new XmlTextReader(file_name))
            {
                // With no resolver, external entities and DTDs named in the file are not fetched.
                reader.XmlResolver = null;
                reader.MoveToContent();
                double version = XmlConvert.ToDouble(reader.GetAttribute("Version"));
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;
                    if (reader.LocalName == "VisualSchema" && visual != null)
                    {
                        // The subtree reader confines the view's loader to the VisualSchema
                        // element. Its first Read positions it on that element, and disposing it
                        // leaves the outer reader at that element's end.
                        using (XmlReader sub = reader.ReadSubtree())
                        {
                            sub.Read();
                            visual.LoadFromXML(sub, version);
                        }
                        loaded = true;
                    }
                    else if (reader.LocalName == "FakeVariableAccessors" && !reader.IsEmptyElement)
                        m_gadgets_store.LoadVariableAccessorsFromXML(reader);
                }
            }
            // The view starts unchanged and with its undo history reset, so the load itself cannot
            // be undone.
            if (visual != null)
            {
                visual.ClearSchemaChangedFlag();
                visual.ResetUndoManager();
            }
            return loaded;
        }

        /// <summary>A template: the schema's boxes (engine nodes), its ladder variables and its drawing.</summary>
        public void SaveTemplateToXML(string file_name)
        {
            using (XmlTextWriter writer = new XmlTextWriter(file_name, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("FUPLATemplate");
                writer.WriteAttributeString("Version", "1.0");
                // LoadTemplateFromXML reads back an element named Expressions and the
                // LadderVariables element written below.
                m_gadgets_store.SaveExpressionListToXML(writer);
                writer.WriteStartElement("LadderVariables");
                m_gadgets_store.SaveLadderVariablesToXML(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Adds a template's boxes to this schema under new GUIDs, with their ladder variables and
        /// connections, and draws them.
        /// </summary>
        public void LoadTemplateFromXML(string file_name, ImportSpecialOptions import_special_options)
        {
            ImportMappings mappings = new ImportMappings();
            ExpressionItemsList list = new ExpressionItemsList();
            NodeCreationParameters creation_parameters;
            // Both fields of the struct must be assigned before it is passed on.
            creation_parameters.BoxManipulation = m_ide_automation.BoxPlugins;
            creation_parameters.Engine = m_gadgets_store.Engine;

            using (XmlTextReader reader = new XmlTextReader(file_name))
            {
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;
                    if (reader.LocalName == "Expressions")
                    {
                        // Fills mappings with the imported items' GUID pairs, which reach the
                        // store before any node, gadget or ladder variable is created.
                        list.LoadFromXML(new Hashtable(), creation_parameters, reader, mappings);
                        m_gadgets_store.AddGuidPairs(mappings);
                        foreach (ExpressionItem item in list)
                        {
                            FBDDescription description = m_ide_automation.BoxPlugins.GetNodeDescription(item.Expression);
                            // Each expression gets its engine node first and then its gadget, both
                            // built from the description the box plug-ins give for it.
                            m_gadgets_store.CreateEngineNode(description, item.Expression, true, true);
                            m_gadgets_store.CreateNodeGadget(item.Expression, true, description);
                        }
                    }
                    else if (reader.LocalName == "LadderVariables")
                        m_gadgets_store.LoadLadderVariablesFromXML(reader, true, import_special_options);
                }
            }
            // Ports are wired only after the whole file is read, when every box and ladder
            // variable of the template exists.
            m_gadgets_store.ConnectGadgetsPorts(false, true, false);
        }

        /// <summary>Removes a function node of this schema from the engine and from the schema's boxes.</summary>
        public void RemoveNode(Guid node_guid)
        {
            m_gadgets_store.RemoveNodeGadget(node_guid);
        }

        public void ClearUndoBox()
        {
            m_undo_box.Clear();
        }

        public Guid PushToUndoBox(Gadget gadget)
        {
            // Each push gets a fresh GUID, so the same gadget pushed twice gets two entries and
            // Add never meets a duplicate key.
            Guid key = Guid.NewGuid();
            BoxRecord record;
            record.Description = gadget.NodeDescription;
            record.Node = gadget.Node;
            m_undo_box.Add(key, record);
            return key;
        }

        public void PopFromUndoBox(Guid guid, out FBDDescription description, out FunctionNode node)
        {
            BoxRecord record;
            // An unknown key leaves the record at its default, so description and node come back
            // null; the entry is dropped either way.
            m_undo_box.TryGetValue(guid, out record);
            m_undo_box.Remove(guid);
            description = record.Description;
            node = record.Node;
        }

        public bool RemoveFromUndoBox(Guid guid)
        {
            // Returns true only when the key was still parked.
            return m_undo_box.Remove(guid);
        }
    }
}
