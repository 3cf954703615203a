/*
 * Once setup commits, this installer finds RALROVO.AlvoTix.IDE.exe.config in the folder of the
 * installed assembly and rewrites the value of known appSettings entries so they point under that
 * folder. Commit gets the folder from the "assemblypath" install parameter and calls
 * EditAndSaveParameters. That method fills a table of keys and path suffixes, walks the
 * appSettings add elements and saves the file. Exceptions raised in Commit, and XML errors, are
 * shown in message boxes and are not rethrown.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;


namespace RALROVO.AlvoTix.IDE.InstallConfig
{
	/// <summary>
	/// Summary description for IDEInstaller.
	/// </summary>
	[RunInstaller(true)]
	public class IDEInstaller : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		// Arraylist of KeyAndValues
		private ArrayList m_key_and_value;
		/// <summary>
		/// Pairs an appSettings key with the suffix that gets appended to the install folder.
		/// </summary>
		class KeyAndValue
		{
			public string Key;
			public string Value;
			public KeyAndValue(string p_key, string p_value)
			{
				this.Key = p_key; this.Value = p_value;
			}
			}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		public IDEInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
			// and initialize the arraylist
			m_key_and_value = new ArrayList();
		}
		/// <summary>
		/// Runs the base install, and any ReflectionTypeLoadException is rethrown unchanged.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			try
			{
				base.Install (stateSaver);
				
			}
			catch(System.Reflection.ReflectionTypeLoadException exception)
			{
				foreach(System.Exception loadException in exception.LoaderExceptions)
				{
				}
				throw;
				
			}
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);

			try
			{
				// For example, an assemblypath of C:\App\Tool.dll gives the folder C:\App.
				string s= Path.GetDirectoryName(Context.Parameters["assemblypath"]);
				
				if(File.Exists(s + "\\"+"RALROVO.AlvoTix.IDE.exe.config"))
				{
					EditAndSaveParameters(s + "\\" + "RALROVO.AlvoTix.IDE.exe.config", s);
				}

			}
			catch(Exception exception)
			{
                MessageBox.Show(exception.Message);
			}

		}
		/// <summary>
		/// Each call appends ten entries. GetValueForKey returns the first match, so repeated fills
		/// do not change any lookup.
		/// </summary>
		private void FillValues()
		{
			//Adding the hdrive mappings
			m_key_and_value.Add(new KeyAndValue("BOX_PLUGINS_PATH", "\\fboxlibrary"));
			m_key_and_value.Add(new KeyAndValue("BOX_PLUGINS_EDITORS_PATH", "\\fboxlibrary"));
			m_key_and_value.Add(new KeyAndValue("USER_BOXES_PATH", "\\fboxlibrary\\user"));

			m_key_and_value.Add(new KeyAndValue("DRIVERS_PATH", "\\drivers"));
			m_key_and_value.Add(new KeyAndValue("DRIVER_EDITORS_PATH", "\\editors"));

			m_key_and_value.Add(new KeyAndValue("CHANNELS_PATH", "\\channels"));
			m_key_and_value.Add(new KeyAndValue("CHANNEL_EDITORS_PATH", "\\editors"));
			m_key_and_value.Add(new KeyAndValue("CHANNEL_TOOLS_PATH", "\\hweditors"));
			m_key_and_value.Add(new KeyAndValue("DEVICE_TOOLS_PATH", "\\hweditors"));


			m_key_and_value.Add(new KeyAndValue("MAPPING_EDITORS_PATH", "\\editors"));
	
		}
		/// <summary>
		/// Does a linear, case-sensitive scan. An empty result means the key has no mapping, and
		/// the caller leaves that entry untouched.
		/// </summary>
		private string GetValueForKey(string p_key)
		{
			foreach(KeyAndValue buf in m_key_and_value)
			{
				if(buf.Key == p_key)
				{
					return(buf.Value);
				}
			}
			return("");
		}

		private void EditAndSaveParameters(string p_file_name, string p_path)
		{
			try
			{
				FillValues();

				XmlDocument xmlDocument = new XmlDocument();
				// With no resolver, loading does not fetch any external DTDs or entities.
				xmlDocument.XmlResolver = null;
				
				xmlDocument.Load(p_file_name);
			
				// the first child is the xml declaration, so: 	
				XmlNode root  = xmlDocument.FirstChild;

				string   token="";

				// the second child is the configuration itself so we need to check if it is null first
				if (xmlDocument.DocumentElement.HasChildNodes)
				{
					// Only direct children of the root element named appSettings are searched.
					for (int i=0; i<xmlDocument.DocumentElement.ChildNodes.Count;i++)
					{
						if(xmlDocument.DocumentElement.ChildNodes.Item(i).Name=="appSettings")
						{
							for(int j=0; j<xmlDocument.DocumentElement.ChildNodes.Item(i).ChildNodes.Count; j++)
							{
								if (xmlDocument.DocumentElement.ChildNodes.Item(i).ChildNodes.Item(j).Name=="add")
								{
									// For example, key DRIVERS_PATH with folder C:\App gets the
									// value C:\App\drivers.
									token = GetValueForKey(xmlDocument.DocumentElement.ChildNodes.Item(i).ChildNodes.Item(j).Attributes["key"].Value);
									if(token != "")
										xmlDocument.DocumentElement.ChildNodes.Item(i).ChildNodes.Item(j).Attributes["value"].Value = p_path + token;
								}
							}
						}
					}
					// The file is written back only when the root element has child nodes.
					xmlDocument.Save(p_file_name);
				}

			}
			catch (XmlException xmlException)
			{
				MessageBox.Show(xmlException.Message,"Error saving config file",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}

	}
}
