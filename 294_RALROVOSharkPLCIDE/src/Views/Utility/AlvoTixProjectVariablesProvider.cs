using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using RALROVO.SharkPLC.IDE.BuildEngine;

namespace RALROVO.SharkPLC.IDE.Views.Utility
{
	/// <summary>
	/// Classe che fornisce la lista delle variabili definite nell'applicazione AlvoTix
	/// attraverso l'applicazione di una trasformazione xsl.
	/// </summary>
	public class AlvoTixProjectVariablesProvider
	{
		/// <summary>
		/// Carica il file indicato ed esegue il parsing.
		/// </summary>
		public static List<VariableDescriptor> GetVariables(string filename, bool justOPC)
		{
			// The caller gets an empty list when the file does not exist, and null when loading
			// the stylesheet, reading or transforming fails.
			List<VariableDescriptor> descriptors = new List<VariableDescriptor>();

			try
			{
				XslCompiledTransform trans = new XslCompiledTransform();
				if (trans != null)
				{
					{
						// The stylesheet is read from a WPF pack resource, so a WPF Application
						// must be running for the stream lookup to work.
						Uri uri = new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Definitions.Hw.AlvoTixLink;component/Resources/Xsl/alvotix-variables-export.xsl");

						trans.Load(XmlReader.Create(Application.GetResourceStream(uri).Stream));

						if (File.Exists(filename))
						{
							using (TextReader reader = new StreamReader(filename))
							{
								using (XmlReader xmlRead = XmlReader.Create(reader))
								{
									descriptors.AddRange(GetVariablesFromAlvoTixProject(xmlRead, trans, justOPC));
								}
							}
						}
					}

				}
			}
			catch (Exception)
			{
				return null;
			}


			return descriptors;

		}

		/// <summary>
		/// Restituisce la lista di variabili dichiarate nel file xml dell'applicazione alvoTix descritto dal reader passato come argomento.
		/// </summary>
		/// <param name="alvoTixProjXmlReader">Un Xml reader sull'applicazione AlvoTix (e non sul DefSet).</param>
		/// <returns>la lista di variabili dichiarate nel file xml dell'applicazione alvoTix.Elenco di variabili dichiarate nel file indicato.</returns>
		private static List<VariableDescriptor> GetVariablesFromAlvoTixProject(XmlReader alvoTixProjXmlReader, XslCompiledTransform trans, bool justOPC)
		{
			List<VariableDescriptor> descriptors = new List<VariableDescriptor>();
			List<Guid> opcVarList = new List<Guid>();

			if (alvoTixProjXmlReader != null)
			{


				using (MemoryStream stream = new MemoryStream())
				{
					if (stream != null)
					{
						using (XmlWriter writer = XmlWriter.Create(stream))
						{
							if (writer != null)
							{
								// Transformed output is buffered in memory so it can be reparsed
								// as an XmlDocument.
								trans.Transform(alvoTixProjXmlReader, writer);
								// Closing flushes the writer into the stream before rewinding;
								// without it the document load could see truncated output.
								writer.Close();

								stream.Seek(0, SeekOrigin.Begin);
							}

						}


						XmlDocument varListDoc = new XmlDocument();
						if (varListDoc != null)
						{
							varListDoc.Load(stream);
							stream.Close();


							XmlNode node = varListDoc.DocumentElement;

							// Any other root element yields no variables rather than an error.
							if (node.LocalName == "alvoTixProjectVariables")
							{
								foreach (XmlNode child in node.ChildNodes)
								{
									if (child.Name == "v")
									{
										VariableDescriptor vd = VariableDescriptor.LoadFromXML(child);
										descriptors.Add(vd);


									}
									if (child.Name == "opcAccess")
									{
										foreach (XmlNode grandChild in child.ChildNodes)
										{
											if (grandChild.Name == "opcv")
											{
												// A malformed GUID here throws and makes
												// GetVariables return null for the whole file.
												opcVarList.Add(XmlConvert.ToGuid(grandChild.InnerText));

											}
										}
									}
								}

							}
						}
					}

				}
			}

			// Filtering runs after parsing because opcAccess may appear before or after the v
			// elements.
			if(justOPC)
            {
				// The index only advances when an item is kept, so RemoveAt never skips the
				// following entry; null descriptors are also dropped.
				int idx = 0;
				while(idx<descriptors.Count)
                {
					if (descriptors[idx] != null &&
						opcVarList.Contains(descriptors[idx].GUID)
						)
					{
						idx++;
					}
					else
						descriptors.RemoveAt(idx);
				}

            }

			return descriptors;
		}
	}
}
