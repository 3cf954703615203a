using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
  /// <summary>
  /// Represents the M700 counter module of the Caldelio programmable logical computer
  /// </summary>
  public class M700 : IDeviceTool
  {
	/// <summary>
	/// GUID of the tool for persistence
	/// </summary>
    public static readonly Guid M700ToolGUID = new Guid("9EE79E16-C1C9-414d-BB33-3AFC05D1B38E");

    AlvoTixChannels m_channels;
    /// <summary>
    /// This function is associated to the channel which has the HW interface sharing driver
    /// </summary>
    public IChannelTool m_associated_channel_tool = null;

    byte m_module_address;

	/// <summary>
	/// Constructor of the module with address 0
	/// </summary>
    public M700():this(0)
    {
    }
    /// <summary>
    /// There is one entry per counter value. Their order sets the input index passed to
    /// CreateVariable, and so the register address.
    /// </summary>
    string[] m_module_descriptions = new string[] { "CNT 1", "CNT 2", "Pulses in period",
      "Last period pulses", "Period duration"};
    /// <summary>
    /// The address given here becomes the station number of every variable created by this
    /// instance.
    /// </summary>
    public M700(byte module_address)
    {
      m_module_address = module_address;
    }
    #region IDeviceTool Members
    /// <summary>
    /// GUID of the tool for persistence
    /// </summary>
    public Guid ToolGUID
    {
      get { return M700ToolGUID; }
    }
    /// <summary>
    /// Gets a description of the type of devices that this tool handles
    /// </summary>
    public string DeviceDescription
    {
      get
      {
        return "2 Analog counters";
      }
    }
    /// <summary>
    /// Name of the device
    /// </summary>
    public string DeviceName
    {
      get
      {
        return "M700";
      }
    }
    /// <summary>
    /// Gets and sets the channel tool -the selected device manufacturer-
    /// that must exists when using this device.
    /// </summary>
    public IChannelTool AssociatedChannelTool
    {
      get
      {
        return m_associated_channel_tool;
      }
      set
      {
        m_associated_channel_tool = value;
      }
    }
    /// <summary>
    /// Gets a description of the manufacturer of the device
    /// </summary>
    public string DeviceManufacturer
    {
      get
      {
        return "Caldelio-Modbus";
      }
    }
    /// <summary>
    /// This property is not used as address is passed through constructor
    /// </summary>
    public AlvoTixChannels Channels
    {
      get
      {
        return m_channels;
      }
      set
      {
        m_channels = value;
      }
    }
    /// <summary>
    /// Gets or sets the driver editors manager - can be used for shared editors
    /// </summary>
    public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
    {
      get
      {
        // Always null, and any value that is set is discarded.
        return null;
      }
      set
      {
      }
    }
    public ISpecialTool SpecialTool
    {
      get { return null; }
    }

    /// <summary>
    /// True if the device storages Communication variables. False if it is used only to interconnect LocalVariables
    /// </summary>
    public bool HoldsVariables
    {
      get { return true; }
    }

    public bool SupportsDriver(Guid driver_type_guid)
    {
      // Driver compatibility is decided by the M200 rule, so this module accepts exactly the
      // drivers that M200 accepts.
      return M200.AcceptsDriver(driver_type_guid);
    }
    /// <summary>
    /// Method to be called after editing to assign valid IDs.
    /// </summary>
    /// <param name="own_variables"></param>
    /// <param name="data_list"></param>
    /// <returns>A list of variables that must be included inside the datalist</returns>
    public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
    {
      List<CommunicationVariable> list = CommonFunctions.ReplaceVariables(own_variables, data_list);
      // After IDs are replaced, periods and access are set again, so edits made in the GUI cannot
      // leave a value writable.
      CommonFunctions.SetUpdatePeriodsAndAccess(list, TimeSpan.FromSeconds(0),
        TimeSpan.FromSeconds(10), ValueAccess.ReadOnly);
      return list;
    }

    #region Editing Functions
    /// <summary>
    /// Gets a string description -normally used by the manufacturer- of what the variables do
    /// </summary>
    /// <param name="variables">Array of variables</param>
    /// <returns>Returns the description</returns>
    public string GetDescription(CommunicationVariable[] variables)
    {
      // The device name is appended after the shared description text.
      return CommonFunctions.GetDescription(variables) + DeviceName;
    }


    CommunicationVariable CreateVariable(byte station_number, int input_num, 
      string variable_name)
    {
      DoubleCommunicationVariable var =
        new DoubleCommunicationVariable(variable_name, "", ValueAccess.ReadOnly, 0, Guid.NewGuid());
      ModbusHWAddress address = new ModbusHWAddress();
      address.StationNumber = station_number;
      address.ReadFunctionCode = FunctionCode.Read_multiple_putput_registers_or_inputs;
      // Each input takes two registers, so input 0 starts at register 4, input 1 at 6 and input 4
      // at 12.
      address.ReadStartingAddress = 4 + 2 * input_num;
      // The quantity shrinks as the index grows, so every read ends at the same place: input 0
      // reads 5 values, input 4 reads 1.
      address.ReadQuantityInputs = 5 - input_num;
      address.AnalogType = AnalogType.Input;
      address.WriteFunctionCode = FunctionCode.Write_multiple_holding_registers;
      // The write start matches the read start, so both directions point at the same register pair
      // even though the variable is read-only.
      address.WriteStartingAddress = 4 + 2 * input_num;
      var.CommunicationParameters = address;
      // The first counter gets a zero period and every other value 10 seconds, the same split that
      // ReplaceVariables applies after editing.
      if (input_num == 0)
        ((CommunicationVariable)var).UpdatePeriod = System.TimeSpan.FromSeconds(0);
      else
        ((CommunicationVariable)var).UpdatePeriod = System.TimeSpan.FromSeconds(10);
      return var;
    }

    /// <summary>
    /// Creates the variables automatically
    /// </summary>
    /// <param name="helperEditMethods">Helper editing methods</param>
    public CommunicationVariable[] CreateVariables
      (HelperEditDelegates helperEditMethods)
    {
      // The count of 5 must match the length of m_module_descriptions, because each created
      // variable takes its name from that array by position.
      return CommonFunctions.CreateVariables(this, 5,
        new CreateVariableDelegate(CreateVariable), m_module_descriptions, false, false, true, false, m_module_address,
        helperEditMethods);
    }

    /// <summary>
    /// Shows the appropiate GUI to change variable names - do not allow any other change to variable
    /// </summary>
    /// <param name="variables">Variables to change</param>
    /// <param name="helperEditMethods">Helper editing methods</param>
    public void EditVariables(CommunicationVariable[] variables, 
      HelperEditDelegates helperEditMethods)
    {
      // This uses the same count, descriptions and flags as CreateVariables, so editing shows the
      // same five values that were created.
      CommonFunctions.EditVariables(this, variables, 5, m_module_descriptions,
        false, false, true, false, helperEditMethods, true);
      return;
    }

    /// <summary>
    /// Gets a copy of the variables currently in the GUI for an analisis by the engine
    /// </summary>
    /// <returns>The copy of the variables currently in the GUI</returns>
    public CommunicationVariable[] GetVariables()
    {
      // Always null, so callers must handle a null result.
      return null;
    }
    /// <summary>
    /// See IDeviceTool.VirtualClone documentation.
    /// </summary>
    /// <returns></returns>
    public IDeviceTool VirtualClone()
    {
      // Only the module address is copied into the clone. The channels and the associated channel
      // tool start unset again.
      M700 new_dev = new M700(this.m_module_address);
      return new_dev;
    }
    #endregion
    /// <summary>
    /// True if the device is obsolete
    /// </summary>
    public bool Obsolete
    {
      get
      {
        return false;
      }
    }
    /// <summary>
    /// returns the dynamic tools created based on this one
    /// </summary>
    /// <returns></returns>
    public IDeviceTool[] CreateDynamicTools()
    {
      // Always null, so this tool creates no dynamic tools.
      return null;
    }
    #endregion
    internal TransformationNodeWrapper[] GetTransformationWrappers()
    {
      TransformationNodeWrapper[] list = new TransformationNodeWrapper[1];
      // A single wrapper covers the full range of an unsigned 32-bit counter, from 0 to
      // 4294967295.
      list[0] = new TransformationNodeWrapper("0..4294967295",
        "", 0, null);
      return list;
    }
  }
}
