/*
 * Keeps the engine's variables in a hashtable keyed by access GUID, with each value a
 * VariableItem. The constructor seeds a fixed set of system variables. Function nodes then add
 * their terminal variables through RegisterNodeVariables, and callers find, rename, replace or
 * remove entries by GUID. Each add, rename, removal and replacement raises the matching event
 * synchronously on the calling thread, so listeners stay in step with the store. Bulk removals
 * (ClearAll, DeleteNodesVariables) first collect the items and only then delete them, because the
 * hashtable cannot be changed while it is being enumerated.
 */
using System;
using System.Collections;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
    /// <summary>
    /// Variables storage class.
    /// </summary>
    public class VariablesStorage : MarshalByRefObject, IEnumerable
    {
        /// <summary>
        /// Maps an access GUID to its VariableItem; InsertVariable also writes that same GUID into
        /// the item's AccessGUID, so key and item agree.
        /// </summary>
        private Hashtable m_variables_store;

        /// <summary>
        /// GUIDs given to the system variables built in CreateSystemVariables; each system variable
        /// is inserted under its own GUID.
        /// </summary>
        public static readonly Guid RTC_GUID;
        public static readonly Guid RTC_UTC_GUID;
        public static readonly Guid RTC_DAYLIGHT_GUID;
        public static readonly Guid ALARM_INDICATOR_MODE_MANUAL_GUID;
        public static readonly Guid ALARM_INDICATOR_MANUAL_STATE_GUID;
        public static readonly Guid ALARM_COUNT_ACTIVE_GUID;
        public static readonly Guid ALARM_COUNT_ACKNOWLEDGED_GUID;
        public static readonly Guid ALARM_COUNT_MEMORY_GUID;
        public static readonly Guid STOP_REQUEST_GUID;
        public static readonly Guid STOP_ALLOWED_GUID;
        public static readonly Guid WAIT_FOR_APPLICATION_STOP_GUID;

        /// <summary>
        /// Raised from InsertVariable, once the item is already in the store.
        /// </summary>
        public event VariableActionDelegate OnVariableAdded;
        public event VariableActionDelegate OnVariableRenamed;
        /// <summary>
        /// Raised from Remove and from ClearVariableItemsList after each removal, so listeners
        /// receive an item that is no longer stored.
        /// </summary>
        public event VariableActionDelegate OnVariableRemoved;
        public event VariableActionDelegate OnVariableReplaced;
        public event NodeActionDelegate OnNodeEdited;

        /// <summary>
        /// Constructor
        /// </summary>
        public VariablesStorage()
        {
            // The store has to exist before CreateSystemVariables calls InsertVariable.
            m_variables_store = new Hashtable();
            // Runs before any caller can subscribe to OnVariableAdded, so no add events are raised
            // for the system variables.
            CreateSystemVariables();
        }

        /// <summary>
        /// Create system variables for engine runtime.
        /// </summary>
        private void CreateSystemVariables()
        {
            // RTC (LOCAL)
            DateTimeVariable dtvar = new DateTimeVariable("System.RTC", string.Empty, RTC_GUID, DateTime.Now);
            // Marking it SW keeps it out of SaveToXML and out of ClearAll, and protects it in
            // Rename and Remove unless the caller passes the override flag.
            dtvar.SystemType = SystemVariableType.SW;
            InsertVariable(dtvar.GUID, new VariableItem(dtvar));

            // RTC (UTC)
            dtvar = new DateTimeVariable("System.RTCUTC", string.Empty, RTC_UTC_GUID, DateTime.UtcNow);
            dtvar.SystemType = SystemVariableType.SW;
            InsertVariable(dtvar.GUID, new VariableItem(dtvar));

            // RTC (Daylight)
            BoolVariable daylight_var = new BoolVariable("System.RTCDaylight", string.Empty, RTC_DAYLIGHT_GUID, TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.UtcNow));
            daylight_var.SystemType = SystemVariableType.SW;
            InsertVariable(daylight_var.GUID, new VariableItem(daylight_var));

            // Stop variables
            BoolVariable bool_var = new BoolVariable("System.WaitForApplicationStop", string.Empty, WAIT_FOR_APPLICATION_STOP_GUID, false);
            bool_var.SystemType = SystemVariableType.SW;
            InsertVariable(bool_var.GUID, new VariableItem(bool_var));

            bool_var = new BoolVariable("System.StopRequest", string.Empty, STOP_REQUEST_GUID, false);
            bool_var.SystemType = SystemVariableType.SW;
            InsertVariable(bool_var.GUID, new VariableItem(bool_var));

            bool_var = new BoolVariable("System.StopAllowed", string.Empty, STOP_ALLOWED_GUID, false);
            bool_var.SystemType = SystemVariableType.SW;
            InsertVariable(bool_var.GUID, new VariableItem(bool_var));

            // Alarms
            bool_var = new BoolVariable("System.Alarms.IndicatorManualState", string.Empty, ALARM_INDICATOR_MANUAL_STATE_GUID, false);
            bool_var.SystemType = SystemVariableType.SW;
            InsertVariable(bool_var.GUID, new VariableItem(bool_var));

            bool_var = new BoolVariable("System.Alarms.IndicatorModeManual", string.Empty, ALARM_INDICATOR_MODE_MANUAL_GUID, false);
            bool_var.SystemType = SystemVariableType.SW;
            InsertVariable(bool_var.GUID, new VariableItem(bool_var));

            Int64Variable int_var = new Int64Variable("System.Alarms.AcknowledgedCount", string.Empty, ALARM_COUNT_ACKNOWLEDGED_GUID, 0);
            int_var.SystemType = SystemVariableType.SW;
            InsertVariable(int_var.GUID, new VariableItem(int_var));

            int_var = new Int64Variable("System.Alarms.ActiveCount", string.Empty, ALARM_COUNT_ACTIVE_GUID, 0);
            int_var.SystemType = SystemVariableType.SW;
            InsertVariable(int_var.GUID, new VariableItem(int_var));

            int_var = new Int64Variable("System.Alarms.MemoryCount", string.Empty, ALARM_COUNT_MEMORY_GUID, 0);
            int_var.SystemType = SystemVariableType.SW;
            InsertVariable(int_var.GUID, new VariableItem(int_var));
        }

        /// <summary>
        /// Save variables to xml.
        /// </summary>
        /// <param name="text_writer"></param>
        public void SaveToXML(XmlWriter text_writer)
        {
            text_writer.WriteStartElement("Variables");

            // Hashtable order is not defined, so the order of the saved elements can change from
            // run to run.
            foreach (DictionaryEntry de in m_variables_store)
            {
                VariableItem item = (VariableItem)de.Value;
                // Only user SW variables (origin SW and SystemType None) are saved. Terminal, HW
                // and system variables are skipped.
                if (item.VariableOrigin == VariableOrigin.SW && item.EngineVariable.SystemType == SystemVariableType.None)
                    item.EngineVariable.SaveToXML(text_writer, true, null);
            }

            text_writer.WriteEndElement();
        }

        /// <summary>
        /// Save/Update OPC variables indicator
        /// </summary>
        /// <param name="text_writer"></param>
        public void SaveOPCVariables(XmlTextWriter text_writer)
        {
            text_writer.WriteStartElement("OPCAccess");

            foreach (DictionaryEntry de in m_variables_store)
            {
                VariableItem item = (VariableItem)de.Value;
                // Writes the engine variable's GUID. For terminal items RegisterTerminals makes
                // this equal to the access key.
                if (item != null && item.OPCVisible)
                    text_writer.WriteElementString("OPC", XmlConvert.ToString(item.EngineVariable.GUID));
            }

            text_writer.WriteEndElement();
        }

        /// <summary>
        /// Clear variables.
        /// </summary>
        /// <param name="to_clear"></param>
        private void ClearVariableItemsList( ArrayList to_clear )
        {
            // Removes each entry by its AccessGUID, which InsertVariable set equal to its key.
            foreach (VariableItem var in to_clear)
            {
                m_variables_store.Remove(var.AccessGUID);
                if (OnVariableRemoved != null)
                    OnVariableRemoved(var);
            }                        
        }

        /// <summary>
        /// Clear temporary variables and hw variables
        /// from variables list.
        /// </summary>
        public void ClearAll(bool hw_variables, bool variables)
        {
            // The items are collected first and removed afterwards, because removing from
            // m_variables_store inside its own foreach would break the enumeration.
            ArrayList items_to_clear = new ArrayList();

            // The HW pass selects every item with a communication variable, plus HWCommError and
            // HWDependent system variables that have none.
            if( hw_variables )
            {
                foreach (DictionaryEntry de in m_variables_store)
                {
                    // Every value in the store is assumed to be a VariableItem; a null here would
                    // throw on the next line.
                    VariableItem item = de.Value as VariableItem;

                    if( item.CommunicationVariable != null )
                        items_to_clear.Add(item);
                    else
                    {
                        if (
                            item.EngineVariable.SystemType == SystemVariableType.HWCommError ||
                            item.EngineVariable.SystemType == SystemVariableType.HWDependent
                        )
                        {
                            items_to_clear.Add(item);
                        }
                    }
                }
            }

            // The second pass only picks items with SystemType None and no communication variable.
            // The first pass picks only items that have a communication variable or an HW system
            // type, so the two sets never overlap and no item is removed twice. SW system
            // variables match neither pass, so they always stay.
            if (variables)
            {
                foreach (DictionaryEntry de in m_variables_store)
                {
                    VariableItem item = de.Value as VariableItem;
                    if (item.EngineVariable.SystemType == SystemVariableType.None && item.CommunicationVariable == null)
                        items_to_clear.Add(item); 
                }
            }
            
            ClearVariableItemsList(items_to_clear);
        }

        /// <summary>
        /// Rename node variables
        /// </summary>
        public void RenameNodeVariables(FunctionNode node)
        {
            // Only names and prefixes change, not keys, so changing them inside the enumeration is
            // allowed.
            foreach (DictionaryEntry de in m_variables_store)
            {
                VariableItem item = de.Value as VariableItem;
                if (item.ParentNode == node)
                {
                    string orig = item.EngineVariable.Name;
                    // Keeps everything from the first dot onward and swaps the node part. Example:
                    // "Add1.Out" becomes "Add2.Out" after the node is renamed to Add2. A name with
                    // no dot would give IndexOf -1 and make Substring throw.
                    item.EngineVariable.Name = node.NodeName + orig.Substring(orig.IndexOf('.'));
                    item.VariableNamePrefix = node.VariableNamePrefix;
                
                    if( OnVariableRenamed != null )
                        OnVariableRenamed(item);
                }                
            }
        }

        /// <summary>
        /// Delete node variables
        /// </summary>
        public void DeleteNodesVariables(FunctionNode node)
        {
            // Collects the items first, for the same enumeration reason as ClearAll.
            ArrayList items_to_clear = new ArrayList();

            foreach (DictionaryEntry de in m_variables_store)
            {
                VariableItem item = (VariableItem) de.Value  ;
                if (item.ParentNode == node)
                    items_to_clear.Add(item);                
            }

            ClearVariableItemsList(items_to_clear);
        }

        /// <summary>
        /// Internal routine for registering node terminals variables
        /// </summary>
        internal void RegisterTerminals(FunctionNode function_node, Terminals.TerminalCollection terminals, VariableOrigin origin)
        {
            if (terminals == null)
                return;

            foreach (DictionaryEntry de in terminals)
            {
                Terminals.Terminal terminal = (de.Value as Terminals.Terminal);
                VariableItem item = null;
                
                if (terminal != null)
                {
                    // For a transparent terminal, the path to its inner terminal goes between the
                    // node name and the variable name. Example: node "N1", path "A.B" and default
                    // "X" give "N1.A.B.X"; a plain terminal gives "N1.X".
                    string dotted_path = "";
                    if (terminal.IsTransparent)
                    {
                        dotted_path = (terminal as Terminals.TransparentTerminal).GetDottedPathToInnerTerminal();
                        if (dotted_path != "")
                            dotted_path = "." + dotted_path;
                    }

                    switch (origin)
                    {
                        case VariableOrigin.InputDefault:
                        case VariableOrigin.ParameterDefault:
                        case VariableOrigin.OutputManualValue:
                            terminal.DefaultValue.Name = function_node.NodeName + dotted_path + "." + terminal.DefaultValue.Name;
                            if (origin != VariableOrigin.InputDefault)
                                item = new VariableItem(terminal.DefaultValue, terminal.ParentNode, origin);
                            break;
                        case VariableOrigin.OutputAutomaticValue:
                            terminal.AttachedVariable.Name = function_node.NodeName + dotted_path + "." + terminal.AttachedVariable.Name;
                            item = new VariableItem(terminal.AttachedVariable, terminal.ParentNode, origin);
                            break;
                        case VariableOrigin.OutputMode:
                            // Assumes that terminals passed with OutputMode are output terminals;
                            // RegisterNodeVariables only passes Outputs for this origin.
                            Terminals.OutputTerminal out_terminal = Terminals.Terminal.SafeTypeCastToOutputTerminal(terminal);
                            out_terminal.OutputMode.Name = function_node.NodeName + dotted_path + "." + out_terminal.OutputMode.Name;
                            item = new VariableItem(out_terminal.OutputMode, terminal.ParentNode, origin);
                            break;
                    }
                }

                if (item != null)
                {
                    // A fresh GUID is stored in three places: the terminal, the engine variable
                    // and the store key. Any of them can then be used to find the item.
                    Guid access_guid = Guid.NewGuid();
                    terminal.VariableAccessGUID = access_guid;
                    item.EngineVariable.GUID = access_guid;
                    InsertVariable(access_guid, item);
                }
            }
        }

        /// <summary>
        /// Function node variable registration.
        /// </summary>
        /// <param name="function_node">Function node instance</param>
        public void RegisterNodeVariables(FunctionNode function_node)
        {
            RegisterTerminals(function_node, function_node.Inputs, VariableOrigin.InputDefault);
            RegisterTerminals(function_node, function_node.Parameters, VariableOrigin.ParameterDefault);
            RegisterTerminals(function_node, function_node.Outputs, VariableOrigin.OutputManualValue);
            RegisterTerminals(function_node, function_node.Outputs, VariableOrigin.OutputAutomaticValue);
            RegisterTerminals(function_node, function_node.Outputs, VariableOrigin.OutputMode);
        }

        /// <summary>
        /// Search for variable.
        /// </summary>
        /// <param name="guid">Variable access guid.</param>
        /// <returns>Returns found entity or null.</returns>
        public VariableItem this[Guid guid]
        {
            get
            {
                // Returns null for an unknown GUID instead of throwing.
                if (m_variables_store.Contains(guid))
                    return (m_variables_store[guid] as VariableItem);

                return null;                
            }
        }

        /// <summary>
        /// Insert variable into storage.
        /// </summary>
        /// <param name="access_guid"></param>
        /// <param name="variable"></param>
        public void InsertVariable(Guid access_guid, VariableItem variable)
        {
            // A duplicate key throws before anything is changed, and no event is raised.
            if (m_variables_store.Contains(access_guid))
                throw new ArgumentException("Variable already exists", "access_guid");

            // Overwrites any AccessGUID the item already had, so the key is the value that counts.
            variable.AccessGUID = access_guid;
            m_variables_store.Add(access_guid, variable);

            if (OnVariableAdded != null)
                OnVariableAdded(variable);
        }

        /// <summary>
        /// Rename.
        /// </summary>
        /// <param name="variable_guid"></param>
        /// <param name="new_name"></param>
        public void Rename(Guid variable_guid, string new_name, bool rename_system_variable)
        {
            // The Hashtable indexer returns null for a missing key, so an unknown GUID makes this
            // method do nothing.
            VariableItem item = m_variables_store[variable_guid] as VariableItem;
            // System variables keep their names unless rename_system_variable is true.
            if (item != null && (item.EngineVariable.SystemType != SystemVariableType.None) && (rename_system_variable == false))
                return;

            // Setting the same name again raises no event.
            if (item != null && item.EngineVariable.Name != new_name)
            {
                item.EngineVariable.Name = new_name;
                if (OnVariableRenamed != null)
                    OnVariableRenamed(item);
            }
        }

        /// <summary>
        /// Remove variable from storage.
        /// </summary>
        /// <param name="variable_guid"></param>
        /// <param name="remove_system_variable">Remove system variable.</param>
        /// <returns>Returns true if variable has been removed.</returns>
        public bool Remove(Guid variable_guid, bool remove_system_variable)
        {
            // Calls the three-argument overload with ignore_references set to false.
            return Remove(variable_guid, remove_system_variable, false);
        }

        /// <summary>
        /// Remove variable from storage.
        /// </summary>
        /// <param name="variable_guid"></param>
        /// <param name="remove_system_variable">Remove system variable.</param>
        /// <returns>Returns true if variable has been removed.</returns>
        public bool Remove(Guid variable_guid, bool remove_system_variable, bool ignore_references )
        {
            VariableItem item = m_variables_store[variable_guid] as VariableItem;
            // Unlike Rename, an unknown GUID throws here.
            if (item == null)
                throw new ArgumentException("Variable does not exist", "variable_guid");

            // A protected system variable stays in place and the method returns false; only on a
            // real removal does it return true.
            if ((item.EngineVariable.SystemType != SystemVariableType.None) && (remove_system_variable == false))
                return false;

            m_variables_store.Remove(variable_guid);
            if (OnVariableRemoved != null)
                OnVariableRemoved(item);
            return true;
        }

        /// <summary>
        /// Replace variable.
        /// </summary>
        /// <param name="comm_var">Communication variable.</param>
        /// <param name="engine_var">Logical variable.</param>
        /// <returns>True on success.</returns>
        public bool Replace(CommunicationVariable comm_var, IVariable engine_var)
        {
            // The entry is looked up by the new engine variable's GUID, so that GUID must match
            // the existing key. The access key and AccessGUID do not change.
            VariableItem item = m_variables_store[engine_var.GUID] as VariableItem;
            if (item != null)
            {
                // Both variables are replaced together, even when comm_var is null.
                item.SetVariables(comm_var, engine_var);
                if (OnVariableReplaced != null)
                    OnVariableReplaced(item);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Notify variables storage that node has been edited.
        /// </summary>
        /// <param name="node"></param>
        public void LaunchNodeEdited(FunctionNode node)
        {
            if (OnNodeEdited != null)
                OnNodeEdited(node);
        }

        /// <summary>
        /// Internal method for variable check /GUID/.
        /// </summary>
        /// <param name="guid"></param>
        private void CheckVariable(Guid guid)
        {
            // Throws with the GUID in the message when the store has no such key.
            if (m_variables_store.ContainsKey(guid) == false)
                throw new ArgumentException(string.Format("Variable {0} doesn't exist.", guid.ToString()));
        }

        /// <summary>
        /// Get all variable guids from storage.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAllVariableGUIDs()
        {
            // Returns a copied list of keys, so a caller can remove variables while going through
            // it.
            return new ArrayList(m_variables_store.Keys);
        }
               
        public VariableItem GetVariableItem(Guid variable_guid)
        {
            // Returns null for an unknown GUID, like the indexer.
            return m_variables_store[variable_guid] as VariableItem;
        }

        public IEnumerator GetEnumerator()
        {
            // Yields DictionaryEntry pairs (Guid key, VariableItem value), not VariableItems, in
            // no defined order.
            return m_variables_store.GetEnumerator();
        }

    } // end of VariablesStorage
}
