/*
 * Wraps the root SchemaNode of the schema tree and forwards tree filling, lookups, evaluation
 * ordering and XML persistence to it, with most members guarding against a null root. Saving
 * writes the whole document to a temporary file beside the target, keeps the previous file as a
 * .bak copy and then moves the new file into place. Loading reads the FUPLANode elements under
 * FUPLASchemasRoot into the existing root node. Both directions pass an empty string as the
 * starting argument for the node tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.Projects;

namespace RALROVO.AlvoTix.IDE.FUPLA
{
    public class SchemaRoot
    {
        private FUPLAEditor m_parent;
        private SchemaNode m_root_node;
        public SchemaNode RootNode
        {
            get { return m_root_node; }
            set { m_root_node = value; }
        }
        /// <summary>
        /// Has no null check, so it needs RootNode to be non-null. The constructor ensures this,
        /// but the setter can later assign null.
        /// </summary>
        public int Count
        {
            get
            {
                return m_root_node.Count;
            }
        }

        public SchemaRoot(FUPLAEditor p_parent)
        {
            m_parent = p_parent;
            // The constructor always creates a root, so Count and LoadFromXML can use it right
            // away.
            m_root_node = new SchemaNode("", false, m_parent, null);
        }

        /// <summary>
        /// Used to fill the project browser
        /// </summary>
        public void FillTreeNode(TreeNode p_node, PLCProject p_project, System.Drawing.Font normal_font)
        {
            if (m_root_node != null)
            {
                m_root_node.FillTreeNode( p_node, p_project, normal_font );
            }
        }

        /// <summary>
        /// Returns first found index from RootNode.Nodes that a guid matches IEditable.Information.GUID
        /// </summary>
        public int GetSchemaNodeIndex( Guid guid, bool only_with_expression_list  )
        {
            if (m_root_node != null)
            {
                return m_root_node.GetSchemaNodeIndex(guid, only_with_expression_list);
            }

            return -1;
        }

        /// <summary>
        /// Collects the schema guids of RootNode into the list
        /// </summary>
        public void GetSchemaGuids(List<Guid> list)
        {
            if (m_root_node != null)
            {
                 m_root_node.GetSchemaGuids(list);
            }
        }

        public void ReorderEvaluation()
        {
            if (m_root_node != null)
            {
                m_root_node.ReorderEvaluation();
            }
        }

        public void FillEvaluation(EvaluationEngine.FBD.Evaluation evaluation)
        {
            if (m_root_node != null)
            {
                m_root_node.FillEvaluation(evaluation);
            }
        }

        /// <summary>
        /// Errors are reported only through message boxes; the method neither throws nor returns a
        /// status.
        /// </summary>
        public void SaveToXML(string p_xml_file, string p_project_path, bool save_as )
        {
            try
            {
                // The temporary file goes in the target's own directory under a fresh GUID name,
                // so it does not clash with an existing file, and the later move stays within that
                // directory.
                string tmp_file = Path.GetDirectoryName(p_xml_file) + Path.DirectorySeparatorChar+XmlConvert.ToString(Guid.NewGuid()) + ".tmp";

                bool ok_save = false;
                
                // The directory must exist before the writer opens the temporary file inside it.
                // CreateDirectory does nothing when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(p_xml_file));
                using (XmlTextWriter writer = new XmlTextWriter(tmp_file, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartDocument();
                    writer.WriteStartElement("FUPLAEditor");
                    writer.WriteAttributeString("Version", "0.1");
                    writer.WriteAttributeString("EditedBy", Environment.UserName);
                    // The edit time is stored as a UTC tick count in text form, not as a formatted
                    // date.
                    writer.WriteAttributeString("EditedTime", XmlConvert.ToString(DateTime.UtcNow.Ticks));
                    writer.WriteStartElement("FUPLASchemasRoot");
                    if (m_root_node != null)
                    {
                        m_root_node.SaveToXML(writer, p_project_path, "", save_as);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    // Set only after the writer has finished the whole document. An exception
                    // during writing skips this line and goes to the outer catch.
                    ok_save = true;
                }

                if (ok_save)
                {
                    // make a backup copy of FUPLA file

                    try
                    {
                        // On the first save there is no file to copy, so the exception is ignored
                        // and saving continues. The overwrite flag replaces any older .bak.
                        File.Copy(p_xml_file, p_xml_file + ".bak", true);
                    }
                    catch (Exception ) {}

                    try
                    {
                        // File.Move fails when the destination exists, so the old file is deleted
                        // first. Between the delete and the move, the .bak copy is the only
                        // earlier version on disk.
                        if (File.Exists(p_xml_file))
                        {
                            File.Delete(p_xml_file);
                        }

                        File.Move(tmp_file, p_xml_file);
                    }
                    catch (Exception )
                    {
                        MessageBox.Show("Project's FUPLA tree file wasn't saved.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        // Removes the temporary file only when the move did not happen and the
                        // target file still exists; otherwise it is kept as the only saved copy.
                        if (File.Exists(tmp_file) && File.Exists(p_xml_file))
                        {
                            File.Delete(tmp_file);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Project's FUPLA tree file wasn't saved.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception )
            {
                // Any exception before the replace step lands here, including one while writing
                // the temporary file, and shows the error three times in a row.
                for (int i = 0; i < 3; ++i)
                {
                    MessageBox.Show("A critical error encountered during project save. Please contact your suppport and send the whole project to them.\r\nThis message is repeated 3 times.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public void LoadFromXML(string p_xml_file, RALROVO.AlvoTix.IDE.Automation.IIDEAutomation ide_automation )
        {
            if (File.Exists(p_xml_file))
            {
                XmlDocument document = new XmlDocument();
                // With no resolver set, loading does not fetch external DTDs or entities.
                document.XmlResolver = null;

                // Any load or parse error is swallowed, and the root keeps whatever it held
                // before; a missing file is ignored the same way.
                try
                {
                    document.Load(p_xml_file);

                    XmlNode node = document.DocumentElement;

                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "FUPLASchemasRoot")
                        {
                            foreach (XmlNode child_node in child.ChildNodes)
                            {
                                if (child_node.Name == "FUPLANode")
                                {
                                    // Each FUPLANode child is loaded into the same root node,
                                    // which is not cleared first. The XML file's directory is
                                    // passed as the base path for the nodes.
                                    m_root_node.LoadFromXML(child_node, Path.GetDirectoryName(p_xml_file), "", ide_automation );
                                }
                            }
                        }
                    }
                }
                catch (Exception ) { }
            }
        }
    }
}
