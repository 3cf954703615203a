/*
 * Describes a four-relay digital output Modbus module to the editor framework, reporting fixed
 * identity strings and accepting only the Modbus update driver. Creating and editing variables is
 * handed to CommonFunctions, which gets the four relay labels, the module address as station
 * number and CreateVariable as the per-relay factory. Each relay becomes a read/write boolean
 * variable mapped to coil addresses offset from 64.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
  public class M200 : IDeviceTool
  {
    public static readonly Guid M200ToolGUID = new Guid("AC64DE18-2845-428d-8980-D991A7B11089");

    AlvoTixChannels m_channels;
    public IChannelTool m_associated_channel_tool;

    byte m_module_address;

    internal static bool AcceptsDriver(Guid driver_type_guid)
    {
      if (driver_type_guid == ModbusUpdateDriver.DriverGUID)
        return true;
      else
        return false;
    }

    /// <summary>
    /// The parameterless constructor gives module address 0.
    /// </summary>
    public M200() : this(0)
    {
    }

    /// <summary>
    /// One label per relay; the count of four here matches the relay count passed in
    /// CreateVariables and EditVariables.
    /// </summary>
    string[] m_module_descriptions = new string[] { "DO 1", "DO 2", "DO 3", "DO 4" };

    public M200(byte module_address)
    {
      m_module_address = module_address;
    }

    public Guid ToolGUID
    {
      get { return M200ToolGUID; }
    }

    public string DeviceDescription
    {
      get { return "4 DO (Relays)"; }
    }

    public string DeviceManufacturer
    {
      get { return "Caldelio-Modbus"; }
    }

    public string DeviceName
    {
      get { return "M200"; }
    }

    public IChannelTool AssociatedChannelTool
    {
      get { return m_associated_channel_tool; }
      set { m_associated_channel_tool = value; }
    }

    public AlvoTixChannels Channels
    {
      get { return m_channels; }
      set { m_channels = value; }
    }

    public DriverEditorsManager DriverEditorsManager
    {
      // Always null, and the setter discards any assigned value.
      get { return null; }
      set { }
    }

    public ISpecialTool SpecialTool
    {
      get { return null; }
    }

    public bool HoldsVariables
    {
      get { return true; }
    }

    public bool SupportsDriver(Guid driver_type_guid)
    {
      return AcceptsDriver(driver_type_guid);
    }

    public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
    {
      List<CommunicationVariable> _vars = CommonFunctions.ReplaceVariables(own_variables, data_list);
      // Passes periods of 5 and 10 seconds and read/write access to the shared helper for every
      // replaced variable.
      CommonFunctions.SetUpdatePeriodsAndAccess(_vars, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10),
        ValueAccess.ReadAccess | ValueAccess.WriteAccess);
      return _vars;
    }

    public string GetDescription(CommunicationVariable[] variables)
    {
      // DeviceName is appended directly after the shared description, with no separator.
      return CommonFunctions.GetDescription(variables) + DeviceName;
    }


    /// <summary>
    /// Called back by CommonFunctions.CreateVariables with a zero-based relay index, judging by the
    /// 4 - relay_num quantity below.
    /// </summary>
    private CommunicationVariable CreateVariable(byte station_number, int relay_num, string variable_name)
    {
      BoolCommunicationVariable _var = new BoolCommunicationVariable(variable_name, "",
        (ValueAccess.WriteAccess | ValueAccess.ReadAccess), false, Guid.NewGuid());


      ModbusHWAddress _comm = new ModbusHWAddress();
      _comm.StationNumber = station_number;
      _comm.ReadFunctionCode = FunctionCode.ReadCoilStatus;
      // The read covers the coils from this relay through the fourth: relay 0 reads 4 coils from
      // 64, and relay 3 reads 1 coil at 67.
      _comm.ReadStartingAddress = 64 + relay_num;
      _comm.ReadQuantityInputs = 4 - relay_num;
      _comm.WriteFunctionCode = FunctionCode.ForceMultipleCoils;
      // Writes start at the same coil that the read starts at.
      _comm.WriteStartingAddress = 64 + relay_num;
      _comm.BigEndian = false;
      _var.CommunicationParameters = _comm;
      // The first relay is polled every 5 seconds and the others every 10.
      if (relay_num == 0)
        _var.UpdatePeriod = TimeSpan.FromSeconds(5);
      else
        _var.UpdatePeriod = TimeSpan.FromSeconds(10);

      return _var;
    }


    public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
    {
      return CommonFunctions.CreateVariables(this, 4, CreateVariable, m_module_descriptions, true, false, false, false, m_module_address, helperEditMethods);
    }

    public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
    {
      CommonFunctions.EditVariables(this, variables, 4, m_module_descriptions, true, false, false, false, helperEditMethods, true);
    }

    public CommunicationVariable[] GetVariables()
    {
      return null;
    }

    public IDeviceTool VirtualClone()
    {
      // The clone keeps only the module address; channels and the associated channel tool are not
      // copied.
      M200 _new_tool = new M200(m_module_address);
      return _new_tool;
    }

    public bool Obsolete
    {
      get { return false; }
    }

    public IDeviceTool[] CreateDynamicTools()
    {
      return null;
    }
  }
}
