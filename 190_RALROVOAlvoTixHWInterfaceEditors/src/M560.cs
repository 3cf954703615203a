/*
 * Describes the M560/R560 module, which has eight analog inputs, and builds, edits, re-links and
 * labels its Modbus communication variables. CreateVariables passes the static CreateVariable
 * factory, the eight labels and the module address to CommonFunctions.CreateVariables.
 * EditVariables passes the same count and labels to the shared editor, so a variable's position
 * matches its input number. GetTransformationWrappers lists eight measurement-range entries.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.HW.Interface.Editors.Caldelio;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
  public class M560 : IDeviceTool
  {
    public static readonly Guid M560ToolGUID = new Guid("794B8AB9-8519-427b-9654-3739B5C5A26D");
    private AlvoTixChannels m_channels;

    public IChannelTool m_associated_channel_tool;

    /// <summary>
    /// Labels for the eight inputs, in input order; creation and editing both pass them with a
    /// count of 8, so index i names input i.
    /// </summary>
    string[] m_module_descriptions = new string[] {"AI 1", "AI 2",
                "AI 3", "AI 4", "AI 5",
                "AI 6", "AI 7", "AI 8"};

    /// <summary>
    /// The last used address of modbus module
    /// used to insert variables for this module as the driver was
    /// paralel silently.
    /// 
    /// don't save value to XML, its just to avoid asking
    /// 
    /// When creating variables use their Station number to separate them, 
    /// dont add any more boxes to previous station.
    /// </summary>
    private byte m_module_address;

    /// <summary>
    /// Starts with module address 0, which becomes the station number of the variables
    /// CreateVariables makes.
    /// </summary>
    public M560()
      : this(0) {

    }

    public M560(byte module_address) {
      m_module_address = module_address;
    }
 
    #region IDeviceTool Members

    public System.Guid ToolGUID {
      get { return M560ToolGUID; }
    }

    public string DeviceDescription {
      get { return "8 AI (Ohm, V, mA)"; }
    }

    public string DeviceName {
      get { return "M560/R560"; }
    }

    public IChannelTool AssociatedChannelTool {
      get { return m_associated_channel_tool; }
      set { m_associated_channel_tool = value; }
    }


    public string DeviceManufacturer {
      get { return "Caldelio-Modbus"; }
    }

    public AlvoTixChannels Channels {
      get { return m_channels; }
      set { m_channels = value; }
    }

    /// <summary>
    /// The getter always returns null and the setter drops its value, so a manager assigned here is
    /// not kept.
    /// </summary>
    public JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager {
      get { return null; }
      set {  }
    }
    #region ToolGroup implementation
    public ISpecialTool SpecialTool {
      get { return null; }
    }


    public bool HoldsVariables {
      get { return true; }
    }

    #endregion
    /// <summary>
    /// Vraci true, pokud driver ovladace je podporovan timto ovladacem
    /// </summary>
    /// <param name="driver_type_guid">GUID driveru</param>
    public bool SupportsDriver(Guid driver_type_guid) {
      // The answer comes from M200.AcceptsDriver, the same call the MA010 and MMIO tools make, so
      // all three accept the same drivers.
      return M200.AcceptsDriver(driver_type_guid);
    }

    /// <summary>
    /// Nahradi vlastni promenne promennymi z data_listu
    /// nahrazuje promenne podle toho jestli maji stejny name z data listu
    /// </summary>
    /// <param name="own_variables">Promenne tohoto ovladace</param>
    /// <param name="data_list">Data List, z kter√©ho se berou n√°hradn√≠ promenn√©.</param>
    /// <returns>List v¨ech promenn√Ωch, kter√© se nepodarilo nahradit</returns>
    public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list) {
      List<CommunicationVariable> unreplaced = CommonFunctions.ReplaceVariables(own_variables, data_list);
      // Only variables left unreplaced get the default periods of 0 s and 10 s and read access,
      // and they are also what the caller receives.
      CommonFunctions.SetUpdatePeriodsAndAccess(unreplaced, TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(10.0), ValueAccess.Read);
      return unreplaced;
    }

    /// <returns>Popisek odpovidajici dane skupine promennych</returns>
    public string GetDescription(CommunicationVariable[] variables) {
      // The device name is appended directly after the shared description text, with no separator
      // added here.
      return CommonFunctions.GetDescription(variables) + DeviceName;
    }

    /// <summary>
    /// Builds one read-only double variable for input input_num (0 to 7). Its read starts at input
    /// register 6 + input_num and runs to the last input, so input 0 reads 8 registers from 6 and
    /// input 7 reads 1 register at 13. The first input gets a 0 s update period and every other
    /// input 10 s.
    /// </summary>
    internal static CommunicationVariable CreateVariable(byte station_number, int input_num, string variable_name) {
      DoubleCommunicationVariable variable = new DoubleCommunicationVariable(variable_name, string.Empty, ValueAccess.Read, 0.0, Guid.NewGuid());
      ModbusHWAddress modbus_address = new ModbusHWAddress();
      modbus_address.StationNumber = station_number;
      modbus_address.ReadFunctionCode = FunctionCode.ReadInputRegister;
      modbus_address.ReadStartingAddress = (ushort)(6 + input_num);
      modbus_address.ReadQuantityInputs = (ushort)(8 - input_num);
      modbus_address.BigEndian = false;

      variable.CommunicationParameters = modbus_address;
      if (input_num == 0)
        variable.UpdatePeriod = TimeSpan.FromSeconds(0.0);
      else
        variable.UpdatePeriod = TimeSpan.FromSeconds(10.0);
      return variable;
    }
    public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
      return CommonFunctions.CreateVariables(
        this, 8, CreateVariable, m_module_descriptions, false, false, true, false,
        this.m_module_address, helperEditMethods);

    }
    public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
      CommonFunctions.EditVariables(this, variables, 8, m_module_descriptions, false, false, true, false,helperEditMethods,true);

    }

    public CommunicationVariable[] GetVariables() {
      return null;
    }
    #endregion

    #region IDeviceTool Members


    public IDeviceTool VirtualClone() {
      // The copy keeps only the module address; channels and the associated channel tool are left
      // unset.
      return new M560(m_module_address);
    }

    #endregion

    #region IDeviceTool Members

    public bool Obsolete {
      get { return false; }
    }

    #endregion

    #region IDeviceTool Members


    public IDeviceTool[] CreateDynamicTools() {
      return null;
    }

    #endregion

    /// <summary>
    /// Two sets of four entries. The first four name a range with a short code and a number from 2
    /// to 5. Entries 4 to 7 repeat those numbers in the same order, with a scaled user-transform
    /// label and an empty code, so nodes[i] and nodes[i + 4] share a number.
    /// </summary>
    internal static TransformationNodeWrapper[] GetTransformationWrappers() {
      TransformationNodeWrapper[] nodes = new TransformationNodeWrapper[8];

      nodes[0] = new TransformationNodeWrapper("0..10 (0..10 V)", "V0..10", 2, null);
      nodes[1] = new TransformationNodeWrapper("0..1600 (0..1600 Ohm)", "R0..1600", 3, null);
      nodes[2] = new TransformationNodeWrapper("0..20 (0..20 mA)", "mA-0..20", 4, null);
      nodes[3] = new TransformationNodeWrapper("0..5000 (0..5000 Ohm)", "R0..5000", 5, null);
      nodes[4] = new TransformationNodeWrapper("0..10000 user transform (0..10 V)", string.Empty, 2, null);
      nodes[5] = new TransformationNodeWrapper("0..16000 user transform (0..1600 Ohm)", string.Empty, 3, null);
      nodes[6] = new TransformationNodeWrapper("0..20000 user transform (0..20 mA)", string.Empty, 4, null);
      nodes[7] = new TransformationNodeWrapper("0..50000 user transform (0..5000 Ohm)", string.Empty, 5, null);

      return nodes;
    }
  }

}
