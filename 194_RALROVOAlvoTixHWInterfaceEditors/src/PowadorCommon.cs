/*
 * Builds the communication variables for a KACO device and formats the address prefix of its
 * description. CreateVariables walks the shared KACO value table and keeps each read-only entry
 * that applies to the given device type. It turns each kept entry into one or more variables
 * through CreateVariable, choosing the request code by device type. GetDescription reads the
 * device address back out of the KACOHWAddress that CreateVariable attaches.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor;

namespace RALROVO.AlvoTix.HW.Interface.Editors.KACO
{
    internal abstract class PowadorCommon
    {
        public static CommunicationVariable[] CreateVariables(byte deviceAddress, KACODeviceType deviceType)
        {
            List<CommunicationVariable> variables = new List<CommunicationVariable>();

            for (int n = 0; n < KACOConstantsDefinition.VariableArray.Length; n++)
            {
                KACOValue value = KACOConstantsDefinition.VariableArray[n];

                // Drops every parenthesised group, trims, then removes all spaces, so a value
                // named "Grid Voltage (V)" becomes "GridVoltage".
                string name = (Regex.Replace(value.ValueName, "(\\([^\\(]*\\))", "", RegexOptions.RightToLeft).Trim()).Replace(" ", "");

                // Bitwise test: the entry is kept only when every flag bit of the requested device
                // type is set in the entry's DeviceType.
                if ((value.DeviceType & deviceType) == deviceType)
                {
                    // Writable entries are skipped entirely, so only read-only values ever become
                    // variables here.
                    if (!value.IsWritable)
                    {
                        // A device type with no case below adds nothing, so the result for it is
                        // an empty array.
                        switch (deviceType)
                        {
                            case KACODeviceType.BLUEPLANET_3_0:
                            case KACODeviceType.BLUEPLANET_5:
                            case KACODeviceType.POWADOR_127TL_A_D:
                                {
                                    variables.Add(PowadorCommon.CreateVariable(deviceAddress, deviceType, 0, name, value.ValueOrder, value.Unit));
                                    break;

                                }
                            case KACODeviceType.POWADOR_000xi:
                                {
                                    // Each value is created three times with request codes 1, 2
                                    // and 3, so one table entry yields three variables of the same
                                    // name.
                                    for (int n2 = 0; n2 < 3; n2++)
                                    {
                                        variables.Add(PowadorCommon.CreateVariable(deviceAddress, deviceType, (byte)(n2 + 1), name, value.ValueOrder, value.Unit));
                                    }
                                    break;
                                }

                            case KACODeviceType.XMC_SENSOR_CONSOLE:
                            // Both XMC types split by name: entries whose cleaned name contains
                            // "Sensor" get request code 101, all others get 99.
                            case KACODeviceType.XMC_SENSOR_BOX:
                                {
                                    //All sensor connected to XMC
                                    if (name.Contains("Sensor"))
                                    {
                                        variables.Add(PowadorCommon.CreateVariable(deviceAddress, deviceType, 101, name, value.ValueOrder, value.Unit));
                                    }
                                    else
                                    {
                                        variables.Add(PowadorCommon.CreateVariable(deviceAddress, deviceType, 99, name, value.ValueOrder, value.Unit));
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            return variables.ToArray();
        }

        public static string GetDescription(CommunicationVariable[] variables)
        {
            if (variables != null && variables.Length > 0)
            {
                CommunicationVariable communicationVariable = variables[0];
                // Only the first variable is inspected; the rest are assumed to share its address.
                if (communicationVariable.CommunicationParameters is KACOHWAddress)
                {
                    KACOHWAddress kACOHWAddress = (KACOHWAddress)communicationVariable.CommunicationParameters;
                    // The "###000" format pads to at least three digits, so address 5 gives "[005]
                    // ".
                    return string.Format("[{0}] ", kACOHWAddress.DeviceAddress.ToString("###000"));
                }
            }
            // Returned for a null or empty array, or when the first variable has no KACOHWAddress.
            return "[] ";
        }

        public static CommunicationVariable CreateVariable(byte deviceAddress, KACODeviceType deviceType, byte requestCode, string variableName, short valueOrder, string unit)
        {
            // A fresh Guid is created on every call, so variables with equal names still get
            // distinct identifiers.
            DoubleCommunicationVariable doubleCommunicationVariable = new DoubleCommunicationVariable(variableName, unit, ValueAccess.ReadWrite, 0, Guid.NewGuid());
            KACOHWAddress kACOHWAddress = new KACOHWAddress();
            kACOHWAddress.DeviceAddress = deviceAddress;
            kACOHWAddress.DeviceType = deviceType;
            kACOHWAddress.RequestCode = requestCode;
            kACOHWAddress.ValueOrder = valueOrder;
            doubleCommunicationVariable.CommunicationParameters = kACOHWAddress;
            return doubleCommunicationVariable;
        }
    }
}
