/*
 * Builds the CommunicationVariable lists that describe an inverter's readable measurements and
 * writable control parameters for the CommLynx driver. Four factories each create a variable with
 * a fresh GUID, an update period in seconds and a CommLynxHWAddress holding index, subindex,
 * module and kind flags; the double and string factories also set a unit, and the double read-only
 * and writable ones take a scale factor. Read-only addresses come from
 * CreateReadOnlyVariableAddress. Three Add methods append fixed sets of these variables to a
 * caller's list. No factory sets network, subnet or bus address, so SetDeviceVariablesAddresses
 * must run on the finished variables to stamp the device's address into each CommLynxHWAddress.
 */
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System;

namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
    /// <summary>
    /// Has only static members and no state, so its methods can be called in any order; the one
    /// order that matters is that SetDeviceVariablesAddresses runs after the Add methods whose
    /// variables it should update.
    /// </summary>
    class CommLynxCommon
    {
        /// <summary>
        /// Creates a read/write double variable whose value is written as a plain, unpacked field
        /// of type variableType. The packed-bytes fields get Unsigned8 and offset 0 so the address
        /// has fixed values, and the write type is not PackedBytes here. updatePeriode is in
        /// seconds, e.g. 3600 gives a one-hour TimeSpan. The initial value is 0.0 and each call
        /// takes a new GUID, so two calls with the same arguments give distinct variables.
        /// </summary>
        public static CommunicationVariable CreateWritableVariable(string name, string unit, double k, byte index, byte subIndex, byte module, CommLynxDataType variableType, int updatePeriode)
        {
            DoubleCommunicationVariable variable = new DoubleCommunicationVariable(name, unit, ValueAccess.ReadWrite, 0.0d, Guid.NewGuid());
            variable.KTransform = k;
            variable.UpdatePeriod = TimeSpan.FromSeconds(updatePeriode);
            CommLynxHWAddress address = new CommLynxHWAddress();
            address.Index = index;
            address.SubIndex = subIndex;
            address.ModuleId = module;
            address.VariableKindFlag = CommLynxVariableKindFlag.ReadWrite;
            address.ExcitedFlag = false;
            address.WriteVariableType = variableType;
            address.PackedBytesType = CommLynxDataType.Unsigned8;
            address.PackedBytesOffset = 0;
            variable.CommunicationParameters = address;

            return variable;
        }

        /// <summary>
        /// Creates a read/write variable that holds one field of a packed parameter:
        /// WriteVariableType is fixed to PackedBytes, and the field's real type and byte offset go
        /// into PackedBytesType and PackedBytesOffset. Several variables can share one index and
        /// subindex and differ only in offset, as the cos phi setpoints do with offsets 0 and 2.
        /// excitedFlag is copied unchanged into the address.
        /// </summary>
        public static CommunicationVariable CreatePackedByteWritableVariable(string name, string unit, double k, byte index, byte subIndex, byte module,
            CommLynxDataType packedBytesType, byte packedOffset, bool excitedFlag, int updatePeriode)
        {
            DoubleCommunicationVariable variable = new DoubleCommunicationVariable(name, unit, ValueAccess.ReadWrite, 0.0d, Guid.NewGuid());
            variable.KTransform = k;
            variable.UpdatePeriod = TimeSpan.FromSeconds(updatePeriode);
            CommLynxHWAddress address = new CommLynxHWAddress();
            address.Index = index;
            address.SubIndex = subIndex;
            address.ModuleId = module;
            address.VariableKindFlag = CommLynxVariableKindFlag.ReadWrite;
            address.ExcitedFlag = excitedFlag;
            address.WriteVariableType = CommLynxDataType.PackedBytes;
            address.PackedBytesType = packedBytesType;
            address.PackedBytesOffset = packedOffset;
            variable.CommunicationParameters = address;

            return variable;
        }

        /// <summary>
        /// Creates a read-only double variable with scale factor k. Its address comes from
        /// CreateReadOnlyVariableAddress, so the write-related fields hold the fixed Unsigned8 and
        /// offset 0 values.
        /// </summary>
        public static CommunicationVariable CreateReadOnlyDoubleVariable(string name, string unit, double k, byte index, byte subIndex,
                                                                      byte module, int updatePeriode)
        {

            DoubleCommunicationVariable variable = new
                DoubleCommunicationVariable(name, unit, ValueAccess.Read, 0.0d, Guid.NewGuid());
            variable.KTransform = k;
            variable.UpdatePeriod = TimeSpan.FromSeconds(updatePeriode);
            variable.CommunicationParameters = CreateReadOnlyVariableAddress(index, subIndex, module);
            return variable;
        }

        /// <summary>
        /// Works like the double read-only factory but takes no scale factor and leaves KTransform
        /// at whatever the variable starts with. It builds a DoubleCommunicationVariable like the
        /// other factories.
        /// </summary>
        public static CommunicationVariable CreateReadOnlyInt64Variable(string name, string unit, byte index, byte subIndex, byte module,
                                                                     int updatePeriode)
        {
            DoubleCommunicationVariable variable =
                new DoubleCommunicationVariable(name, unit, ValueAccess.Read, 0.0d, Guid.NewGuid());
            variable.CommunicationParameters = CreateReadOnlyVariableAddress(index, subIndex, module);
            variable.UpdatePeriod = TimeSpan.FromSeconds(updatePeriode);
            return variable;
        }

        /// <summary>
        /// Creates a read-only string variable whose index, subindex and module are all 0, so only
        /// the variableKind flag, e.g. ProductNumber or SerialNumber, sets what it refers to. The
        /// unit and initial value are empty strings.
        /// </summary>
        public static CommunicationVariable CreateStringVariable(string name, CommLynxVariableKindFlag variableKind, int updatePeriode)
        {
            CommLynxHWAddress address = new CommLynxHWAddress();
            address.Index = 0;
            address.SubIndex = 0;
            address.ModuleId = 0;
            address.VariableKindFlag = variableKind;
            address.ExcitedFlag = false;
            address.WriteVariableType = CommLynxDataType.Unsigned8;
            address.PackedBytesType = CommLynxDataType.Unsigned8;
            address.PackedBytesOffset = 0;
            StringCommunicationVariable variable = new StringCommunicationVariable(name,
                                                                                   string.Empty, ValueAccess.Read, string.Empty, Guid.NewGuid());
            variable.CommunicationParameters = address;
            variable.UpdatePeriod = TimeSpan.FromSeconds(updatePeriode);
            return variable;
        }

        /// <summary>
        /// Read-only addresses use kind ReadOnly, while writable ones use ReadWrite. Callers
        /// must not mix these addresses between the two factories.
        /// </summary>
        public static CommLynxHWAddress CreateReadOnlyVariableAddress(byte index, byte subIndex, byte module)
        {
            // Write type and packed-bytes fields get the same fixed values as in the unpacked
            // writable factory; Network, Subnet and Address are left for
            // SetDeviceVariablesAddresses.
            CommLynxHWAddress address = new CommLynxHWAddress();
            address.Index = index;
            address.SubIndex = subIndex;
            address.ModuleId = module;
            address.VariableKindFlag = CommLynxVariableKindFlag.ReadOnly;
            address.ExcitedFlag = false;
            address.WriteVariableType = CommLynxDataType.Unsigned8;
            address.PackedBytesType = CommLynxDataType.Unsigned8;
            address.PackedBytesOffset = 0;
            return address;
        }

        /// <summary>
        /// Appends the read-only measurement set in a fixed order: PV inputs, grid phases,
        /// production counters, status and version values, then local sensor readings. Every
        /// numeric entry uses module 8. Entries with period 0 get TimeSpan.Zero, while the
        /// production history and version entries use 3600 s (1 hour) and 36000 s (10 hours). The
        /// list is not cleared first, so calling this twice adds duplicates.
        /// </summary>
        public static void AddTripleLynxBasicVariables(List<CommunicationVariable> communicationVariables)
        {
            /*
             * Group 2: Solar input maximum power point tracking
             */
            //2-40 PV voltage [V (0.1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Voltage 1", "V", 0.1d, 2, 40, 8, 0));
            // Each per-input or per-phase triple uses consecutive subindices, here 40, 41 and 42
            // for inputs 1 to 3, and the groups below follow the same step of one per channel.
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Voltage 2", "V", 0.1d, 2, 41, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Voltage 3", "V", 0.1d, 2, 42, 8, 0));

            //2-45 PV current [mA (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Current 1", "mA", 1.0d, 2, 45, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Current 2", "mA", 1.0d, 2, 46, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Current 3", "mA", 1.0d, 2, 47, 8, 0));

            //2-50 PV power [W (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Power 1", "W", 1.0d, 2, 50, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Power 2", "W", 1.0d, 2, 51, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Power 3", "W", 1.0d, 2, 52, 8, 0));

            //2-55 PV energy [Wh (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Energy 1", "Wh", 1.0d, 2, 55, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Energy 2", "Wh", 1.0d, 2, 56, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV Energy 3", "Wh", 1.0d, 2, 57, 8, 0));

            /*
            * Group3: Grid voltage VA 
            */
            // 3-60 Grid voltage L1 [V (0.1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage L1", "V", 0.1d, 2, 60, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage L2", "V", 0.1d, 2, 61, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage L3", "V", 0.1d, 2, 62, 8, 0));

            // 3-91 Grid voltage 10 minutes mean [V ()]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage 10 min. mean L1", "V", 0.1d, 2, 91, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage 10 min. mean L2", "V", 0.1d, 2, 92, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage 10 min. mean L3", "V", 0.1d, 2, 93, 8, 0));

            // 3-94 Grid voltage [V ()]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage L1 - L2", "V", 0.1d, 2, 94, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage L2 - L3", "V", 0.1d, 2, 95, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid voltage L3 - L1", "V", 0.1d, 2, 96, 8, 0));

            // 3-63 Grid current L1 [mA (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid current L1", "mA", 1.0d, 2, 63, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid current L2", "mA", 1.0d, 2, 64, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid current L3", "mA", 1.0d, 2, 65, 8, 0));

            // 3-66 Grid power L1 [W (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid power L1", "W", 1.0d, 2, 66, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid power L2", "W", 1.0d, 2, 67, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid power L3", "W", 1.0d, 2, 68, 8, 0));
            // The sum uses subindex 70 and skips 69, so the per-phase block 66 to 68 and the sum
            // are not contiguous.
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid power sum", "W", 1.0d, 2, 70, 8, 0));

            // 3-71 Grid energy L1 [Wh (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid Energy L1", "Wh", 1.0d, 2, 71, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid Energy L2", "Wh", 1.0d, 2, 72, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid Energy L3", "Wh", 1.0d, 2, 73, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid energy sum", "Wh", 1.0d, 2, 74, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid energy, external meter", "Wh", 1.0d, 2, 75, 8, 0));

            // 3-76 Grid current DC L1 [mA (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid current DC L1", "mA", 1.0d, 2, 76, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid current DC L2", "mA", 1.0d, 2, 77, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid current DC L3", "mA", 1.0d, 2, 78, 8, 0));

            // 3-79 Grid frequency mean [mHz (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid frequency phase L1", "mHz", 1.0d, 2, 97, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid frequency phase L2", "mHz", 1.0d, 2, 98, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid frequency phase L3", "mHz", 1.0d, 2, 99, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Grid frequency mean", "mHz", 1.0d, 2, 80, 8, 0));
           
            /**
             * Group 1: Energy production
             * */
            //1-2 Total production [kWh (1)]
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Total production", "Wh", 1, 1, 2, 8, 0));
            // Production counters other than the total use index 120 instead of 1. Today and Total
            // keep period 0, while the counters below refresh every 3600 seconds.
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Today production", "Wh", 1, 120, 10, 8, 0));

            communicationVariables.Add(CreateReadOnlyDoubleVariable("This week production", "Wh", 1, 120, 20, 8, 3600));

            // The twelve monthly counters take subindices 31 to 42 in calendar order, January at
            // 31 and December at 42.
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last January production", "Wh", 1, 120, 31, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last February production", "Wh", 1, 120, 32, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last March production", "Wh", 1, 120, 33, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last April production", "Wh", 1, 120, 34, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last May production", "Wh", 1, 120, 35, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last June production", "Wh", 1, 120, 36, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last July production", "Wh", 1, 120, 37, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last August production", "Wh", 1, 120, 38, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last September production", "Wh", 1, 120, 39, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last October production", "Wh", 1, 120, 40, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last November production", "Wh", 1, 120, 41, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last December production", "Wh", 1, 120, 42, 8, 3600));

            // Yearly counters follow at 50 and 51, so 43 to 49 are not used in this list.
            communicationVariables.Add(CreateReadOnlyDoubleVariable("This year production", "Wh", 1, 120, 50, 8, 3600));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Last year production", "Wh", 1, 120, 51, 8, 3600));

            /**
            * Version
            * */
            communicationVariables.Add(CreateReadOnlyInt64Variable("Operation mode", "", 10, 2, 8, 0));
            // Both status values go through the Int64 factory and so get no scale factor, unlike
            // SW Version below, which uses k = 0.01 and refreshes every 36000 seconds.
            communicationVariables.Add(CreateReadOnlyInt64Variable("Latest event", "", 10, 40, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("SW Version", "", 0.01, 50, 40, 8, 36000));
            communicationVariables.Add(CreateStringVariable("Product number", CommLynxVariableKindFlag.ProductNumber, 36000));
            communicationVariables.Add(CreateStringVariable("Serial number", CommLynxVariableKindFlag.SerialNumber, 36000));

            /*
             * Local measurements
             * */
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Global irradiance", "W/m2", 1, 2, 2, 8, 0));
            // Sensor readings sit at index 2 but are not listed in subindex order: irradiance 2,
            // ambient 3, PV array 4, sensor temperature 5, total irradiation 6.
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Total global irradiation", "Wh/m2", 1, 2, 6, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Irradiance sensor temperature", "°C", 1, 2, 5, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("Ambient temperature", "°C", 1, 2, 3, 8, 0));
            communicationVariables.Add(CreateReadOnlyDoubleVariable("PV array temperature", "°C", 1, 2, 4, 8, 0));
        }
        #region PQ control variables
        /// <summary>
        /// Appends the power-quality control parameters. Max Power and Reactive power mode are
        /// plain Unsigned16 fields at index 23, subindices 1 and 4. Q_abs and CosPhi are Signed8
        /// packed-byte fields at offset 0 of subindices 2 and 3 with the excited flag set. Every
        /// entry uses update period 0.
        /// </summary>
        public static void AddTripleLynxBasicWritableVariables(List<CommunicationVariable> communicationVariables)
        {
            communicationVariables.Add(CreateWritableVariable("Max Power", "%", 0.1d, 23, 1, 8, CommLynxDataType.Unsigned16, 0));
            communicationVariables.Add(CreatePackedByteWritableVariable("Q_abs", "", 0.1d, 23, 2, 8, CommLynxDataType.Signed8, 0, true, 0));
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi", "", 0.001d, 23, 3, 8, CommLynxDataType.Signed8, 0, true, 0));
            communicationVariables.Add(CreateWritableVariable("Reactive power mode", "", 1, 23, 4, 8, CommLynxDataType.Unsigned16, 0));
            communicationVariables.Add(CreateWritableVariable("Frequency stabilization activation", "Hz", 0.01, 20, 3,8, CommLynxDataType.Unsigned16, 0));
            communicationVariables.Add(CreateWritableVariable("Frequency stabilization gradient", "%", 0.01, 20, 3, 8, CommLynxDataType.Unsigned16, 0));
            communicationVariables.Add(CreateWritableVariable("Frequency stabilization deactivation", "Hz", 0.01, 20, 3, 8, CommLynxDataType.Unsigned16, 0));
            communicationVariables.Add(CreateWritableVariable("Frequency stabilization time gradient", "%", 0.01, 20, 3, 8, CommLynxDataType.Unsigned16, 0));

        }

        /// <summary>
        /// Appends nine cos phi setpoints, each a pair that shares index 21 and one subindex, from
        /// 130 for setpoint 1 to 138 for setpoint 9. In a pair the value is an Unsigned16 at packed
        /// offset 2 with k = 0.0001 and the excited flag off. The power is an Unsigned16 at offset
        /// 0 in W with the excited flag on, so the two fields take bytes 0–1 and 2–3 of the same
        /// parameter.
        /// </summary>
        public static void AddTripleLynxCosPhiWritableParameters(List<CommunicationVariable> communicationVariables)
        {
            // P1 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint1", "", 0.0001d, 21, 130, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q1 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint1", "W", 1, 21, 130, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P2 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint2", "", 0.0001d, 21, 131, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q2 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint2", "W", 1, 21, 131, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P3 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint3", "", 0.0001d, 21, 132, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q3 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint3", "W", 1, 21, 132, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P4 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint4", "", 0.0001d, 21, 133, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q4 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint4", "W", 1, 21, 133, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P5 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint5", "", 0.0001d, 21, 134, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q5 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint5", "W", 1, 21, 134, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P6 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint6", "", 0.0001d, 21, 135, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q6 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint6", "W", 1, 21, 135, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P7 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint7", "", 0.0001d, 21, 136, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q7 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint7", "W", 1, 21, 136, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P8 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint8", "", 0.0001d, 21, 137, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q8 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint8", "W", 1, 21, 137, 8, CommLynxDataType.Unsigned16, 0, true, 0));
            // P9 CosPhi value
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi value Setpoint9", "", 0.0001d, 21, 138, 8, CommLynxDataType.Unsigned16, 2, false, 0));
            // Q9 CosPhi power
            communicationVariables.Add(CreatePackedByteWritableVariable("CosPhi power Setpoint9", "W", 1, 21, 138, 8, CommLynxDataType.Unsigned16, 0, true, 0));
           }
        #endregion

        /// <summary>
        /// Writes network, subnet and bus address into the CommLynxHWAddress of each qualifying
        /// entry, changing the address objects in place. Because the array holds references, the
        /// caller's variables see the change even when the array is a fresh ToArray copy of a list.
        /// </summary>
        public static void SetDeviceVariablesAddresses(CommunicationVariable[] communicationVariables, byte network, byte subnet, byte address)
        {
            for (int i = 0; i < communicationVariables.Length; i++)
            {
                // Null entries, entries with no parameters and entries whose parameters are
                // another address type are skipped without an exception, so mixed arrays are
                // accepted.
                if (communicationVariables[i] == null || communicationVariables[i].CommunicationParameters == null || !(communicationVariables[i].CommunicationParameters is CommLynxHWAddress))
                {
                    continue;
                }
                CommLynxHWAddress ad = communicationVariables[i].CommunicationParameters as CommLynxHWAddress;
                ad.Network = network;
                ad.Subnet = subnet;
                ad.Address = address;
            }
        }
    }
}
