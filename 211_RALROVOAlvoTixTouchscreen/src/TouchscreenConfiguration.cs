/*
 * Holds the settings of a touchscreen client: data access connection details, two passwords,
 * display and alarm options, and window geometry. Load reads an XML file in one of two layouts.
 * The older layout has a root named configuration with appSettings key/value pairs and yields a
 * single connection. The newer layout is parsed by ClientConfig, and its touchscreen-specific node
 * supplies the properties. Save writes the touchscreen properties back as one element of the newer
 * layout but writes no connections. Two further methods stream through a separate project file for
 * resolution, the alarm path and connections; the connection loader needs ClientsConfig to exist
 * already, which only Load creates.
 */
using System;
using System.Xml;
using System.IO;

using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.AlarmsRepository;

namespace RALROVO.AlvoTix.Touchscreen
{
	/// <summary>
	/// Every setting is a private field with a plain get/set property, except the four data access
	/// fields, which have no property and are read only inside Load to build the single connection
	/// of the older layout.
	/// </summary>
	public class TouchscreenConfiguration
	{
		#region Definitions

		public const string DEFAULT_TOUCHSCREEN_CONFIG_FILE_NAME = "alvotix_touchscreen.config";

		/// <summary>
		/// These defaults are used in three places: the constructor, the fallbacks in the older
		/// layout of Load, and the starting values of each connection section in
		/// LoadConnectionsFromTouchFile.
		/// </summary>
		public const string DefaultHost = "localhost";
		public const int	DefaultPort = 12345;
		public const string DefaultUserName = "admin";
		public const string DefaultPassword = "rw";
		public const string TOUCHSCREEN_XML_DOCUMENT_NAME = "touchscreenConfig";

		#endregion

		#region Private Members
		// Connection members
		private string m_data_access_host;
		/// <summary>
		/// Port, user name and password are combined with the host only at the end of the
		/// older-layout branch of Load, so the order of keys in that file does not matter.
		/// </summary>
		private int m_data_access_port;             
		private string m_data_access_user_name;     
		private string m_data_access_password;      

		/// <summary>
		/// Set only from the older layout's MAX_ITEMS_IN_TELEGRAM key; it is 0 after construction
		/// and becomes 1000 when that key's value does not parse as an integer.
		/// </summary>
		private int m_max_items_in_telegram;
		private int m_refresh_rate;
		private string m_login_password;
		private string m_operate_password;
		private string m_visual_definition_file;
		private int m_timeout_after_start;
		private string m_default_bitmap_files_path;
		private string m_comm_error_variable;
		private bool m_start_unlocked;
		/// <summary>
		/// Logout timeout is 0 after construction (C# default) but becomes 300 when a value is
		/// present in the file and fails to parse.
		/// </summary>
		private int m_logout_timeout;
		private string m_alarm_history_file;
		/// <summary>
		/// Alarm history count is 0 after construction but becomes 100 when a value is present and
		/// fails to parse.
		/// </summary>
		private int m_alarm_history_count;
		private bool m_show_alarm_dialog;
		private string m_alarm_definition_file;
		private bool m_show_could_not_connect_dialog;

		private string m_default_wav_files_path;
		/// <summary>
		/// The older layout forces this to true. In the newer layout it stays as it was unless a
		/// playAlarmSounds element is present.
		/// </summary>
		private bool m_play_alarm_sounds;
		private bool m_run_in_window;

		/// <summary>
		/// Window geometry starts at 800x600 at 0,0. Only the newer layout of Load sets all four
		/// values; LoadTouchscreenWindowProperties sets width and height alone.
		/// </summary>
		private int m_window_width;
		private int m_window_height;
		private int m_window_left;
		private int m_window_top;

		private bool m_alarm_control_without_login;

		/// <summary>
		/// Null until Load reaches either format branch, and each branch replaces it with a new
		/// instance. LoadConnectionsFromTouchFile dereferences it, so Load must have run first for
		/// that call to succeed.
		/// </summary>
		private ClientConfig m_clients_config;
		#endregion

		#region Public Properties
		public int MaxItemsInTelegram
		{
			get{return m_max_items_in_telegram;}
			set{m_max_items_in_telegram = value;}
		}
		public int RefreshRate
		{
			get{return m_refresh_rate;}
			set{m_refresh_rate = value;}
		}
		public string LoginPassword
		{
			get{return m_login_password;}
			set{m_login_password = value;}
		}
		public string OperatePassword
		{
			get{return m_operate_password;}
			set{m_operate_password = value;}
		}
		public string VisualDefinitionFile
		{
			get{return m_visual_definition_file;}
			set{m_visual_definition_file = value;}
		}
		public int TimeoutAfterStart
		{
			get{return m_timeout_after_start;}
			set{m_timeout_after_start = value;}
		}
		public string DefaultBitmapFilesPath
		{
			get{return m_default_bitmap_files_path;}
			set{m_default_bitmap_files_path = value;}
		}
		public string CommErrorVariable
		{
			get{return m_comm_error_variable;}
			set{m_comm_error_variable = value;}
		}
		public bool StartUnlocked
		{
			get{return m_start_unlocked;}
			set{m_start_unlocked = value;}
		}
		public int LogoutTimeout
		{
			get{return m_logout_timeout;}
			set{m_logout_timeout = value;}
		}
		public string AlarmHistoryFile
		{
			get{return m_alarm_history_file;}
			set{m_alarm_history_file = value;}
		}
		public int AlarmHistoryCount
		{
			get{return m_alarm_history_count;}
			set{m_alarm_history_count = value;}
		}
		public bool ShowAlarmDialog
		{
			get{return m_show_alarm_dialog;}
			set{m_show_alarm_dialog = value;}
		}
		public string AlarmDefinitionFile
		{
			get{return m_alarm_definition_file;}
			set{m_alarm_definition_file = value;}
		}
		public bool ShowCouldNotConnectDialog
		{
			get{return m_show_could_not_connect_dialog;}
			set{m_show_could_not_connect_dialog = value;}
		}
		public string DefaultWavFilesPath
		{
			get{return m_default_wav_files_path;}
			set{m_default_wav_files_path = value;}
		}
		public bool PlayAlarmSounds
		{
			get{return m_play_alarm_sounds;}
			set{m_play_alarm_sounds = value;}
		}
		public bool AlarmControlWithoutLogin
		{
			get{return m_alarm_control_without_login;}
			set{m_alarm_control_without_login = value;}
		}
		public bool RunInWindow
		{
			get{return m_run_in_window;}
			set{m_run_in_window = value;}
		}

		public int WindowWidth
		{
			get{return m_window_width;}
			set{m_window_width = value;}
		}
		public int WindowHeight
		{
			get{return m_window_height;}
			set{m_window_height = value;}
		}
		public int WindowLeft
		{
			get{return m_window_left;}
			set{m_window_left = value;}
		}
		public int WindowTop
		{
			get{return m_window_top;}
			set{m_window_top = value;}
		}

		public ClientConfig ClientsConfig
		{
			get{return m_clients_config;}
			set{m_clients_config = value;}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Fields not assigned here keep C# defaults: every bool is false, and the timeout after
		/// start, the logout timeout and the alarm history count are 0.
		/// </summary>
		public TouchscreenConfiguration()
		{
			m_data_access_host = DefaultHost;
			m_data_access_port = DefaultPort;
			m_data_access_user_name = DefaultUserName;
			m_data_access_password = DefaultPassword;

			m_max_items_in_telegram = 0;
			m_refresh_rate = 0;
			m_login_password = "1";
			m_operate_password = "2";
			m_visual_definition_file = "";
			m_default_bitmap_files_path = "";
			m_comm_error_variable = "";
			m_alarm_history_file = "";
			m_alarm_definition_file = "";

			m_default_wav_files_path = "";

			m_window_width = 800;
			m_window_height = 600;
			m_window_left = 0;
			m_window_top = 0;
		}
		#endregion

		#region Configuration File methods
		/// <summary>
		/// Does nothing if the file does not exist. Nothing is reset before parsing, so any setting
		/// absent from the file keeps its current value. Any exception, such as malformed XML, is
		/// swallowed, and values assigned before the failure stay in place. The exceptions are
		/// PlayAlarmSounds and ClientsConfig, which are overwritten according to the layout found.
		/// </summary>
		public void Load(string file_name)
		{
			if(File.Exists(file_name))
			{
				try
				{
					// read whole XML
					XmlDocument doc = new XmlDocument();
					// With no resolver, the XmlDocument does not fetch external DTDs or entities
					// referenced by the file.
					doc.XmlResolver = null;
					doc.Load(file_name);
			
					// handle appSettings
					if(doc.DocumentElement.Name == "configuration")
					{
						// backward compatiblility.
						m_play_alarm_sounds = true;

						// Only appSettings children of the root are read; other sections of the
						// older file are ignored.
						foreach(XmlNode node in doc.DocumentElement.ChildNodes)
						{
							if(node.Name == "appSettings")
							{
								foreach(XmlNode child in node.ChildNodes)
								{
									// Entries missing either the key or the value attribute are
									// skipped silently, as are keys that no case below matches. A
									// repeated key is applied in document order, so the last one
									// wins.
									if(child.Name == "add" && child.Attributes["key"] != null && child.Attributes["value"] != null)
									{
										switch(child.Attributes["key"].Value)
										{
											case "DATA_ACCESS_HOST":
												try
												{
													m_data_access_host = child.Attributes["value"].Value;
												}
												catch
												{
													m_data_access_host = DefaultHost;
												}
												break;
											case "DATA_ACCESS_TCP_PORT":
												try
												{
													// XmlConvert parses the invariant XML integer
													// format. For example, "8080" gives 8080, while
													// "80a" throws and falls back to DefaultPort.
													m_data_access_port = XmlConvert.ToInt32(child.Attributes["value"].Value);
												}
												catch
												{
													m_data_access_port = DefaultPort;
												}
												break;
											case "DATA_ACCESS_USER_NAME":
												try
												{
													m_data_access_user_name = child.Attributes["value"].Value;
												}
												catch
												{
													m_data_access_user_name = DefaultUserName;
												}
												break;
											case "DATA_ACCESS_PASSWORD":
												try
												{
													m_data_access_password = child.Attributes["value"].Value;
												}
												catch
												{
													m_data_access_password = DefaultPassword;
												}
												break;
											case "VISUAL_DEFINITION_FILE":
												try
												{
													m_visual_definition_file = child.Attributes["value"].Value;
												}
												catch
												{
													m_visual_definition_file = "";
												}
												break;
											case "TIMEOUT_AFTER_START":
												try
												{
													m_timeout_after_start = XmlConvert.ToInt32(child.Attributes["value"].Value);
												}
												catch
												{
													m_timeout_after_start = 0;
												}
												break;
											case "LOGIN_PASSWORD":
												try
												{
													m_login_password = child.Attributes["value"].Value;
												}
												catch
												{
													m_login_password = "1";
												}
												break;
											case "OPERATE_PASSWORD":
												try
												{
													m_operate_password = child.Attributes["value"].Value;
												}
												catch
												{
													m_operate_password = "2";
												}
												break;
											case "DEFAULT_BITMAP_FILES_PATH":
												try
												{
													m_default_bitmap_files_path = child.Attributes["value"].Value;
												}
												catch
												{
													m_default_bitmap_files_path = "";
												}
												break;
											case "COM_ERROR_VARIABLE":
												try
												{
													m_comm_error_variable = child.Attributes["value"].Value;
												}
												catch
												{
													m_comm_error_variable = "";
												}
												break;
											case "START_UNLOCKED":
												try
												{
													// XmlConvert.ToBoolean accepts only true, false, 1
													// and 0 after trimming, and it is case-sensitive.
													// For example, a value of True throws, so
													// START_UNLOCKED falls back to false.
													m_start_unlocked = XmlConvert.ToBoolean(child.Attributes["value"].Value);
												}
												catch
												{
													m_start_unlocked = false;
												}
												break;
											case "LOGOUT_TIMEOUT":
												try
												{
													m_logout_timeout = XmlConvert.ToInt32(child.Attributes["value"].Value);
												}
												catch
												{
													m_logout_timeout = 300;
												}
												break;
											case "ALARM_HISTORY_FILE":
												try
												{
													m_alarm_history_file = child.Attributes["value"].Value;
												}
												catch
												{
													m_alarm_history_file = "";
												}
												break;
											case "ALARM_HISTORY_COUNT":
												try
												{
													m_alarm_history_count = XmlConvert.ToInt32(child.Attributes["value"].Value);
												}
												catch
												{
													m_alarm_history_count = 100;
												}
												break;
											case "SHOW_ALARM_DIALOG":
												try
												{
													m_show_alarm_dialog = XmlConvert.ToBoolean(child.Attributes["value"].Value);
												}
												catch
												{
													m_show_alarm_dialog = false;
												}
												break;
											case "ALARMS_DEFINITION_FILE":
												try
												{
													m_alarm_definition_file = child.Attributes["value"].Value;
												}
												catch
												{
													m_alarm_definition_file = "";
												}
												break;
											case "DEFAULT_WAV_FILES_PATH":
												try
												{
													m_default_wav_files_path = child.Attributes["value"].Value;
												}
												catch
												{
													m_default_wav_files_path = "";
												}
												break;
											case "MAX_ITEMS_IN_TELEGRAM":
												try
												{
													m_max_items_in_telegram = XmlConvert.ToInt32(child.Attributes["value"].Value);
												}
												catch
												{
													m_max_items_in_telegram = 1000;
												}
												break;
											case "SHOW_COULD_NOT_CONNECT_DIALOG":
												try
												{
													m_show_could_not_connect_dialog = XmlConvert.ToBoolean(child.Attributes["value"].Value);
												}
												catch
												{
													m_show_could_not_connect_dialog = false;
												}
												break;
											case "RUN_IN_WINDOW":
												try
												{
													m_run_in_window = XmlConvert.ToBoolean(child.Attributes["value"].Value);
												}
												catch
												{
													m_run_in_window = false;
												}
												break;
										}
									}
								}
							}
						}

						// The single connection is always named DefaultConnection. It is built
						// after the whole appSettings loop, so host, port and credentials can
						// appear in any order.
						m_clients_config = new ClientConfig("");
						ConnectionConfig connection = new ConnectionConfig(m_data_access_host, m_data_access_port, "DefaultConnection");
						connection.Credentials.User = m_data_access_user_name;
						connection.Credentials.Password = m_data_access_password;
						m_clients_config.AddConnection(connection);
					}
					else // parse with ClientConfig it is a new touchscreen configuration file
					{
						// Properties are read only when the parsed document has at least one
						// client-specific node and at least one connection. Otherwise every
						// touchscreen setting keeps its prior value.
						m_clients_config = new ClientConfig(doc);
						if(m_clients_config.ClientSpecificNodesCount > 0 && m_clients_config.Count > 0)
						{
							for(int i = 0; i < m_clients_config.ClientSpecificNodesCount; i ++)
							{
								XmlNode node = m_clients_config.GetClientSpecificNode(i);
								// Both the node name and the namespace must match. Several
								// matching nodes are applied in order, with later values
								// overwriting earlier ones.
								if(node.Name == "touchscreenCommonProperties" && node.NamespaceURI == "http://dev.jalmedor.net/xml/config/client/touchscreen")
								{
									foreach(XmlNode child in node.ChildNodes)
									{
										// Child elements are matched by Name, which includes any
										// namespace prefix, so a prefixed child would match no
										// case and be ignored.
										switch(child.Name)
										{
											case "loginPassword":
												try
												{
													m_login_password = child.InnerText;
												}
												catch
												{
													m_login_password = "1111";
												}
												break;
											case "operatePassword":
												try
												{
													m_operate_password = child.InnerText;
												}
												catch
												{
													m_operate_password = "2222";
												}
												break;
											case "startUnlocked":
												try
												{
													// The same boolean rules apply as in the older
													// layout: for example, a startUnlocked text of yes
													// throws, and the setting falls back to false.
													m_start_unlocked = XmlConvert.ToBoolean(child.InnerText);
												}
												catch
												{
													m_start_unlocked = false;
												}
												break;
											case "commErrorVariable":
												try
												{
													m_comm_error_variable = child.InnerText;
												}
												catch
												{
													m_comm_error_variable = "";
												}
												break;
											case "visualDefinitionFile":
												try
												{
													m_visual_definition_file = child.InnerText;
												}
												catch
												{
													m_visual_definition_file = "";
												}
												break;
											case "defaultBitmapPath":
												try
												{
													m_default_bitmap_files_path = child.InnerText;
												}
												catch
												{
													m_default_bitmap_files_path = "";
												}
												break;
											case "logoutTimeout":
												try
												{
													// An element such as
													// <logoutTimeout>600</logoutTimeout> gives 600;
													// empty or non-numeric text falls back to 300.
													m_logout_timeout = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_logout_timeout = 300;
												}
												break;
											case "alarmDefinitionFile":
												try
												{
													m_alarm_definition_file = child.InnerText;
												}
												catch
												{
													m_alarm_definition_file = "";
												}
												break;
											case "alarmHistoryCount":
												try
												{
													m_alarm_history_count = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_alarm_history_count = 100;
												}
												break;
											case "alarmHistoryBufferFile":
												try
												{
													m_alarm_history_file = child.InnerText;
												}
												catch
												{
													m_alarm_history_file = "";
												}
												break;
											case "showNewAlarmDialog":
												try
												{
													m_show_alarm_dialog = XmlConvert.ToBoolean(child.InnerText);
												}
												catch
												{
													m_show_alarm_dialog = false;
												}
												break;
											case "playAlarmSounds":
												try
												{
													m_play_alarm_sounds = XmlConvert.ToBoolean(child.InnerText);
												}
												catch
												{
													m_play_alarm_sounds = false;
												}
												break;
											case "defaultWavFilesPath":
												try
												{
													m_default_wav_files_path = child.InnerText;
												}
												catch
												{
													m_default_wav_files_path = "";
												}
												break;
											case "alarmControlWithoutLogin":
												try
												{
													m_alarm_control_without_login = XmlConvert.ToBoolean(child.InnerText);
												}
												catch
												{
													m_alarm_control_without_login = false;
												}
												break;
											case "timeoutAfterStart":
												try
												{
													m_timeout_after_start = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_timeout_after_start = 0;
												}
												break;
											case "showCouldNotConnectDialog":
												try
												{
													m_show_could_not_connect_dialog = XmlConvert.ToBoolean(child.InnerText);
												}
												catch
												{
													m_show_could_not_connect_dialog = false;
												}
												break;
											case "runInWindow":
												try
												{
													m_run_in_window = XmlConvert.ToBoolean(child.InnerText);
												}
												catch
												{
													m_run_in_window = false;
												}
												break;
											// Window size and position can be read only in this
											// newer layout; the older key/value layout has no keys
											// for them.
											case "windowWidth":
												try
												{
													m_window_width = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_window_width = 800;
												}
												break;
											case "windowHeight":
												try
												{
													m_window_height = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_window_height = 600;
												}
												break;
											case "windowLeft":
												try
												{
													m_window_left = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_window_left = 0;
												}
												break;
											case "windowTop":
												try
												{
													m_window_top = XmlConvert.ToInt32(child.InnerText);
												}
												catch
												{
													m_window_top = 0;
												}
												break;
										}
									}
								}
							}
						}
					}
			
				}
				catch(Exception)
				{
				}
			}
		}
		/// <summary>
		/// Writes a single touchscreenCommonProperties element in the touchscreen namespace. The
		/// caller owns the writer and the surrounding document. A null writer writes nothing. Load
		/// picks each child element by name, so the order of the children below does not need to
		/// match the order of Load's cases.
		/// </summary>
		public void Save(XmlWriter writer)
		{
			if(writer != null)
			{
				// touchscreen common parameters
				writer.WriteStartElement("touchscreenCommonProperties", "http://dev.jalmedor.net/xml/config/client/touchscreen");

				writer.WriteStartElement("loginPassword");
				// Calling ToString on a string returns the same text, but if a null was assigned
				// through the property, this line throws NullReferenceException and leaves the
				// element unclosed.
				writer.WriteString(m_login_password.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("operatePassword");
				writer.WriteString(m_operate_password.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("startUnlocked");
				// XmlConvert writes booleans as lowercase true/false and integers in invariant
				// form, which are exactly the forms Load's XmlConvert parsing accepts.
				writer.WriteString(XmlConvert.ToString(m_start_unlocked));
				writer.WriteEndElement();

				writer.WriteStartElement("commErrorVariable");
				writer.WriteString(m_comm_error_variable.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("visualDefinitionFile");
				writer.WriteString(m_visual_definition_file.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("defaultBitmapPath");
				writer.WriteString(m_default_bitmap_files_path.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("logoutTimeout");
				writer.WriteString(XmlConvert.ToString(m_logout_timeout));
				writer.WriteEndElement();

				writer.WriteStartElement("timeoutAfterStart");
				writer.WriteString(XmlConvert.ToString(m_timeout_after_start));
				writer.WriteEndElement();

				writer.WriteStartElement("alarmDefinitionFile");
				writer.WriteString(m_alarm_definition_file.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("alarmHistoryCount");
				writer.WriteString(XmlConvert.ToString(m_alarm_history_count));
				writer.WriteEndElement();

				writer.WriteStartElement("alarmHistoryBufferFile");
				writer.WriteString(m_alarm_history_file.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("showNewAlarmDialog");
				writer.WriteString(XmlConvert.ToString(m_show_alarm_dialog));
				writer.WriteEndElement();

				writer.WriteStartElement("playAlarmSounds");
				writer.WriteString(XmlConvert.ToString(m_play_alarm_sounds));
				writer.WriteEndElement();

				writer.WriteStartElement("defaultWavFilesPath");
				writer.WriteString(m_default_wav_files_path.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("showCouldNotConnectDialog");
				writer.WriteString(XmlConvert.ToString(m_show_could_not_connect_dialog));
				writer.WriteEndElement();

				writer.WriteStartElement("alarmControlWithoutLogin");
				writer.WriteString(XmlConvert.ToString(m_alarm_control_without_login));
				writer.WriteEndElement();

				writer.WriteStartElement("runInWindow");
				writer.WriteString(XmlConvert.ToString(m_run_in_window));
				writer.WriteEndElement();

				// Closes touchscreenCommonProperties; every child above is opened and closed in
				// pairs, so this end call matches the first WriteStartElement.
				writer.WriteEndElement();
			}
		}
		/// <summary>
		/// Scans a project file forward-only for ProjectSettings. Inside it, Resolution/W and
		/// Resolution/H set the window width and height, and AlarmConfigFilePath sets the alarm
		/// definition file only when loadAlarmConfigFilePath is true. Any exception, such as a
		/// missing file or a non-numeric W, is swallowed, and values set before the failure remain.
		/// </summary>
		public void LoadTouchscreenWindowProperties(string touchFile, bool loadAlarmConfigFilePath)
		{
			try
			{
				// parse resolution and alarm paths from .touch file
				using (FileStream fs = new FileStream(touchFile, FileMode.Open, FileAccess.Read))
				{
					XmlReader reader = null;
					// The resolver is cleared so the text reader does not resolve external DTDs or
					// entities while reading the project file.
					XmlTextReader textReader = new XmlTextReader(fs);
					textReader.XmlResolver = null;
					reader = textReader;

					// MoveToContent skips the XML declaration, comments and whitespace, leaving
					// the reader on the root element before the loop starts.
					reader.MoveToContent();
					while(!reader.EOF)
					{
						// Only non-empty start elements are examined, so a self-closing element
						// such as <ProjectSettings/> is passed over, because it has no children to
						// read.
						if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
						{
							switch(reader.LocalName)
							{
								case "ProjectSettings":
									// The nested loop consumes nodes until the helper returns
									// false or the ProjectSettings end tag is reached, so the
									// outer loop resumes after that section.
									while(Auxiliary.ReadAndMoveToContent(reader))
									{
										if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
										{
											switch(reader.LocalName)
											{
												case "Resolution":
													while(Auxiliary.ReadAndMoveToContent(reader))
													{
														if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
														{
															switch(reader.LocalName)
															{
																case "W":
																	// ReadString returns the element's text. For
																	// example, <W>1024</W> sets the width to 1024, while
																	// text such as 1024px throws and ends the whole
																	// method through the catch.
																	m_window_width = XmlConvert.ToInt32(reader.ReadString());
																	break;
																case "H":
																	m_window_height = XmlConvert.ToInt32(reader.ReadString());
																	break;
															}
														}
														// Leaving on the Resolution end tag hands control
														// back to the ProjectSettings loop, so
														// AlarmConfigFilePath can still be found after
														// Resolution.
														if(reader.LocalName == "Resolution" && reader.NodeType == XmlNodeType.EndElement)
														{
															break;
														}
													}
													break;
												case "AlarmConfigFilePath":
													if(loadAlarmConfigFilePath)
													{
														// The path is stored exactly as written in the
														// project file; when the flag is false the element
														// is read past and the current value is kept.
														m_alarm_definition_file = reader.ReadString();
													}
													break;
											}
										}
										if(reader.LocalName == "ProjectSettings" && reader.NodeType == XmlNodeType.EndElement)
										{
											break;
										}
									}
									break;
							}
						}
						// Advances the outer scan one node at a time, so ProjectSettings elements
						// nested at any depth are reached.
						Auxiliary.ReadAndMoveToContent(reader);
					}
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Reads connections from the alvoTixVariables sections of a project file into
		/// ClientsConfig. Returns false on any exception, including a missing file or an unparsable
		/// port or miniPlcConnection value. Connections added before the failure stay in the list.
		/// ClientsConfig is only created by Load, so on a fresh instance the call fails and returns
		/// false.
		/// </summary>
		public bool LoadConnectionsFromTouchFile(string touchFile, bool replaceCurrent)
		{
			try
			{
				// The list is cleared before the file is opened, so when replaceCurrent is true
				// and the file is missing or broken, the method returns false with the previous
				// connections already removed.
				if(replaceCurrent)
				{
					m_clients_config.Clear();
				}
				using (FileStream fs = new FileStream(touchFile, FileMode.Open, FileAccess.Read))
				{
					XmlReader reader = null;
					// As in LoadTouchscreenWindowProperties, the reader has no resolver, and
					// MoveToContent puts it on the root before the scan.
					XmlTextReader textReader = new XmlTextReader(fs);
					textReader.XmlResolver = null;
					reader = textReader;

					reader.MoveToContent();
					while(!reader.EOF)
					{
						if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
						{
							switch(reader.LocalName)
							{
								// Every variables section found anywhere in the file is processed,
								// so a file with two sections adds the connections of both.
								case "alvoTixVariables":
									// These defaults are reset once per alvoTixVariables section,
									// not once per connection. A later connection in the same
									// section keeps any value an earlier one set and it does not
									// override. For example, a second connection with no port
									// still uses the port read for the first.
									string connectionName = "DefaultConnection";
									string ipAddress = DefaultHost;
									int port = DefaultPort;
									string userName = DefaultUserName;
									string password = DefaultPassword;
									bool miniPlcConnection = false;
									while(Auxiliary.ReadAndMoveToContent(reader))
									{
										if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
										{
											switch(reader.LocalName)
											{
												case "connection":
													while(Auxiliary.ReadAndMoveToContent(reader))
													{
														if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.NodeType != XmlNodeType.EndElement)
														{
															switch(reader.LocalName)
															{
																// One connection is created per providerSettings
																// element, after its end tag is reached. Its values
																// are the section's running values, so a field
																// missing here keeps whatever an earlier connection
																// in the same section read, or otherwise the
																// default.
																case "providerSettings":
																	if(!reader.IsEmptyElement)
																	{
																		while(Auxiliary.ReadAndMoveToContent(reader))
																		{
																			if(reader.NodeType != XmlNodeType.EndElement)
																			{
																				switch(reader.LocalName)
																				{
																					case "connectionName":
																						connectionName = reader.ReadString();
																						break;
																					case "ipAdress":
																						ipAddress = reader.ReadString();
																						break;
																					case "port":
																						// A non-numeric port throws. The exception reaches
																						// the outer catch, so the method returns false, and
																						// this connection is not added.
																						port = XmlConvert.ToInt32(reader.ReadString());
																						break;
																					case "userName":
																						userName = reader.ReadString();
																						break;
																					case "password":
																						password = reader.ReadString();
																						break;
																					case "miniPlcConnection":
																						// Parsed with XmlConvert.ToBoolean, so only true,
																						// false, 1 or 0 are accepted; any other text ends
																						// the load with false.
																						miniPlcConnection = XmlConvert.ToBoolean(reader.ReadString());
																						break;
																				}
																			}
																			if(reader.LocalName == "providerSettings" && reader.NodeType == XmlNodeType.EndElement)
																			{
																				break;
																			}
																		}
																	}
																	
																	// create client config
																	ConnectionConfig config = new ConnectionConfig(
																		ipAddress,
																		port,
																		connectionName);
																	
																	// set credentials
																	config.Credentials.User = userName;
																	config.Credentials.Password = password;
																	
																	// set miniplc
																	config.Platform.TCPNativeConfig.SimplifiedLogin = miniPlcConnection;
																	
																	// Connections are appended, never deduplicated, so
																	// loading the same file twice without replaceCurrent
																	// adds each connection twice.
																	m_clients_config.AddConnection(config);
																	break;
																// The loginSettings element is recognized but
																// contributes nothing to the connection.
																case "loginSettings":
																	break;
															}
														}
														if(reader.LocalName == "connection" && reader.NodeType == XmlNodeType.EndElement)
														{
															break;
														}
													}
													break;
											}
										}
										if(reader.LocalName == "alvoTixVariables" && reader.NodeType == XmlNodeType.EndElement)
										{
											break;
										}
									}
									break;
							}
						}
						Auxiliary.ReadAndMoveToContent(reader);
					}
				}
			}
			catch(Exception)
			{
				return false;
			}
			// True only means no exception occurred; a file with no variables section also returns
			// true and adds nothing.
			return true;
		}
		#endregion

		#region Static members
		/// <summary>
		/// A process-wide instance created with constructor defaults. Its ClientsConfig stays null
		/// until Load is called on it.
		/// </summary>
		public static TouchscreenConfiguration CurrentConfiguration = new TouchscreenConfiguration();
		#endregion
	}
}
