/*
 * Builds the driver variables for one inverter or sensor-card device from a fixed definition
 * table, and formats the address prefix shown for such a device. CreateVariables walks the table
 * in order and keeps each entry whose box-kind flags cover the requested kind. It turns that
 * entry's display name into a compact variable name and passes it to CreateVariable, which wraps
 * it in a double-valued variable carrying a FroniusHWAddress. GetDescription later reads that
 * address object back from the first variable, so both methods rely on CommunicationParameters
 * holding that type. The table is a shared static array, so editing it changes the variables of
 * every device tool that calls in.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using System.Text.RegularExpressions;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Fronius
{
    internal abstract class FroniusCommon
    {
        /// <summary>
        /// Equals the number of table entries flagged for the single-phase kind: two identity
        /// entries, ten measurements, the status and the two read-write setpoints, 2 + 10 + 1 + 2 =
        /// 15.
        /// </summary>
        public const int Inverter1PhaseBoxVariableCount = 15;

        /// <summary>
        /// The single-phase 15 plus the six per-phase current and voltage entries flagged only for
        /// three-phase devices, 21 in all.
        /// </summary>
        public const int Inverter3PhaseBoxVariableCount = 21;

        /// <summary>
        /// The two identity entries shared with the inverters plus the five sensor channels, 7 in
        /// all.
        /// </summary>
        public const int SensorCardBoxVariableCount = 7;

        /// <summary>
        /// Each entry pairs a display name with the device kinds it applies to, combined with |,
        /// the command to send, how the reply is decoded, and a unit. Order matters, because
        /// CreateVariables emits variables in table order. Entries built without a block status get
        /// None, and only the power limit and cos phi entries are marked ReadWrite.
        /// </summary>
        public static FroniusVariable[]
            FroniusDefinition = new FroniusVariable[]
                {
                    new FroniusVariable("Device Type Code",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase
                         | FroniusDeviceBoxKind.SensorCard, CommandId.DeviceType, ValueKind.AsciiCode, ""),
                    new FroniusVariable("Device ID",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase
                         | FroniusDeviceBoxKind.SensorCard, CommandId.DeviceId, ValueKind.AsciiCode, ""),

                    new FroniusVariable("Power",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.ActualAcPower, ValueKind.Number, "W"),
                    new FroniusVariable("Energy Day",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.DayEnergy, ValueKind.Number, "Wh"),
                    new FroniusVariable("Energy Year",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.YearEnergy, ValueKind.Number, "Wh"),
                    new FroniusVariable("Energy Total",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.TotalEnergy, ValueKind.Number, "Wh"),

                    new FroniusVariable("Current AC",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.AcCurrent, ValueKind.Number, "A"),
                    new FroniusVariable("Voltage AC",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.AcVoltage, ValueKind.Number, "V"),
                    new FroniusVariable("Frequency",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Frequency, ValueKind.Number, "Hz"),
                    new FroniusVariable("Current DC",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.DcCurrent, ValueKind.Number, "A"),
                    new FroniusVariable("Voltage DC",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.DcVoltage, ValueKind.Number, "V"),

                    new FroniusVariable("Operation Hours Total",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.OperationHours, ValueKind.Number, "h"),

                    new FroniusVariable("Current Phase1",
                         FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Current1, ValueKind.Number, "A"),
                    new FroniusVariable("Current Phase2",
                         FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Current2, ValueKind.Number, "A"),
                    new FroniusVariable("Current Phase3",
                         FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Current3, ValueKind.Number, "A"),
                    new FroniusVariable("Voltage Phase1",
                         FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Voltage1, ValueKind.Number, "V"),
                    new FroniusVariable("Voltage Phase2",
                         FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Voltage2, ValueKind.Number, "V"),
                    new FroniusVariable("Voltage Phase3",
                         FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.Voltage3, ValueKind.Number, "V"),

                    new FroniusVariable("Inverter Status",
                         FroniusDeviceBoxKind.Inverter1Phase
                         | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.InverterStatus, ValueKind.StatusCode, ""),

                    new FroniusVariable("Power limit",
                    FroniusDeviceBoxKind.Inverter1Phase
                    | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.PowerLimit, ValueKind.Threshold, "%", CommunicationBlockStatus.ReadWrite),
                    new FroniusVariable("Cos Phi",
                    FroniusDeviceBoxKind.Inverter1Phase
                    | FroniusDeviceBoxKind.Inverter3Phase,
                         CommandId.CosPhi, ValueKind.Threshold, "", CommunicationBlockStatus.ReadWrite),
                    ////Inverter with sensors

                    new FroniusVariable("Temperature Channel 1",
                         FroniusDeviceBoxKind.SensorCard,
                         CommandId.SensorData11, ValueKind.Decimal, "°C"),
                    new FroniusVariable("Temperature Channel 2",
                         FroniusDeviceBoxKind.SensorCard,
                         CommandId.SensorData12, ValueKind.Decimal, "°C"),
                    new FroniusVariable("Irradiance",
                         FroniusDeviceBoxKind.SensorCard,
                         CommandId.SensorData13, ValueKind.Number, "W/m2"),
                    new FroniusVariable("Digital Channel 1",
                         FroniusDeviceBoxKind.SensorCard,
                         CommandId.SensorData1F, ValueKind.Number, ""),
                    new FroniusVariable("Digital Channel 2",
                         FroniusDeviceBoxKind.SensorCard,
                         CommandId.SensorData20, ValueKind.Number, "")
                };

        /// <summary>
        /// Returns one variable per table entry whose flags include every bit of deviceBoxKind, in
        /// table order; with Inverter1Phase the result has 15 elements. A kind with no bits set
        /// would match every entry, while a combined kind such as Inverter1Phase | Inverter3Phase
        /// keeps only entries flagged for both. A new list and new variables are built on each
        /// call.
        /// </summary>
        public static CommunicationVariable[] CreateVariables(byte deviceAddress, FroniusDeviceBoxKind deviceBoxKind, FroniusDeviceType deviceType)
        {
            List<CommunicationVariable> variableList = new List<CommunicationVariable>();
            for (int i = 0; i < FroniusDefinition.Length; i++)
            {
                FroniusVariable froniusVariableDef = FroniusDefinition[i];
                // Removes every parenthesised group, trims, and deletes all spaces, so "Energy
                // Day" becomes "EnergyDay" and "Power (AC)" would become "Power". The name is
                // computed before the flag test, so skipped entries are processed too.
                string variableName = Regex.Replace(froniusVariableDef.VariableName,
                    @"(\([^\(]*\))", "", RegexOptions.RightToLeft).Trim().Replace(" ", "");
                // Subset test: an entry is kept only when masking its flags with the requested
                // kind leaves the kind unchanged. For Inverter3Phase, "Current Phase1" passes,
                // while "Temperature Channel 1", flagged SensorCard only, fails.
                if ((froniusVariableDef.DeviceBoxFlag
                    & deviceBoxKind) == deviceBoxKind)
                {
                    variableList.Add(CreateVariable(deviceAddress, deviceType, variableName,
                        froniusVariableDef));
                }
            }

            return variableList.ToArray();
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="variables">The variables.</param>
        /// <returns></returns>
        public static string GetDescription(CommunicationVariable[] variables)
        {
            if (variables != null && variables.Length > 0)
            {
                // Only the first variable is inspected, on the assumption that all variables of
                // one device share an address, as CreateVariables produces them.
                CommunicationVariable v = variables[0];

                // The as-cast yields null when the parameters are missing or of another type, and
                // that case falls through to the empty prefix.
                FroniusHWAddress hwAddress = v.CommunicationParameters as FroniusHWAddress;

                if (hwAddress != null)
                {
                    // The format pads to at least three digits: address 5 gives "[005] ", 42 gives
                    // "[042] " and 200 gives "[200] ".
                    return string.Format("[{0}] ", hwAddress.Address.ToString("###000"));
                }
            }

            // Returned for a null or empty array, or when the first variable carries no such
            // address, so callers still get a bracketed prefix with a trailing space.
            return "[] ";
        }

        /// <summary>
        /// Builds a single variable for one table entry and takes the name as given, so
        /// CreateVariables does the cleanup. Each call creates a fresh Guid, so two calls for the
        /// same entry yield two distinct variables.
        /// </summary>
        public static CommunicationVariable CreateVariable(byte address, FroniusDeviceType deviceType, string variableName, FroniusVariable froniusVariableDef)
        {
            // Access is Read | Write for every entry regardless of the table; the entry's
            // read-write marking travels separately in CommunicationBlock below.
            DoubleCommunicationVariable variable = new DoubleCommunicationVariable(variableName, froniusVariableDef.Unit,
                ValueAccess.Read | ValueAccess.Write, 0, Guid.NewGuid());
            // The address object carries what the driver needs to query this value: bus address,
            // device type, command and decoding kind. GetDescription reads it back later.
            FroniusHWAddress hwAddress = new FroniusHWAddress();
            hwAddress.Address = address;
            hwAddress.DeviceType = deviceType;
            hwAddress.CommandId = froniusVariableDef.CommandId;
            hwAddress.ValueKind = froniusVariableDef.ValueKind;

            variable.CommunicationParameters = hwAddress;
            variable.CommunicationBlock = froniusVariableDef.BlockStatus;
            return variable;
        }
    }
}
