/*
 * Declares a fixed catalogue of SolarMax variables, each pairing a readable label with a short key
 * string and an inverter type. SolarMaxVariableDefinition is a plain mutable holder of those three
 * values. SolarMaxEditorDefinition exposes one static array of them, built once by static
 * initialisation, with related entries placed next to each other: energy, voltages, currents,
 * temperatures, writable settings, pulse counters, solar sensor values, time and date, and finally
 * the sixteen string entries.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax.Editor
{
  /// <summary>
  /// Holds one catalogue entry. The constructor sets all three values, and the public setters can
  /// replace them later, so any code in the assembly can alter an entry that is shared through the
  /// static list.
  /// </summary>
  class SolarMaxVariableDefinition
  {
    private string m_Name;
    private string m_Key;
    /// <summary>
    /// In the catalogue, this tags each entry with one SolarMaxInverterType value, such as Express,
    /// D, DMuk, Solar, Network, KTL or MultiString, which groups the keys by that type.
    /// </summary>
    private SolarMaxInverterType m_InverterType;
    
    public string Name
    {
      get { return m_Name; }
      set { m_Name = value; }
    }

    public string Key
    {
      get { return m_Key; }
      set { m_Key = value; }
    }

    public SolarMaxInverterType InverterType
    {
      get { return m_InverterType; }
      set { m_InverterType = value; }
    }

    /// <summary>
    /// Stores the arguments exactly as given, with no checks, so an entry can carry a null or empty
    /// name or key.
    /// </summary>
    public SolarMaxVariableDefinition(String name, String key, SolarMaxInverterType inverterType)
    {
      m_Name = name;
      m_Key = key;
      m_InverterType = inverterType;
    }
  }

  /// <summary>
  /// A static class with no instances whose only member is the catalogue, so every reader sees the
  /// same array.
  /// </summary>
  static class SolarMaxEditorDefinition
  {
    /// <summary>
    /// readonly fixes only the field's reference, so array slots and entry properties stay
    /// writable. The bracketed part of a label names the unit of one raw count. For example, a raw
    /// AC power of 2000 under [0.5 W] stands for 1000 W, and a raw day energy of 125 under [0.1
    /// kWh] stands for 12.5 kWh. The three entries whose labels say write are the power limit, the
    /// reactive power and the power factor. Each string key ends in a hexadecimal digit one below
    /// its string number: String 1 uses SM00, String 11 uses SM0A and String 16 uses SM0F.
    /// </summary>
    public static readonly SolarMaxVariableDefinition[] VariableList = new SolarMaxVariableDefinition[]{
      new SolarMaxVariableDefinition("AC Power output [0.5 W]", "PAC", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Energy year [kWh]", "KYR", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Energy month [kWh]", "KMT", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Energy day [0.1 kWh]", "KDY", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Energy total [kWh]", "KT0", SolarMaxInverterType.Express),
      
      new SolarMaxVariableDefinition("Voltage DC [0.1 V]", "UDC", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Voltage phase 1 [0.1 V]", "UL1", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Voltage phase 2 [0.1 V]", "UL2", SolarMaxInverterType.D),
      new SolarMaxVariableDefinition("Voltage phase 3 [0.1 V]", "UL3", SolarMaxInverterType.D),
      
      new SolarMaxVariableDefinition("Current DC [0.01 A]", "IDC", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Current phase 1 [0.01 A]", "IL1", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Current phase 2 [0.01 A]", "IL2", SolarMaxInverterType.D),
      new SolarMaxVariableDefinition("Current phase 3 [0.01 A]", "IL3", SolarMaxInverterType.D),
      
      new SolarMaxVariableDefinition("Temperature power unit 1 [°C]", "TKK", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Temperature power unit 2 [°C]", "TK2", SolarMaxInverterType.D),
      new SolarMaxVariableDefinition("Temperature power unit 3 [°C]", "TK3", SolarMaxInverterType.D),
      
      new SolarMaxVariableDefinition("Operating hours", "KHR", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Relative output [%]", "PRL", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Installed capacity [0.5 W]", "PIN", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Mains cycle duration [us]", "TNP", SolarMaxInverterType.Express),
      
      new SolarMaxVariableDefinition("Limitation of power (write) [%]", "PLR", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Reactive power (write) [%]", "RPR", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Power factor (write)", "COS", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Temperature power unit 3 [°C]", "TK3", SolarMaxInverterType.D),

      new SolarMaxVariableDefinition("Pulse Counter 1 year [0.1 kWh]", "I1Y", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 1 power [0.5 W]", "I1P", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 1 scaling", "I1S", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 1 day [0.1 kWh]", "I1D", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 1 total [0.1 kWh]", "I1T", SolarMaxInverterType.DMuk),

      new SolarMaxVariableDefinition("Pulse Counter 2 year [0.1 kWh]", "I2Y", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 2 power [0.5 W]", "I2P", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 2 scaling", "I2S", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 2 day [0.1 kWh]", "I2D", SolarMaxInverterType.DMuk),
      new SolarMaxVariableDefinition("Pulse Counter 2 total [0.1 kWh]", "I2T", SolarMaxInverterType.DMuk),

      new SolarMaxVariableDefinition("Solar energy year [0.1 kWh/m2]", "RYR", SolarMaxInverterType.Solar),
      new SolarMaxVariableDefinition("Solar energy day [0.1 kWh/m2]", "RDY", SolarMaxInverterType.Solar),
      new SolarMaxVariableDefinition("Solar energy total [0.1 kWh/m2]", "RT0", SolarMaxInverterType.Solar),
      
      new SolarMaxVariableDefinition("Solar radiation [W/m2]", "RAD", SolarMaxInverterType.Solar),
      new SolarMaxVariableDefinition("Temperature solar cells [°C]", "TSZ", SolarMaxInverterType.Solar),

      new SolarMaxVariableDefinition("Network address", "ADR", SolarMaxInverterType.Network),

      new SolarMaxVariableDefinition("Software version", "SWV", SolarMaxInverterType.Express),
      new SolarMaxVariableDefinition("Type", "Type", SolarMaxInverterType.KTL),

      new SolarMaxVariableDefinition("Time minute", "TMI", SolarMaxInverterType.KTL),
      new SolarMaxVariableDefinition("Time hour", "THR", SolarMaxInverterType.KTL),
      new SolarMaxVariableDefinition("Date year", "DYR", SolarMaxInverterType.KTL),
      new SolarMaxVariableDefinition("Date moth", "DMT", SolarMaxInverterType.KTL),
      new SolarMaxVariableDefinition("Date day", "DDY", SolarMaxInverterType.KTL),

      new SolarMaxVariableDefinition("String 1", "SM00", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 2", "SM01", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 3", "SM02", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 4", "SM03", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 5", "SM04", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 6", "SM05", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 7", "SM06", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 8", "SM07", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 9", "SM08", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 10", "SM09", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 11", "SM0A", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 12", "SM0B", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 13", "SM0C", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 14", "SM0D", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 15", "SM0E", SolarMaxInverterType.MultiString),
      new SolarMaxVariableDefinition("String 16", "SM0F", SolarMaxInverterType.MultiString)
    };
  }
}
