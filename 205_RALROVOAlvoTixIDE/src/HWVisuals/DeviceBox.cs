/*
 * Ties a hardware device tool to the communication variables it exposes, and keeps those variables
 * registered in the data list of the channel the tool is associated with. The constructor either
 * asks the tool to create variables and registers them, or just reads the ones the tool already
 * holds. The edit dialog hands a copy of the variables and editor callbacks to the tool, then
 * SynchronizeConnectedVariables replays the added and removed lists against the channel data list.
 * m_connected_variables is the shared working list: several methods refresh it from the tool
 * before use, and the private AddVariablesToEngine overload works on whatever it currently holds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RT = RALROVO.JalmeDor.SCADA.Runtime.Shared;
using STDConfig = RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.IDE.MDIForms;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;


namespace RALROVO.AlvoTix.IDE.HWVisuals
{
	public class DeviceBox
	{
		string m_text;										// Text string, passed thru the constructor
		private IDeviceTool m_device_tool;
		/// <summary>
		/// Working list of this device's variables; refreshed from the tool in several methods and
		/// temporarily swapped out during synchronization.
		/// </summary>
		private List<RT.Data.CommunicationVariable> m_connected_variables;
		private STDConfig.AlvoTixChannels m_channels;
    private DriverEditorsManager m_driver_editors_manager;
    private HWVisualEditor m_parent_editor;

    public enum DeviceBoxBlockStatus {None, Some, All};

    public List<RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> ConnectedVariables
    {
      get {return m_connected_variables;}
    }

    public DriverEditorsManager DriverEditors
    {
      get {return m_driver_editors_manager; }
      // Forwards the new manager to the current device tool so both refer to the same one.
      set 
      {
        m_driver_editors_manager = value;
        if(m_device_tool != null)
          m_device_tool.DriverEditorsManager = m_driver_editors_manager;
      }
    }

    public IDeviceTool DeviceTool
    {
      get {return m_device_tool;}
      set {m_device_tool = value;}
    }

		public DeviceBox(IDeviceTool p_device_tool, STDConfig.AlvoTixChannels p_channels, DriverEditorsManager driver_editors_manager, HWVisualEditor p_parent_editor, bool create_variables) : base()
		{
      m_text = p_device_tool.DeviceName;
      m_parent_editor = p_parent_editor;
      m_device_tool = p_device_tool;
      m_channels = p_channels;
      m_driver_editors_manager = driver_editors_manager;

      m_connected_variables = new List<RT.Data.CommunicationVariable>();

      if(m_device_tool != null)
      {
        m_device_tool.Channels = m_channels;
        m_device_tool.DriverEditorsManager = m_driver_editors_manager;

        // Creation runs with every callback null and empty added/removed lists; the result is then
        // added to the channel data list without another read from the tool.
        if(create_variables)
        {
          //first create an empty instance of DeviceToolDelegates
          HelperEditDelegates edit_delegates = new HelperEditDelegates();
          edit_delegates.EditCommunicationVariable = null;
          edit_delegates.AddCommunicationVariable = null;
          edit_delegates.EditLinearInterpolation = null;
          edit_delegates.IsCommunicationVariableLocked = null;
          edit_delegates.CanDeleteCommunicationVariable = null;
          edit_delegates.AddedVariables = new List<RT.Data.CommunicationVariable>();
          edit_delegates.RemovedVariables = new List<RT.Data.CommunicationVariable>();

          RT.Data.CommunicationVariable[] variables = m_device_tool.CreateVariables(edit_delegates);
          if(variables != null)
          {
            m_connected_variables.AddRange(variables);
            this.AddVariablesToEngine(true, false);
          }
        }
        else
        {
          // Otherwise the tool's existing variables are adopted as they are, without touching the
          // data list.
          if(m_device_tool != null)
          {
            RT.Data.CommunicationVariable[] variables = m_device_tool.GetVariables();
            if(variables != null)
              m_connected_variables.AddRange(variables);
          }
        }
      }
		}

		// Build the dialog box and apply the values to the Device : return True if values changed
		public bool ShowDeviceDialog()
		{
      // The tool edits a copy of the array and reports changes through AddedVariables and
      // RemovedVariables. The result is true only when the associated channel's info is found
      // under its instance GUID, in which case the channel's variables are renamed after the edit.
      if(m_device_tool != null)
      {
        //list of the modified variables
        RT.Data.CommunicationVariable[] current_variables = new RT.Data.CommunicationVariable[m_connected_variables.Count];
        m_connected_variables.CopyTo(current_variables);

        //first create an empty instance of DeviceToolDelegates
        HelperEditDelegates edit_delegates = new HelperEditDelegates();
        edit_delegates.EditCommunicationVariable = new EditCommunicationVariableDelegate(HWEditor.EditCommunicationVariable);
        edit_delegates.AddCommunicationVariable = new AddCommunicationVariableDelegate(HWEditor.AddCommunicationVariable);
        // Lock checks go to the parent editor instance, while the other callbacks are static
        // HWEditor methods.
        edit_delegates.IsCommunicationVariableLocked = new IsCommunicationVariableLockedDelegate(m_parent_editor.IsCommunicationVariableLocked);
        edit_delegates.EditLinearInterpolation = new EditLinearInterpolationDelegate(HWEditor.EditLinearInterpolation);
        edit_delegates.CanDeleteCommunicationVariable = new CanDeleteCommunicationVariableDelegate(HWEditor.CanDeleteCommunicationVariable);
        edit_delegates.AddedVariables = new List<RT.Data.CommunicationVariable>();
        edit_delegates.RemovedVariables = new List<RT.Data.CommunicationVariable>();

        m_device_tool.EditVariables(current_variables, edit_delegates);

        // Must follow EditVariables, which fills the added and removed lists.
        this.SynchronizeConnectedVariables(edit_delegates);
        
        //if changed and image params changed
        if(m_device_tool.Channels != null && m_device_tool.AssociatedChannelTool != null)
        {
          STDConfig.AlvoTixChannels.ChannelInfo chann_info = m_device_tool.Channels[m_device_tool.AssociatedChannelTool.ChannelInstanceGUID] as STDConfig.AlvoTixChannels.ChannelInfo;
          if(chann_info != null)
          {
            chann_info.DataList.RenameChannelVariables();
            return true;
          }
        }
      }

			return false;
		}

    /// <summary>
    /// The working list is reused as the input of AddVariablesToEngine: it is swapped for a list
    /// holding only the removed variables, then only the added ones, so each engine call touches
    /// just the changed set. temp_var_list keeps the full list and is restored at the end. Example:
    /// list {A,B}, removed {B}, added {C}: B leaves the data list, C joins it, and the final list
    /// is {A,C}.
    /// </summary>
    private void SynchronizeConnectedVariables(HelperEditDelegates editDelegates)
    {
      //first remove or add variable to engine and also update connected variables list
      //update the DataList too
      List<RT.Data.CommunicationVariable> temp_var_list = m_connected_variables;
      m_connected_variables = new List<RT.Data.CommunicationVariable>();

      if(editDelegates.RemovedVariables.Count > 0)
      {
        foreach(RT.Data.CommunicationVariable removed_variable in editDelegates.RemovedVariables)
        {
          temp_var_list.Remove(removed_variable);
          m_connected_variables.Add(removed_variable);
        }

        // ignore_references is true, so removal skips the CanRemoveVariables check, and
        // get_current is false, so only the removed variables are taken out of the DataList.
        this.AddVariablesToEngine(false, false, true);
        // Cleared so the added variables below are not mixed with the removed ones.
        m_connected_variables.Clear();
      }

      if(editDelegates.AddedVariables.Count > 0)
      {
        m_connected_variables.AddRange(editDelegates.AddedVariables);
        temp_var_list.AddRange(editDelegates.AddedVariables);
        // get_current is false, so only the added variables are registered; ignore_references has
        // no effect when adding.
        this.AddVariablesToEngine(true, false, true);
      }

      m_connected_variables = temp_var_list;
    }

		// Build the dialog box description
		public string GetDescription()
		{
      // Passes a copy of the working list to the tool; with no tool the description is an empty
      // string.
      if(m_device_tool != null)
      {
        //get description for this device without a device description
        RT.Data.CommunicationVariable[] variables = new RT.Data.CommunicationVariable[m_connected_variables.Count];
        m_connected_variables.CopyTo(variables);
        return m_device_tool.GetDescription(variables);
      }
			return "";
		}

    /// <summary>Interpret OnDoubleClick event - show dialog - return True if values changed</summary>
    public bool OnDoubleClick()
    {
      // Opens the same dialog, so the result tells whether channel variable names were refreshed.
      return this.ShowDeviceDialog();
    }

    /// <summary>Intrepret the OnContextClick</summary>
    public bool OnContextClick()
    {
      return true;
    }

    /// <summary>Interpret the OnSingleClick event - display variables for the device</summary>
    public bool OnSingleClick()
    {
      // Lets the parent editor show this device's variables; the click is always reported as
      // handled.
      if(m_parent_editor != null)
        m_parent_editor.DeviceBoxClickedEvent(this);

      return true;
    }

    //returns false if device can't be removed or removing variables failed
    //else returns true
    private bool AddVariablesToEngine(bool p_add, bool get_current)
    {
      return AddVariablesToEngine(p_add, get_current, false);
    }

    /// <summary>
    /// Adds or removes the working list's variables in the data list of the channel whose instance
    /// GUID matches the tool's associated channel. With no associated channel or no channels it
    /// does nothing and returns true. get_current first reloads the list from the tool, but only
    /// when the tool returns an array. Returns false when removal is refused or a data-list Remove
    /// fails, and variables handled earlier in the loop stay changed.
    /// </summary>
    private bool AddVariablesToEngine(bool p_add, bool get_current, bool ignore_references)
    {
      if(m_device_tool.AssociatedChannelTool != null && m_channels != null)
      {
        //Find the channel
        foreach(System.Collections.DictionaryEntry dict_entry in m_channels)
        {
          STDConfig.AlvoTixChannels.ChannelInfo chann_info = dict_entry.Value as STDConfig.AlvoTixChannels.ChannelInfo;
          // Each channel entry is expected to hold a ChannelInfo, since the cast result is
          // dereferenced directly.
          if(chann_info.Channel.InstanceGUID == m_device_tool.AssociatedChannelTool.ChannelInstanceGUID)
          {
            RT.Data.CommunicationVariable[] variables = null;
            if(get_current)
              variables = m_device_tool.GetVariables();
            if(variables != null) //update only if some variables are there, otherwise devices will loose reference to their variables
            {
              m_connected_variables.Clear();
              m_connected_variables.AddRange(variables);
            }

            // Removal is checked up front unless ignore_references is set; CanRemoveVariables may
            // itself reload the working list from the tool.
            if(!p_add && !ignore_references && !CanRemoveVariables())
              return false;

            //add or remove, depending on p_add flag
            foreach(RT.Data.CommunicationVariable com_var in m_connected_variables)
            {
              // Variables already in the data list are not added twice, and missing ones are not
              // removed; a variable the parent editor reports as used by another device tool is
              // left untouched in both directions.
              if(p_add && !chann_info.DataList.Contains(com_var))
              {
                string device_name;
                if(!m_parent_editor.IsVariableInOtherDeviceTool(com_var, m_device_tool, out device_name))
                {
                  // New entries get a blocking definition named after the variable, with
                  // Guid.Empty and the NowAndGood runtime attributes.
                  chann_info.DataList.Add(com_var, new STDConfig.BlockingVariableDefinition(com_var.Name, Guid.Empty, RT.Data.RuntimeValueAttributes.NowAndGood));
                }
              }
              else if(!p_add && chann_info.DataList.Contains(com_var))
              {
                string device_name;
                if(!m_parent_editor.IsVariableInOtherDeviceTool(com_var, m_device_tool, out device_name))
                {
                  // ignore_references is passed on to the data list, and a failed remove stops the
                  // whole operation.
                  if(!chann_info.DataList.Remove(com_var, ignore_references))
                    return false;
                }
              }
            }
            // Only the first matching channel is processed.
            break; //channel found
          } //for...if...if
        } //for i channels
      }

      return true;
    }

    /// <summary>
    /// Reloads from the tool before removing, so the tool's current variables are the ones taken
    /// out.
    /// </summary>
    public bool RemoveVariablesFromEngine(bool ignore_references)
    {
      return this.AddVariablesToEngine(false, true, ignore_references);
    }

    /// <summary>
    /// Adds the working list as it stands, without asking the tool again.
    /// </summary>
    public bool AddVariablesToEngine()
    {
      return this.AddVariablesToEngine(true, false);
    }

    /// <summary>
    /// Linear search of the working list using the == operator on each entry.
    /// </summary>
    public bool HasVariable(RT.Data.CommunicationVariable p_com_var)
    {
      foreach(RT.Data.CommunicationVariable var in m_connected_variables)
      {
        if(var == p_com_var)
          return true;
      }
      return false;
    }
          
    /// <summary>
    /// Returns false if the parent editor refuses removal of the device's variables or any variable
    /// is not removable from the matching channel's data list, and true when there is no associated
    /// channel. The working list is reloaded from the tool first, as a side effect.
    /// </summary>
    public bool CanRemoveVariables()
    {
      if(m_device_tool.AssociatedChannelTool != null && m_channels != null)
      {
        //Find the channel
        foreach(System.Collections.DictionaryEntry dict_entry in m_channels)
        {
          STDConfig.AlvoTixChannels.ChannelInfo chann_info = dict_entry.Value as STDConfig.AlvoTixChannels.ChannelInfo;
          if(chann_info.Channel.InstanceGUID == m_device_tool.AssociatedChannelTool.ChannelInstanceGUID)
          {
            RT.Data.CommunicationVariable[] variables = null;
            variables = m_device_tool.GetVariables();
            if(variables != null) //update only if some variables are there, otherwise devices will loose reference to their variables
            {
              m_connected_variables.Clear();
              m_connected_variables.AddRange(variables);
            }

            if(!m_parent_editor.CanRemoveDeviceVariables(m_connected_variables))
              return false;

            foreach(RT.Data.CommunicationVariable com_var in m_connected_variables)
            {
              if(!chann_info.DataList.IsRemovable(com_var))
                return false;
            }
          } //for...if...if
        } //for i channels
      }

      return true;
    }

    /// <summary>
    /// Lets the tool replace the variables inside the data list that owns the first variable. The
    /// swap is accepted only when the tool returns the same count; old variables absent from the
    /// new list are then removed from that data list. Example: old {A,B}, new {A,C}: B is removed
    /// and the list becomes {A,C}. Returns false if removal is not allowed, the list is empty or
    /// starts with null, its owner is not a CommDataList, or the counts differ.
    /// </summary>
    internal bool ReplaceVariables()
    {
      if(this.CanRemoveVariables())
      {
        if(m_connected_variables.Count > 0 && m_connected_variables[0] != null)
        {
          STDConfig.CommDataList com_data_list = m_connected_variables[0].ParentStructure as STDConfig.CommDataList;
          if(com_data_list != null)
          {
            List<RT.Data.CommunicationVariable> new_variables = m_device_tool.ReplaceVariables(m_connected_variables.ToArray(), com_data_list);

            if(new_variables != null && m_connected_variables.Count == new_variables.Count)
            {
              foreach(RT.Data.CommunicationVariable variable in m_connected_variables)
              {
                if(!new_variables.Contains(variable))
                  com_data_list.Remove(variable);
              }

              m_connected_variables = new_variables;
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Null entries are ignored: any NotBlocked variable clears all_blocked, and any other status
    /// clears all_unblocked. Example: {Blocked, NotBlocked} gives Some. All is tested first, so a
    /// list holding only nulls reports All, and an empty list reports None.
    /// </summary>
    public DeviceBoxBlockStatus GetBlockStatus()
    {
      if(m_connected_variables.Count > 0)
      {
        bool all_blocked = true;
        bool all_unblocked = true;
        foreach(RT.Data.CommunicationVariable variable in m_connected_variables)
        {
          if(variable != null)
          {
            all_blocked = (variable.CommunicationBlock == RT.Data.CommunicationBlockStatus.NotBlocked) ? false : all_blocked;
            all_unblocked = (variable.CommunicationBlock != RT.Data.CommunicationBlockStatus.NotBlocked) ? false : all_unblocked;
          }
        }

        if(all_blocked)
          return DeviceBoxBlockStatus.All;
        else if(all_unblocked)
          return DeviceBoxBlockStatus.None;
        else return DeviceBoxBlockStatus.Some;
      }

      return DeviceBoxBlockStatus.None;
    }

		// Serializer methods

		// Save the box contents to an XML file for future use
		public bool SaveToXML(XmlTextWriter p_writer)
		{
      // Writes Text, then the channel GUID if there is one, then the variable GUIDs; LoadFromXML
      // reads the same element names.
      p_writer.WriteStartElement("Text");
      p_writer.WriteString(m_text);
      p_writer.WriteEndElement();

      if(m_device_tool.AssociatedChannelTool != null)
      {
        p_writer.WriteStartElement("AssociatedChannelTool.ChannelInstanceGUID");
        p_writer.WriteString(m_device_tool.AssociatedChannelTool.ChannelInstanceGUID.ToString());
        p_writer.WriteEndElement();
      }

      // The list is reloaded from the tool first so the saved GUIDs match what the tool holds.
      if(m_device_tool.HoldsVariables)
      {
        p_writer.WriteStartElement("CommunicationVariables");
        RT.Data.CommunicationVariable[] variables = m_device_tool.GetVariables();
        if(variables != null)
        {
          m_connected_variables.Clear();
          m_connected_variables.AddRange(variables);
        }
        foreach(RT.Data.CommunicationVariable com_var in m_connected_variables)
        {
          p_writer.WriteStartElement("CommunicationVariableGUID");
          p_writer.WriteString(com_var.GUID.ToString());
          p_writer.WriteEndElement();
        }
        p_writer.WriteEndElement();
      }

      return true;
    }

    // Load the contents of the box from an XML file
    //for custom load, first load known parameters, and then pass it
    //to the device to load its parameters
    public bool LoadFromXML(XmlNode p_node)
    {
      // Child elements are matched by name in any order and unknown ones are ignored; returns
      // false only when the node or its child list is null.
      if(p_node != null && p_node.ChildNodes != null)
      {
        foreach(XmlNode node in p_node.ChildNodes)
        {
          if(node.Name == "Text")
            m_text = node.InnerText;
          if(node.Name == "AssociatedChannelTool.ChannelInstanceGUID" && m_device_tool != null)
          {
            // The channel tool is resolved by the parent editor; a malformed GUID string makes the
            // Guid constructor throw.
            m_device_tool.AssociatedChannelTool = m_parent_editor.GetChannelToolByInstance(new Guid(node.InnerText));
          }
          if(node.Name == "CommunicationVariables")
          {
            foreach(XmlNode var_node in node.ChildNodes)
            {
              if(var_node.Name == "CommunicationVariableGUID")
                m_connected_variables.Add(m_parent_editor.GetCommunicationVariable(new Guid(var_node.InnerText)));
            }
          }
        } //foreach

        return true;
      }

      return false;
    }

		public override string ToString()
		{
			// Shows the tool's description, so a box without a tool displays an empty string.
			return this.GetDescription();
		}
	}
}
