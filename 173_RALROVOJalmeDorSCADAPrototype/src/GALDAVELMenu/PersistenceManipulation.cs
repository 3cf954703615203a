/*
 * Converts a menu tree, held as TreeNode objects whose Tag is a GALDAVELMenuItem, to and from XML,
 * and into a line-based text stream sent to a device. Loading reads displayItem elements, builds
 * an item for each mType according to the menu kind, hangs it on a new tree node and recurses into
 * subItems; saving walks the same tree back into nested displayItem and subItems elements. The
 * variables connections container and the selector dialog are shared state that item loaders
 * receive, and an alvoTixVariables element replaces both during a load. SaveToXml can also embed
 * an XSL-transformed copy of the same document as CDATA.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Xml.Xsl;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
	public class PersistenceManipulation
	{

		#region Definitions

		#region delegates

		/// <summary>
		/// Invoked at the end of every LoadTreeFromXML call, nested calls included, so a tree with
		/// subItems raises it more than once per load.
		/// </summary>
		public delegate void TreeFromXmlLoadedDelegate();
		/// <summary>
		/// Returns the image index for an item, with selected choosing the selected-state image; it
		/// is called directly while loading, so it must be set for any instance that loads.
		/// </summary>
		public delegate int GetIconIndexDelegate(GALDAVELMenuItem bmi, bool selected);
		
		
		private TreeFromXmlLoadedDelegate mTreeFromXmlLoaded;
		private GetIconIndexDelegate mGetIconIndex;
		/// <summary>
		/// Passed to every item loader that binds variables and written out by SaveToXml;
		/// LoadFromXML can replace it.
		/// </summary>
		private VariablesConnectionsContainer mConnectionsContainer;
		private VariableSelectorDialog mVariableSelectorDialog;
		/// <summary>
		/// The live collection that loads append to and saves read from; LoadFromXML does not clear
		/// it, so loading twice doubles the tree.
		/// </summary>
		private TreeNodeCollection mTreeNodes;
		
		#endregion

		/// <summary>
		/// Passed through to each item's SaveToXML; the nested save in SaveMenuCFG always uses
		/// C_plus_plus.
		/// </summary>
		public enum FormatingStringType
		{
			C_plus_plus,
			C_sharp
		}
		
		/// <summary>
		/// mkHT100 and mkHT101 share one loading branch, so they differ only inside the item
		/// loaders, which also receive the kind.
		/// </summary>
		public enum MenuKind
		{
			mkGALDAVEL,
			mkHT100,
			mkHT101
		}
		
		#region kind of edited menu
		
		private MenuKind m_EditedMenuKind;
		public MenuKind EditedMenuKind
		{
			get { return m_EditedMenuKind; }
			set { m_EditedMenuKind = value; }
		}
		#endregion
		
		#endregion

		#region Constructor
		
		public PersistenceManipulation(VariableSelectorDialog variableSelectorDialog, VariablesConnectionsContainer connectionsContainer, TreeNodeCollection treeNodes, TreeFromXmlLoadedDelegate treeFromXmlLoaded, GetIconIndexDelegate getIconIndex)
		{
			this.mConnectionsContainer = connectionsContainer;
			this.mVariableSelectorDialog = variableSelectorDialog;
			this.mTreeFromXmlLoaded = treeFromXmlLoaded;
			this.mGetIconIndex = getIconIndex;
			this.mTreeNodes = treeNodes;
		}
		
		#endregion
		
		#region load
		/// <summary>
		/// Elements other than displayItem, and displayItem elements without an mType attribute in
		/// the esghmi namespace, are skipped. An mType that the switch does not list leaves bmi
		/// null, so that element and its whole subtree are dropped without error.
		/// </summary>
		private void LoadTreeFromXML(XmlNodeList xmlnodes, TreeNodeCollection nodes, MenuKind menuKind)
		{
			if (xmlnodes != null && xmlnodes.Count > 0)
			{
				foreach (XmlNode node in xmlnodes)
				{
					if (node.LocalName != "displayItem")
						continue;
					
					XmlAttribute attrKind = (XmlAttribute)(node.Attributes.GetNamedItem("mType","http://dev.jalmedor.net/xml/esghmi"));
					if (attrKind == null)
						continue;
					
					GALDAVELMenuItem bmi = null;
					
					//kind depended objects
					switch (menuKind)
					{
						//GALDAVEL menu
						case MenuKind.mkGALDAVEL:
							switch(attrKind.Value)
							{
								case "staticText":
									bmi = GALDAVELMenuText.LoadFromXML(node, menuKind);
									break;
								case "login":
									bmi = GALDAVELMenuLogin.LoadFromXML(node, menuKind);
									break;
								case "dateTime":
									bmi = GALDAVELMenuDateTime.LoadFromXML(node, menuKind);
									break;
								case "analogIndicator":
									bmi = GALDAVELMenuAnalogIndicator.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "digitalIndicator":
									bmi = GALDAVELMenuDigitalIndicator.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "analogSetter":
									bmi = GALDAVELMenuAnalogSetter.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "digitalSetter":
									bmi = GALDAVELMenuDigitalSetter.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "alarmStatus":
									bmi = GALDAVELMenuAlarmStaus.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "boolTPG":
									bmi = GALDAVELMenuTPGBool.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "intTPG":
									bmi = GALDAVELMenuTPGInt.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "doubleTPG":
									bmi = GALDAVELMenuTPGDouble.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
							}
							break;
						//HT menu
						case MenuKind.mkHT100:
						case MenuKind.mkHT101:
							switch (attrKind.Value)
							{
								case "staticText":
									bmi = GALDAVELMenuText.LoadFromXML(node, menuKind);
									break;
								case "login":
									bmi = GALDAVELMenuLogin.LoadFromXML(node, menuKind);
									break;
								case "dateTime":
									// Only dateTime differs from the mkGALDAVEL case: the HT panels
									// load it with variable connections.
									bmi = HT100MenuDateTime.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "analogIndicator":
									bmi = GALDAVELMenuAnalogIndicator.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "digitalIndicator":
									bmi = GALDAVELMenuDigitalIndicator.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "analogSetter":
									bmi = GALDAVELMenuAnalogSetter.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "digitalSetter":
									bmi = GALDAVELMenuDigitalSetter.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "alarmStatus":
									bmi = GALDAVELMenuAlarmStaus.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "boolTPG":
									bmi = GALDAVELMenuTPGBool.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "intTPG":
									bmi = GALDAVELMenuTPGInt.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
								case "doubleTPG":
									bmi = GALDAVELMenuTPGDouble.LoadFromXML(node, mConnectionsContainer, menuKind, mVariableSelectorDialog);
									break;
							}
							break;
					}
					
					if (bmi != null)
					{
						// The node text comes from the item's ToString, so what it returns is what
						// the tree shows.
						TreeNode tn = new TreeNode(bmi.ToString(), mGetIconIndex(bmi, false), mGetIconIndex(bmi, true));
						tn.Tag = bmi;
						nodes.Add(tn);
						// Only subItems children are recursed into, and each level is added under
						// the node just created; for example displayItem A containing subItems
						// with B and C gives A with children B and C.
						foreach (XmlNode subnode in node.ChildNodes)
						{
							if  (subnode.LocalName == "subItems")
							{
								LoadTreeFromXML (subnode.ChildNodes, tn.Nodes, menuKind);
							}
						}
					}
				}
			}
			
			if (mTreeFromXmlLoaded != null)
				mTreeFromXmlLoaded();
			
			
		}		
		
		/// <summary>
		/// Nothing is loaded unless the root's local name is lcd-splc-menu. Its children are
		/// handled in document order, so the position of alvoTixVariables decides which container
		/// the menu items are bound to.
		/// </summary>
		public void LoadFromXML(XmlDocument xmldoc, MenuKind menuKind)
		{
			XmlNode docElement = xmldoc.DocumentElement;
			
			if (docElement != null)
			{				
				if (docElement.LocalName == "lcd-splc-menu")
				{
					foreach (XmlNode node in docElement.ChildNodes)
					{
						switch (node.LocalName)
						{
							case "projectProperties":
								LoadProjectSettingsFromXML(node.ChildNodes);
								break;
							case "menu":
								LoadTreeFromXML(node.ChildNodes, mTreeNodes, menuKind);
								break;
							case "alvoTixVariables":
								// The connections read here replace the container and are passed
								// on to the selector dialog. Item loaders called after this point
								// use the new container, so a alvoTixVariables element that comes
								// after menu is not seen by the items already loaded.
								mConnectionsContainer = VariablesConnectionsContainer.LoadFromXML(node);
								mVariableSelectorDialog.VariablesConnectionsContainer = mConnectionsContainer;
								break;
						}
					}
				}
			}
		}

		
		private void LoadProjectSettingsFromXML(XmlNodeList xmlnodes)
		{
			if (xmlnodes == null || xmlnodes.Count == 0)
				return;
			
			foreach (XmlNode node in xmlnodes)
			{
				string lname = node.LocalName;
			}
		}
		#endregion
		
		#region save
		/// <summary>
		/// Writes projectProperties, then the connections, then menu, then an optional menu-cfg,
		/// inside an lcd-splc-menu root that declares the esgid and esghmi prefixes.
		/// </summary>
		public void SaveToXml(XmlWriter writer, FormatingStringType formating_type, bool save_menu_cfg)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("lcd-splc-menu","http://dev.jalmedor.net/xml/esglcd");
			writer.WriteAttributeString("xmlns","esgid","http://www.w3.org/2000/xmlns/","http://dev.jalmedor.net/xml/esgid");
			writer.WriteAttributeString("xmlns","esghmi","http://www.w3.org/2000/xmlns/","http://dev.jalmedor.net/xml/esghmi");
			
			//Save project settings - max display size etc
			SaveProjectPropertiesToXML(writer);

			//AlvoTix Variables connections
			mConnectionsContainer.SaveToXML(writer);

			//Save display items
			writer.WriteStartElement("menu");
			SaveTreeToXML(writer, formating_type, mTreeNodes);
			writer.WriteEndElement();	//menu

			// SaveMenuCFG calls this method again with save_menu_cfg false, which stops the nested
			// copy from recursing.
			if (save_menu_cfg == true)
			{
				writer.WriteStartElement("menu-cfg");
				SaveMenuCFG(writer);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();	//lcd-splc-menu
			writer.WriteEndDocument();	
		}
		
		/// <summary>
		/// Builds a second instance over the same tree and connections with null delegates, which
		/// is enough because saving never calls them. It writes the document into memory, rewinds
		/// it, runs the XSL file found in an xsl folder beside the executing assembly, and writes
		/// the result into xml_writer as one CDATA block.
		/// </summary>
		private void SaveMenuCFG(XmlWriter xml_writer)
		{
			//Check if transformation file exists
			string transform_file = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "xsl" + Path.DirectorySeparatorChar + "miniplc-export.xsl";
			// When the stylesheet is missing the method returns early, and the caller still closes
			// an empty menu-cfg element.
			if (File.Exists(transform_file) == false)
			{
				MessageBox.Show("Transformation file is missing. Export won't be executed.\nFile should be here: " + transform_file, MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			using (MemoryStream file = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(file))
				{
					XmlWriterSettings ws = new XmlWriterSettings();
					ws.Indent = true;
					ws.Encoding = Encoding.ASCII;
					PersistenceManipulation pm = new PersistenceManipulation(mVariableSelectorDialog, mConnectionsContainer, mTreeNodes, null, null);
					pm.SaveToXml(writer, PersistenceManipulation.FormatingStringType.C_plus_plus, false);
					// Closing the writer flushes the XML into the memory stream before the rewind;
					// without that the reader would see a partial document.
					writer.Close();
					file.Seek(0, SeekOrigin.Begin);
				}

				//Create tmp reader
				using (XmlReader mini = XmlReader.Create(file))
				{
					//Transform
					XslCompiledTransform t = new XslCompiledTransform();
					t.Load(transform_file);
					// Any failure in the transform leaves menu-cfg empty and shows an error
					// message instead of ending the save.
					try
					{
						using (StringWriter sw = new StringWriter())
						{
							XsltArgumentList arguments = new XsltArgumentList();
							t.Transform(mini, arguments, sw);
							
							string output = sw.ToString();
						
							xml_writer.WriteCData(output);
						}
						mini.Close();
					}
					catch
					{
						MessageBox.Show("Cannot finish the transformation.", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				//Close files
				file.Close();
			}
		}
		
		/// <summary>
		/// The display size is always written as fixed values, 16 by 3 in characters, whatever the
		/// tree holds.
		/// </summary>
		private void SaveProjectPropertiesToXML(XmlWriter writer)
		{
			writer.WriteStartElement("projectProperties");
				writer.WriteStartElement("displayProperties");
				writer.WriteStartElement("size");
				writer.WriteAttributeString("width", "http://dev.jalmedor.net/xml/esghmi", "16");
				writer.WriteAttributeString("height", "http://dev.jalmedor.net/xml/esghmi", "3");
				writer.WriteAttributeString("metric", "http://dev.jalmedor.net/xml/esghmi", "char");
				writer.WriteEndElement();	//size
			writer.WriteEndElement();	//displayProperties
			writer.WriteEndElement();	//projectProperties
		}
		
		/// <summary>
		/// Nodes whose Tag is not a GALDAVELMenuItem are skipped together with their children.
		/// subItems is written only when a node has children, which is the shape LoadTreeFromXML
		/// reads back.
		/// </summary>
		private void SaveTreeToXML(XmlWriter writer, FormatingStringType formating_type, TreeNodeCollection nodes)
		{
			foreach (TreeNode tn in nodes)
			{
				GALDAVELMenuItem bmi = tn.Tag as GALDAVELMenuItem;
				if (bmi != null)
				{
					writer.WriteStartElement ("displayItem");
					bmi.SaveToXML(writer, formating_type);
					if (tn.Nodes.Count > 0)
					{
						writer.WriteStartElement("subItems");
						SaveTreeToXML(writer, formating_type, tn.Nodes);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}
			}
		}
		
		#region Transfer to device
		
		/// <summary>
		/// Writes the marker-delimited text: start marker, network block, LCD timeout, one line per
		/// menu item, end marker. The StreamWriter is flushed but not disposed, so the MemoryStream
		/// stays open; it is returned with its position at the end, so a caller reading it directly
		/// must seek to 0 first. Any exception during writing returns null.
		/// </summary>
		internal MemoryStream GetHT100MenuDefinitionStream(int displayTimeout)
		{
			MemoryStream result = new MemoryStream();
			StreamWriter writer = new StreamWriter(result, Encoding.Default);
			
			try
			{
				//HEADER
				writer.WriteLine("::Start::");
				
				//next network config params
				writer.WriteLine("::Network_begin::");
				
				// Counts connections from 1, so at most four network entries are written;
				// connections beyond the fourth are left out.
				int ni = 1;
				foreach (VariablesConnection connection in this.mConnectionsContainer)
				{
					if (ni > 4)
						break;
					
					// Connections whose provider is not a RemoteVariablesProvider get fixed
					// default values for address, port, name and password.
					writer.WriteLine(string.Format("::IPaddr={0}::", connection.VariablesProvider is RemoteVariablesProvider ? ((RemoteVariablesProvider)connection.VariablesProvider).Address : "127.0.0.1"   ));
					writer.WriteLine(string.Format("::Port={0}::", 		connection.VariablesProvider is RemoteVariablesProvider ? ((RemoteVariablesProvider)connection.VariablesProvider).Port : 12345   ));
					writer.WriteLine(string.Format("::Name={0}::", 	connection.VariablesProvider is RemoteVariablesProvider ? ((RemoteVariablesProvider)connection.VariablesProvider).UserName : "admin"   ));
					writer.WriteLine(string.Format("::Password={0}::", 	connection.VariablesProvider is RemoteVariablesProvider ? ((RemoteVariablesProvider)connection.VariablesProvider).Password : "rw"   ));

					ni++;
				}
				writer.WriteLine("::Network_end::");
				
				//LCD timeouts
				writer.WriteLine(string.Format("::LCD={0}::", displayTimeout));
				
				//begin of param
				writer.WriteLine("::Param_begin::");

				// Top-level nodes start at level 0; depth is added by the recursive writer.
				foreach (TreeNode node in this.mTreeNodes)
				{
					SaveNodeTreeHT100MenuDefinition(node, writer, 0);
				}
				
				//end of param
				writer.WriteLine("::Param_end::");
				
				
				writer.WriteLine("::End::");
				writer.Flush();
			}
			catch
			{
				return null;
			}
			
			return result;
		}
		
		
		/// <summary>
		/// FileMode.Create overwrites an existing file, and the display timeout is always 0 here.
		/// </summary>
		public void SaveHT100MenuDefinition(string fileName)
		{
			using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Write))
			{
				try
				{
					MemoryStream stream = this.GetHT100MenuDefinitionStream(0);
					// If GetHT100MenuDefinitionStream returned null, this throws and the
					// exception is passed on to the caller.
					stream.WriteTo(file);
					// WriteTo copies the whole buffer whatever the stream position is, so the
					// rewind that a direct reader would need is not needed here.
					stream.Close();					
				}
				catch
				{
					throw;
				}
				finally
				{
					file.Close();
				}
			}
		}
		
		/// <summary>
		/// Writes in pre-order, each node before its children, with the level one deeper per step;
		/// for root A with children B and C the lines come out as A at level 0 with count 2, then B
		/// and C at level 1.
		/// </summary>
		private void SaveNodeTreeHT100MenuDefinition(TreeNode node, StreamWriter writer, int itemLevel)
		{
			// Every node in the tree must carry a GALDAVELMenuItem in Tag; the child count is passed
			// so the item line can state how many children follow.
			writer.WriteLine((node.Tag as GALDAVELMenuItem).GetHT100MenuDefinitionString(itemLevel, node.Nodes.Count));
			if (node.Nodes != null)
			{
				foreach (TreeNode subnode in node.Nodes)
				{
					SaveNodeTreeHT100MenuDefinition(subnode, writer, itemLevel + 1);
				}
			}
		}
		#endregion
		#endregion
	}
}
