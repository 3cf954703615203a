/*
 * Reads variable descriptors out of a project file by running it through an XSL transform kept in
 * an "xsl" folder beside the running assembly, then parsing the transformed XML. Retrieve locates
 * and loads the transform, opens FileName and hands the reader to GetVariablesFromAlvoTixProject.
 * That method writes the transform result into memory, reads "v" entries as descriptors and
 * "opcAccess" entries as a GUID list, and, while JustOpc is set, keeps only descriptors whose GUID
 * is in that list. Each descriptor is stamped with this provider's ConnectionString. FileName must
 * be set before Retrieve is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Xml.Xsl;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.VariablesManager
{
	public class AlvoTixProjectVariablesProvider : IVariablesProvider
	{
        /// <summary>
        /// Uzamcuje variable, ktore su iba v OPC.
        /// </summary>
        private bool mJustOpc = true;
        /// <summary>
        /// Defaults to true, so unless it is cleared, Retrieve returns only variables whose GUID is
        /// listed under an "opcAccess" element of the transformed output.
        /// </summary>
        public bool JustOpc
        {
            get { return mJustOpc; }
            set { mJustOpc = value; }
        }
		string m_connection_name;
		string m_fileName;
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

		#region IVariablesProvider Members
		public VariablesProviderTypeEnum VariablesConnectionType
		{
			get { return VariablesProviderTypeEnum.AlvoTixProject; }
		}

		public string ConnectionString
		{
            get{return m_connection_name;}
            set {m_connection_name = value;}
		}

		/// <summary>
		/// FileName is left unset here, so Retrieve on this instance fails inside the try block and
		/// reports the error instead of returning variables.
		/// </summary>
		public static AlvoTixProjectVariablesProvider GetDefaultInstance()
		{
			return new AlvoTixProjectVariablesProvider() { ConnectionString = "DefaultConnection" };
		}

		public List<VariableDescriptor> Retrieve()
		{
			List<VariableDescriptor> ret = new List<VariableDescriptor>();

			try
			{
				// The transform is found relative to the executing assembly, not the working
				// directory. For an assembly in dir it is dir/xsl/alvotix-variables-export.xsl.
				string transFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "xsl" + Path.DirectorySeparatorChar + "alvotix-variables-export.xsl";

				// A missing transform is reported to the user and yields an empty list, not an
				// exception.
				if (!File.Exists(transFile))
				{
					MessageBox.Show("Transformation file is missing. Export won't be executed.\nFile should be here: " + transFile);
					return ret;
				}

				XslCompiledTransform trans = new XslCompiledTransform();
				if (trans != null)
				{
					trans.Load(transFile);
					// FileName is opened only after the transform has loaded. A null or missing
					// file throws here and is handled by the catch below.
					using (TextReader tr = new StreamReader(m_fileName))
					{

						if (tr != null)
						{
							using (XmlReader xmlr = XmlReader.Create(tr))
							{
								if (xmlr != null)
								{
									// The list is filled in one step after the whole parse, so any
									// exception during the transform or parse leaves ret empty.
									ret.AddRange(GetVariablesFromAlvoTixProject(xmlr, trans));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure is shown in a message box and swallowed. Callers receive an empty
				// list, never null, which differs from RemoteVariablesProvider.Retrieve.
				MessageBox.Show("Error during retrieval: " + ex.Message, "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return ret;
		}

		private List<VariableDescriptor> GetVariablesFromAlvoTixProject(XmlReader alvotixproj_xml, XslCompiledTransform trans)
		{
			List<VariableDescriptor> ret = new List<VariableDescriptor>();
			List<Guid> opcAccsess = new List<Guid>();
			if (alvotixproj_xml != null)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					if (ms != null)
					{
						using (XmlWriter xmlw = XmlWriter.Create(ms))
						{
							if (xmlw != null)
							{
								// Closing the writer flushes the transform output into ms. The
								// rewind is needed because XmlDocument.Load reads from the current
								// position and would otherwise find nothing.
								trans.Transform(alvotixproj_xml, xmlw);
								xmlw.Close();
								ms.Seek(0, SeekOrigin.Begin);
							}
						}

						XmlDocument nxml = new XmlDocument();
						if (nxml != null)
						{
							nxml.Load(ms);
							ms.Close();
							XmlNode root = nxml.DocumentElement;
							// Any other root element produces no descriptors. With JustOpc set,
							// the filter below then has nothing to keep.
							if (root.LocalName == "alvoTixProjectVariables")
							{
								foreach (XmlNode node in root.ChildNodes)
								{
                                    if (node.Name=="v")
                                    {
                                        VariableDescriptor vd = VariableDescriptor.LoadFromXML(node);
                                        // LoadFromXML leaves the connection empty, so each
                                        // descriptor is tagged with this provider's connection
                                        // name here.
                                        vd.ConnectionString = this.ConnectionString;
                                        ret.Add(vd);
                                    }
                                    if (node.Name=="opcAccess")
                                    {
                                        foreach (XmlNode subnode in node.ChildNodes)
                                        {
                                            if (subnode.Name=="opcv")
                                            {
                                                // A malformed GUID makes XmlConvert.ToGuid throw,
                                                // which aborts the whole retrieval through the catch
                                                // in Retrieve.
                                                opcAccsess.Add(XmlConvert.ToGuid(subnode.InnerText));
                                            }
                                        }
                                    }
								}
							}
						}
					}
				}
			}
            // OPC Access
            {
                if (mJustOpc)
                {
                    // The index advances only when an item is kept, because RemoveAt shifts later
                    // items down. Example: GUIDs [a, b, c] with only b listed removes a (i stays
                    // 0, list becomes [b, c]), keeps b (i = 1), then removes c.
                    for (int i = 0; i < ret.Count; )
                    {
                        if (ret[i] != null && opcAccsess.Contains(ret[i].Guid))
                        {
                            i++;
                        }
                        else
                        {
                            ret.RemoveAt(i);
                        }
                    }
                }
            }
			return ret;
		}

		/// <summary>
		/// Writes nothing, so FileName and JustOpc are not persisted by this provider.
		/// </summary>
		public void SaveToXML(XmlWriter xmlWriter)
		{
        }

		#endregion
	}
}
