/*
 * Describes the MMIO/RMIO combined Modbus module, with seventeen variables: seven relay outputs,
 * four digital inputs, four analog inputs and two analog outputs. CreateVariables builds them
 * inline in that order, at indices 0 to 6, 7 to 10, 11 to 14 and 15 to 16. Each variable gets its
 * own coil or register block on the station held in m_ModuleAddress. EditVariables uses the same
 * index layout to fill MMIOBoxEditorForm. After OK it writes names, one station number and
 * transformation settings back, then calls CommonFunctions.ShowAccessToRangeSettings. Unlike the
 * M560 and MA010 tools, ReplaceVariables here does no matching and returns null.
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
  public class MMIO : IDeviceTool
  {
    public static readonly System.Guid MMIOToolGUID = new Guid("511C71B0-CF9A-4edf-B802-3CAF608D314A");
    private AlvoTixChannels m_Channels;
    public IChannelTool m_AssociatedChannelTool;
    /// <summary>
    /// Station number given to every variable CreateVariables makes; it is 0 from the default
    /// constructor and is passed on by VirtualClone.
    /// </summary>
    private byte m_ModuleAddress;

    public MMIO()
      : this(0) {

    }

    public MMIO(byte module_address) {
      m_ModuleAddress = module_address;
    }

    #region IDeviceTool Members

    public System.Guid ToolGUID {
      get { return MMIOToolGUID; }
    }

    public string DeviceDescription {
      get { return "MMIO Combined module (7 DO, 4 DI, 4 AI, 2 AO)"; }
    }

    public string DeviceManufacturer {
      get { return "Caldelio-Modbus"; }
    }

    public string DeviceName {
      get { return "MMIO/RMIO"; }
    }

    public IChannelTool AssociatedChannelTool {
        get { return m_AssociatedChannelTool; }
        set { m_AssociatedChannelTool = value; }
    }

    public AlvoTixChannels Channels {
        get { return m_Channels; }
        set { m_Channels = value; }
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
      return null;
    }

    /// <returns>Popisek odpovidajici dane skupine promennych</returns>
    public string GetDescription(CommunicationVariable[] variables) {
      return CommonFunctions.GetDescription(variables) + DeviceName;
    }

    public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
      // 17 = 7 DO + 4 DI + 4 AI + 2 AO; the index offsets 7, 11 and 15 used below and in
      // EditVariables follow from these counts.
      int variable_count = 17;
      CommunicationVariable[] variables = new CommunicationVariable[variable_count];

      byte module_address = m_ModuleAddress;
      // DO, Relay outputs
      for (byte i = 0; i < 7; i++) {
        BoolCommunicationVariable variable = new BoolCommunicationVariable("DO " + (i + 1).ToString(), string.Empty, ValueAccess.Write, false, Guid.NewGuid());
        ModbusHWAddress modbus_address = new ModbusHWAddress();
        modbus_address.StationNumber = module_address;
        modbus_address.ReadFunctionCode = FunctionCode.ReadCoilStatus;
        // Each relay read runs to the last relay: DO 1 reads 7 coils from 128, DO 7 reads one at
        // 134. Writes go to the same coil as the read start.
        modbus_address.ReadStartingAddress = (ushort)(128 + i);
        modbus_address.ReadQuantityInputs = (ushort)(7 - i);
        modbus_address.WriteFunctionCode = FunctionCode.ForceMultipleCoils;
        modbus_address.WriteStartingAddress = (ushort)(128 + i);
        modbus_address.BigEndian = false;
        variable.CommunicationParameters = modbus_address;
        // DO 1 refreshes every 5 s, the other relays every 10 s.
        if (i == 0)
          variable.UpdatePeriod = TimeSpan.FromSeconds(5.0);
        else
          variable.UpdatePeriod = TimeSpan.FromSeconds(10.0);
        variables[i] = variable;
      }
      // DI (inputs)
      for (byte i = 0; i < 4; i++) {
        BoolCommunicationVariable variable = new BoolCommunicationVariable("DI " + (i + 1).ToString(), string.Empty, ValueAccess.Read, false, Guid.NewGuid());
        ModbusHWAddress modbus_address = new ModbusHWAddress();
        modbus_address.StationNumber = module_address;
        modbus_address.ReadFunctionCode = FunctionCode.ReadCoilStatus;
        // Inputs start at coil 176: DI 1 reads 4 coils (176 to 179), DI 4 one coil at 179.
        modbus_address.ReadStartingAddress = (ushort)(176 + i);
        modbus_address.ReadQuantityInputs = (ushort)(4 - i);
        modbus_address.BigEndian = false;
        variable.CommunicationParameters = modbus_address;
        // The first DI, AI and AO entries get 0 s and the later ones 10 s; only the relay block
        // uses 5 s for its first entry.
        if (i == 0)
          variable.UpdatePeriod = TimeSpan.FromSeconds(0.0);
        else
          variable.UpdatePeriod = TimeSpan.FromSeconds(10.0);
        variables[7 + i] = variable;
      }
      // AI analog inputs
      for (byte i = 0; i < 4; i++) {
        DoubleCommunicationVariable variable = new DoubleCommunicationVariable("AI " + (i + 1).ToString(), string.Empty, ValueAccess.Read, 0.0, Guid.NewGuid());
        ModbusHWAddress modbus_address = new ModbusHWAddress();
        modbus_address.StationNumber = module_address;
        modbus_address.ReadFunctionCode = FunctionCode.ReadInputRegister;
        // Input registers 12 to 15: AI 1 reads all four from 12, AI 4 reads one at 15.
        modbus_address.ReadStartingAddress = (ushort)(12 + i);
        modbus_address.ReadQuantityInputs = (ushort)(4 - i);
        modbus_address.BigEndian = false;
        variable.CommunicationParameters = modbus_address;
        if (i == 0)
          variable.UpdatePeriod = TimeSpan.FromSeconds(0.0);
        else
          variable.UpdatePeriod = TimeSpan.FromSeconds(10.0);
        variables[11 + i] = variable;
      }
      // AO outputs
      for (byte i = 0; i < 2; i++) {
        DoubleCommunicationVariable variable = new DoubleCommunicationVariable("AO " + (i + 1).ToString(), string.Empty, ValueAccess.Write, 0.0, Guid.NewGuid());
        ModbusHWAddress modbus_address = new ModbusHWAddress();
        modbus_address.StationNumber = module_address;
        // Analog outputs are read back from input registers 9 and 10 and written with
        // PresetMultipleRegisters to the same address. AO 1 reads two registers from 9 and AO 2
        // reads one at 10.
        modbus_address.ReadFunctionCode = FunctionCode.ReadInputRegister;
        modbus_address.ReadStartingAddress = (ushort)(9 + i);
        modbus_address.ReadQuantityInputs = (ushort)(2 - i);
        modbus_address.WriteFunctionCode = FunctionCode.PresetMultipleRegisters;
        modbus_address.WriteStartingAddress = (ushort)(9 + i);
        modbus_address.BigEndian = false;

        // The extension string is stored on each analog output's address exactly as written; no
        // other variable here gets an extension.
        modbus_address.DeviceBoxExtension = @"#1#0#VOLT100_TRANS#";

        // Four points give a clamped linear scale: first values from 0 to 4095 map onto 0 to 100,
        // so 2047.5 gives 50. Values from -100 to 0 stay at 0, and values from 4095 to 5000 stay
        // at 100.
        variable.LinearInterpolationTransform = new LinearInterpolation();
        variable.LinearInterpolationTransform.AddPoint(new InterpolationPoint(-100, 0.0));
        variable.LinearInterpolationTransform.AddPoint(new InterpolationPoint(0.0, 0.0));
        variable.LinearInterpolationTransform.AddPoint(new InterpolationPoint(4095.0, 100.0));
        variable.LinearInterpolationTransform.AddPoint(new InterpolationPoint(5000, 100.0));

        variable.CommunicationParameters = modbus_address;
        if (i == 0)
          variable.UpdatePeriod = TimeSpan.FromSeconds(0.0);
        else
          variable.UpdatePeriod = TimeSpan.FromSeconds(10.0);
        variables[15 + i] = variable;
      }
      return variables;
    }

    public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
      using (MMIOBoxEditorForm frm = new MMIOBoxEditorForm(variables, helperEditMethods)) {
        // The whole module's address is taken from the first variable's station number.
        frm.nmModuleAddress.Value = Convert.ToByte((variables[0].CommunicationParameters as ModbusHWAddress).StationNumber);
        for (byte i = 0; i < 7; i++) {
          frm.m_DOTtbs[i].Text = variables[i].Name;
          SetWriteLimitControls(variables[i], frm.writeLimitsDO, i);
        }
        for (byte i = 0; i < 4; i++) {
          frm.m_DITbs[i].Text = variables[7 + i].Name;
          SetWriteLimitControls(variables[7 + i], frm.writeLimitsDI, i);
        }

        for (byte i = 0; i < 4; i++) {
          frm.m_AITbs[i].Text = variables[11 + i].Name;
          // Each group, analog included, fills its own limits panel through the same row helper,
          // indexed from 0 within the group.
          SetWriteLimitControls(variables[11 + i], frm.writeLimitsAI, i);
        }

        for (byte i = 0; i < 2; i++) {
          frm.m_AOTbs[i].Text = variables[15 + i].Name;
          SetWriteLimitControls(variables[15 + i], frm.writeLimitsAO, i);
        }
        // No variable changes on cancel; on OK the new station number goes to all seventeen.
        if (frm.ShowDialog() == DialogResult.OK) {
          byte module_address = (byte)frm.nmModuleAddress.Value;
          for (byte i = 0; i < 7; i++) {
              (variables[i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
              variables[i].Name = frm.m_DOTtbs[i].Text;
              frm.writeLimitsDO.SetupTransformations(this, variables[i], i, false);
          }
          for (byte i = 0; i < 4; i++) {
              (variables[7 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
              variables[7 + i].Name = frm.m_DITbs[i].Text;
              frm.writeLimitsDI.SetupTransformations(this, variables[7 + i], i, false);
          }

          for (byte i = 0; i < 4; i++) {
              (variables[11 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
              variables[11 + i].Name = frm.m_AITbs[i].Text;
              // Only the analog inputs pass true to SetupTransformations; the other three groups
              // pass false.
              frm.writeLimitsAI.SetupTransformations(this, variables[11 + i], i, true);
          }

          for (byte i = 0; i < 2; i++) {
              (variables[15 + i].CommunicationParameters as ModbusHWAddress).StationNumber = module_address;
              variables[15 + i].Name = frm.m_AOTbs[i].Text;
              frm.writeLimitsAO.SetupTransformations(this, variables[15 + i], i, false);
          }
          // Called only after OK, once all four groups have been written back.
          CommonFunctions.ShowAccessToRangeSettings();
        }
      }
    }

    /// <summary>
    /// Fills row index of a limits panel from the variable. Frequency is ticked when above 0 s,
    /// hysteresis unless it is -1, and the measurement type and negation are copied. A null
    /// variable leaves the row untouched.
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


    public CommunicationVariable[] GetVariables() {
      return null;
    }
    #endregion

    #region IDeviceTool Members


    /// <summary>
    /// The copy keeps only the module address.
    /// </summary>
    public IDeviceTool VirtualClone() {
      return new MMIO(m_ModuleAddress);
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
