using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

#region Settings nformation - for access to the World

namespace RALROVO.AlvoTix.Engine.Shared.Configuration
{
	using Auxiliary = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary; // the XML helpers, not Shared.Auxiliary of this part
	public delegate IDataUpdater UpdaterCreatorDelegate(IDataUpdatingDriver driver);

	/// <summary>
	/// Holds the project configuration (channels and evaluation engine) and persists it as XML.
	/// Loads and file saves are serialized through LoadSaveLock; queued background saves are
	/// tracked per file name in m_queued_save_requests, whose value counts the pending requests for
	/// that file.
	/// </summary>
	public class AlvoTixSettings
	{
		#region Fields

		//-------------------------------------------------
		//							((Shared data area
		//-------------------------------------------------
			// The fields from here cannot be changed without wide changes of the system

			// below are the form elements that need to be accessible to multiple threads throug lock()
			private Hashtable m_queued_save_requests;


		#region Project Information
	
		private string m_project_file_name;

		private Guid m_project_guid; // is assigned when the project is loaded/saved

		private DateTime m_save_time; // is assigned when the project is loaded/saved
	
		private string m_EditedBy = "";
		private DateTime m_EditedTime = DateTime.MinValue;

		public string EditedBy { get{ return m_EditedBy; } }

		public DateTime EditedTime { get{ return m_EditedTime; } }

		#endregion

		#region Configuration settings

			private AlvoTixChannels m_channels;	// The software platform may host several communication channels

			private Evaluation m_evaluation;

		#endregion

			private Guid m_platform_guid = Guid.Empty;



		//-------------------------------------------------
		//					End of Shared data area))
		//-------------------------------------------------

			// Persitance of attributes during load and save
			private DriversManager m_drivers_manager;

			// Drivers and communication channels that are avaliable in the sytem
			private ChannelsManager m_channels_manager;

			private BoxPluginsManipulation m_box_plugins;

			private object m_load_save_lock = new object();


		#endregion

		#region Properties

		public AlvoTixChannels Channels { get{ return m_channels; } }

		public Evaluation Evaluation { get{ return m_evaluation; } }

		public Guid ProjectGUID { get{ return m_project_guid; } }

		public Guid PlatformGUID
		{
			get{ return m_platform_guid; }
			set{ m_platform_guid = value; }
		}

		public DateTime ProjectSaveTime
		{
			get{ return m_save_time; }
			set{ m_save_time = value; }
		}

		public string ProjectFileName
		{
			get{ return m_project_file_name; }
			set{ m_project_file_name = value; }
		}

		public object LoadSaveLock { get{ return m_load_save_lock; } }

		#endregion

		#region Constructors

		public AlvoTixSettings(
			DriversManager drivers_manager, 
			ChannelsManager channels_manager, 
			BoxPluginsManipulation box_plugins,
			Guid project_guid,
			Guid platform_guid
			)
		{
			m_queued_save_requests = new Hashtable();

			m_project_guid = project_guid;
			m_drivers_manager = drivers_manager;
			m_channels_manager = channels_manager;
			m_box_plugins = box_plugins;
			m_platform_guid = platform_guid;

			ReinitializeSettings(true, true);
		}

		#endregion

		#region Constructor helper methods

		/// <summary>
		/// Reuses the existing Evaluation object when there is one, so references already handed
		/// out stay valid. Channels are rebuilt on request or when none exist yet, and are always
		/// bound to the current evaluation.
		/// </summary>
		private void ReinitializeSettings(bool clear_evaluation_content, bool create_new_channels)
		{
			if (m_evaluation != null)
			{
				if (clear_evaluation_content)
					m_evaluation.ClearAll(true, true, true);
			}
			else
				m_evaluation = new Evaluation();

			if (create_new_channels || m_channels == null)
				m_channels = new AlvoTixChannels(m_evaluation);
		}

		#endregion

		#region Manipulation with data updaters that hosts the data engine connection

		/// <summary>
		/// The application should request the creation of data updaters to be able to operate
		/// </summary>
		/// <param name="register_data">If yes, all the variables are automatically autoupdated</param>
		/// <param name="UpdaterCreator">delegate to create the updating object</param>
		/// <returns>Returns the list of the created updaters</returns>
		public ArrayList CreateUpdatersList(bool register_data, UpdaterCreatorDelegate UpdaterCreator)
		{
			ArrayList updaters = new ArrayList();

			foreach(DictionaryEntry de in m_channels)
			{
				AlvoTixChannels.ChannelInfo channel_info = de.Value as AlvoTixChannels.ChannelInfo;

				IDataUpdater updater = null;

				IDataUpdatingDriver driver_resident = channel_info.Driver;

				updater = UpdaterCreator(driver_resident);

				if (updater != null)
				{
					if (register_data)
					{
						foreach (CommunicationVariable data in channel_info.DataList)
							updater.RegisterItem(new UpdaterItem(data));
					}

					updaters.Add(updater);
				}
			}

			return updaters;
		}
		
		#endregion

		#region Processing_of_Save and Load

		/// <param name="change_project_guid">If <c>true</c> is chosen, the project GUID will be chnaged and stored so, otherwise it will remain as was</param>
		public bool SaveToXML(Stream stream,
			bool change_project_guid,
			bool swallow_exceptions,
			SaveMode saveMode)
		{
			XmlTextWriter xmltr = null;

			Trace.WriteLine("4Saving project file to stream", "Runtime");

			try
			{
				// The save time is stamped before writing, so it is updated even when the write
				// later fails.
				m_save_time = DateTime.UtcNow;;

				xmltr = new XmlTextWriter(stream, System.Text.Encoding.UTF8);

				// asume that we will not need prettyprinting - it would require too many changes in 
				// the Evaluation engine to put the parser back to the starting position after the i/o flip flop operations
				// It is not a problem because this is internal structured file
				xmltr.Formatting = Formatting.None;

				// ValuesOnly writes a flat list of var elements under the same root element and
				// namespace. Every other mode writes the full project: channels, engine and
				// variable properties.
				if (saveMode != SaveMode.ValuesOnly)
				{
					xmltr.WriteStartDocument();

					xmltr.WriteStartElement("AlvoTixSettings", "http://splcproj.example/xml/splcproj1.0");
					xmltr.WriteAttributeString("Version", "1.0"); // XML Format version

					System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
					// GetEntryAssembly returns null when the entry point is unmanaged (or in an
					// application domain the host created); the file then names no version.
					if (assembly != null)
						xmltr.WriteAttributeString("AppVersion", assembly.GetName().Version.ToString()); // This application version

					// Change guid if neccesary (thus made protected access freedom)
					if (change_project_guid)
						m_project_guid = Guid.NewGuid();

					// Authoring stamps the current user and time. Runtime re-emits the values last
					// loaded or stamped, so a runtime save keeps the authoring identity.
					if (saveMode == SaveMode.Authoring)
					{
						m_EditedBy = System.Environment.UserName;
						m_EditedTime = DateTime.UtcNow;

						xmltr.WriteAttributeString("EditedBy", m_EditedBy);
						xmltr.WriteAttributeString("EditedTime",  XmlConvert.ToString(m_EditedTime.Ticks));
					}

					if (saveMode == SaveMode.Runtime)
					{ // we have to copy EditedBy and EditedTime also on Runtime for autoreload into other components
						xmltr.WriteAttributeString("EditedBy", m_EditedBy);
						xmltr.WriteAttributeString("EditedTime",  XmlConvert.ToString(m_EditedTime.Ticks));
					}


					xmltr.WriteAttributeString("ProjectGUID", XmlConvert.ToString(m_project_guid));
					// Times are stored as raw tick counts of UTC values, for example
					// 630822816000000000 ticks for 2000-01-01. Loading rebuilds them with new
					// DateTime(ticks), so the Kind is Unspecified after a reload.
					xmltr.WriteAttributeString("ProjectSaveTime", XmlConvert.ToString(m_save_time.Ticks));
					
					if (m_platform_guid != Guid.Empty)
						xmltr.WriteAttributeString("PlatformGUID", XmlConvert.ToString(m_platform_guid));

					// Save the channels
					this.m_channels.SaveToXML(xmltr);

					// Save the evaluation engine structure
					this.m_evaluation.SaveToXML(xmltr, m_box_plugins);

					// Save the Variables properties
					xmltr.WriteStartElement("VariableProperties");
					this.m_evaluation.SaveOPCVariables(xmltr);
					xmltr.WriteEndElement();

					xmltr.WriteEndElement();
					xmltr.WriteEndDocument();
				}
				else
				{
					xmltr.WriteStartDocument();
					xmltr.WriteStartElement("AlvoTixSettings", "http://splcproj.example/xml/splcproj1.0");
					xmltr.WriteAttributeString("Version", "1.0"); // XML Format version
					
					ArrayList allvars = this.m_evaluation.Variables.GetAllVariableGUIDs();

					for(int i = 0; i < allvars.Count; i++)
					{
						string s = m_evaluation.Variables[(Guid)allvars[i]].EngineVariable.Name;
						// A name containing "--" would be invalid inside an XML comment, so
						// hyphens are replaced before the name is written as a comment. The
						// comment is informational only and the loader ignores it.
						s = s.Replace("-", "&#2D;");


						xmltr.WriteComment(" " + s + " ");
						xmltr.WriteStartElement("var");
						xmltr.WriteStartAttribute("guid");
						xmltr.WriteString(allvars[i].ToString());
						xmltr.WriteEndAttribute();
						
						// Time and quality are written only for variables tied to a communication
						// variable. The loader falls back to NowAndGood when either attribute is
						// missing.
						if (this.m_evaluation.Variables[(Guid)allvars[i]].CommunicationVariable != null)
						{
							RuntimeValueAttributes attrs = m_evaluation.Variables[(Guid)allvars[i]].EngineVariable.ValueAttrs.RuntimeAttributes;
							xmltr.WriteStartAttribute("time");
							xmltr.WriteString(attrs.Time.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
							xmltr.WriteEndAttribute();

							xmltr.WriteStartAttribute("quality");
							xmltr.WriteString(attrs.Quality.ToString());
							xmltr.WriteEndAttribute();
						}

						xmltr.WriteString(m_evaluation.Variables[(Guid)allvars[i]].EngineVariable.GetStringForStorage());
						xmltr.WriteEndElement();
					}

					xmltr.WriteEndElement();
					xmltr.WriteEndDocument();
				}
			}
			catch(Exception e)
			{
				// The error text is appended to the same stream, so a failed save leaves
				// unparseable data. The file overload moves the temp file only when this method
				// returns true.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(
					String.Format("\r\nThere was an exception encountered during the save: {0}", e.ToString())
					);
				stream.Write(bytes, 0, bytes.Length);
				Trace.WriteLine("9Excpetion while Saving project: " + e.Message, "Runtime");

				if (swallow_exceptions == false)
					throw e;

				return false;
			}
			finally
			{
				if (xmltr != null)
					xmltr.Close();
			}
			return true;
		}

		private struct ThreadPoolSaveParameters
		{
			public string FileName;
			public bool ChangeProjectGUID;
			public SaveMode ModeOfSave;
		}

		/// <param name="filename">If <c>null</c> iis chosen, nothing is saved</param>
		public void SaveToXML(
			string filename, 
			bool change_project_guid, 
			bool swallow_exceptions, 
			bool separate_thread,
			SaveMode saveMode)
		{
			// Synchronous path: if a background save for this file is pending, poll every 2 s
			// until it finishes, then save directly. Two synchronous callers are not excluded from
			// each other by this check.
			if (filename == null)
				return;

			// if there is a request to save from other source on the same filename, then wait until the save request 
			// will be processed (that may kill the performance, but can be avoided)

			// it would be much easier to save into the zip/jar file directly, but the zip does not allow to change the file inside
			// the zip archive without recompressing the whole archive:-(
			// on the other hand it will make things much more complex (zip/jar libraries, etc.)

			if (!separate_thread)
			{
				bool found;
				do
				{
					Hashtable hash;
					Monitor.Enter( hash = m_queued_save_requests);
					try
					{
						found = m_queued_save_requests.Contains(filename);
					}
					finally
					{
						Monitor.Exit(hash);
					}

					if (found == false)
						SaveToXML(filename, change_project_guid, swallow_exceptions, saveMode);
					else
						System.Threading.Thread.Sleep(2000);
				}
				while(found == true);

				return;
			}

			Hashtable my_hash;
			Monitor.Enter( my_hash = m_queued_save_requests);
			try
			{
				if (m_queued_save_requests.Contains(filename) == false)
				{
					// The first request for a file queues one worker. Later requests only bump the
					// counter, and the worker re-saves once more for any number of them (3 extra
					// requests result in 1 extra save).
					m_queued_save_requests.Add(filename, 1);

					// We wait for completion of the filename operations - only those with the same name can
					// run one after another
					ThreadPoolSaveParameters tps;
					tps.FileName = filename;
					tps.ChangeProjectGUID = change_project_guid;
					tps.ModeOfSave = saveMode;

					ThreadPool.QueueUserWorkItem(new WaitCallback(SaveInThreadPool), tps);
				}
				else
				{
					int queued_requests = (int)m_queued_save_requests[filename];
					m_queued_save_requests[filename] = queued_requests + 1;
				}
			}
			finally
			{
				Monitor.Exit(my_hash);
			}
		}

		/// <summary>
		/// The method should be used only for perioding save from ThreadPool, i.e. in this method we assume separate_thread = true
		/// Another request to save the file would block for 2 seconds, which would permit to join thread queud
		/// The project does not delay when saved from the main thread.
		/// </summary>
		/// <param name="state"></param>
		private void SaveInThreadPool(object state)
		{
			ThreadPoolSaveParameters tps = (ThreadPoolSaveParameters)state;

			// lower the priority of this thread - we do not need an immediate save in so many cases
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

			if (tps.FileName == null)
				return;

			try
			{
				int queued_requests;
				do
				{
					// Exceptions are always swallowed here, so a failed save still clears or
					// decrements the queue entry.
					SaveToXML(tps.FileName, tps.ChangeProjectGUID, true, tps.ModeOfSave);
					Hashtable hash;
					Monitor.Enter(hash = m_queued_save_requests);
					try
					{
						queued_requests = (int)m_queued_save_requests[tps.FileName];

						// If there was a queued save request during the processing, 
						// process it with non-decreasing periodicity
						if (queued_requests > 1)
						{
							queued_requests = 1;
							m_queued_save_requests[tps.FileName] = 1;
						}
						// Otherwise decrease the number of requested software requests to 0
						else
						{
							m_queued_save_requests.Remove(tps.FileName);
							queued_requests = 0;
						}
					}
					finally
					{
						Monitor.Exit(hash);
					}
				} while(queued_requests > 0);
			}
			catch(Exception)
			{
				// Any unexpected failure drops the entry; otherwise later background requests for
				// this file would only increment a counter and never be processed.
				try
				{
					Hashtable hash;
					Monitor.Enter(hash = m_queued_save_requests);
					try
					{
						if (m_queued_save_requests.Contains(tps.FileName))
							m_queued_save_requests.Remove(tps.FileName);
					}
					finally
					{
						Monitor.Exit(hash);
					}
				}
				catch{}		 
			}
		}


		/// <param name="change_project_guid">
		/// If <c>true</c> is chosen, the project GUID will be chnaged and stored so, otherwise it will remain as was
		/// </param>
		private void SaveToXML(
			string filename,
			bool change_project_guid,
			bool swallow_exceptions,
			SaveMode saveMode)
		{				
			try
			{
				// Path.GetDirectoryName returns an empty string for a bare file name, and
				// CreateDirectory throws on it, so the directory is created only when one is given.
				string directory_name = Path.GetDirectoryName(filename);
				if (directory_name != null && directory_name.Length > 0)
					Directory.CreateDirectory(directory_name);

				string filename_temp = Path.Combine(directory_name, 
									   XmlConvert.ToString(Guid.NewGuid()) + ".tmp");

				bool success = false;
				Trace.WriteLine("4Saving project to '" + filename_temp + "' mode = " + saveMode.ToString(), "Runtime");

				using(FileStream stream = new FileStream(filename_temp, System.IO.FileMode.Create, FileAccess.Write, FileShare.None))
				{
					lock(m_load_save_lock)
						success = this.SaveToXML(stream, change_project_guid, swallow_exceptions, saveMode);
				}

				if (success == true && filename != null)
				{
					object lockObj;
					Monitor.Enter(lockObj = m_load_save_lock);

					try
					{
						// Save to stream seemed to be successful, move the file
						//
						// because the loading/saving threads/whatever can have collision during the work, it is necessary to close the source file first
						// for this reason (and for the simplicity of implementation) the delete-move is sequential
						try
						{
							// Values are double-buffered in "name" and "name2". The slot
							// overwritten is the older valid one; a missing or invalid file counts
							// as MinValue and is overwritten first. When both are equal, "name" is
							// used.
							if (saveMode == SaveMode.ValuesOnly)
							{
								DateTime time1 = DateTime.MinValue;
								DateTime time2 = DateTime.MinValue;

								if (File.Exists(filename) && CheckVarsFileValidity(filename))
									time1 = File.GetLastWriteTimeUtc(filename);
								if (File.Exists(filename + "2") && CheckVarsFileValidity(filename + "2"))
									time2 = File.GetLastWriteTimeUtc(filename + "2");

								if (time2 < time1)
									filename =  filename + "2";
							}


							Trace.WriteLine("4Moving temporary file to '" + filename + "'", "Runtime");

							// Delete the "filename" if it exists
							if (File.Exists(filename))
								File.Delete(filename);

							// Ok. Now we have everything in place. The "filename" does not exist - move it from temporary location
							File.Move(filename_temp, filename);

							// The checksum file "name" + "cs" holds the Base64 MD5 of the values
							// file. CheckVarsFileValidity compares against it, and a file without
							// a matching checksum is never chosen for loading.
							if (saveMode == SaveMode.ValuesOnly)
							{
								// generate checksum for variables file
								Trace.WriteLine("2Generating hash of variable file", "Runtime");
								using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
								{
									using(System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
									{
										// compute hash
										byte[] hashValue = md5.ComputeHash(fs);

										// write hash to chksum file
										using (TextWriter tw = System.IO.File.CreateText(filename + "cs"))
										{
											tw.WriteLine(Convert.ToBase64String(hashValue));
										}
									}
								}
							}


							// Only a full project save changes ProjectFileName, because the value
							// files have separate names.
							if (saveMode != SaveMode.ValuesOnly)
							{
								// Ok. Now the disk contents is consistent with the Configuration
								m_project_file_name = filename;
							}
						}
						catch(Exception e)
						{
							Trace.WriteLine("9Exception while saving project: " + e.Message, "Runtime");
							if (swallow_exceptions == false)
								throw e;
						}
						finally
						{
							// We are finished here, we have to delete the temporary file also in case of exception
							if (File.Exists(filename_temp))
								File.Delete(filename_temp);
						}
					}
					finally{
						Monitor.Exit(lockObj);
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("9Excpetion while saving project (outter): " + e.Message, "Runtime");
				if (swallow_exceptions == false)
					throw e;
			}
		}

		//-------------------------------------------------

		public bool LoadVariablesValuesFromXML(Stream stream)
		{
			XmlTextReader xmltr = null;

			try
			{
				xmltr = new XmlTextReader(stream);
				xmltr.XmlResolver = null;
				Trace.WriteLine("6Loading variables from XML", "Runtime");

				// Values are read under LoadSaveLock. Malformed content is only traced, and the
				// method always returns true, so callers rely on the checksum for integrity.
				Guid fixup_guid = new Guid("18572E06-3234-4F2B-B009-86BC1F8E1295");

				lock(m_load_save_lock)
				{
					xmltr.MoveToContent(); // move to the AlvoTix tag

					int count = 0;
					int wrong_count = 0;
					int count_all  = m_evaluation.Variables.GetAllVariableGUIDs().Count;

					if (xmltr.LocalName == "AlvoTixSettings")
					{
						Auxiliary.StringFromXMLAttribute(xmltr, "Version");

						while(Auxiliary.ReadAndMoveToContent(xmltr))
						{
							if (xmltr.NodeType == XmlNodeType.Element && xmltr.IsEmptyElement == false)
							{
								if (xmltr.LocalName == "var")
								{
									// Read the attributes
									Guid guid = new Guid(Auxiliary.StringFromXMLAttribute(xmltr, "guid"));
									// The time and quality attributes are read before ReadString,
									// while the reader is still on the element.
									string stime = Auxiliary.StringFromXMLAttribute(xmltr, "time");
									string sstatus = Auxiliary.StringFromXMLAttribute(xmltr, "quality");
									string val = xmltr.ReadString();

									RuntimeValueAttributes attrs = new RuntimeValueAttributes();
									if (stime != "" && sstatus != "")
									{
										attrs.Time = DateTime.ParseExact(stime, "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
										attrs.Quality = (ValueQuality)Auxiliary.EnumParse(typeof(ValueQuality), sstatus);
									}
									else
										attrs = RuntimeValueAttributes.NowAndGood;

									// in evaluation we will set only variable values
									// comments etc stays intact
									if (m_evaluation != null)
									{
										if (m_evaluation.Variables[guid] != null)
										{
											if (m_evaluation.Variables[guid].CommunicationVariable != null)
											{
												m_evaluation.Variables[guid].CommunicationVariable.SetFromStorageString(val, attrs);
											}
											// The engine variable is always set, and the
											// communication variable as well when one exists.
											// Other properties, such as comments, stay as they
											// are.
											m_evaluation.Variables[guid].EngineVariable.SetFromStorageString(val, true);
										}
										else
										{
											wrong_count++;

											// Save status register
											long status = m_evaluation.Variables[fixup_guid].EngineVariable.GetInt64Value();

											// Do not update the engine
											m_evaluation.Variables[fixup_guid].EngineVariable.SetInt64Value(4L, ValueAttributes.NowAndGood);

											Trace.WriteLine("9Unknown variable with GUID {" + guid.ToString() + "}", "Runtime");

											// Restore status register
											m_evaluation.Variables[fixup_guid].EngineVariable.SetInt64Value(status, ValueAttributes.NowAndGood);
										}
									}

									count++;
								}
							}

							if (xmltr.LocalName == "AlvoTixSettings" && xmltr.NodeType == XmlNodeType.EndElement)
								break;
						}
						// settings
					}

					// Save status register
					long status_all = m_evaluation.Variables[fixup_guid].EngineVariable.GetInt64Value();

					// Do not update the engine
					m_evaluation.Variables[fixup_guid].EngineVariable.SetInt64Value(4L, ValueAttributes.NowAndGood);

					Trace.WriteLine("4" + count_all +
						" variables total, loaded " + count +
						" variables, " + wrong_count + " wrong"
						, "Runtime");

					// Restore status register
					m_evaluation.Variables[fixup_guid].EngineVariable.SetInt64Value(status_all, ValueAttributes.NowAndGood);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("9Excpetion while loading variables: " + e.Message, "Runtime");
			}
			finally
			{
				if (xmltr != null)
					xmltr.Close();
			}
			return true;
		}

		//-------------------------------------------------

		/// <summary>
		/// protected utility foe file and web loading of the program
		/// </summary>
		private bool LoadFromXML(Stream stream, bool clear_evaluation, bool create_new_channels, out string message)
		{
			message = "";
			bool isValidAlvoTixProject = false;
			XmlTextReader xmltr = null;

			try
			{
				xmltr = new XmlTextReader(stream);
				xmltr.XmlResolver = null;
				// Header attributes are applied before ReinitializeSettings. A file whose root is
				// not AlvoTixSettings returns false and leaves the settings untouched.
				Trace.WriteLine("9Loading project from stream", "Runtime");

				lock(m_load_save_lock)
				{
					xmltr.MoveToContent(); // move to the AlvoTix tag

					if (xmltr.LocalName == "AlvoTixSettings")
					{
						Auxiliary.StringFromXMLAttribute(xmltr, "Version");

						string guid = Auxiliary.StringFromXMLAttribute(xmltr, "ProjectGUID");
						// Missing attributes reset their fields to Empty or MinValue, so nothing
						// from a previously loaded project carries over.
						if (guid != "")
							m_project_guid = System.Xml.XmlConvert.ToGuid(guid);
						else
							m_project_guid = Guid.Empty;

						m_EditedBy = Auxiliary.StringFromXMLAttribute(xmltr, "EditedBy");
						string edit_time = Auxiliary.StringFromXMLAttribute(xmltr, "EditedTime");
						if (edit_time != "")
							m_EditedTime = new DateTime(long.Parse(edit_time));
						else
							m_EditedTime = DateTime.MinValue;

						string platform_guid = Auxiliary.StringFromXMLAttribute(xmltr, "PlatformGUID");
						if (platform_guid != "")
							m_platform_guid = System.Xml.XmlConvert.ToGuid(platform_guid);
						else
							m_platform_guid = Guid.Empty;

						string save_time = Auxiliary.StringFromXMLAttribute(xmltr, "ProjectSaveTime");
						if (save_time != "")
							m_save_time = new DateTime(long.Parse(save_time));
						else
							m_save_time = DateTime.MinValue;

						ReinitializeSettings(clear_evaluation, create_new_channels);

						while(Auxiliary.ReadAndMoveToContent(xmltr))
						{
							// in all cases we are checking for plugins
							if (xmltr.NodeType == XmlNodeType.Element && xmltr.IsEmptyElement == false)
							{
								switch(xmltr.LocalName)
								{
									case "Channels":
										// try to load plugins and/or channels
										this.m_channels.LoadFromXML(xmltr, this.m_channels_manager, m_drivers_manager, m_evaluation.Variables, out message);

										break;
									case "EvaluationEngine":
										NodeCreationParameters def = new NodeCreationParameters();

										// continue skips to the next read without loading the
										// engine section.
										if (m_box_plugins == null || m_evaluation == null)
											continue;

										def.BoxManipulation = this.m_box_plugins;
										def.Engine = m_evaluation;

										this.m_evaluation.LoadFromXML(def, xmltr);

										break;
									case "VariableProperties":
										this.m_evaluation.LoadVariableProperties(xmltr);

										break;
									// other section options should be selected here
									default:
										break;
								}
							}

							if (xmltr.LocalName == "AlvoTixSettings" && xmltr.NodeType == XmlNodeType.EndElement)
								break;
						}
						// settings
						isValidAlvoTixProject = true;
					}
				}
			}
			catch(Exception e)
			{
				isValidAlvoTixProject = false;
				Trace.WriteLine("9Excpetion while loading project: " + e.Message, "Runtime");
			}
			finally
			{
				if (xmltr != null)
					xmltr.Close();
			}

			return isValidAlvoTixProject;
		}

		public bool LoadFromXML(string filename, bool clear_evaluation, bool create_new_channels)
		{
			string message;
			return LoadFromXML(filename, clear_evaluation, create_new_channels, out message);
		}

		public bool LoadFromXML(string filename, bool clear_evaluation, bool create_new_channels, out string message)
		{
			bool isValidAlvoTixProject = false;

			using(FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Trace.WriteLine("9Loading project from file '" + filename + "'", "Runtime");

				// The file name is recorded before parsing, so it is set even when the load fails.
				m_project_file_name = filename;

				isValidAlvoTixProject = LoadFromXML(stream, clear_evaluation, create_new_channels, out message);

				// check if the variables are .vars or .vars2 
				// if two file are existing we try the newest first and then the other
				string varsfilename = Path.Combine(Path.GetDirectoryName(m_project_file_name), Path.GetFileNameWithoutExtension(m_project_file_name) + ".vars");
				DateTime varsmtime = DateTime.MinValue;
				DateTime vars2mtime = DateTime.MinValue;

				if (File.Exists(varsfilename) && CheckVarsFileValidity(varsfilename))
					varsmtime = File.GetLastWriteTimeUtc(varsfilename);
				if (File.Exists(varsfilename + "2") && CheckVarsFileValidity(varsfilename+"2"))
					vars2mtime = File.GetLastWriteTimeUtc(varsfilename + "2");

				string firstFilename = varsfilename;
				string secondFilename = varsfilename + "2";

				// The newer of the .vars and .vars2 files that has a valid checksum is tried
				// first, and the other one is used as a fallback.
				if (vars2mtime > varsmtime)
				{
					firstFilename = varsfilename + "2";
					secondFilename = varsfilename;
				}

				// we know the consistency of first file from checksum
				if (!CheckVarsFileValidity(firstFilename) || !LoadValuesFromVarsFile(firstFilename))
				{
					if (!CheckVarsFileValidity(secondFilename) || !LoadValuesFromVarsFile(secondFilename))
					{
						Trace.WriteLine("9Cannot load var file, both vars files are corrupted or inaccessible", "Runtime");
					}
				}
			}

			System.GC.Collect();
			return isValidAlvoTixProject;
		}
		
		public bool LoadValuesFromVarsFile(string varsFileName)
		{
			try
			{
				Trace.WriteLine("4Loading variable file " + varsFileName, "Runtime");

				using(FileStream stream = new FileStream(varsFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					if (this.LoadVariablesValuesFromXML(stream))
					{
						Trace.WriteLine("9Varible file " + varsFileName + " successfully loaded", "Runtime");
						return true;
					}
					else
						Trace.WriteLine("9Varible file corrupted " + varsFileName, "Runtime");

					return false;
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("9Excpetion while loading project: " + e.Message, "Runtime");
			}
			// no modifications to variables yet

			return false;
		}

		/// <summary>
		/// Returns false on any I/O failure as well as on a checksum mismatch, so a missing file
		/// and a corrupt file are treated the same.
		/// </summary>
		private bool CheckVarsFileValidity(string varsFileName)
		{
			try
			{
				string savedChecksum = "";
				using (TextReader tr = System.IO.File.OpenText(varsFileName+"cs"))
				{
					savedChecksum = tr.ReadLine();
				}

				using (FileStream fs = new FileStream(varsFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					using(System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
					{
						byte[] hashValue = md5.ComputeHash(fs);

						if (savedChecksum == Convert.ToBase64String(hashValue))
							return true;
					}
				}
			}
			catch{}
			return false;
		}

		#endregion
	}
}
#endregion
