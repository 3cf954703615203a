/*
 * Reads variable definitions from a project XML file by running it through an XSLT stylesheet kept
 * in an xsl folder beside the assembly, then parsing the transformed output into
 * VariableDescriptor objects. Retrieve locates and loads the stylesheet and opens FileName;
 * GetVariablesFromAlvoTixProject performs the transform, parses the result and stamps each
 * descriptor with ConnectionString. While JustOpc is true, the default, only variables whose GUID
 * appears in the opcAccess list are kept. Errors are shown in message boxes and yield an empty
 * list, and FileName must be set before Retrieve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;


namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    public class AlvoTixProjectVariablesProvider : IVariablesProvider
    {
        /// <summary>
        /// Not used to find the file: Retrieve reads from FileName and only copies this value into
        /// each descriptor.
        /// </summary>
        private string m_connection_name; // m_connection_name should contain MSSql ConnectionString or OleDb ConnectionString
        private string m_fileName; // This is set in panel editor or in HMI Editor

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>
        /// On by default, so Retrieve drops variables not listed under opcAccess unless this is set
        /// to false.
        /// </summary>
        private bool mJustOpc = true;
            
	   /// <summary>
       /// Export just variables with bind to OPC item
       /// </summary>
        public bool JustOpc
        {
            get { return mJustOpc; }
            set { mJustOpc = value; }
        }

        /// <summary>
        ///  Returns variables provider type - AlvoTix project XML file
        /// </summary>
        public VariablesProviderTypeEnum VariablesConnectionType
        {
            get { return VariablesProviderTypeEnum.AlvoTixProject; }
        }

        /// <summary>
        /// MSSqlConnectionString, containing information about connection to MSSql data source
        ///  or OleDb Connection string containing informaction about connection to OleDb data source
        /// 
        /// This method can not be used do store path to AlvoTix Project !!! Use FileName property instead.
        /// </summary>
        public string ConnectionString
        {
            get { return m_connection_name; }
            set { m_connection_name = value; }
        }

        /// <summary>
        /// Only the connection string is set; FileName stays null and must be assigned before
        /// Retrieve, otherwise opening the file fails and Retrieve shows the error.
        /// </summary>
        public static AlvoTixProjectVariablesProvider GetDefaultInstance()
        {
            AlvoTixProjectVariablesProvider result = new AlvoTixProjectVariablesProvider();

            result.ConnectionString = "DefaultConnection";

            return result;
        }

        public List<VariableDescriptor> Retrieve()
        {
            List<VariableDescriptor> varsList = new List<VariableDescriptor>();

            try
            {
                // The stylesheet is looked up in an xsl subfolder next to the executing assembly,
                // not in the current directory.
                string transFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + @"xsl" + Path.DirectorySeparatorChar + @"alvotix-variables-export.xsl";

                if (!File.Exists(transFile))
                {
                    MessageBox.Show("Transformation file is missing. Export won't be executed.\nFile should be here: " + transFile);
                    // A missing stylesheet gives an empty list after the message, not an
                    // exception.
                    return varsList;
                }

                XslCompiledTransform trans = new XslCompiledTransform();

                if (trans != null)
                {
                    trans.Load(transFile);

                    using (TextReader sr = new StreamReader(m_fileName))
                    {
                        if (sr != null)
                        {
                            using (XmlReader xmlReader = XmlReader.Create(sr))
                            {
                                if (xmlReader != null)
                                {
                                    varsList.AddRange(GetVariablesFromAlvoTixProject(xmlReader, trans));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while loading, reading or transforming is shown as a message and an
                // empty list comes back, since varsList is filled only after the whole conversion
                // has succeeded.
                MessageBox.Show("Error during retrieval: " + e.Message, @"JalmeDor HMI Editor", MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            return varsList;
        }

        /// <summary>
        /// Returns list of AlvoTix variables from AlvoTix project XML
        /// </summary>
        /// <param name="alvotixproj_xml">Reader of variable (sets) file</param>
        /// <param name="trans">Transformation applied to source XML</param>
        /// <returns></returns>
        private List<VariableDescriptor> GetVariablesFromAlvoTixProject(XmlReader alvotixproj_xml, XslCompiledTransform trans)
        {
            // Expects the transformed root alvoTixProjectVariables, whose v children are variables
            // and whose opcAccess children list OPC-bound GUIDs in opcv elements; any other root
            // yields an empty list.
            List<RALROVO.JalmeDor.SCADA.Application.Shared.Variables.VariableDescriptor> toResult = new List<RALROVO.JalmeDor.SCADA.Application.Shared.Variables.VariableDescriptor>();
            List<Guid> opcVariables = new List<Guid>();

            if (alvotixproj_xml != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    if (ms != null)
                    {
                        using (XmlWriter xwr = XmlWriter.Create(ms))
                        {
                            if (xwr != null)
                            {
                                trans.Transform(alvotixproj_xml, xwr);
                                // Closing the writer flushes the transformed XML into ms, and the
                                // rewind lets XmlDocument.Load read it from the start.
                                xwr.Close();
                                ms.Seek(0, SeekOrigin.Begin);
                            }
                        }

                        XmlDocument xmlDoc = new XmlDocument();

                        if (xmlDoc != null)
                        {
                            xmlDoc.Load(ms);
                            ms.Close();

                            XmlNode doc = xmlDoc.DocumentElement;

                            if (doc.LocalName == @"alvoTixProjectVariables")
                            {
                                foreach (XmlNode node in doc.ChildNodes)
                                {
                                    if (node.Name == @"v")
                                    {
                                        RALROVO.JalmeDor.SCADA.Application.Shared.Variables.VariableDescriptor var = VariableDescriptor.LoadFromXML(node);
                                        // Each descriptor gets this provider's ConnectionString,
                                        // replacing whatever LoadFromXML set.
                                        var.ConnectionString = ConnectionString;
                                        toResult.Add(var);

                                    }
                                    else if (node.Name == @"opcAccess")
                                    {
                                        foreach (XmlNode node1 in node.ChildNodes)
                                        {
                                            if (node1.Name == @"opcv")
                                            {
                                                // XmlConvert.ToGuid throws on malformed text, which
                                                // ends the whole retrieval in Retrieve's catch.
                                                opcVariables.Add(XmlConvert.ToGuid(node1.InnerText));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (mJustOpc) // Just export variables, which has non-empty opc reference
            {
                // i only advances when an element is kept, because RemoveAt shifts the next
                // element into slot i. Example: [A (listed), B, C (listed)] keeps A, i becomes 1,
                // removes B, C moves to 1 and is kept, giving [A, C]. Null entries are removed
                // too.
                for (int i = 0; i < toResult.Count; )
                {
                        if (toResult[i] != null && opcVariables.Contains(toResult[i].GUID))
                        {
                            // Contains OPC Variables
                            i++;
                        }
                        else
                        {
                            // Does not contain OPC variables
                            toResult.RemoveAt(i);
                        }
                }
            }
            return toResult;
        }

        /// <summary>
        /// Writes nothing, so none of this provider's settings appear in the XML output.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
        }
    }
}
