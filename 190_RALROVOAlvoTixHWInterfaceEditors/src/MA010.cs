/*
 * Describes the MA010 alarm module, with eight coil inputs that are read and seven coil outputs
 * that can be written: six alarms and a beeper-forbidden bit. CreateVariables builds all fifteen
 * through CreateVariable in a fixed layout, inputs at 0 to 7 and outputs at 8 to 14. EditVariables
 * depends on that layout, and ReplaceVariables depends on the write function code set for outputs.
 * EditVariables shows Alarm010EditorForm filled from the variables. It writes names, one station
 * number and transformation settings back only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.HW.Interface.Editors.Caldelio;
using System.Windows.Forms;


namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
  public class MA010 : IDeviceTool
  {
    public static readonly Guid MA010ToolGUID = new Guid("79B2CB1F-2986-4391-9D30-33739B750C53");
    private AlvoTixChannels m_channels;

    public IChannelTool m_associated_channel_tool;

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
    /// Module address 0 becomes the station number of new variables unless the other constructor
    /// supplies one.
    /// </summary>
    public MA010()
      : this(0) {

    }

    public MA010(byte module_address) {
      m_module_address = module_address;
    }

    #region IDeviceTool Members

    public System.Guid ToolGUID {
      get { return MA010ToolGUID; }
    }

    public string DeviceDescription {
      get { return "8 DI, 6 Alarm DO, Beeper"; }
    }

    public string DeviceName {
      get { return "MA010"; }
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
      // Same driver check as the M560 and MMIO tools.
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
      // Variables that could not be replaced get the default update periods, 0 s and 10 s, and
      // read access; the outputs keep the write access CreateVariable gives them.
      List<CommunicationVariable> unreplaced = CommonFunctions.ReplaceVariables(own_variables, data_list);
      CommonFunctions.SetUpdatePeriodsAndAccess(unreplaced, TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(10.0), ValueAccess.Read);
      foreach (CommunicationVariable variable in unreplaced) {
        // An output is recognised by the ForceMultipleCoils write code, which CreateVariable sets
        // only in its output branch.
        if ((variable.CommunicationParameters as ModbusHWAddress).WriteFunctionCode == FunctionCode.ForceMultipleCoils)
          variable.Access = ValueAccess.Write;
      }
      return unreplaced;
    }

    /// <returns>Popisek odpovidajici dane skupine promennych</returns>
    public string GetDescription(CommunicationVariable[] variables) {
      return CommonFunctions.GetDescription(variables) + DeviceName;
    }
    /// <summary>
    /// Inputs and outputs are each numbered from 0, so variableNumber alone does not tell the
    /// block; input picks both the access and the coil range.
    /// </summary>
    CommunicationVariable CreateVariable(bool input, byte station_number, int variableNumber, string variable_name) {
      BoolCommunicationVariable variable = new BoolCommunicationVariable(variable_name, string.Empty, input ? ValueAccess.Read : ValueAccess.Write, false, Guid.NewGuid());
      ModbusHWAddress modbus_address = new ModbusHWAddress();
      modbus_address.StationNumber = station_number;
      modbus_address.BigEndian = false;
      variable.CommunicationParameters = modbus_address;

      // DI, inputs
      if (input) {
        modbus_address.ReadFunctionCode = FunctionCode.ReadCoilStatus;

        // Each input read runs from its own coil to the end of the block: DI 1 (0) reads 8 coils
        // from 64, DI 8 (7) reads one coil at 71.
        modbus_address.ReadStartingAddress = (ushort)(64 + variableNumber);
        modbus_address.ReadQuantityInputs = (ushort)(8 - variableNumber);
      } else { // DO outputs
        modbus_address.ReadFunctionCode = FunctionCode.ReadCoilStatus;

        // Outputs read and write the same coil, 96 + variableNumber, so Alarm 1 is written at 96
        // and the beeper entry (6) at 102.
        modbus_address.ReadStartingAddress = (ushort)(96 + variableNumber);
        modbus_address.ReadQuantityInputs = (ushort)(8 - variableNumber);
        modbus_address.WriteFunctionCode = FunctionCode.ForceMultipleCoils;
        modbus_address.WriteStartingAddress = (ushort)(96 + variableNumber);
      }

      // The first entry of each block gets a shorter period, 0 s for DI 1 and 5 s for Alarm 1;
      // every later variable gets 10 s.
      if (variableNumber == 0)
        variable.UpdatePeriod = input ? TimeSpan.FromSeconds(0.0) : TimeSpan.FromSeconds(5.0);
      else
        variable.UpdatePeriod = TimeSpan.FromSeconds(10.0);
      return variable;
    }
    public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
      string[] names_for_inputs = new string[] { "DI 1", "DI 2", "DI 3", "DI 4", "DI 5", "DI 6", "DI 7", "DI 8" };
      string[] names_for_outputs = new string[] { "Alarm 1", "Alarm 2", "Alarm 3", "Alarm 4", "Alarm 5", "Alarm 6", "Beeper forbidden" };
      // Fifteen slots: indices 0 to 7 hold the inputs and 8 to 14 the outputs, the layout
      // EditVariables reads and writes back by index.
      CommunicationVariable[] variables = new CommunicationVariable[8 + 7];
      for (int i = 0; i < 8; i++) {
        variables[i] = CreateVariable(true, m_module_address, i, names_for_inputs[i]);
      }
      for (int i = 0; i < 7; i++) {
        variables[i + 8] = CreateVariable(false, m_module_address, i, names_for_outputs[i]);
      }
      return variables;

    }
    /// <summary>
    /// Copies one variable's write settings into row index of a limits panel. The frequency box
    /// shows the maximal write frequency in seconds and is ticked when it is above 0. The
    /// hysteresis box is ticked unless the value is -1. The measurement type and negation follow
    /// the variable. A null variable leaves the row as it is.
    /// </summary>
    private void SetWriteLimitControls(CommunicationVariable comm_var, ModbusWriteLimitationsAndTransforms write_limits, int index) {
      if (comm_var != null) {
        write_limits.m_nm_frequencies[index].Value = comm_var.MaximalWriteFrequency.TotalSeconds;
        write_limits.m_chk_freq[index].Checked = comm_var.MaximalWriteFrequency.TotalSeconds > 0;
        write_limits.m_nm_hysteresies[index].Value = comm_var.WriteHysteresis;
        write_limits.m_chk_hysteresis[index].Checked = comm_var.WriteHysteresis != -1;
        if (comm_var != null)
          CommonFunctions.SelectMeasurementType(write_limits.m_trans_combos[index], comm_var.CommunicationParameters as ModbusHWAddress);
        write_limits.m_chk_negate[index].Checked = comm_var.BoolNegated;
      }
    }
    public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
      using (Alarm010EditorForm frm = new Alarm010EditorForm(variables, helperEditMethods)) {
        // The dialog starts with the station number of the first variable, taken as the address of
        // the whole module.
        frm.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);
        for (byte i = 0; i < 8; i++) {
          frm.m_di_tbs[i].Text = variables[i].Name;
          SetWriteLimitControls(variables[i], frm.writeLimitsDI, i);
        }
        for (byte i = 0; i < 7; i++) {
          frm.m_do_tbs[i].Text = variables[8 + i].Name;
          SetWriteLimitControls(variables[8 + i], frm.writeLimitsDO, i);
        }

        // No variable changes if the dialog is cancelled; on OK the single address from the form
        // replaces the station of all fifteen.
        if (frm.ShowDialog() == DialogResult.OK) {
          byte module_address = (byte)frm.nmModuleAddress.Value;
          for (byte i = 0; i < 8; i++) {
            (variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
            variables[i].Name = frm.m_di_tbs[i].Text;
            // false is passed here and for the outputs below; of the tools shown, only the MMIO
            // analog inputs pass true.
            frm.writeLimitsDI.SetupTransformations(this, variables[i], i, false);
          }
          for (byte i = 0; i < 7; i++) {
            (variables[8 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
            variables[8 + i].Name = frm.m_do_tbs[i].Text;
            frm.writeLimitsDO.SetupTransformations(this, variables[8 + i], i, false);

          }


        }
      }
    }

    public CommunicationVariable[] GetVariables() {
      return null;
    }
    #endregion

    #region IDeviceTool Members


    /// <summary>
    /// Only the module address carries over to the copy.
    /// </summary>
    public IDeviceTool VirtualClone() {
      return new MA010(m_module_address);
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
  }
}
