/*
 * Keeps a registry of engine variables in a Hashtable keyed by access GUID, seeded at construction
 * with a fixed set of software system variables (clocks, alarm counters, stop handshake, status
 * values, logger and value-saving settings). Function nodes add their terminal variables through
 * RegisterNodeVariables, which prefixes each name with the node name and gives it a fresh GUID.
 * Node renames and deletions are mirrored by renaming or removing every item whose ParentNode
 * matches. Adding, removing, renaming and replacing items each raise the matching event when a
 * handler is attached, so listeners can stay in step with the store. SaveToXML persists only
 * regular, non-system variables, and SaveOPCVariables lists the GUIDs of OPC-visible items.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets callers in another application domain use this
	/// instance through a proxy rather than a copy. Enumerating it yields the store's
	/// DictionaryEntry pairs of access GUID and VariableItem.
	/// </summary>
	public class VariablesStorage : MarshalByRefObject  ,  IEnumerable
	{
		/// <summary>
		/// Every value is a VariableItem, because InsertVariable is the only method that adds
		/// entries, and each key equals that item's AccessGUID.
		/// </summary>
		private Hashtable m_variables_store;

		/// <summary>
		/// These events are raised after the store has changed and only when a handler is attached;
		/// each receives the affected VariableItem.
		/// </summary>
		public event VariableActionDelegate OnVariableAdded;
		public event VariableActionDelegate OnVariableRenamed;
		public event VariableActionDelegate OnVariableRemoved;
		public event VariableActionDelegate OnVariableReplaced;
		public event NodeActionDelegate OnNodeEdited;

		/// <summary>
		/// Each of these fixed GUIDs is the access key of one variable created in
		/// CreateSystemVariables, so other code can reach it through the indexer without a name
		/// search.
		/// </summary>
		public static readonly Guid RTC_GUID = new Guid("DEA651C3-8748-4D0D-B0A4-FA64AF79BED4");
		public static readonly Guid RTC_UTC_GUID = new Guid("BB1A7256-AE0B-4421-A984-29AC312B3896");
		public static readonly Guid RTC_DAYLIGHT_GUID = new Guid("3FA9384D-B2DF-4719-BA9B-98DFE3D47FD4");

		public static readonly Guid ALARM_INDICATOR_MODE_MANUAL_GUID = new Guid("8E8B5BB1-BF75-44cd-939B-7E90B0019BAD");
		public static readonly Guid ALARM_INDICATOR_MANUAL_STATE_GUID = new Guid("04E06DB5-CD2C-478d-994F-5A5641406674");
		public static readonly Guid ALARM_COUNT_ACTIVE_GUID = new Guid("3B7E4E57-E6F0-4af6-A5D5-D1475ED30704");
		public static readonly Guid ALARM_COUNT_ACKNOWLEDGED_GUID = new Guid("5BB808EB-E56A-4772-96A9-643FE4746605");
		public static readonly Guid ALARM_COUNT_MEMORY_GUID = new Guid("1DD542E3-06DB-48bb-8F7D-7AF361AC420F");

		public static readonly Guid STOP_REQUEST_GUID = new Guid("2052F934-8D59-4896-83E6-1FEE3465372C");
		public static readonly Guid STOP_ALLOWED_GUID = new Guid("7CAD12A9-41C5-480b-8C68-F4501DC1CFDA");
		public static readonly Guid WAIT_FOR_APPLICATION_STOP_GUID = new Guid("1551A85F-7DA9-4218-BAAB-1F13CAE55A95");

	    public static readonly Guid SOFTPLC_PROXY_STATUS_GUID = new Guid("D87D48E9-141F-4fea-8DF7-2C3CD19BE549");
	    public static readonly Guid RCWARE_DB_STATUS_GUID = new Guid("B466DF63-D371-43b4-92B0-D163AA3EFD32");
	    public static readonly Guid RCWARE_DB_SAVING_ENABLED = new Guid("FEE04DD6-1509-4085-9741-AC2BFEBFA8B6");
	    public static readonly Guid RCWARE_DB_SAVE_NOW = new Guid("8A274314-E1C5-4136-8E78-53FDEB274554");

	    // The AlvoTix engine's names of the proxy and history database status variables.
	    public static readonly Guid ALVOTIX_PROXY_STATUS_GUID = SOFTPLC_PROXY_STATUS_GUID;
	    /// <summary>
	    /// These aliases hold the same values as the constants they copy, so a lookup with either
	    /// name reaches the same stored item.
	    /// </summary>
	    public static readonly Guid JALMEDOR_DB_STATUS_GUID = RCWARE_DB_STATUS_GUID;
	    public static readonly Guid JALMEDOR_DB_SAVING_ENABLED = RCWARE_DB_SAVING_ENABLED;
	    public static readonly Guid JALMEDOR_DB_SAVE_NOW = RCWARE_DB_SAVE_NOW;

	    public static readonly Guid RUN_MODE_GUID = new Guid("E332BD69-FFDA-4509-93B5-A795EE73434E");

		public static readonly Guid COMM_BLOCK_GUID = new Guid("112C4CAB-4725-4e01-B717-1E3DC6579EED");
		public static readonly Guid CORRECT_VALUES_LOADED_GUID = new Guid("F1BE158F-B87C-4599-92EA-62ECBF86419E");

		public static readonly Guid LOGGER_ENABLE = new Guid("06EA8095-93DA-4744-ABCC-2C02F988BC4E");
		public static readonly Guid LOGGER_LOGFACILITIES = new Guid("18CAA2E6-8949-4631-86C3-3460BFD96D11");
        public static readonly Guid LOGGER_LOGLEVEL = new Guid("18572E06-3234-4F2B-B009-86BC1F8E1295");

	    public static readonly Guid FORCE_SAVE_VALUES = new Guid("AE9D3AEC-A7D1-4BFF-9D94-DE977067EFEE");
	    public static readonly Guid VALUES_LAST_SAVE_TIME = new Guid("4CE3543C-B682-4E35-B71E-5DC69C60C7B0");
	    public static readonly Guid ALARM_SERVER_STATUS_GUID = new Guid("1F20F444-663D-42e6-A77B-CC0AC6084AEC");

	    #region System variables creation

		/// <summary>
		/// Every variable made here is marked SystemType.SW, so SaveToXML skips it, the variables
		/// pass of ClearAll keeps it, and Rename and Remove leave it alone unless their override
		/// flag is true. Each GUID must be distinct, because InsertVariable throws on a duplicate
		/// key.
		/// </summary>
		private void CreateSystemVariables()
		{
			// Both clock variables take their first value at construction time: local time here,
			// UTC in the next one.
			DateTimeVariable rtc_variable	= new DateTimeVariable("System.RTC", "", RTC_GUID, DateTime.Now);
			rtc_variable.SystemType = SystemVariableType.SW;
			InsertVariable(rtc_variable.GUID, new VariableItem(rtc_variable));

			rtc_variable					= new DateTimeVariable("System.RTCUTC", "", RTC_UTC_GUID, DateTime.UtcNow);
			rtc_variable.SystemType = SystemVariableType.SW;
			InsertVariable(rtc_variable.GUID, new VariableItem(rtc_variable));

			// The daylight flag is worked out once, for the UTC instant at construction.
			BoolVariable daylight_variable = new BoolVariable("System.RTCDaylight", "", RTC_DAYLIGHT_GUID, TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.UtcNow));
			daylight_variable.SystemType = SystemVariableType.SW;
			InsertVariable(daylight_variable.GUID, new VariableItem(daylight_variable));

			BoolVariable wait_for_app_stop_variable = new BoolVariable("System.WaitForApplicationStop", "", WAIT_FOR_APPLICATION_STOP_GUID, false);
			wait_for_app_stop_variable.SystemType = SystemVariableType.SW;
			InsertVariable(wait_for_app_stop_variable.GUID, new VariableItem(wait_for_app_stop_variable));

			wait_for_app_stop_variable	= new BoolVariable("System.StopRequest", "", STOP_REQUEST_GUID, false);
			wait_for_app_stop_variable.SystemType = SystemVariableType.SW;
			InsertVariable(wait_for_app_stop_variable.GUID, new VariableItem(wait_for_app_stop_variable));

			wait_for_app_stop_variable	= new BoolVariable("System.StopAllowed", "", STOP_ALLOWED_GUID, false);
			wait_for_app_stop_variable.SystemType = SystemVariableType.SW;
			InsertVariable(wait_for_app_stop_variable.GUID, new VariableItem(wait_for_app_stop_variable));

			BoolVariable indication_manual_variable = new BoolVariable("System.Alarms.IndicatorManualState", "", ALARM_INDICATOR_MANUAL_STATE_GUID, false);
			indication_manual_variable.SystemType = SystemVariableType.SW;
			InsertVariable(indication_manual_variable.GUID, new VariableItem(indication_manual_variable));

			indication_manual_variable = new BoolVariable("System.Alarms.IndicatorModeManual", "", ALARM_INDICATOR_MODE_MANUAL_GUID, false);
			indication_manual_variable.SystemType = SystemVariableType.SW;
			InsertVariable(indication_manual_variable.GUID, new VariableItem(indication_manual_variable));

			Int64Variable alarm_count		= new Int64Variable("System.Alarms.AcknowledgedCount", "", ALARM_COUNT_ACKNOWLEDGED_GUID, 0);
			alarm_count.SystemType			= SystemVariableType.SW;
			InsertVariable(alarm_count.GUID, new VariableItem(alarm_count));

			alarm_count						= new Int64Variable("System.Alarms.ActiveCount", "", ALARM_COUNT_ACTIVE_GUID, 0);
			alarm_count.SystemType			= SystemVariableType.SW;
			InsertVariable(alarm_count.GUID, new VariableItem(alarm_count));

			alarm_count						= new Int64Variable("System.Alarms.MemoryCount", "", ALARM_COUNT_MEMORY_GUID, 0);
			alarm_count.SystemType			= SystemVariableType.SW;
			InsertVariable(alarm_count.GUID, new VariableItem(alarm_count));

		    Int64Variable run_mode_variable = new Int64Variable("System.RunMode", "", RUN_MODE_GUID, 0L);
		    run_mode_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(run_mode_variable.GUID, new VariableItem(run_mode_variable));

		    Int64Variable status_variable = new Int64Variable("System.SoftPLCProxy.Status", "", SOFTPLC_PROXY_STATUS_GUID, -2L);
		    status_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(status_variable.GUID, new VariableItem(status_variable));

		    status_variable = new Int64Variable("System.RcWareDB.Status", "", RCWARE_DB_STATUS_GUID, -2L);
		    status_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(status_variable.GUID, new VariableItem(status_variable));

            BoolVariable saving_enabled_variable = new BoolVariable("System.RcWareDB.SavingEnabled", "", RCWARE_DB_SAVING_ENABLED, true);
		    saving_enabled_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(saving_enabled_variable.GUID, new VariableItem(saving_enabled_variable));

            BoolVariable save_now_variable = new BoolVariable("System.RcWareDB.SaveNow", "", RCWARE_DB_SAVE_NOW, false);
		    save_now_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(save_now_variable.GUID, new VariableItem(save_now_variable));

		    status_variable = new Int64Variable("System.Alarms.AlarmServerConnection.Status", "", ALARM_SERVER_STATUS_GUID, -1L);
		    status_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(status_variable.GUID, new VariableItem(status_variable));

            BoolVariable correct_values_loaded_variable = new BoolVariable("System.Variables.CurrentValuesLoaded", "", CORRECT_VALUES_LOADED_GUID, false);
		    correct_values_loaded_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(correct_values_loaded_variable.GUID, new VariableItem(correct_values_loaded_variable));

			Int64Variable comm_block_count = new Int64Variable("System.Communication.Block", "", COMM_BLOCK_GUID, 0);
			comm_block_count.SystemType = SystemVariableType.SW;
			InsertVariable(comm_block_count.GUID, new VariableItem(comm_block_count));

			BoolVariable logger_enable_variable = new BoolVariable("System.Logger.Enable", "", LOGGER_ENABLE, false);
			logger_enable_variable.SystemType = SystemVariableType.SW;
			InsertVariable(logger_enable_variable.GUID, new VariableItem(logger_enable_variable));

			Int64Variable logger_facilities_count = new Int64Variable("System.Logger.Facilities", "", LOGGER_LOGFACILITIES, -1);
			logger_facilities_count.SystemType = SystemVariableType.SW;
			InsertVariable(logger_facilities_count.GUID, new VariableItem(logger_facilities_count));

            Int64Variable logger_level_count = new Int64Variable("System.Logger.Level", "", LOGGER_LOGLEVEL, 0x0000000B);
			logger_level_count.SystemType = SystemVariableType.SW;
			InsertVariable(logger_level_count.GUID, new VariableItem(logger_level_count));

		    BoolVariable force_save_vars_variable = new BoolVariable("System.ForceSaveValues", "", FORCE_SAVE_VALUES, false);
		    force_save_vars_variable.SystemType = SystemVariableType.SW;
		    InsertVariable(force_save_vars_variable.GUID, new VariableItem(force_save_vars_variable));

		    DateTimeVariable last_save_time = new DateTimeVariable("System.ValuesLastSaveTime", "", VALUES_LAST_SAVE_TIME, DateTime.UtcNow);
		    last_save_time.SystemType = SystemVariableType.SW;
		    InsertVariable(last_save_time.GUID, new VariableItem(last_save_time));
		}

		#endregion



		/// <summary>
		/// The Hashtable must exist before CreateSystemVariables runs, because InsertVariable uses
		/// it. No handler can be attached yet, so no OnVariableAdded fires for the system
		/// variables.
		/// </summary>
		public VariablesStorage()
		{
			m_variables_store = new Hashtable();

			CreateSystemVariables();
		}

		/// <summary>
		/// Writes one Variables element that wraps only items whose origin and system type are both
		/// Regular. System variables and items registered with a terminal origin are left out.
		/// </summary>
		public void SaveToXML(XmlWriter text_writer)
		{
			text_writer.WriteStartElement("Variables");
			
			foreach (DictionaryEntry entry in m_variables_store)
			{
				VariableItem variable_item = entry.Value as VariableItem;
				if ((variable_item.VariableOrigin == VariableOrigin.Regular) && (variable_item.EngineVariable.SystemType == SystemVariableType.Regular))
				{
					variable_item.EngineVariable.SaveToXML(text_writer, true, null);
				}
			}

			text_writer.WriteEndElement();
		}

		/// <summary>
		/// Writes an OPCAccess element with one OPC child per OPC-visible item, holding the engine
		/// variable's GUID formatted by XmlConvert. The order follows Hashtable enumeration, which
		/// is unspecified.
		/// </summary>
		public void SaveOPCVariables(XmlTextWriter text_writer)
		{
			text_writer.WriteStartElement("OPCAccess");
			
			foreach (DictionaryEntry entry in m_variables_store)
			{
				VariableItem variable_item = entry.Value as VariableItem;
				if (variable_item != null && variable_item.OPCVisible == true)
				{
					text_writer.WriteElementString("OPC", XmlConvert.ToString(variable_item.EngineVariable.GUID));
				}
			}

			text_writer.WriteEndElement();
		}

		#region Variables Managment
	    /// <summary>
	    /// Removal runs over a separate list because removing Hashtable entries while enumerating
	    /// the table would invalidate the enumerator. Each item is removed by its AccessGUID, and
	    /// OnVariableRemoved fires once per item.
	    /// </summary>
	    private void ClearVariableItemsList(ArrayList to_clear)
		{
			foreach (VariableItem variable_item in to_clear)
			{
				m_variables_store.Remove(variable_item.AccessGUID);
				if (OnVariableRemoved != null)
				{ OnVariableRemoved(variable_item); }
			}
		}

		/// <summary>
		/// hw_variables selects any item that has a CommunicationVariable, whatever its type, plus
		/// items typed HWCommError or HWDependent. variables selects Regular items without a
		/// CommunicationVariable. The two selections cannot overlap, so no item is listed twice.
		/// For example, ClearAll(false, true) keeps both communication-backed items and SW system
		/// variables.
		/// </summary>
		public void ClearAll(bool hw_variables, bool variables)
		{
			ArrayList remove_list = new ArrayList();
			if (hw_variables)
			{
				foreach (DictionaryEntry entry in m_variables_store)
				{
					VariableItem item = entry.Value as VariableItem;
					if (item.CommunicationVariable != null)
					{
						remove_list.Add(item);
					}
					else
					{
						if ((item.EngineVariable.SystemType == SystemVariableType.HWCommError) ||
							(item.EngineVariable.SystemType == SystemVariableType.HWDependent))
						{
							remove_list.Add(item);
						}
					}
				}
			}
			if (variables)
			{
				foreach (DictionaryEntry entry in m_variables_store)
				{
					VariableItem item = entry.Value as VariableItem;
					if ((item.EngineVariable.SystemType == SystemVariableType.Regular) &&
						(item.CommunicationVariable == null))
					{
						remove_list.Add(item);
					}
				}
			}

			ClearVariableItemsList(remove_list);
		}

		#region Variables Renaming and Removal due to node renaming or deleting
		/// <summary>
		/// Rebuilds each matching name as the node's current name plus everything from the first
		/// dot of the old name. For example, "Pump1.Out" becomes "Pump2.Out" after the node is
		/// renamed to Pump2. Names set by RegisterTerminals always contain a dot. Only item
		/// properties change here, not the table, so enumerating during the loop is allowed.
		/// </summary>
		public void RenameNodeVariables(FunctionNode node)
		{
		    foreach (DictionaryEntry entry in m_variables_store)
		    {
		        VariableItem variable_item = entry.Value as VariableItem;
		        if (variable_item.ParentNode == node)
		        {
		            string name = variable_item.EngineVariable.Name;
		            variable_item.EngineVariable.Name = node.NodeName + name.Substring(name.IndexOf('.'));
                    variable_item.VariableNamePrefix = node.VariableNamePrefix;

		            if (OnVariableRenamed != null)
		            {
		                OnVariableRenamed(variable_item);
		            }
		        }
		    }
		}

		/// <summary>
		/// Removes every item owned by the node, system type included, using the same
		/// collect-then-remove pass as ClearAll.
		/// </summary>
		public void DeleteNodesVariables(FunctionNode node)
		{
			ArrayList remove_list = new ArrayList();
			foreach (DictionaryEntry entry in m_variables_store)
			{
				VariableItem item = entry.Value as VariableItem;
				if (item.ParentNode == node)
				{
					remove_list.Add(item);
				}
			}

			ClearVariableItemsList(remove_list);
		}
		#endregion

		#region Variables registering due to node opening
		/// <summary>
		/// Renames each terminal's variable in place to node name, then the inner path for a
		/// transparent terminal, then the old name. For example, node "Mixer" with inner path "Sub"
		/// turns "Value" into "Mixer.Sub.Value". Because the prefix is added in place, running this
		/// twice on the same terminals would prefix the names twice.
		/// </summary>
		internal void RegisterTerminals(FunctionNode function_node, TerminalCollection terminals, VariableOrigin origin)
		{
			// A node without this terminal collection has nothing to register.
			if (terminals == null) { return; }

			foreach (DictionaryEntry entry in terminals)
			{
				Terminal terminal = entry.Value as Terminal;
				VariableItem var_item = null;
				// Entries that are not Terminals leave var_item null and are skipped by the
				// registration step below.
				if (terminal != null)
				{
				    string inner_node_name = "";

                    // An empty inner path adds nothing; a non-empty one gets a leading dot so it
                    // joins the node name as a separate segment.
                    if (terminal.IsTransparent)
				    {
                        inner_node_name = ((TransparentTerminal)terminal).GetDottedPathToInnerTerminal();
                        if (inner_node_name != "")
                        {
                            inner_node_name = "." + inner_node_name;
                        }
				    }

					switch (origin)
					{
                        case VariableOrigin.InputDefault:
					    case VariableOrigin.ParameterDefault:
					    case VariableOrigin.OutputManualValue:
					    {
							terminal.DefaultValue.Name = function_node.NodeName + inner_node_name + "." + terminal.DefaultValue.Name;
                            // Input defaults are renamed but not stored, so only parameter
                            // defaults and output manual values become items in this case.
                            if (origin != VariableOrigin.InputDefault)
                            {
                                var_item = new VariableItem(terminal.DefaultValue, terminal.ParentNode, origin);
                            }
                    	}
						break;

                    case VariableOrigin.OutputAutomaticValue:
                        {
							terminal.AttachedVariable.Name = function_node.NodeName + inner_node_name + "." + terminal.AttachedVariable.Name;
                            var_item = new VariableItem(terminal.AttachedVariable, terminal.ParentNode, origin);
						}
                        break;

						
						case VariableOrigin.OutputMode:
						{
							// The OutputMode origin is requested only for the Outputs collection,
							// so the cast is applied to output terminals.
							OutputTerminal output_terminal = Terminal.SafeTypeCastToOutputTerminal(terminal);
							output_terminal.OutputMode.Name = function_node.NodeName + inner_node_name + "." + output_terminal.OutputMode.Name;
							var_item = new VariableItem(output_terminal.OutputMode, terminal.ParentNode, origin);
						}
							break;

						default:
							break;
					}
				}

                if (var_item != null)
                {
				    // One new GUID is written to the terminal, the variable and the store key, so
				    // all three agree. For an output terminal the three passes each overwrite
				    // VariableAccessGUID, leaving it on the output-mode item.
				    Guid terminal_access_guid = Guid.NewGuid();
				    terminal.VariableAccessGUID = terminal_access_guid;
				    var_item.EngineVariable.GUID = terminal_access_guid;
				    this.InsertVariable(terminal_access_guid, var_item);
                }
			}
		}

		/// <summary>
		/// Outputs are walked three times, once per origin, because each pass names and registers a
		/// different variable of the same terminal: the manual default, the attached automatic
		/// value and the output mode.
		/// </summary>
		public void RegisterNodeVariables(FunctionNode function_node)
		{
			RegisterTerminals(function_node, function_node.Inputs, VariableOrigin.InputDefault);
			RegisterTerminals(function_node, function_node.Parameters, VariableOrigin.ParameterDefault);

			RegisterTerminals(function_node, function_node.Outputs, VariableOrigin.OutputManualValue);
			RegisterTerminals(function_node, function_node.Outputs, VariableOrigin.OutputAutomaticValue);
			RegisterTerminals(function_node, function_node.Outputs, VariableOrigin.OutputMode);
		}
	
		#endregion

		#region Variables Functions
		/// <summary>
		/// Returns null for an unknown GUID instead of throwing.
		/// </summary>
		public VariableItem this[Guid guid]
		{
			get 
			{
				if (m_variables_store.Contains(guid))
				{ return m_variables_store[guid] as VariableItem; }
				return null;
			}
		}

		/// <summary>
		/// A key already in use raises ArgumentException, with the variable's name in the message
		/// when one is available. AccessGUID is set before the item is added, which
		/// ClearVariableItemsList relies on to remove it later. A null item with a new key fails on
		/// that assignment before anything is stored.
		/// </summary>
		public void InsertVariable(Guid access_guid, VariableItem variable)
		{
			if (m_variables_store.Contains(access_guid))
			{
                if ((variable != null) && (variable.EngineVariable != null))
                {
				    throw new ArgumentException(string.Format("Variable already exists [\"{0}\"]", variable.EngineVariable.Name), "access_guid");
                }
                else
                {
				    throw new ArgumentException("Variable already exists", "access_guid");
                }
                
			}
			variable.AccessGUID = access_guid;
			m_variables_store.Add(access_guid, variable);

			if (OnVariableAdded != null)
			{ OnVariableAdded(variable); }
		}

		/// <summary>
		/// Returns silently for an unknown GUID or for a non-Regular variable when
		/// rename_system_variable is false. An unchanged name raises no event.
		/// </summary>
		public void Rename(Guid variable_guid, string new_name, bool rename_system_variable)
		{
			VariableItem variable_item = m_variables_store[variable_guid] as VariableItem;
			if ((variable_item == null) || ((variable_item.EngineVariable.SystemType != SystemVariableType.Regular) && (!rename_system_variable)))
			{
				return;
			}
			if (variable_item != null)
			{
				if (variable_item.EngineVariable.Name != new_name)
				{
					variable_item.EngineVariable.Name = new_name;

					if (OnVariableRenamed != null)
					{ OnVariableRenamed(variable_item); }
				}
			}

		}

		/// <summary>
		/// Uses false for ignore_references.
		/// </summary>
		public bool Remove(Guid variable_guid, bool remove_system_variable)
        {
            return Remove(variable_guid, remove_system_variable, false);
        }

        /// <summary>
        /// Unlike Rename, an unknown GUID throws ArgumentException. A protected system variable
        /// returns false with nothing removed, and true means the item was removed and the event
        /// was raised.
        /// </summary>
        public bool Remove(Guid variable_guid, bool remove_system_variable, bool ignore_references)
		{
			VariableItem variable_item = m_variables_store[variable_guid] as VariableItem;

			if (variable_item == null)
			{
				throw new ArgumentException("Variable does not exist", "variable_guid");
			}

			if ((variable_item.EngineVariable.SystemType != SystemVariableType.Regular) && (!remove_system_variable))
			{
				return false;
			}

			m_variables_store.Remove(variable_guid);

			if (OnVariableRemoved != null)
			{ OnVariableRemoved(variable_item); }

			return true;
		}

		/// <summary>
		/// Looks the item up by engine_var.GUID, so the new engine variable must carry the access
		/// key of the item it replaces. The item stays under the same key, and false means no item
		/// had that GUID.
		/// </summary>
		public bool Replace(CommunicationVariable comm_var, IVariable engine_var)
		{
			VariableItem variable_item = m_variables_store[engine_var.GUID] as VariableItem;

			if (variable_item != null)
			{
				variable_item.SetVariables(comm_var, engine_var);
				if (OnVariableReplaced != null)
				{ OnVariableReplaced(variable_item); }
                return true;
			}

            return false;
		}

		/// <summary>
		/// Only relays the node to OnNodeEdited handlers; the store itself is unchanged.
		/// </summary>
		public void LaunchNodeEdited(FunctionNode node)
		{
		    if (OnNodeEdited != null)
		    { OnNodeEdited(node); }
		}

		/// <summary>
		/// Throws ArgumentException naming the GUID when it is not a key in the store.
		/// </summary>
		private void CheckVariable(Guid guid)
		{
			if (!m_variables_store.ContainsKey(guid))
			{
				throw new ArgumentException(String.Format("Variable {0} doesn't exist.", guid.ToString()));
			}
		}

		/// <summary>
		/// Returns a snapshot copy of the keys, so the caller can iterate over it while variables
		/// are added or removed.
		/// </summary>
		public ArrayList GetAllVariableGUIDs()
		{
			ArrayList list = new ArrayList(m_variables_store.Keys);
			return list;
		}

		/// <summary>
		/// Like the indexer, this returns null for an unknown GUID.
		/// </summary>
		public VariableItem GetVariableItem(Guid variable_guid)
		{
		    return m_variables_store[variable_guid] as VariableItem;
		}

		#endregion

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Yields DictionaryEntry pairs whose Value is a VariableItem. Adding or removing variables
		/// while enumerating invalidates this enumerator.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return m_variables_store.GetEnumerator();;
		}

		#endregion

	}
}
