/*
 * Supplies the design-time editing side of the Kostal driver: a fixed table of selectable
 * variables, each tied to a telegram type, an offset within that telegram and a value kind, plus
 * an editor that opens modal dialogs for per-variable hardware addresses and driver-wide
 * parameters. Before a dialog opens, the editor creates any missing parameter object and attaches
 * it, so the dialog always edits an object already held by the variable or driver. Dialog values
 * are written back only when the user confirms with OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Kostal;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Kostal.Editor
{
  class KostalEditorDefinition
  {
    /// <summary>
    /// Each entry is located by its telegram type plus offset, so the same offset can mean
    /// different data: 6 is voltage in BasicMetering but energy in TotalEnergy. Within
    /// BasicMetering the offsets step by 2 inside a group (6, 8, 10), so "Current String 2" reads
    /// offset 18. The two serial-number entries share telegram and offset and differ only by
    /// ValueKind. "User defined" starts with the same location and kind as "Voltage String 1".
    /// </summary>
    public static KostalVariableDefinition[] KostalVariablesDefinition = 
    { 
      new KostalVariableDefinition("User defined", "",  TelegramType.BasicMetering, 6,   ValueKind.Voltage),
      new KostalVariableDefinition("Voltage String 1", "V", TelegramType.BasicMetering, 6,   ValueKind.Voltage),
      new KostalVariableDefinition("Current String 1", "A", TelegramType.BasicMetering, 8,   ValueKind.Current),
      new KostalVariableDefinition("Power String 1", "kW",TelegramType.BasicMetering, 10,  ValueKind.Power),
      new KostalVariableDefinition("Voltage String 2", "V", TelegramType.BasicMetering, 16,  ValueKind.Voltage),
      new KostalVariableDefinition("Current String 2", "A", TelegramType.BasicMetering, 18,  ValueKind.Current),
      new KostalVariableDefinition("Power String 2", "kW",TelegramType.BasicMetering, 20,  ValueKind.Power),
      new KostalVariableDefinition("Voltage String 3", "V", TelegramType.BasicMetering, 26,  ValueKind.Voltage),
      new KostalVariableDefinition("Current String 3", "A", TelegramType.BasicMetering, 28,  ValueKind.Current),
      new KostalVariableDefinition("Power String 3", "kW",TelegramType.BasicMetering, 30,  ValueKind.Power),
      new KostalVariableDefinition("Voltage Phase 1", "V", TelegramType.BasicMetering, 36,  ValueKind.Voltage),
      new KostalVariableDefinition("Current Phase 1", "A", TelegramType.BasicMetering, 38,  ValueKind.Current),
      new KostalVariableDefinition("Power Phase 1", "kW",TelegramType.BasicMetering, 40,  ValueKind.Power),
      new KostalVariableDefinition("Voltage Phase 2", "V", TelegramType.BasicMetering, 44,  ValueKind.Voltage),
      new KostalVariableDefinition("Current Phase 2", "A", TelegramType.BasicMetering, 46,  ValueKind.Current),
      new KostalVariableDefinition("Power Phase 2", "kW",TelegramType.BasicMetering, 48,  ValueKind.Power),
      new KostalVariableDefinition("Voltage Phase 3", "V", TelegramType.BasicMetering, 52,  ValueKind.Voltage),
      new KostalVariableDefinition("Current Phase 3", "A", TelegramType.BasicMetering, 54,  ValueKind.Current),
      new KostalVariableDefinition("Power Phase 3", "kW",TelegramType.BasicMetering, 56,  ValueKind.Power),
      new KostalVariableDefinition("Total energy", "kWh", TelegramType.TotalEnergy, 6,   ValueKind.Energy),
      new KostalVariableDefinition("Day energy", "kWh", TelegramType.DayEnergy, 6,   ValueKind.Energy),
      new KostalVariableDefinition("Status", "", TelegramType.Status, 6,   ValueKind.Byte),
      new KostalVariableDefinition("ErrorFlag", "", TelegramType.Status, 7,   ValueKind.Byte),
      new KostalVariableDefinition("ErrorCode", "", TelegramType.Status, 8,   ValueKind.Byte),
      new KostalVariableDefinition("Name", "", TelegramType.Name, 6,   ValueKind.Name),
      new KostalVariableDefinition("SerialNumberBCD", "",TelegramType.SerialNumber, 6,   ValueKind.SerialNumberBCD),
      new KostalVariableDefinition("SerialNumberASCII", "", TelegramType.SerialNumber, 6,  ValueKind.SerialNumberASCII),
    };
  }

  public class KostalEditor : IDriverEditor
  {
    #region IDriverEditor Members

    /// <summary>
    /// Returns the driver's own GUID, which ties this editor to KostalDriver.
    /// </summary>
    public Guid EditorGUID
    {
      get { return KostalDriver.DriverGUID; }
    }

    public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
    {
      bool dataChanged = false;
      // The as-cast yields null both when no parameters exist and when they are of another type;
      // in either case a default address replaces them.
      KostalHWAddress address = comm_params.CommunicationParameters as KostalHWAddress;
      if (address == null)
      {
        address = new KostalHWAddress();
        // The new address is attached before the dialog opens, so it stays on the variable even if
        // the user cancels and the method returns false.
        comm_params.CommunicationParameters = address;
      }

      using (KostalAddressEditorForm dlg = new KostalAddressEditorForm(address))
      {
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          // Copies the dialog's fields into the same address object passed to the form; on Cancel
          // the address keeps its previous values.
          dlg.GetData();
          dataChanged = true;
        }
      }

      // True only when the user confirmed with OK.
      return dataChanged;
    }

    public bool HasDriverParameters
    {
      get { return true; }
    }

    public void SetDriverParameter(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, object evaluation)
    {
      // Creates default parameters on first use so the dialog always has an object to edit in
      // place.
      if (driver.DriverParameters == null)
      {
        // create new instance
        driver.DriverParameters = new KostalDriverParameters();
      }

      // A direct cast, so parameters of any other non-null type throw InvalidCastException here
      // rather than being replaced.
      KostalDriverParameters kostalDriverParameters = (KostalDriverParameters)driver.DriverParameters;
      using (KostalDriverParametersForm dlg = new KostalDriverParametersForm(kostalDriverParameters))
      {
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          // Writes the dialog's control values back into kostalDriverParameters; no result is
          // returned, so callers cannot tell OK from Cancel.
          dlg.GetControls();
        }
      }
    }

    #endregion
  }

  /// <summary>
  /// Holds one table entry: a display name, unit, telegram type, offset within that telegram and
  /// the kind used to decode the value.
  /// </summary>
  class KostalVariableDefinition
  {
    private string m_VariableName;
    private TelegramType m_TelegramType;
    private int m_Offset;
    private ValueKind m_ValueKind;
    private string m_Unit;

    public string VariableName
    {
      get { return m_VariableName; }
      set { m_VariableName = value; }
    }

    public TelegramType TelegramType
    {
      get { return m_TelegramType; }
      set { m_TelegramType = value; }
    }

    public int Offset
    {
      get { return m_Offset; }
      set { m_Offset = value; }
    }

    public ValueKind ValueKind
    {
      get { return m_ValueKind; }
      set { m_ValueKind = value; }

    }
    public string Unit
    {
      get { return m_Unit; }
      set { m_Unit = value; }
    }

    public KostalVariableDefinition(string variableName,string unit,TelegramType telegramType,int offset,ValueKind valueKind)
    {
      m_VariableName = variableName;
      m_Unit = unit;
      m_ValueKind = valueKind;
      m_Offset = offset;
      m_TelegramType = telegramType;
      m_ValueKind = valueKind;
    }

    /// <summary>
    /// Adds the unit in brackets only when it is non-empty: "Power String 1" with "kW" gives "Power
    /// String 1 [kW]", while "Status" with "" gives "Status". A null unit is not equal to "", so it
    /// would give "Name []".
    /// </summary>
    public override string ToString()
    {
      if (m_Unit == "")
      {
        return m_VariableName;
      }
      else
      {
        return string.Format("{0} [{1}]", m_VariableName, m_Unit);
      }
    }
  }
}
