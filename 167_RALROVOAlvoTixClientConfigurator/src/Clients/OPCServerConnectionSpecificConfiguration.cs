/*
 * Holds the per-connection settings of an OPC server client and moves them between three places:
 * an XML element in the OPC namespace, the OPCServerProperties edit control, and its own fields.
 * SaveToXML writes the current format, and LoadFromXML reads either that format or an older
 * Connection element whose children carry their values in a Value attribute. FillValues pushes the
 * fields into the control, GetValues pulls edited values back, and ValuesChanged compares the two
 * without copying anything. A child value that fails to parse falls back to a fixed default
 * instead of raising.
 */
using System;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using System.Windows.Forms;
using RALROVO.AlvoTix.Client.Configurator.Clients.Properties;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    public class OPCServerConnectionSpecificConfiguration : IClientConnectionSpecificConfiguration
    {
        #region Fields

        /// <summary>
        /// Starts as "." and is set back to "." after loading the older format, which stores no
        /// separator.
        /// </summary>
        private string m_branch_separator = ".";
        /// <summary>
        /// Not written by SaveToXML; it is set from outside through ConnectionID, and the older
        /// format fills it from OPCTagNamePrefix.
        /// </summary>
        private string m_connection_id;
        private string m_definition_file = "";
        private VariableSelection m_variable_select;
        private Boolean m_use_local_time;
        private Boolean m_force_refresh;
        private Boolean m_create_typed_fake_values;
        private Boolean m_ExportShortTpg;

        #endregion Fields

        #region IClientConnectionSpecificConfiguration member

        public string ConnectionID
        {
            get { return m_connection_id; }
            set { m_connection_id = value; }
        }

        public void SaveToXML(XmlWriter writer)
        {
            if (writer != null)
            {
                // The element name is the literal "opc", which has to stay equal to
                // OPC_SERVER_XML_CONNECTION_SPECIFIC_NODE_NAME or LoadFromXML will skip what was
                // saved.
                writer.WriteStartElement("opc", OPCServerClientProperties.OPC_SERVER_XMLNS);

                writer.WriteStartElement("varSelect");
                // Written as the enum member's name, which LoadFromXML reads back with a
                // case-insensitive Enum.Parse.
                writer.WriteString(m_variable_select.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("useLocalTime");
                // XmlConvert writes lowercase true or false, which XmlConvert.ToBoolean reads
                // back.
                writer.WriteString(XmlConvert.ToString(m_use_local_time));
                writer.WriteEndElement();

                writer.WriteStartElement("forceRefresh");
                writer.WriteString(XmlConvert.ToString(m_force_refresh));
                writer.WriteEndElement();

                writer.WriteStartElement("branchSeparator");
                writer.WriteString(m_branch_separator);
                writer.WriteEndElement();

                writer.WriteStartElement("definitionFile");
                writer.WriteString(m_definition_file);
                writer.WriteEndElement();

                writer.WriteStartElement("createTypedFakeValues");
                writer.WriteString(XmlConvert.ToString(m_create_typed_fake_values));
                writer.WriteEndElement();

                writer.WriteStartElement("exportShortTpg");
                writer.WriteString(XmlConvert.ToString(m_ExportShortTpg));
                writer.WriteEndElement();

                // Closes the opc element; with a null writer the whole method writes nothing.
                writer.WriteEndElement();
            }
        }



        public void LoadFromXML(XmlNode node)
        {
            if (node != null)
            {
                // Children are matched on Name, which includes any prefix; unknown children and
                // whitespace or comment nodes hit no case and are skipped, and an element that is
                // absent leaves its field unchanged.
                if (node.LocalName == OPCServerClientProperties.OPC_SERVER_XML_CONNECTION_SPECIFIC_NODE_NAME)
                {
                    foreach (XmlNode child_node in node.ChildNodes)
                    {
                        switch (child_node.Name)
                        {
                            case "varSelect":
                                // Parsing ignores case, so "writeonly" is accepted; empty or
                                // unmatched text makes Enum.Parse throw and the field becomes
                                // WriteOnly.
                                try { m_variable_select = (VariableSelection)Enum.Parse(typeof(VariableSelection), child_node.InnerText, true); }
                                catch { m_variable_select = VariableSelection.WriteOnly; };
                                break;
                            case "useLocalTime":
                                // XmlConvert.ToBoolean accepts true, false, 1 and 0; anything
                                // else, such as "yes", throws and leaves local time switched on.
                                try { m_use_local_time = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_use_local_time = true; };
                                break;
                            case "forceRefresh":
                                try { m_force_refresh = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_force_refresh = false; };
                                break;
                            case "branchSeparator":
                                try { m_branch_separator = child_node.InnerText; }
                                catch { m_branch_separator = "."; };
                                break;
                            case "definitionFile":
                                try { m_definition_file = child_node.InnerText; }
                                catch { m_definition_file = null; };
                                break;
                            case "createTypedFakeValues":
                                try { m_create_typed_fake_values = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_create_typed_fake_values = false; };
                                break;
                            case "exportShortTpg":
                                try { m_ExportShortTpg = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_ExportShortTpg = false; };
                                break;
                        }
                    }                    
                }

                //OPC server configuration in older versions

                else if (node.LocalName == "Connection")
                {
                    foreach (XmlNode child_node in node.ChildNodes)
                    {
                        switch (child_node.LocalName)
                        {
                            case "VarSelect":
                                // Older entries keep the value in a Value attribute; if that
                                // attribute is absent, Attributes["Value"] is null, the .Value
                                // access throws, and the catch supplies the default.
                                try { m_variable_select = (VariableSelection)Enum.Parse(typeof(VariableSelection), child_node.Attributes["Value"].Value, true); }
                                catch { m_variable_select = VariableSelection.WriteOnly; };
                                break;
                            case "UseLocalTime":
                                try { m_use_local_time = XmlConvert.ToBoolean(child_node.Attributes["Value"].Value); }
                                catch { m_use_local_time = true; };
                                break;
                            case "ForceRefresh":
                                try { m_force_refresh = XmlConvert.ToBoolean(child_node.Attributes["Value"].Value); }
                                catch { m_force_refresh = false; };
                                break;
                            case "UseDefinitionFile":
                                try { m_definition_file = child_node.Attributes["Value"].Value; }
                                catch { m_definition_file = null; };
                                break;
                            case "OPCTagNamePrefix":
                                // The older format has no connection ID of its own, so the tag
                                // name prefix becomes the ID, or DefaultConnection when the
                                // attribute is missing.
                                try { m_connection_id = child_node.Attributes["Value"].Value; }
                                catch { m_connection_id = "DefaultConnection"; };
                                break;                            
                        }
                    }
                    // The older format stores no separator, so the field is forced back to the
                    // default whatever it held before.
                    m_branch_separator = ".";                
                }
            }
        }

        public void FillValues(Control edit_control)
        {
            // Any control that is not an OPCServerProperties, including null, makes FillValues do
            // nothing.
            OPCServerProperties opc_properties = edit_control as OPCServerProperties;
            if (opc_properties != null)
            {
               
                opc_properties.OPCDefinitionFile = m_definition_file;
                opc_properties.OPCBranchSeparator = m_branch_separator;
                opc_properties.UseLocalTime = m_use_local_time;
                opc_properties.ForceRefresh = m_force_refresh;
                opc_properties.VariablesSelect = m_variable_select;
                // The connection ID is shown as the tag name prefix, mirroring how the older
                // format maps OPCTagNamePrefix onto the ID.
                opc_properties.OPCTagNamePrefix = ConnectionID;
                opc_properties.CreateTypedFakeValues = m_create_typed_fake_values;
                opc_properties.ExportShortTPG = m_ExportShortTpg;
            }
        }

        public void GetValues(Control edit_control)
        {
            OPCServerProperties opc_properties = edit_control as OPCServerProperties;
            if (opc_properties != null)
            {
               
                m_definition_file = opc_properties.OPCDefinitionFile;
                m_branch_separator = opc_properties.OPCBranchSeparator;
                m_use_local_time = opc_properties.UseLocalTime;
                m_force_refresh = opc_properties.ForceRefresh;
                m_variable_select = opc_properties.VariablesSelect;
                m_create_typed_fake_values = opc_properties.CreateTypedFakeValues;
                m_ExportShortTpg = opc_properties.ExportShortTPG;
            }                        
        }

        public bool ValidateValues(System.Windows.Forms.Control edit_control, Boolean show_info)
        {
            // No checks are made; every input is accepted.
            return true;
        }

        public Boolean ValuesChanged(Control edit_control)
        {
            OPCServerProperties opc_properties = edit_control as OPCServerProperties;
            if (opc_properties != null)
            {
                // Compares the same members that GetValues copies; the first difference makes the
                // result true, and a control of another type gives false.
                if (opc_properties.OPCDefinitionFile != m_definition_file ||
                    opc_properties.OPCBranchSeparator != m_branch_separator ||
                    opc_properties.UseLocalTime != m_use_local_time ||
                    opc_properties.ForceRefresh != m_force_refresh ||
                    opc_properties.VariablesSelect != m_variable_select ||
                    opc_properties.CreateTypedFakeValues != m_create_typed_fake_values ||
                    opc_properties.ExportShortTPG != m_ExportShortTpg)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion IClientConnectionSpecificConfiguration member
    }
}
