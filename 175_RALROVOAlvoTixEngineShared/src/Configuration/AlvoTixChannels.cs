/*
 * Keeps a registry of communication channels and saves it to and loads it from XML. Each channel
 * is stored under its instance GUID together with its driver and the list of communication
 * variables it updates. Adding a channel also creates five system variables for it: communication
 * error, priority refresh and three port-monitor settings. Their GUIDs are kept in the channel's
 * dependent-GUID table, so they survive a save and reload. Loading walks a Channels element with
 * nested XmlReader loops, each stopping at its own end element; inside a channel, DependentGuids
 * and Driver must be read before Data, and Add runs last. Removal checks every communication
 * variable for references before deleting anything from the evaluation's variables, unless
 * references are ignored.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.Engine.Shared.Configuration
{
    using Auxiliary = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary;

    /// <summary>
    /// Holds one ChannelInfo per channel instance. The evaluation passed to the constructor is used
    /// only when channels are removed, to delete their variables from its variable set.
    /// </summary>
    public class AlvoTixChannels : IEnumerable
	{
		/// <summary>
		/// These are keys into the channel's dependent-GUID table, under which the GUIDs of the
		/// per-channel system variables are stored. The same text, followed by a dot and the
		/// channel name, forms each variable's name, for example PriorityRefresh.COM1.
		/// </summary>
		public const string PriorityRefresh         = "PriorityRefresh";
		public const string LogPortMonitor          = "LogPortMonitor";
		public const string LogPortMonitorFormat    = "LogPortMonitor.Format";
		public const string LogPortMonitorCircularSize    = "LogPortMonitor.CircularSize";

		//-----------------------------------------------------------------------
        private EvaluationEngine.FBD.Evaluation m_evaluation;
        /// <summary>
        /// Maps a channel's instance GUID to its ChannelInfo. Hashtable.Add throws on a second
        /// channel with the same instance GUID. Hashtable enumeration does not follow insertion
        /// order, so channels are saved in no particular order.
        /// </summary>
        private Hashtable m_channel_infos;
        
        //-----------------------------------------------------------------------
        public AlvoTixChannels(RALROVO.EvaluationEngine.FBD.Evaluation evaluation)
        {
            m_evaluation = evaluation;
            m_channel_infos = new Hashtable();
        }

        //-----------------------------------------------------------------------
        public class ChannelInfo
        {
            private IDataUpdateChannel m_channel;
            private IDataUpdatingDriver m_driver;
            private CommDataList m_comm_data_list;
            
            public IDataUpdateChannel Channel { get { return m_channel; } }
            public IDataUpdatingDriver Driver { get { return m_driver; } }
            public CommDataList DataList { get { return m_comm_data_list; } }
            
            public ChannelInfo(IDataUpdateChannel channel, IDataUpdatingDriver driver, CommDataList comm_data_list)
            {
                m_channel = channel;
                m_driver = driver;
                m_comm_data_list = comm_data_list;
            }
        }

        //-------------------------------------------------------------------
		//
		// add system variables to list of variables which represent 
		// 1) state of communication with device (values are: 
		//    false - all is ok, true - error on communication, etc.)
		// 2) priority refresh without cycle waiting
		//    (detect rising edge on linked variable and request new value)
		// 3) dump communication data to port monitor
		// 
		private void AddChannelVariables(IDataUpdateChannel channel, VariablesStorage variables_storage)
		{
			//CommError variable
			BoolVariable var = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("CommError." + channel.Name, "", channel.InstanceGUID, false);
			((IVariable)var).SystemType = RALROVO.EvaluationEngine.FBD.Variables.SystemVariableType.SystemChannelCommunicationError;
			// Each system variable is wrapped in a VariableItem with the HW prefix. The CommError
			// variable is keyed by the channel's own instance GUID, which is why Remove deletes it
			// by that GUID.
			VariableItem var_item = new VariableItem(var);
			var_item.VariableNamePrefix = "HW";

			variables_storage.InsertVariable(channel.InstanceGUID, var_item);

			//PriorityRefresh variable
			Guid priority_guid = Guid.Empty;
			// Reuses a GUID already recorded for this key, as happens after DependentGuids were
			// loaded from XML, so the variable keeps its identity across save and reload. A stored
			// value of any type other than Guid leaves the GUID empty.
			if (channel.ChannelDependentGuids != null && 
				channel.ChannelDependentGuids.ContainsKey(PriorityRefresh))
			{
				object guid = channel.ChannelDependentGuids[PriorityRefresh];
				if (guid.GetType() == typeof(Guid))
					priority_guid = (Guid)guid;
			}
			// No GUID is recorded yet, so a new one is generated and stored under the key, and the
			// next save writes it as a Mapping entry. The same find-or-create steps repeat for
			// each of the four keyed variables below.
			if (priority_guid == Guid.Empty)
			{
				priority_guid = Guid.NewGuid();
				channel.ChannelDependentGuids.Add(PriorityRefresh, priority_guid);
			}

			var = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("PriorityRefresh." + channel.Name, "", priority_guid, false);
			((IVariable)var).SystemType = RALROVO.EvaluationEngine.FBD.Variables.SystemVariableType.SystemChannelPriorityRefresh;
			var_item = new VariableItem(var);
			var_item.VariableNamePrefix = "HW";

			variables_storage.InsertVariable(priority_guid, var_item);

			//LogPortMonitor variable
			Guid monitor_guid = Guid.Empty;
			if (channel.ChannelDependentGuids != null && 
				channel.ChannelDependentGuids.ContainsKey(LogPortMonitor))
			{
				object guid = channel.ChannelDependentGuids[LogPortMonitor];
				if (guid.GetType() == typeof(Guid))
					monitor_guid = (Guid)guid;
			}
			if (monitor_guid == Guid.Empty)
			{
				monitor_guid = Guid.NewGuid();
				channel.ChannelDependentGuids.Add(LogPortMonitor, monitor_guid);
			}

			var = new RALROVO.EvaluationEngine.FBD.Variables.BoolVariable("LogPortMonitor." + channel.Name, "", monitor_guid, false);
			((IVariable)var).SystemType = RALROVO.EvaluationEngine.FBD.Variables.SystemVariableType.SystemChannelPriorityRefresh;
			var_item = new VariableItem(var);
			var_item.VariableNamePrefix = "HW";

			variables_storage.InsertVariable(monitor_guid, var_item);

			//LogPortMonitorFormat variable
			Guid format_guid = Guid.Empty;
			if (channel.ChannelDependentGuids != null && 
				channel.ChannelDependentGuids.ContainsKey(LogPortMonitorFormat))
			{
				object guid = channel.ChannelDependentGuids[LogPortMonitorFormat];
				if (guid.GetType() == typeof(Guid))
					format_guid = (Guid)guid;
			}
			if (format_guid == Guid.Empty)
			{
				format_guid = Guid.NewGuid();
				channel.ChannelDependentGuids.Add(LogPortMonitorFormat, format_guid);
			}

			// Format and CircularSize are Int64 variables rather than Bool; their Unit text is
			// what a user sees as the meaning of the number.
			Int64Variable int64var = 
				new RALROVO.EvaluationEngine.FBD.Variables.Int64Variable("LogPortMonitor.Format." + channel.Name, "", format_guid, false);
			((IVariable)int64var).SystemType = RALROVO.EvaluationEngine.FBD.Variables.SystemVariableType.SystemChannelPriorityRefresh;
			var_item = new VariableItem(int64var);
			var_item.VariableNamePrefix = "HW";
			// The Unit text lists the numeric codes that the Format variable accepts.
			var_item.EngineVariable.Unit = "0(Ascii), 1(AsciiD7), 2(Hex), 3(Dec)";

			variables_storage.InsertVariable(format_guid, var_item);

			//LogPortMonitorCircularSize variable
			Guid circularsize_guid = Guid.Empty;
			if (channel.ChannelDependentGuids != null && 
				channel.ChannelDependentGuids.ContainsKey(LogPortMonitorCircularSize))
			{
				object guid = channel.ChannelDependentGuids[LogPortMonitorCircularSize];
				if (guid.GetType() == typeof(Guid))
					circularsize_guid = (Guid)guid;
			}
			if (circularsize_guid == Guid.Empty)
			{
				circularsize_guid = Guid.NewGuid();
				channel.ChannelDependentGuids.Add(LogPortMonitorCircularSize, circularsize_guid);
			}

			int64var = 
				new RALROVO.EvaluationEngine.FBD.Variables.Int64Variable("LogPortMonitor.CircularSize." + channel.Name, "", circularsize_guid, false);
			((IVariable)int64var).SystemType = RALROVO.EvaluationEngine.FBD.Variables.SystemVariableType.SystemChannelPriorityRefresh;
			var_item = new VariableItem(int64var);
			var_item.VariableNamePrefix = "HW";
			// The circular size is expressed in kB, as the Unit states.
			var_item.EngineVariable.Unit = "kB";
			
			variables_storage.InsertVariable(circularsize_guid, var_item);
		}

        //-------------------------------------------------------------------
        public void Add(IDataUpdateChannel channel, IDataUpdatingDriver driver, CommDataList comm_data_list)
        {
            // Registers the info first, then creates the system variables in the data list's
            // variable storage rather than in the evaluation.
            m_channel_infos.Add(channel.InstanceGUID, new ChannelInfo(channel, driver, comm_data_list));
			AddChannelVariables(channel, comm_data_list.Variables);
        }
        
        //-------------------------------------------------------------------
        public void Add(IDataUpdateChannel channel, IDataUpdatingDriver driver, VariablesStorage variables_store)
        {
            // Convenience overload that builds an empty CommDataList over the given storage and
            // then follows the same path, so the channel still gets its system variables.
            Add(channel, driver, new CommDataList(channel, driver, variables_store));
        }

        //-------------------------------------------------------------------
        public void Rename(IDataUpdateChannel channel, string new_name)
        {
            // Hashtable's indexer returns null for an unknown GUID, so renaming an unregistered
            // channel does nothing.
            ChannelInfo ch_i = m_channel_infos[channel.InstanceGUID] as ChannelInfo;
            if (ch_i != null)
                ch_i.Channel.Name = new_name;
        }

        //-------------------------------------------------------------------
        public bool Remove(IDataUpdateChannel channel)
        {
            // Respects references: returns false when any variable of the channel is still in use.
            return Remove(channel, false);
        }

        //-------------------------------------------------------------------
        public bool Remove(IDataUpdateChannel channel, bool ignore_references)
        {
            ChannelInfo ch_i = m_channel_infos[channel.InstanceGUID] as ChannelInfo;
            if (ch_i != null)
            {
                //check if variables on chanel can be removed
                foreach (CommunicationVariable data in ch_i.DataList)
                {
                    // Every variable is checked before any is removed, so a refusal leaves the
                    // channel and all its variables untouched. With ignore_references true this
                    // check never fails.
                    if (!ignore_references && !ch_i.DataList.IsRemovable(data))
                        return false;
                }

                //remove variables from tags if can
                foreach (CommunicationVariable data in ch_i.DataList)
                {
                    m_evaluation.Variables.Remove(data.GUID, false, ignore_references);
                }

                //remove channel and its variables
                m_channel_infos.Remove(channel.InstanceGUID);
                // The instance GUID also keys the CommError system variable that
                // AddChannelVariables inserted.
                m_evaluation.Variables.Remove(channel.InstanceGUID, true, ignore_references);

				//remove variables from dependent channels
				if (channel.ChannelDependentGuids != null)
				{
					// Removes the PriorityRefresh and port-monitor variables by the GUIDs stored
					// for them, skipping entries whose value is not a Guid. An exception on one
					// entry is swallowed so the remaining entries are still attempted.
					foreach (DictionaryEntry var in channel.ChannelDependentGuids)
					{
						try
						{
							if (var.Value.GetType() == typeof(Guid))
							{
								m_evaluation.Variables.Remove((Guid)var.Value, true, ignore_references);
							}
						}
						catch {}
					}
				}

                //done
                return true;
            }

            // For an unknown channel nothing is removed, and the result is the same false as a
            // refusal due to references.
            return false;
        }

        //-------------------------------------------------------------------
        public ChannelInfo this[Guid channel_instance] 
        { 
            // Returns null when no channel has this instance GUID.
            get { return m_channel_infos[channel_instance] as ChannelInfo; }
        }
        
        //-------------------------------------------------------------------
        public int Count { get { return m_channel_infos.Count; } }

        //-------------------------------------------------------------------
        private void SaveChannelToXML(XmlWriter writer, IDataUpdateChannel channel)
        {
            // Writes attributes onto the Channel element that SaveToXML just opened, so it must
            // run before any child element is written. A null channel leaves the element without
            // attributes, and the loader later skips such a Channel.
            if (channel != null)
            {
                //attributes
                writer.WriteAttributeString("Name", channel.Name);
                writer.WriteAttributeString("ChannelGUID", 
                    XmlConvert.ToString(channel.ChannelGuid));
                writer.WriteAttributeString("InstanceGUID",
                    XmlConvert.ToString(channel.InstanceGUID));
                //dependent guids
                WriteChannelDependentGuids(writer, channel);
                //params
                writer.WriteStartElement("ChannelParams");
                    // Whatever the channel writes is wrapped in ChannelParams, which
                    // LoadChannelFromXML hands back to channel.LoadFromXML.
                    channel.SaveToXML(writer);
                writer.WriteEndElement();
            }
        }

        //-------------------------------------------------------------------
        private void WriteChannelDependentGuids(XmlWriter writer, IDataUpdateChannel channel)
        {
            // The DependentGuids element is left out when the table is null or empty. Only
            // string-keyed Guid values are written, which is the form LoadChannelDependentGuids
            // reads back.
            if (channel.ChannelDependentGuids != null &&
                channel.ChannelDependentGuids.Count > 0)
            {
                writer.WriteStartElement("DependentGuids");

                foreach (DictionaryEntry entry in channel.ChannelDependentGuids)
                {
                    if (entry.Key.GetType() == typeof(string) &&
                        entry.Value.GetType() == typeof(Guid))
                    {
                        writer.WriteStartElement("Mapping");
                        writer.WriteAttributeString("Name", (string)entry.Key);
                        writer.WriteAttributeString("Value", XmlConvert.ToString((Guid)entry.Value));
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }
        }

        //-------------------------------------------------------------------
        private void SaveDriverToXML(XmlWriter writer, IDataUpdatingDriver driver)
        {
            // A channel without a driver gets no Driver element, and loading then leaves its
            // driver null.
            if (driver != null)
            {
                writer.WriteStartElement("Driver");
                writer.WriteAttributeString("DriverGUID", XmlConvert.ToString(driver.DriverGuid));
                //params of driver
                writer.WriteStartElement("DriverParams");
                    // The driver's own settings are wrapped in DriverParams, which
                    // LoadDriverFromXML passes back to driver.LoadFromXML.
                    driver.SaveToXML(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        //-------------------------------------------------------------------
        public void SaveToXML(XmlWriter writer)
        {
            // Writes Channels, then per channel a Channel element with Name, ChannelGUID and
            // InstanceGUID attributes and DependentGuids, ChannelParams, Driver and Data children.
            // Driver comes before Data, which is the order the loader needs.
            writer.WriteStartElement("Channels");
            
            if (m_channel_infos != null)
            {
            	foreach (DictionaryEntry entry in m_channel_infos)
                {
                    ChannelInfo inf = entry.Value as ChannelInfo;
                    writer.WriteStartElement("Channel");
                    SaveChannelToXML(writer, inf.Channel);
                    SaveDriverToXML(writer, inf.Driver);
                    // The Data element name must match the case that LoadChannelFromXML switches
                    // on.
                    inf.DataList.SaveToXML("Data", writer);
                    writer.WriteEndElement();
                }
            }            

            writer.WriteEndElement();
        }
        
        //-------------------------------------------------------------------
        private IDataUpdatingDriver LoadDriverFromXML(XmlReader driver_node_reader, 
            IDataUpdateChannel update_channel, DriversManager drivers_manager, out string message)
        {
            message = "";
            // A missing DriverGUID gives no driver rather than an error. A GUID that the drivers
            // manager cannot create throws, which ends the whole load.
            string guid = Auxiliary.StringFromXMLAttribute(driver_node_reader, "DriverGUID");
            if (guid != "")
            {
                Guid driver_guid = new Guid(guid);
                IDataUpdatingDriver driver = drivers_manager.CreateDriverInstance(driver_guid, update_channel);
                if (driver == null)
                {
                    message = string.Format(@"driver with id ""{0}"" not found", guid);
                    throw new ApplicationException(string.Format(@"driver with id ""{0}"" not found", guid));
                }

                // A self-closing Driver element has no children, and reading on would consume the
                // elements that follow it.
                if (!driver_node_reader.IsEmptyElement)
                {
                    while (Auxiliary.ReadAndMoveToContent(driver_node_reader))
                    {
                        if (driver_node_reader.NodeType == XmlNodeType.Element &&
                            !driver_node_reader.IsEmptyElement)
                        {
                            switch (driver_node_reader.LocalName)
                            {
                                case "DriverParams":
                                    driver.LoadFromXML(driver_node_reader);
                                    break;
                            }
                        }
                        //test - is end of 'Driver' element ?
                        if (driver_node_reader.LocalName == "Driver" && driver_node_reader.NodeType == XmlNodeType.EndElement)
                            break;
                    }
                }
                
                return driver;
            }
            else 
                return null;
        }

        //----------------------------------------------------------
        private static void LoadValueOfVariable(XmlReader value_node_reader, CommunicationVariable variable)
        {
            string value;
            RuntimeValueAttributes attrs = new RuntimeValueAttributes();
            // The attributes and the stored string are read even when variable is null, so the
            // reader still moves past the Value element.
            attrs.LoadFromXML(value_node_reader, "Value", out value);
            if (variable != null)
                variable.SetFromStorageString(value, attrs);
        }

        //----------------------------------------------------------
        public static void LoadVariableParametersFromXML(XmlReader variable_node_reader, CommunicationVariable variable,
            out BlockingVariableDefinition blocking_variable_definition)
        {
            // These are the values reported when no BlockController element is present: an empty
            // GUID and NowAndGood attributes.
            Guid blocking_variable_guid = Guid.Empty;
            RuntimeValueAttributes blocking_variable_attrs = RuntimeValueAttributes.NowAndGood;

            if (variable != null && variable_node_reader != null)
            {
                while (Auxiliary.ReadAndMoveToContent(variable_node_reader))
                {
                    // Only non-empty elements are handled, so a self-closing child such as an
                    // empty K is ignored and the property keeps the value it already had.
                    if (variable_node_reader.NodeType == XmlNodeType.Element &&
                        !variable_node_reader.IsEmptyElement)
                    {
                        switch (variable_node_reader.LocalName)
                        {
                            case "CommParams" :
                                if (variable.CommunicationParameters != null)
                                    variable.CommunicationParameters.LoadCommunicationParametersFromXML(variable_node_reader);
                                break;
                            case "Value" :
                                LoadValueOfVariable(variable_node_reader, variable);
                                break;
                            case "UPeriod" :
                                // UPeriod and MaxWriteFrequency are stored as milliseconds; for
                                // example 1500 gives 1.5 seconds.
                                variable.UpdatePeriod = TimeSpan.FromMilliseconds(
                                    XmlConvert.ToDouble(variable_node_reader.ReadString()));
                                break;
                            case "Access" :
                                variable.Access = (ValueAccess) Auxiliary.EnumParse(typeof(ValueAccess), 
                                    variable_node_reader.ReadString());
                                break;
                            case "DefaultCommError" :
								try
								{
									// The Use attribute is read before ReadString, because
									// ReadString moves the reader off the element and its
									// attributes. Any parsing failure switches the default-value
									// use off.
									string use = Auxiliary.StringFromXMLAttribute(variable_node_reader, "Use");
									if (use != null && use != "")
										variable.UseDefaultValueIfBadComm = XmlConvert.ToBoolean(use);
									variable.SetDefaultValueIfBadCommFromStorageString(variable_node_reader.ReadString());
								}
								catch
								{
									variable.UseDefaultValueIfBadComm = false;
								}
                                break;
                            case "Blocks" :
                                variable.CommunicationBlock = (CommunicationBlockStatus) Auxiliary.EnumParse(
                                    typeof(CommunicationBlockStatus), variable_node_reader.ReadString());
                                break;
                            case "WriteHysteresis":
                                variable.WriteHysteresis = XmlConvert.ToDouble(variable_node_reader.ReadString());
                                break;
                            case "MaxWriteFrequency":
                                variable.MaximalWriteFrequency = TimeSpan.FromMilliseconds(
                                    XmlConvert.ToDouble(variable_node_reader.ReadString()));
                                break;
                            case "NEG" :
                                variable.BoolNegated = XmlConvert.ToBoolean(variable_node_reader.ReadString());
                                break;
                            case "K" :
                                variable.KTransform = XmlConvert.ToDouble(variable_node_reader.ReadString());
                                break;
                            case "Q" :
                                variable.QTransform = XmlConvert.ToDouble(variable_node_reader.ReadString());
                                break;
                            case "KP" :
                                variable.KPostTransform = XmlConvert.ToDouble(variable_node_reader.ReadString());
                                break;
                            case "QP" :
                                variable.QPostTransform = XmlConvert.ToDouble(variable_node_reader.ReadString());
                                break;
                            case "LinearInterpolation" :
                                variable.LinearInterpolationTransform = LinearInterpolation.LoadFromXML(variable_node_reader);
                                break;
                            case "BlockController" :
                                try
                                {
                                    // An absent or malformed GUID attribute gives an empty GUID
                                    // instead of failing the variable.
                                    blocking_variable_guid = XmlConvert.ToGuid(Auxiliary.StringFromXMLAttribute(variable_node_reader, "GUID"));
                                }
                                catch
                                {
                                    blocking_variable_guid = Guid.Empty;
                                }
                                try
                                {
                                    // Reads the runtime attributes of the nested Value element and
                                    // discards its string value. Errors inside this element are
                                    // swallowed, so the rest of the variable still loads.
                                    while (Auxiliary.ReadAndMoveToContent(variable_node_reader))
                                    {
                                        if (variable_node_reader.NodeType == XmlNodeType.Element && 
                                            !variable_node_reader.IsEmptyElement &&
                                            variable_node_reader.LocalName == "Value")
                                        {
                                            string dummy;
                                            blocking_variable_attrs.LoadFromXML(variable_node_reader, "Value", out dummy);
                                        }
                                        //test - is end of 'BlockController' element ?
                                        if (variable_node_reader.LocalName == "BlockController" && variable_node_reader.NodeType == XmlNodeType.EndElement)
                                            break;
                                    }
                                }
                                catch {}
                                break;
                        }
                    }
                    //test - is end of 'Variable' element ?
                    if (variable_node_reader.LocalName == "Variable" && variable_node_reader.NodeType == XmlNodeType.EndElement)
                        break;
                }
            }

            // Each call yields a definition named after the variable, carrying either the GUID and
            // attributes that were read or the defaults.
            blocking_variable_definition = new BlockingVariableDefinition(
                variable.Name, blocking_variable_guid, blocking_variable_attrs);
        }

        //-------------------------------------------------------------------
        private CommDataList LoadDataFromXML(XmlReader data_node_reader, IDataUpdateChannel channel,
            IDataUpdatingDriver driver, VariablesStorage variables_store)
        {
            // Each Variable child is created from its Type, Name, Unit and GUID attributes, given
            // driver-specific parameters, and then filled from its child elements. A type that
            // CreateVariable does not recognise is skipped.
            CommDataList comm_data = new CommDataList(channel, driver, variables_store);

            while (Auxiliary.ReadAndMoveToContent(data_node_reader))
            {
                if (data_node_reader.NodeType == XmlNodeType.Element &&
                    !data_node_reader.IsEmptyElement)
                {
                    switch (data_node_reader.LocalName)
                    {
                        case "Variable" :
                            string name = Auxiliary.StringFromXMLAttribute(data_node_reader, "Name");
                            string unit = Auxiliary.StringFromXMLAttribute(data_node_reader, "Unit");
                            string type = Auxiliary.StringFromXMLAttribute(data_node_reader, "Type");
                            // A GUID attribute that is not a valid GUID string makes the Guid
                            // constructor throw, which aborts the load.
                            string guid = Auxiliary.StringFromXMLAttribute(data_node_reader, "GUID");
                            CommunicationVariable comm_variable =
                                CommunicationVariable.CreateVariable(type, name, unit, new Guid(guid)); 
                            
                            if (comm_variable != null)
                            {
                                // Uses the driver loaded earlier in the same Channel element,
                                // which is why Driver has to come before Data.
                                driver.CreateCommunicationParameters(comm_variable);
                                BlockingVariableDefinition blocking_variable;
                                LoadVariableParametersFromXML(data_node_reader, comm_variable, out blocking_variable);
                                comm_data.Add(comm_variable, blocking_variable);
                            }
                            break;
                    }
                }
                //test - is end of 'Data' element ?
                if (data_node_reader.LocalName == "Data" && data_node_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            return comm_data;
        }

        //-------------------------------------------------------------------
        public static void LoadVariablesArray(XmlReader data_node_reader, IDataUpdateChannel channel,
            IDataUpdatingDriver driver, CommDataList comm_data, bool createNewGuid)
        {
			// Keeps names as they are given; a duplicate name is not changed.
			LoadVariablesArray(data_node_reader, channel, driver, comm_data, createNewGuid, false);
		}
		
		//-------------------------------------------------------------------
        public static void LoadVariablesArray(XmlReader data_node_reader, IDataUpdateChannel channel,
            IDataUpdatingDriver driver, CommDataList comm_data, bool createNewGuid, bool changeNameIfExists)
        {
            // Handles only the single element at the reader's current position, leaving the
            // looping to the caller; any element other than Variable is left alone.
            switch (data_node_reader.LocalName)
            {
                case "Variable" :
                    string name = Auxiliary.StringFromXMLAttribute(data_node_reader, "Name");
                    string unit = Auxiliary.StringFromXMLAttribute(data_node_reader, "Unit");
                    string type = Auxiliary.StringFromXMLAttribute(data_node_reader, "Type");
                    string guid = Auxiliary.StringFromXMLAttribute(data_node_reader, "GUID");
					
                    if (changeNameIfExists && comm_data.ContainsName(name))
					{
						int i;
						// Finds the first free suffix. If Pump exists and Pump-Copy0 exists but
						// Pump-Copy1 does not, the loop stops at i = 1 and the name becomes
						// Pump-Copy1. The search ends at i = 10000000 whatever it finds.
						for (i = 0; comm_data.ContainsName(name + "-Copy" + i.ToString()) && i < 10000000; i++)
							;
						name = name + "-Copy" + i.ToString();
					}
					
					// With createNewGuid set, pasted variables get a fresh identity and the stored
					// GUID is ignored. As in LoadDataFromXML, a variable of an unknown type is
					// skipped.
					CommunicationVariable comm_variable =
                        CommunicationVariable.CreateVariable(type, name, unit, createNewGuid ? Guid.NewGuid() : new Guid(guid)); 
					if (comm_variable == null)
						break;
                    
                    driver.CreateCommunicationParameters(comm_variable);
                    BlockingVariableDefinition blocking_variable;
                    LoadVariableParametersFromXML(data_node_reader, comm_variable, out blocking_variable);
                    comm_data.Add(comm_variable, blocking_variable);
                    break;
            }
        }

        //-------------------------------------------------------------------
        private void LoadChannelFromXML(XmlReader channel_reader, ChannelsManager channels_manager, 
            DriversManager drivers_manager, VariablesStorage variables_store, out string message)
        {
            message = "";

            string name = Auxiliary.StringFromXMLAttribute(channel_reader, "Name");
            string type_id = Auxiliary.StringFromXMLAttribute(channel_reader, "ChannelGUID");
            string instance_id = Auxiliary.StringFromXMLAttribute(channel_reader, "InstanceGUID");

            // Without a ChannelGUID attribute the channel is not created at all, and its children
            // are passed over by the outer Channels loop.
            if (type_id != "")
            {
                Guid instance_guid = Guid.Empty;
                Guid channel_guid = new Guid(type_id);
                
                // A missing InstanceGUID passes Guid.Empty to the channels manager.
                if (instance_id != "")
                    instance_guid = new Guid(instance_id);

                IDataUpdateChannel channel = channels_manager.CreateChannelInstance(channel_guid, name, instance_guid);
                IDataUpdatingDriver driver = null;
                CommDataList data = null;
                    
                if (channel_reader != null)
                {
                    // Unlike the other loops, empty elements reach the switch here, and each case
                    // checks IsEmptyElement itself. Driver is handled even when empty, because its
                    // GUID is an attribute.
                    while (Auxiliary.ReadAndMoveToContent(channel_reader))
                    {                            
                        if (channel_reader.NodeType == XmlNodeType.Element)
                        {                           
                            switch (channel_reader.LocalName)
                            {
                                case "DependentGuids" :
                                    // Dependent GUIDs are set before Add at the end of this
                                    // method, so AddChannelVariables reuses them instead of
                                    // generating new ones.
                                    if (!channel_reader.IsEmptyElement)
                                        LoadChannelDependentGuids(channel, channel_reader);
                                    break;

                                case "ChannelParams" :
                                    if (!channel_reader.IsEmptyElement)
                                        channel.LoadFromXML(channel_reader);
                                    break;
                                    
                                case "Driver":
                                    // A Driver element without attributes is ignored, which leaves
                                    // the driver null.
                                    if (channel_reader.HasAttributes)
                                        driver = LoadDriverFromXML(channel_reader, 
                                            channel, drivers_manager, out message);
                                    break;
                                case "Data" :
                                    if (!channel_reader.IsEmptyElement)
                                        data = LoadDataFromXML(channel_reader, channel, driver, variables_store);
                                    break;
                            }
                        }
                        //test - is end of 'Channel' element ?
                        if (channel_reader.LocalName == "Channel" && channel_reader.NodeType == XmlNodeType.EndElement)
                            break;
                    }

                    //add channel to data
                    if (data == null)
                        data = new CommDataList(channel, driver, variables_store);
                    // A channel with no Data element still gets an empty list, so it is registered
                    // and receives its system variables.
                    Add(channel, driver, data);
                }
            }
        }

        //-------------------------------------------------------------------
        private void LoadChannelDependentGuids(IDataUpdateChannel channel, XmlReader channel_reader)
        {
            // Adds each Mapping to the channel's table. Any exception, such as one from a
            // malformed Value, is swallowed and that mapping is skipped.
            while (Auxiliary.ReadAndMoveToContent(channel_reader))
            {                            
                if (channel_reader.NodeType == XmlNodeType.Element)
                {                           
                    switch (channel_reader.LocalName)
                    {
                        case "Mapping" :
                            try
                            {
                                string guid_name = Auxiliary.StringFromXMLAttribute(channel_reader, "Name"); 
                                Guid guid_value = XmlConvert.ToGuid(Auxiliary.StringFromXMLAttribute(channel_reader, "Value"));
                                
                                if (channel != null && channel.ChannelDependentGuids != null)
                                    channel.ChannelDependentGuids.Add(guid_name, guid_value);
                            }
                            catch {}
                            break;
                    }
                }
                //test - is end of 'DependentGuids' element ?
                if (channel_reader.LocalName == "DependentGuids" && channel_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }
        
        //-------------------------------------------------------------------
        public void LoadFromXML(XmlReader channels_reader, ChannelsManager channels_manager, DriversManager drivers_manager, 
            VariablesStorage variables_store, out string message)
        {
            message = "";
            // Loading replaces the registry: existing entries are dropped from the table, without
            // removing their variables from the evaluation.
            m_channel_infos.Clear();
            
            while (Auxiliary.ReadAndMoveToContent(channels_reader))
            {
                if (channels_reader.NodeType == XmlNodeType.Element &&
                    !channels_reader.IsEmptyElement)
                {
                    switch (channels_reader.LocalName)
                    {
                        case "Channel" :
                            // message is reassigned for each channel, so after the loop it holds
                            // what the last channel read set.
                            LoadChannelFromXML(channels_reader, 
                                channels_manager, drivers_manager, variables_store, out message);
                            break;
                    }
                }
                //test - is end of 'Channels' element ?
                if (channels_reader.LocalName == "Channels" && channels_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        //-------------------------------------------------------------------
        // IEnumerable interface
        public IEnumerator GetEnumerator()
        {
            // The enumerator yields DictionaryEntry items whose Key is the instance GUID and whose
            // Value is the ChannelInfo.
            return m_channel_infos.GetEnumerator();
        }
	}
}
