/*
 * Keeps the communication variables of one channel and mirrors each of them into an engine
 * VariablesStorage under the name "channel.variable". A variable can also get a block-mode
 * controller, an Int64 engine variable named "channel.variable_blk_mode", which is tracked in two
 * hashtables. The low two bits of the controller's value are synced with the hardware variable's
 * CommunicationBlock in both directions: through the value-changed handler one way, and through
 * the rename and initialize methods the other way. Add, Replace, Remove and the rename methods
 * keep the list, the store and both tables in step, and SaveToXML writes the list out as XML.
 */
using System;
using System.Collections;
using System.Xml;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.Engine.Shared.Configuration
{
	public class BlockingVariableDefinition
	{
		private string				m_hw_variable_name;
		private Guid				m_guid;
		private RuntimeValueAttributes	m_value_attributes;
		

		public BlockingVariableDefinition(string hw_variable_name, Guid guid, RuntimeValueAttributes val_attrs)
		{
			m_hw_variable_name = hw_variable_name;
			m_guid = guid;
			m_value_attributes = val_attrs;
		}

		/// <summary>
		/// On the first call with an empty GUID, a new GUID is generated and stored in the field,
		/// so later calls reuse it. The name joins the channel, the hardware variable name and
		/// "_blk_mode", for example "Line1" and "Temp" give "Line1.Temp_blk_mode".
		/// </summary>
		internal IVariable CreateEngineVariable(string channel_name, long val)
		{
			if (m_guid == Guid.Empty)
			{
				m_guid = Guid.NewGuid();
			}

			if (m_guid != Guid.Empty)
			{
				Int64Variable ret = new Int64Variable(channel_name + "." + m_hw_variable_name + "_blk_mode", "", m_guid, val);
				return(ret);
			}
			
			return (null);

		}
	}

	public class CommDataList : IEnumerable
	{
		private IDataUpdateChannel m_channel;
		private IDataUpdatingDriver m_Driver;
		private VariablesStorage m_variables_store;
		private ArrayList m_variables;
		/// <summary>
		/// Maps a controller's GUID to its CommunicationVariable, so the value-changed handler can
		/// find the hardware variable it controls.
		/// </summary>
		private Hashtable m_blocking_mode_to_hw_variable;
		/// <summary>
		/// Maps a CommunicationVariable to its controller IVariable. Lookups use "as IVariable", so
		/// a missing key and a null value are treated the same.
		/// </summary>
		private Hashtable m_hw_variable_to_blocking_mode;

		public CommDataList(IDataUpdateChannel channel, IDataUpdatingDriver driver, VariablesStorage variables_store)
		{
			m_channel = channel;
			m_Driver = driver;
			m_variables_store = variables_store;
			m_variables = new ArrayList();
			m_blocking_mode_to_hw_variable = new Hashtable();
			m_hw_variable_to_blocking_mode = new Hashtable();
		}

		public VariablesStorage Variables
		{
			get
			{
				return m_variables_store;
			}
		}

		public IDataUpdateChannel Channel
		{
			get => m_channel;
		}

		public IDataUpdatingDriver Driver
		{
			get
			{
				return m_Driver;
			}
		}

		/// <summary>
		/// Takes the raw value, with no selection and no transformation, and copies its value
		/// attributes onto the new engine variable.
		/// </summary>
		private IVariable GetEngineVariable(CommunicationVariable comm_var)
		{
			RuntimeValueAttributes attr;
			object value = comm_var.GetValue(ValueSelection.NoSelection, out attr, ValueTransformation.UseNone);
			IVariable ret = IVariable.CreateVariable(String.Format("{0}.{1}", m_channel.Name, comm_var.Name), comm_var.Unit, comm_var.GUID, comm_var.UnderlyingType, value);				

			ret.ValueAttrs = new ValueAttributes(comm_var.GetValueData(ValueSelection.NoSelection));

			return ret;
		}

		/// <summary>
		/// Returns the VariableItem inserted into the store, or null when there is no store. The
		/// variable is still appended to the list and parented in that case.
		/// </summary>
		public VariableItem Add(CommunicationVariable variable, BlockingVariableDefinition blocking_variable_definition)
		{
			VariableItem old_value = null;

			if (m_variables_store != null)
			{
				IVariable eng_var = GetEngineVariable(variable);
				m_variables_store.InsertVariable(variable.GUID, old_value = new VariableItem(eng_var, variable));

				// Create block controlling variable
				if (blocking_variable_definition != null)
				{
					// The variable's current CommunicationBlock becomes the controller's initial
					// value.
					IVariable engine_variable = blocking_variable_definition.CreateEngineVariable(m_channel.Name, (int)variable.CommunicationBlock);

					if (engine_variable != null)
					{
						m_variables_store.InsertVariable(engine_variable.GUID, new VariableItem(engine_variable,
													      "HWBlock", VariableOrigin.BLOCK_MODE_ENGINE_VARIABLE));
						
						engine_variable.OnVariableValueChanged += 
							new VariableValueChangedDelegate(blocking_mode_engine_variable_OnVariableValueChanged);

						// Hashtable.Add throws on a duplicate key, so one CommunicationVariable
						// can get at most one controller. A second Add of the same variable with a
						// definition throws after the store insertion has already happened.
						m_blocking_mode_to_hw_variable.Add(engine_variable.GUID, variable);
						m_hw_variable_to_blocking_mode.Add(variable, engine_variable);
					}
				}
			}

			variable.ParentStructure = this;
			m_variables.Add(variable);

			return old_value;
		}

		/// <summary>
		/// Picks the first free name. If "Temp-Copy" is taken, it tries "Temp-Copy0", "Temp-Copy1"
		/// and so on. Only names in this list are checked.
		/// </summary>
		public VariableItem CloneHWVariable(CommunicationVariable variable, bool new_guid)
		{
			CommunicationVariable clone = CommunicationVariable.CreateVariable(variable);

			if (this.ContainsName(variable.Name + "-Copy"))
			{
				int n = 0;
				while (this.ContainsName(variable.Name + "-Copy" + n.ToString()))
				{
					n++;
				}
				clone.Name = variable.Name + "-Copy" + n.ToString();
			}
			else
			{
				clone.Name = variable.Name + "-Copy";
			}

			if (new_guid)
			{
				clone.GUID = Guid.NewGuid();
			}

			// Passing Guid.Empty makes CreateEngineVariable generate a fresh GUID, so every clone
			// gets its own controller named after the clone.
			BlockingVariableDefinition bvd = new BlockingVariableDefinition(clone.Name, Guid.Empty,
											RuntimeValueAttributes.NowAndGood);
			
			return (this.Add(clone, bvd));
		}

		/// <summary>
		/// Does nothing unless old_variable is in the list. The new variable takes over the same
		/// position.
		/// </summary>
		public void Replace(CommunicationVariable old_variable, CommunicationVariable new_variable)
		{
			int item_index = this.m_variables.IndexOf(old_variable);

			if (item_index != -1)
			{
				new_variable.ParentStructure = this;
				m_variables[item_index] = new_variable;
				IVariable eng_variable = GetEngineVariable(new_variable);
				m_variables_store.Replace(new_variable, eng_variable);
				
				// Hashtable.Add throws if the key is already present, and that exception is
				// swallowed. The block-mode GUID lookup table is pointed at the new variable.
				try
				{
					IVariable blk_variable = m_hw_variable_to_blocking_mode[old_variable] as IVariable;
					if (blk_variable != null)
						m_blocking_mode_to_hw_variable[blk_variable.GUID] = new_variable;
					m_hw_variable_to_blocking_mode.Remove(old_variable);
					// For a variable without a controller, the new key is mapped to null.
					m_hw_variable_to_blocking_mode.Add(new_variable, blk_variable);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// True only when the store holds an item for the variable's GUID that has an engine
		/// variable.
		/// </summary>
		public bool IsRemovable(CommunicationVariable comm_variable)
		{
			if (comm_variable != null)
			{
				VariableItem item = m_variables_store[comm_variable.GUID];
				if (item == null)
				{
					return false;
				}
				IVariable variable = item.EngineVariable;
				
				return variable != null;
			}

			return false;
		}
		
		public bool Remove(CommunicationVariable comm_variable)
		{
			return Remove(comm_variable, false);
		}

		/// <summary>
		/// With force_remove the store check is skipped. It returns true even if the variable was
		/// not in the list.
		/// </summary>
		public bool Remove(CommunicationVariable comm_variable, bool force_remove)
		{
			if (force_remove || IsRemovable(comm_variable))
			{
				// In the first step, remove the variable
				m_variables.Remove(comm_variable);
				m_variables_store.Remove(comm_variable.GUID, false);

				// In the second step, remove the block controlling variable
				IVariable blk_controlling = m_hw_variable_to_blocking_mode[comm_variable] as IVariable;
				if (blk_controlling != null)
				{
					m_variables_store.Remove(blk_controlling.GUID, false);
					// The unsubscribe works with a new delegate instance because delegates compare
					// equal when they share the same target and method.
					blk_controlling.OnVariableValueChanged -=
						new VariableValueChangedDelegate(blocking_mode_engine_variable_OnVariableValueChanged);
					m_blocking_mode_to_hw_variable.Remove(blk_controlling.GUID);
				}
				m_hw_variable_to_blocking_mode.Remove(comm_variable);

				return true;
			}

			return false;
		}

		public bool Contains(CommunicationVariable comm_variable)
		{
			return m_variables.IndexOf(comm_variable) != -1;
		}

		/// <summary>
		/// With change_value, the controller is also reset to the low two bits of
		/// CommunicationBlock, for example 5 &amp; 3 = 1.
		/// </summary>
		private void RenameBlockControllingVariable(CommunicationVariable comm_var, bool change_value)
		{
			IVariable var = m_hw_variable_to_blocking_mode[comm_var] as IVariable;

			if (var != null)
			{
				m_variables_store.Rename(var.GUID,
					this.m_channel.Name + "." + comm_var.Name +
					"_blk_mode", false);
				
				if (change_value)
				{
					var.SetInt64Value((int)comm_var.CommunicationBlock & 3L, ValueAttributes.NowAndGood);
					var.CommitValue(false, true);
				}
			}
		}

		public void RenameChannelVariables()
		{
			// COMM ERROR
			m_variables_store.Rename(m_channel.InstanceGUID, "CommError." + m_channel.Name, true);

			// Priority Refresh
			try
			{
				// If looking up or renaming one of these channel-dependent GUIDs fails, for
				// instance for a missing or non-Guid entry, the failure is swallowed so the
				// remaining renames still run.
				Guid priority_refresh_guid = (Guid)m_channel.ChannelDependentGuids["PriorityRefresh"];
				m_variables_store.Rename(priority_refresh_guid, "PriorityRefresh." + m_channel.Name, true);
			}
			catch
			{
			}

			// Log port
			try
			{
				Guid priority_refresh_guid = (Guid)m_channel.ChannelDependentGuids["LogPortMonitor"];
				m_variables_store.Rename(priority_refresh_guid, "LogPortMonitor." + m_channel.Name, true);
			}
			catch
			{
			}

			// Log Port Format
			try
			{
				Guid priority_refresh_guid = (Guid)m_channel.ChannelDependentGuids["LogPortMonitor.Format"];
				m_variables_store.Rename(priority_refresh_guid, "LogPortMonitor.Format." + m_channel.Name, true);
			}
			catch
			{
			}

			// Log Port Circular Size
			try
			{
				Guid priority_refresh_guid = (Guid)m_channel.ChannelDependentGuids["LogPortMonitor.CircularSize"];
				m_variables_store.Rename(priority_refresh_guid, "LogPortMonitor.CircularSize." + m_channel.Name, true);
			}
			catch
			{
			}

			// Device variables
			foreach (CommunicationVariable comm_var in m_variables)
			{
				// The engine name follows the "channel.variable" pattern of GetEngineVariable, so
				// a channel rename reaches every device variable and its controller.
				m_variables_store.Rename(comm_var.GUID, m_channel.Name + "." + comm_var.Name, false);
				RenameBlockControllingVariable(comm_var, false);
			}
		}

		/// <summary>
		/// Does nothing if the store has no item for the variable's GUID. Otherwise it updates the
		/// engine name, the unit, the controller name and the controller value.
		/// </summary>
		public void ChangeNameAndUnit(CommunicationVariable comm_variable)
		{
			VariableItem vitem = m_variables_store[comm_variable.GUID];
			if (vitem != null)
			{
				m_variables_store.Rename(comm_variable.GUID, m_channel.Name + "." + comm_variable.Name, false);
				m_variables_store[comm_variable.GUID].EngineVariable.Unit = comm_variable.Unit;
				RenameBlockControllingVariable(comm_variable, true);
			}
		}

		/// <summary>
		/// A linear, case-sensitive match on the names of the variables in the list.
		/// </summary>
		public bool ContainsName(string variableName)
		{
			foreach (CommunicationVariable variable in m_variables)
			{
                if (variable.Name == variableName)
					return true;
			}
			return false;
		}

		public int Count
		{
			get
			{
				return m_variables.Count;
			}
		}


		public void InitializeBlockControllingVariables()
		{
			foreach (CommunicationVariable variable in m_variables)
			{
				if (variable != null)
				{
					IVariable blk_controlling = m_hw_variable_to_blocking_mode[variable] as IVariable;
					if (blk_controlling != null)
					{
						ValueAttributes val_attr;
						// Reads only to keep the current attributes, so the value can be
						// overwritten from CommunicationBlock without changing its quality.
						blk_controlling.GetInt64Value(out val_attr);

						blk_controlling.SetInt64Value((int)variable.CommunicationBlock & 3L, val_attr);
						blk_controlling.CommitValue(false, true);				
					}
				}
			}
		}

		public IVariable GetBlockingVariable(CommunicationVariable hw_variable)
		{
			return m_hw_variable_to_blocking_mode[hw_variable] as IVariable;
		}

		private static void SaveCommunicationParamsToXML(CommunicationVariable variable, XmlWriter writer)
		{
			if (variable.CommunicationParameters != null)
			{
				writer.WriteStartElement("CommParams");

				writer.WriteAttributeString("DriverGUID", XmlConvert.ToString(variable.CommunicationParameters.DriverGuid));
				variable.CommunicationParameters.SaveCommunicationParametersToXML(writer);
							
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Most elements are written only when they differ from a default: UPeriod when above 0,
		/// Blocks when non-zero, WriteHysteresis when not -1, K and KP when not 1, Q and QP when
		/// not 0. A reader must assume these defaults when an element is absent. DefaultCommError
		/// is always written, and it may be empty.
		/// </summary>
		private static void SaveVariableParameters(CommunicationVariable variable, Hashtable hw_variable_to_blocking_mode,
																				XmlWriter writer)
		{
			if (variable != null)
			{
				if (variable.UpdatePeriod.TotalMilliseconds > 0)
				{
					writer.WriteElementString("UPeriod", XmlConvert.ToString(variable.UpdatePeriod.TotalMilliseconds));
				}

				writer.WriteStartElement("DefaultCommError");
				if (variable.UseDefaultValueIfBadComm)
				{
					writer.WriteAttributeString("Use", XmlConvert.ToString(variable.UseDefaultValueIfBadComm));
				}

				if (variable.GetDefaultValueIfBadComm() != null)
				{
					writer.WriteString(variable.GetDefaultValueIfBadCommStringForStorage());
				}

				writer.WriteEndElement();

				writer.WriteElementString("Access", variable.Access.ToString());
				if ((int)variable.CommunicationBlock != 0)
				{
					writer.WriteElementString("Blocks", variable.CommunicationBlock.ToString());
				}
				if (variable.WriteHysteresis != -1)
				{
					writer.WriteElementString("WriteHysteresis", XmlConvert.ToString(variable.WriteHysteresis));
				}

				if (variable.MaximalWriteFrequency.TotalMilliseconds > 0)
				{
					writer.WriteElementString("MaxWriteFrequency", XmlConvert.ToString(variable.MaximalWriteFrequency.TotalMilliseconds));
				}

				if (variable.BoolNegated)
				{
					writer.WriteElementString("NEG", XmlConvert.ToString(true));
				}

				if (variable.KTransform != 1)
				{
					writer.WriteElementString("K", XmlConvert.ToString(variable.KTransform));
				}

				if (variable.QTransform != 0)
				{
					writer.WriteElementString("Q", XmlConvert.ToString(variable.QTransform));
				}

				if (variable.KPostTransform != 1)
				{
					writer.WriteElementString("KP", XmlConvert.ToString(variable.KPostTransform));
				}

				if (variable.QPostTransform != 0)
				{
					writer.WriteElementString("QP", XmlConvert.ToString(variable.QPostTransform));
				}

				if (variable.LinearInterpolationTransform != null)
				{
					variable.LinearInterpolationTransform.SaveToXML(writer);
				}

				if (hw_variable_to_blocking_mode != null)
				{
					IVariable blk_controlling = hw_variable_to_blocking_mode[variable] as IVariable;
					// The controller is saved only when it exists and has a non-empty GUID.
					if (blk_controlling != null && blk_controlling.GUID != Guid.Empty)
					{
						writer.WriteStartElement("BlockController");
						writer.WriteAttributeString("GUID", XmlConvert.ToString(blk_controlling.GUID));

						writer.WriteStartElement("Value");
						blk_controlling.ValueAttrs.SaveToXML(writer);
						writer.WriteEndElement();
				
						writer.WriteEndElement();
					}
				}
			}	
		}

		/// <summary>
		/// The controller map is passed in, but each stored value is read from the variable's own
		/// parent list. A variable whose parent is not a CommDataList gets an empty Value element.
		/// </summary>
		public static void SaveVariablesArray(XmlWriter writer, Hashtable hw_variable_to_blocking_mode, ArrayList comm_variables)
		{
			foreach (CommunicationVariable comm_var in comm_variables)
			{
				writer.WriteStartElement("Variable");
				writer.WriteAttributeString("Name", comm_var.Name);
				writer.WriteAttributeString("Unit", comm_var.Unit);
				writer.WriteAttributeString("Type", comm_var.UnderlyingType.ToString());
				writer.WriteAttributeString("GUID", XmlConvert.ToString(comm_var.GUID));

				CommDataList this_list = comm_var.ParentStructure as CommDataList;

				SaveCommunicationParamsToXML(comm_var, writer);
				SaveVariableParameters(comm_var, hw_variable_to_blocking_mode, writer);

				writer.WriteStartElement("Value");
				if (this_list != null && null != this_list.Variables)
				{
					VariableItem var_item = this_list.Variables[comm_var.GUID];

					if (var_item != null)
					{
						ValueAttributes val_attr = var_item.EngineVariable.ValueAttrs;
						writer.WriteElementString("Value", var_item.EngineVariable.GetStringForStorage());

						val_attr.RuntimeAttributes.SaveToXML(writer);
					}
				}
				writer.WriteEndElement();
			
				writer.WriteEndElement();
			}	
		}
		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_variables.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// This is the engine-to-hardware half of the sync. A controller value of 6 sets
		/// CommunicationBlock to 6 &amp; 3 = 2.
		/// </summary>
		private void blocking_mode_engine_variable_OnVariableValueChanged(RALROVO.EvaluationEngine.FBD.Variables.IVariable variable)
		{
			CommunicationVariable hw_var = m_blocking_mode_to_hw_variable[variable.GUID] as CommunicationVariable;
			if (hw_var != null && variable != null)
			{
				hw_var.CommunicationBlock = (CommunicationBlockStatus)(variable.GetInt64Value() & 3L);
			}
		}

		/// <summary>
		/// Wraps every variable in one element named by the caller.
		/// </summary>
		public void SaveToXML(String element_name, XmlWriter writer)
		{
			writer.WriteStartElement(element_name);

			SaveVariablesArray(writer, m_hw_variable_to_blocking_mode, m_variables);

			writer.WriteEndElement();
		}
	}
}
