/*
 * Builds the fixed sets of driver variables for Mastervolt single-phase and three-phase inverters,
 * then stamps each variable's address with the device's identity. The Add methods append to a
 * caller-owned list. Both phase-specific methods first call AddMastervolt_Common, so the 11 shared
 * variables always come first. Each entry is made by CreateDoubleVariable or CreateStringVariable,
 * which attach a MastervoltHWAddress from CreateVariableAddress. SetDeviceVariablesAddresses must
 * run after the list is built, because the Add methods leave device id, sub id and serial number
 * unset on every address.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Mastervolt
{
    class MastervoltCommon
    {
        /// <summary>
        /// Returns a read-only double variable with initial value 0.0 and a fresh Guid, so two
        /// calls with equal arguments still give distinct variables. The factor k is stored as
        /// KTransform, and unit is kept as given.
        /// </summary>
        public static CommunicationVariable CreateDoubleVariable(string name, CommandId commandId, ValueKind valueKind, int par1, int offset, double k, string unit)
        {
            DoubleCommunicationVariable variable = new DoubleCommunicationVariable(name, unit, ValueAccess.rwReadOnly, 0.0, Guid.NewGuid());
            variable.KTransform = k;
            variable.CommunicationParameters = CreateVariableAddress(commandId, offset, valueKind, par1);
            return variable;
        }
        /// <summary>
        /// Returns the string counterpart of CreateDoubleVariable: read-only, with an empty unit
        /// and value, and a fresh Guid. It has no scaling factor.
        /// </summary>
        public static CommunicationVariable CreateStringVariable(string name, CommandId commandId, ValueKind valueKind, int par1, int offset)
        {
            StringCommunicationVariable variable = new StringCommunicationVariable(name, string.Empty, ValueAccess.rwReadOnly, string.Empty, Guid.NewGuid());
            variable.CommunicationParameters = CreateVariableAddress(commandId, offset, valueKind, par1);
            return variable;
        }

        /// <summary>
        /// Builds only the register part of the address: command, value kind, offset and Par1.
        /// DeviceId, SubId and SerialNumber are left for SetDeviceVariablesAddresses.
        /// </summary>
        public static MastervoltHWAddress CreateVariableAddress(CommandId commandId, int offset, ValueKind valueKind, int par1)
        {
            MastervoltHWAddress address = new MastervoltHWAddress();
            address.CommandId = commandId;
            address.ValueKind = valueKind;
            address.Offset = offset;
            address.Par1 = par1;
            
            return address;
        }

        
        /// <summary>
        /// Adds 20 variables in total: 11 common ones plus 9 here. Par1 selects the phase: 0 for
        /// the averages and 1 to 3 for each phase. All of them reuse offsets 14 and 16, so Par1 is
        /// what tells Phase2 voltage (Par1 2, offset 14) apart from the average voltage (Par1 0,
        /// offset 14).
        /// </summary>
        public static void AddMAstervolt_3Phase(List<CommunicationVariable> communicationVariables)
        {
            AddMastervolt_Common(communicationVariables);
            communicationVariables.Add(CreateDoubleVariable("EnergyTotal", CommandId.Measurement, ValueKind.Hex32, 0, 20, 0.1, "kWh"));
            communicationVariables.Add(CreateDoubleVariable("VoltageAC_Average", CommandId.Measurement, ValueKind.UnsignedChar, 0, 14, 1.0, "V"));
            communicationVariables.Add(CreateDoubleVariable("CurrentAC_Average", CommandId.Measurement, ValueKind.UnsignedChar, 0, 16, 0.01, "A"));
            
            communicationVariables.Add(CreateDoubleVariable("VoltageAC_Phase1", CommandId.Measurement, ValueKind.UnsignedChar, 1, 14, 1.0, "V"));
            communicationVariables.Add(CreateDoubleVariable("CurrentAC_Phase1", CommandId.Measurement, ValueKind.UnsignedChar, 1, 16, 0.01, "A"));
            
            communicationVariables.Add(CreateDoubleVariable("VoltageAC_Phase2", CommandId.Measurement, ValueKind.UnsignedChar, 2, 14, 1.0, "V"));
            communicationVariables.Add(CreateDoubleVariable("CurrentAC_Phase2", CommandId.Measurement, ValueKind.UnsignedChar, 2, 16, 0.01, "A"));
            
            communicationVariables.Add(CreateDoubleVariable("VoltageAC_Phase3", CommandId.Measurement, ValueKind.UnsignedChar, 3, 14, 1.0, "V"));
            communicationVariables.Add(CreateDoubleVariable("CurrentAC_Phase3", CommandId.Measurement, ValueKind.UnsignedChar, 3, 16, 0.01, "A"));
        }

        /// <summary>
        /// Adds 14 variables: the 11 common ones, then energy total, AC voltage and AC current.
        /// These last three use the same addresses as the three-phase EnergyTotal and averages,
        /// with Par1 0.
        /// </summary>
        public static void AddMAstervolt_1Phase(List<CommunicationVariable> communicationVariables)
        {
            AddMastervolt_Common(communicationVariables);
            communicationVariables.Add(CreateDoubleVariable("EnergyTotal", CommandId.Measurement, ValueKind.Hex32, 0, 20, 0.1, "kWh"));
            communicationVariables.Add(CreateDoubleVariable("VoltageAC", CommandId.Measurement, ValueKind.UnsignedChar, 0, 14, 1.0, "V"));
            communicationVariables.Add(CreateDoubleVariable("CurrentAC", CommandId.Measurement, ValueKind.UnsignedChar, 0, 16, 0.01, "A"));
        }

        /// <summary>
        /// Appends the 11 variables shared by both inverter kinds, with SerialNumber as the only
        /// string. EnergyDay and Status both use offset 6 but differ in command, SpotParameter
        /// against Measurement. Changing a command id therefore changes which reply the offset
        /// points into.
        /// </summary>
        public static void AddMastervolt_Common(List<CommunicationVariable> communicationVariables)
        {
            communicationVariables.Add(CreateDoubleVariable("TypeID", CommandId.Measurement, ValueKind.Hex8, 0, 5, 1.0, ""));
            communicationVariables.Add(CreateDoubleVariable("Status", CommandId.Measurement, ValueKind.UnsignedChar, 0, 6, 1.0, ""));
            communicationVariables.Add(CreateDoubleVariable("EnergyDay", CommandId.SpotParameter, ValueKind.UnsignedChar, 0, 6, 0.01, "kWh"));
            communicationVariables.Add(CreateDoubleVariable("VoltageDC", CommandId.Measurement, ValueKind.UnsignedChar, 0, 8, 1.0, "V"));
            communicationVariables.Add(CreateDoubleVariable("CurrentDC", CommandId.Measurement, ValueKind.UnsignedChar, 0, 10, 0.01, "A"));
            communicationVariables.Add(CreateDoubleVariable("Frequency", CommandId.Measurement, ValueKind.UnsignedChar, 0, 12, 0.01, "Hz"));
            communicationVariables.Add(CreateDoubleVariable("Power", CommandId.Measurement, ValueKind.UnsignedChar, 0, 18, 1.0, "W"));
            communicationVariables.Add(CreateDoubleVariable("Temperature", CommandId.Measurement, ValueKind.Hex8, 0, 23, 1.0, "°C"));
            communicationVariables.Add(CreateDoubleVariable("RunningHours", CommandId.Measurement, ValueKind.Hex32, 0, 24, 0.01666, ""));
            communicationVariables.Add(CreateDoubleVariable("ReclosureTime", CommandId.Measurement, ValueKind.UnsignedChar, 0, 27, 1.0, ""));
            communicationVariables.Add(CreateStringVariable("SerialNumber", CommandId.DeviceInfo, ValueKind.ASCIIZStr, 0, 6));
        }
        /// <summary>
        /// Writes the device identity into each address object in place, so the caller's variables
        /// change even when it passes an array copy of its list. Entries that are null, or whose
        /// parameters are not a MastervoltHWAddress, are skipped silently. An empty array does
        /// nothing.
        /// </summary>
        public static void SetDeviceVariablesAddresses(CommunicationVariable[] communicationVariables, ushort deviceId, byte subId, string serialNumber)
        {
            for (int i = 0; i < communicationVariables.Length; i++)
            {
                if (communicationVariables[i] != null && communicationVariables[i].CommunicationParameters != null && communicationVariables[i].CommunicationParameters is MastervoltHWAddress)
                {
                    MastervoltHWAddress address = communicationVariables[i].CommunicationParameters as MastervoltHWAddress;
                    address.DeviceId = deviceId;
                    address.SubId = subId;
                    address.SerialNumber = serialNumber;
                }
            }
        }
    }
}
