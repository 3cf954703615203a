/*
 * Holds the touchscreen client's common settings (passwords, display files and paths, timeouts,
 * alarm options and window geometry) and moves them between XML, the TouchscreenCommonProperties
 * edit control and its own fields. LoadFromXML parses the current touchscreenCommonProperties
 * element, or else hands the node to LoadOldVersionFromXML, which reads older add key/value
 * entries and also builds a data access connection plus its connection-specific configuration and
 * registers both with the ClientConfiguration. SaveToXML writes the same element names the current
 * loader reads, so the two round-trip. The two timeouts are kept as whole seconds and shown in
 * date-time pickers as an offset from a fixed base date, while the window numbers are parsed from
 * text boxes with zero on failure.
 */
using System;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.Client;
using System.Windows.Forms;
using RALROVO.AlvoTix.Client.Configurator.Clients.Properties;


namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    public class TouchscreenCommonConfiguration : IClientCommonConfiguration
    {
        #region Fields

        /// <summary>
        /// FillValues puts each password into both its entry box and its confirmation box, but only
        /// the entry box is read back.
        /// </summary>
        private String m_login_password = "";
        private String m_operate_password = "";
        private String m_comm_error_variable = "";
        private String m_visual_definition_file = "";
        private String m_default_bitmap_path = "";


        private Boolean m_start_unlocked;

        /// <summary>
        /// Seconds; shown in dtLogoutTimeout as that many seconds past a fixed base date, and both
        /// loaders fall back to 300 when the text does not convert.
        /// </summary>
        private Int32 m_logout_timeout;
        /// <summary>
        /// Shown in a NumericUpDown, so a loaded value outside that control's range makes
        /// FillValues throw.
        /// </summary>
        private Int32 m_alarms_history_count;
        private String m_alarms_definition_file = "";
        private String m_alarms_history_buffer_file = "";
        private String m_default_wav_files_path = "";
        private Boolean m_show_new_alarm_dialog;
        /// <summary>
        /// The old format has no key for this; LoadOldVersionFromXML switches it on whenever an
        /// alarms definition file was given.
        /// </summary>
        private Boolean m_play_alarm_sounds;
        private Boolean m_show_could_not_connect_dialog;
        /// <summary>
        /// Seconds, handled like m_logout_timeout; its fallback is 0.
        /// </summary>
        private Int32 m_timeout_after_start;

        /// <summary>
        /// Read and written only by the current format; the old loader leaves it unchanged.
        /// </summary>
        private Boolean m_alarm_control_without_login;

        private Boolean m_run_in_window;
        /// <summary>
        /// Window size and position are stored as numbers but edited as text; the old format has
        /// none of the four, so loading it leaves them unchanged.
        /// </summary>
        private Int32 m_window_width;
        private Int32 m_window_height;
        private Int32 m_window_left;
        private Int32 m_window_top;

        #endregion Fields


        /// <summary>
        /// Reads the older layout, a list of add elements with key and value attributes, into this
        /// object's fields and into locals for the data access connection, then creates and
        /// registers that connection. LoadFromXML calls it only for a node that is not the current
        /// common element.
        /// </summary>
        private void LoadOldVersionFromXML(ClientConfiguration clientConfiguration, XmlNode node)
        {
            if (node != null)
            {
                //old config data
                String host = "localhost";
                // Connection settings start at fixed defaults, and only keys present in the node
                // replace them; these locals go into the new ConnectionConfig, never into this
                // object's fields.
                String conn_name = "DefaultConnection";
                String user_name = "admin";
                String password = "rw";
                Int32 tcp_port = 12345;
                Int32 max_items_in_telegram = 10000;

                foreach (XmlNode child_node in node.ChildNodes)
                {
                    // Only add elements carrying both attributes are read, so the attribute
                    // lookups inside the cases are not null; the catches fire on ToInt32 or
                    // ToBoolean failures, e.g. a port of "abc" throws FormatException and
                    // "99999999999" overflows Int32, and either way the default port is kept.
                    if (child_node.Name == "add" && child_node.Attributes["key"] != null && child_node.Attributes["value"] != null)
                    {
                        // Keys are case-sensitive; an unknown key is ignored, and a key listed
                        // twice takes its last value in document order.
                        switch (child_node.Attributes["key"].Value)
                        {
                            // client configuration to conections
                            case "DATA_ACCESS_HOST":
                                try { host = child_node.Attributes["value"].Value; }
                                catch { host = "localhost"; };
                                break;
                            case "DATA_ACCESS_TCP_PORT":
                                try { tcp_port = XmlConvert.ToInt32(child_node.Attributes["value"].Value); }
                                catch { tcp_port = 12345; };
                                break;
                            case "DATA_ACCESS_USER_NAME":
                                try { user_name = child_node.Attributes["value"].Value; }
                                catch { user_name = "admin"; };
                                break;
                            case "DATA_ACCESS_PASSWORD":
                                try { password = child_node.Attributes["value"].Value; }
                                catch { password = "rw"; };
                                break;
                            case "MAX_ITEMS_IN_TELEGRAM":
                                try { max_items_in_telegram = XmlConvert.ToInt32(child_node.Attributes["value"].Value); }
                                catch { max_items_in_telegram = 10000; };
                                break;

                            //touchscreen common properties
                            case "VISUAL_DEFINITION_FILE":
                                // Touchscreen keys write straight into this object's fields rather
                                // than into locals.
                                try { m_visual_definition_file = child_node.Attributes["value"].Value; }
                                catch { m_visual_definition_file = ""; };
                                break;
                            case "TIMEOUT_AFTER_START":
                                try { m_timeout_after_start = XmlConvert.ToInt32(child_node.Attributes["value"].Value); }
                                catch { m_timeout_after_start = 0; };
                                break;
                            case "LOGIN_PASSWORD":
                                try { m_login_password = child_node.Attributes["value"].Value; }
                                catch { m_login_password = "1"; };
                                break;
                            case "OPERATE_PASSWORD":
                                try { m_operate_password = child_node.Attributes["value"].Value; }
                                catch { m_operate_password = "2"; };
                                break;
                            case "DEFAULT_BITMAP_FILES_PATH":
                                try { m_default_bitmap_path = child_node.Attributes["value"].Value; }
                                catch { m_default_bitmap_path = ""; };
                                break;
                            case "COM_ERROR_VARIABLE":
                                try { m_comm_error_variable = child_node.Attributes["value"].Value; }
                                catch { m_comm_error_variable = ""; };
                                break;
                            case "START_UNLOCKED":
                                try { m_start_unlocked = XmlConvert.ToBoolean(child_node.Attributes["value"].Value); }
                                catch { m_start_unlocked = false; };
                                break;
                            case "LOGOUT_TIMEOUT":
                                try { m_logout_timeout = XmlConvert.ToInt32(child_node.Attributes["value"].Value); }
                                catch { m_logout_timeout = 300; };
                                break;
                            case "ALARM_HISTORY_FILE":
                                try { m_alarms_history_buffer_file = child_node.Attributes["value"].Value; }
                                catch { m_alarms_history_buffer_file = ""; };
                                break;
                            case "ALARM_HISTORY_COUNT":
                                try { m_alarms_history_count = XmlConvert.ToInt32(child_node.Attributes["value"].Value); }
                                catch { m_alarms_history_count = 100; };
                                break;
                            case "SHOW_ALARM_DIALOG":
                                try { m_show_new_alarm_dialog = XmlConvert.ToBoolean(child_node.Attributes["value"].Value); }
                                catch { m_show_new_alarm_dialog = false; };
                                break;
                            case "ALARMS_DEFINITION_FILE":
                                try { m_alarms_definition_file = child_node.Attributes["value"].Value; }
                                catch { m_alarms_definition_file = ""; };
                                break;
                            case "DEFAULT_WAV_FILES_PATH":
                                try { m_default_wav_files_path = child_node.Attributes["value"].Value; }
                                catch { m_default_wav_files_path = ""; };
                                break;
                            case "SHOW_COULD_NOT_CONNECT_DIALOG":
                                try { m_show_could_not_connect_dialog = XmlConvert.ToBoolean(child_node.Attributes["value"].Value); }
                                catch { m_show_could_not_connect_dialog = false; };
                                break;
                            // no ALARM_CONTROL_WITHOUT_LOGIN key in tbe old configuration

                            case "RUN_IN_WINDOW":
                                try { m_run_in_window = XmlConvert.ToBoolean(child_node.Attributes["value"].Value); }
                                catch { m_run_in_window = false; };
                                break;
                        }
                    }
                }

                // The old format has no play-sounds flag, so sounds are enabled exactly when an
                // alarms definition file was named; an empty name leaves the flag as it was.
                if (m_alarms_definition_file != "")
                {
                    m_play_alarm_sounds = true;
                }

                //---create connection---//
                {
                    // The client type's own factory makes the connection-specific object, so this
                    // works for whichever properties the ClientConfiguration holds.
                    IClientConnectionSpecificConfiguration clientConnectionSpecificConfiguration = clientConfiguration.ClientConfigurationProperties.CreateConnectionSpecificConfiguration();

                    //---ralrovo data access connection---//
                    {
                        // Built from the loaded host and port with the fixed connection name.
                        ConnectionConfig dataAccessConfiguration = new ConnectionConfig(host, tcp_port, conn_name);
                        dataAccessConfiguration.Credentials.User = user_name;
                        dataAccessConfiguration.Credentials.Password = password;
                        dataAccessConfiguration.Performance.MaxItemsInOneTelegram = max_items_in_telegram;
                        // Subscribing the specific configuration's SaveToXML lets the connection
                        // write the client's connection-specific element whenever it saves itself.
                        dataAccessConfiguration.SaveClientConnectionSpecificToXml += new ConnectionConfig.SaveToXMLDelegate(clientConnectionSpecificConfiguration.SaveToXML);

                        // Ties the specific configuration to this connection through its CID,
                        // which is read only after the ConnectionConfig has been constructed.
                        clientConnectionSpecificConfiguration.ConnectionID = dataAccessConfiguration.CID;

                        // Both objects are registered on the ClientConfiguration, so loading an
                        // old file yields a complete connection as well as the common settings.
                        clientConfiguration.ClientConfig.AddConnection(dataAccessConfiguration);
                        clientConfiguration.AddClientConnectionSpecific(clientConnectionSpecificConfiguration);
                    }
                }
            }                                   
        }

        /// <summary>
        /// Writes the touchscreenCommonProperties element in the touchscreen namespace with one
        /// child per field in a fixed order; the names must match the cases in LoadFromXML for a
        /// round trip, and a null writer writes nothing.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (writer != null)
            {
                writer.WriteStartElement("touchscreenCommonProperties", TouchscreenClientProperties.TOUCHSCREEN_CLIENT_XMLNS);

                writer.WriteStartElement("loginPassword");
                // String fields are written as raw text, while XmlConvert turns booleans into
                // lowercase true/false and integers into invariant digits.
                writer.WriteString(m_login_password.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("operatePassword");
                writer.WriteString(m_operate_password.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("startUnlocked");
                writer.WriteString(XmlConvert.ToString(m_start_unlocked));
                writer.WriteEndElement();

                writer.WriteStartElement("commErrorVariable");
                writer.WriteString(m_comm_error_variable.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("visualDefinitionFile");
                writer.WriteString(m_visual_definition_file.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("defaultBitmapPath");
                writer.WriteString(m_default_bitmap_path.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("logoutTimeout");
                // Timeouts are written as whole seconds, e.g. 300 for a five-minute logout
                // timeout.
                writer.WriteString(XmlConvert.ToString(m_logout_timeout));
                writer.WriteEndElement();

                writer.WriteStartElement("timeoutAfterStart");
                writer.WriteString(XmlConvert.ToString(m_timeout_after_start));
                writer.WriteEndElement();

                writer.WriteStartElement("alarmDefinitionFile");
                writer.WriteString(m_alarms_definition_file.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("alarmHistoryCount");
                writer.WriteString(XmlConvert.ToString(m_alarms_history_count));
                writer.WriteEndElement();

                writer.WriteStartElement("alarmHistoryBufferFile");
                writer.WriteString(m_alarms_history_buffer_file.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("showNewAlarmDialog");
                writer.WriteString(XmlConvert.ToString(m_show_new_alarm_dialog));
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

                writer.WriteStartElement("windowWidth");
                writer.WriteString(XmlConvert.ToString(m_window_width));
                writer.WriteEndElement();
                
                writer.WriteStartElement("windowHeight");
                writer.WriteString(XmlConvert.ToString(m_window_height));
                writer.WriteEndElement();

                writer.WriteStartElement("windowLeft");
                writer.WriteString(XmlConvert.ToString(m_window_left));
                writer.WriteEndElement();

                writer.WriteStartElement("windowTop");
                writer.WriteString(XmlConvert.ToString(m_window_top));
                writer.WriteEndElement();

                // Closes the common element opened at the start.
                writer.WriteEndElement();
            }
        }





        /// <summary>
        /// Dispatches on the node's local name: the current element is parsed field by field, and
        /// any other non-null node is read as the old layout, which also adds a connection to
        /// clientConfiguration. A null node changes nothing.
        /// </summary>
        public void LoadFromXML(ClientConfiguration clientConfiguration, XmlNode node)
        {
            if (node != null)
            {
                if (node.LocalName == TouchscreenClientProperties.TOUCHSCREEN_XML_COMMON_NODE_NAME)
                {
                    foreach (XmlNode child_node in node.ChildNodes)
                    {
                        // Children are matched on Name, which includes any prefix; unknown names
                        // and non-element nodes fall through, and an element that is absent keeps
                        // the field's current value.
                        switch (child_node.Name)
                        {
                            case "loginPassword":
                                // Text fields take the element's text as-is, so an empty element
                                // gives an empty string.
                                try { m_login_password = child_node.InnerText; }
                                catch { m_login_password = "1111"; };
                                break;
                            case "operatePassword":
                                try { m_operate_password = child_node.InnerText; }
                                catch { m_operate_password = "2222"; };
                                break;
                            case "startUnlocked":
                                try { m_start_unlocked = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_start_unlocked = false; };
                                break;
                            case "commErrorVariable":
                                try { m_comm_error_variable = child_node.InnerText; }
                                catch { m_comm_error_variable = ""; };
                                break;
                            case "visualDefinitionFile":
                                try { m_visual_definition_file = child_node.InnerText; }
                                catch { m_visual_definition_file = ""; };
                                break;
                            case "defaultBitmapPath":
                                try { m_default_bitmap_path = child_node.InnerText; }
                                catch { m_default_bitmap_path = ""; };
                                break;
                            case "logoutTimeout":
                                // XmlConvert.ToInt32 rejects decimals, empty text and values
                                // beyond Int32, e.g. "5.5" or "" makes the timeout 300.
                                try { m_logout_timeout = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_logout_timeout = 300; };
                                break;
                            case "timeoutAfterStart":
                                try { m_timeout_after_start = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_timeout_after_start = 0; };
                                break;
                            case "alarmDefinitionFile":
                                try { m_alarms_definition_file = child_node.InnerText; }
                                catch { m_alarms_definition_file = ""; };
                                break;
                            case "alarmHistoryCount":
                                try { m_alarms_history_count = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_alarms_history_count = 100; };
                                break;
                            case "alarmHistoryBufferFile":
                                try { m_alarms_history_buffer_file = child_node.InnerText; }
                                catch { m_alarms_history_buffer_file = ""; };
                                break;
                            case "showNewAlarmDialog":
                                try { m_show_new_alarm_dialog = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_show_new_alarm_dialog = false; };
                                break;
                            case "playAlarmSounds":
                                try { m_play_alarm_sounds = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_play_alarm_sounds = false; };
                                break;
                            case "defaultWavFilesPath":
                                try { m_default_wav_files_path = child_node.InnerText; }
                                catch { m_default_wav_files_path = ""; };
                                break;
                            case "showCouldNotConnectDialog":
                                try { m_show_could_not_connect_dialog = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_show_could_not_connect_dialog = false; };
                                break;
                            case "alarmControlWithoutLogin":
                                try { m_alarm_control_without_login = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_alarm_control_without_login = false; };
                                break;
                            case "runInWindow":
                                try { m_run_in_window = XmlConvert.ToBoolean(child_node.InnerText); }
                                catch { m_run_in_window = false; };
                                break;
                            case "windowWidth":
                                // The window fallbacks give an 800 by 600 window at 0,0 when the
                                // text does not convert.
                                try { m_window_width = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_window_width = 800; };
                                break;
                            case "windowHeight":
                                try { m_window_height = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_window_height = 600; };
                                break;
                            case "windowLeft":
                                try { m_window_left = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_window_left = 0; };
                                break;
                            case "windowTop":
                                try { m_window_top = XmlConvert.ToInt32(child_node.InnerText); }
                                catch { m_window_top = 0; };
                                break;
                        } // switch
                    } //foreach
                } //if node.LocaleName
                else //Configuration from old version
                {
                    // Any other node, whatever its name, is read as the old layout.
                    LoadOldVersionFromXML(clientConfiguration, node);
                }
            } //if node != null
        }

        public void FillValues(Control edit_control)
        {
            // A control of any other type, or null, is ignored and nothing is filled.
            TouchscreenCommonProperties touchscreen_common_properties = edit_control as TouchscreenCommonProperties;
            if (touchscreen_common_properties != null)
            {
                // Base for the two time pickers: a timeout of n seconds is shown as the base plus
                // n seconds, e.g. 300 appears as 00:05:00 on the base day.
                DateTime dt = new DateTime(2000, 1, 1);

                touchscreen_common_properties.tbLoginPassword.Text = m_login_password;
                touchscreen_common_properties.tbOperatePassword.Text = m_operate_password;
                // Confirmation boxes receive the same passwords, so they start out matching the
                // entry boxes.
                touchscreen_common_properties.tbConfirmLoginPassword.Text = m_login_password;
                touchscreen_common_properties.tbConfirmOperatePassword.Text = m_operate_password;
                touchscreen_common_properties.cbStartUnlocked.Checked = m_start_unlocked;
                touchscreen_common_properties.tbCommErrorVariable.Text = m_comm_error_variable;
                touchscreen_common_properties.tbDefaultBitmapPath.Text = m_default_bitmap_path;
                touchscreen_common_properties.tbVisualDefinitionFile.Text = m_visual_definition_file;
                touchscreen_common_properties.dtLogoutTimeout.Value = dt + TimeSpan.FromSeconds(m_logout_timeout);
                touchscreen_common_properties.dtTimeoutAfterStart.Value = dt + TimeSpan.FromSeconds(m_timeout_after_start);

                touchscreen_common_properties.tbAlarmsDefinitonFile.Text = m_alarms_definition_file;
                // NumericUpDown.Value throws ArgumentOutOfRangeException when the count lies
                // outside the control's Minimum and Maximum.
                touchscreen_common_properties.udAlarmHistoryCount.Value = m_alarms_history_count;
                touchscreen_common_properties.tbAlarmHistoryFile.Text = m_alarms_history_buffer_file;
                touchscreen_common_properties.cbShowAlarmDialog.Checked = m_show_new_alarm_dialog;
                touchscreen_common_properties.cbPlayAlarmSounds.Checked = m_play_alarm_sounds;
                touchscreen_common_properties.tbDefaultWavFilesPath.Text = m_default_wav_files_path;
                touchscreen_common_properties.cbShowCouldNotConnectDialog.Checked = m_show_could_not_connect_dialog;
                touchscreen_common_properties.cbAlarmControlWithoutLogin.Checked = m_alarm_control_without_login;

                touchscreen_common_properties.cbRunInWindow.Checked = m_run_in_window;
                // Window numbers are shown as text and parsed back by GetValues and ValuesChanged.
                touchscreen_common_properties.tbWindowWidth.Text = m_window_width.ToString();
                touchscreen_common_properties.tbWindowHeight.Text = m_window_height.ToString();
                touchscreen_common_properties.tbPositionLeft.Text = m_window_left.ToString();
                touchscreen_common_properties.tbPositionTop.Text = m_window_top.ToString();
            }
        }

        public void GetValues(Control edit_control)
        {
            // The inverse of FillValues; confirmation boxes are not read, and a control of another
            // type changes nothing.
            TouchscreenCommonProperties touchscreen_common_properties = edit_control as TouchscreenCommonProperties;
            if (touchscreen_common_properties != null)
            {
                DateTime dt = new DateTime(2000, 1, 1);

                m_login_password = touchscreen_common_properties.tbLoginPassword.Text;
                m_operate_password = touchscreen_common_properties.tbOperatePassword.Text;
                m_start_unlocked = touchscreen_common_properties.cbStartUnlocked.Checked;
                m_comm_error_variable = touchscreen_common_properties.tbCommErrorVariable.Text;
                m_visual_definition_file = touchscreen_common_properties.tbVisualDefinitionFile.Text;
                m_default_bitmap_path = touchscreen_common_properties.tbDefaultBitmapPath.Text;
                // The picker's offset from the base becomes seconds, truncated to an int; 00:05:00
                // on the base day gives 300, and each extra day on the picker adds 86400.
                m_logout_timeout = (int)(touchscreen_common_properties.dtLogoutTimeout.Value - dt).TotalSeconds;
                m_timeout_after_start = (int)(touchscreen_common_properties.dtTimeoutAfterStart.Value - dt).TotalSeconds;

                m_alarms_definition_file = touchscreen_common_properties.tbAlarmsDefinitonFile.Text;
                // NumericUpDown holds a decimal, and the cast drops any fraction.
                m_alarms_history_count = (int)touchscreen_common_properties.udAlarmHistoryCount.Value;
                m_alarms_history_buffer_file = touchscreen_common_properties.tbAlarmHistoryFile.Text;
                m_show_new_alarm_dialog = touchscreen_common_properties.cbShowAlarmDialog.Checked;
                m_play_alarm_sounds = touchscreen_common_properties.cbPlayAlarmSounds.Checked;
                m_default_wav_files_path = touchscreen_common_properties.tbDefaultWavFilesPath.Text;
                m_show_could_not_connect_dialog = touchscreen_common_properties.cbShowCouldNotConnectDialog.Checked;
                m_alarm_control_without_login = touchscreen_common_properties.cbAlarmControlWithoutLogin.Checked;

                m_run_in_window = touchscreen_common_properties.cbRunInWindow.Checked;
                // TryParse writes 0 into the field when the text is not a valid integer, so "abc"
                // in the width box stores a width of 0.
                Int32.TryParse(touchscreen_common_properties.tbWindowWidth.Text, out m_window_width);
                Int32.TryParse(touchscreen_common_properties.tbWindowHeight.Text, out m_window_height);
                Int32.TryParse(touchscreen_common_properties.tbPositionLeft.Text, out m_window_left);
                Int32.TryParse(touchscreen_common_properties.tbPositionTop.Text, out m_window_top);
            }
        }

        public bool ValidateValues(System.Windows.Forms.Control edit_control, Boolean show_info)
        {
            // Delegates to the control's own checks and passes show_info through; for any other
            // control there is nothing to check and true is returned.
            TouchscreenCommonProperties touchscreen_common_properties = edit_control as TouchscreenCommonProperties;
            if (touchscreen_common_properties != null)
            {
                return touchscreen_common_properties.ValidateValues(show_info);
            }
            return true;
        }

        public Boolean ValuesChanged(Control edit_control)
        {
            // Reports whether the control differs from the stored fields without changing them; a
            // control of another type reports false.
            TouchscreenCommonProperties touchscreen_common_properties = edit_control as TouchscreenCommonProperties;
            if (touchscreen_common_properties != null)
            {
                DateTime dt = new DateTime(2000, 1, 1);
                // Window boxes are parsed the same way as in GetValues, so unparseable text counts
                // as 0; a box reading "abc" against a stored width of 0 is not a change.
                int w, h, l, t;
                Int32.TryParse(touchscreen_common_properties.tbWindowWidth.Text, out w);
                Int32.TryParse(touchscreen_common_properties.tbWindowHeight.Text, out h);
                Int32.TryParse(touchscreen_common_properties.tbPositionLeft.Text, out l);
                Int32.TryParse(touchscreen_common_properties.tbPositionTop.Text, out t);

                // Any single difference returns true; confirmation boxes are not compared, and
                // timeouts go through the same whole-second conversion as GetValues, so a
                // sub-second difference in a picker does not count.
                if (m_login_password != touchscreen_common_properties.tbLoginPassword.Text ||
                    m_operate_password != touchscreen_common_properties.tbOperatePassword.Text ||
                    m_start_unlocked != touchscreen_common_properties.cbStartUnlocked.Checked ||
                    m_comm_error_variable != touchscreen_common_properties.tbCommErrorVariable.Text ||
                    m_visual_definition_file != touchscreen_common_properties.tbVisualDefinitionFile.Text ||
                    m_default_bitmap_path != touchscreen_common_properties.tbDefaultBitmapPath.Text ||
                    m_visual_definition_file != touchscreen_common_properties.tbVisualDefinitionFile.Text ||
                    m_logout_timeout != (int)(touchscreen_common_properties.dtLogoutTimeout.Value - dt).TotalSeconds ||
                    m_timeout_after_start != (int)(touchscreen_common_properties.dtTimeoutAfterStart.Value - dt).TotalSeconds ||
                    m_alarms_definition_file != touchscreen_common_properties.tbAlarmsDefinitonFile.Text ||
                    m_alarms_history_count != (int)touchscreen_common_properties.udAlarmHistoryCount.Value ||
                    m_alarms_history_buffer_file != touchscreen_common_properties.tbAlarmHistoryFile.Text ||
                    m_show_new_alarm_dialog != touchscreen_common_properties.cbShowAlarmDialog.Checked ||
                    m_play_alarm_sounds != touchscreen_common_properties.cbPlayAlarmSounds.Checked ||
                    m_default_wav_files_path != touchscreen_common_properties.tbDefaultWavFilesPath.Text ||
                    m_show_could_not_connect_dialog != touchscreen_common_properties.cbShowCouldNotConnectDialog.Checked ||
                    m_alarm_control_without_login != touchscreen_common_properties.cbAlarmControlWithoutLogin.Checked ||
                    m_run_in_window != touchscreen_common_properties.cbRunInWindow.Checked ||
                    m_window_width != w ||
                    m_window_height != h ||
                    m_window_left != l ||
                    m_window_top != t)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
