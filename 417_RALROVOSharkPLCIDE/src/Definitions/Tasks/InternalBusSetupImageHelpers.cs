/*
 * Turns the assignable hardware properties of a device and its descendants into per-channel maps
 * of 16-bit register words for a module's initial configuration, and keeps a process-wide set of
 * controller platforms marked as not using the native internal bus. Each value is encoded by type
 * (bool as 0 or 1, TimeSpan through limits and ranges, anything else as an int), shifted by
 * ShiftValue, and its low ByteCount bytes are OR-ed into the word named by Channel and Register
 * starting at byte Offset. Every access to the platform set locks on the set itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.Core.Gettext;
using static RALROVO.Core.Gettext.GT;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.ApplicationModel.Data;
using System.Collections.Concurrent;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class InternalBusSetupImageHelpers
    {
        #region Enums
        #endregion Enums

        #region Public
        public static Dictionary<int, Dictionary<byte, ushort>> CreateModuleInitialConfiguration(Item controller, Item channel, Item device)
        {
            Dictionary<int, Dictionary<byte, ushort>> defs = new Dictionary<int, Dictionary<byte, ushort>>();
            // Pairs every item under the device with each of its assigned hardware properties,
            // dropping items with none, then sorts and groups the pairs by Channel * 64 +
            // Register, e.g. channel 2 and register 5 give key 133.
            var pars = device.DescendantsAndSelf().Select(x => new { Target = x, Prop = AssignableProperties.AssignedHwProperties.Get(x) }).Where(x => x.Prop.Count() > 0).SelectMany(x => x.Prop, (x, p) => new { Target = x.Target, Prop = p }).OrderBy(x => UplcIBAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) + UplcIBAssignablePropertyParameters.Channel.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) * 64).GroupBy(x => UplcIBAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) + UplcIBAssignablePropertyParameters.Channel.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) * 64).ToArray();
            foreach (var grp in pars)
            {
                foreach (var propitem in grp.ToArray())
                {
                    UplcIBAssignablePropertyParameters par = PrototypeAssignableProperty.AssignedParameters.Get(propitem.Prop) as UplcIBAssignablePropertyParameters;
                    var iprop = PrototypeAssignableProperty.Property.Get(propitem.Prop);
                    var value = iprop.Get(propitem.Target);
                    UInt64 result = 0;
                    int shift = UplcIBAssignablePropertyParameters.ShiftValue.Get(par);
                    if (value is bool)
                    {
                        result |= (ushort)((bool)value ? 1 : 0);
                    }
                    else if (value is TimeSpan)
                    {
                        // Time values are handled in seconds; ovalue keeps the entered value
                        // before clamping, so the error check below also reports a value moved by
                        // the limits.
                        double tvalue = ((TimeSpan)value).TotalSeconds;
                        double ovalue = tvalue;
                        var limits = AssignableMetaProperties.Limits.Get(iprop);
                        if (limits != null)
                        {
                            tvalue = Math.Max(Math.Min(limits.Maximal, tvalue), limits.Minimal);
                        }
                        var ranges = AssignableMetaProperties.Ranges.Get(iprop);
                        ushort rangebits = 0;
                        if (ranges != null)
                        {
                            // Only the first range containing the clamped value is applied; with
                            // no match the raw seconds are used and rangebits stay 0.
                            for (int i = 0; i < ranges.Length; i++)
                            {
                                if (tvalue >= ranges[i].Low && tvalue <= ranges[i].High)
                                {
                                    tvalue = ranges[i].Multiplier * tvalue + ranges[i].Addition;
                                    if (ranges[i].RangeNumberShift > -1)
                                    {
                                        rangebits = (ushort)(ranges[i].RangeNumber << ranges[i].RangeNumberShift);
                                    }
                                    tvalue = Math.Round(tvalue);
                                    // Back-computes the value the device will see from the rounded
                                    // integer, e.g. 2.5 s with Multiplier 1 and Addition 0 rounds
                                    // to 2 (Math.Round rounds halves to even), a 20 % error that
                                    // triggers the warning.
                                    double cvalue = ((int)tvalue - ranges[i].Addition) / ranges[i].Multiplier;
                                    double error = Math.Abs(((cvalue - ovalue) / ovalue) * 100);
                                    if (error > 1)
                                    {
                                        DeployTask.EmitWarning(controller, new Item[2] { channel, device }, SH.Format("Property '{0}' - Calculated value has error greater than 1 % (Entered: {1}, Calucalted: {2})", MetadataProperties.DisplayName.Get(iprop), ovalue, cvalue));
                                    }
                                    break;
                                }

                            }
                        }
                        // The scaled value and the range-number bits are merged into one 16-bit
                        // word, and where their bits overlap they combine by OR.
                        result |= (ushort)((ushort)tvalue | rangebits);
                    }
                    else
                    {
                        try
                        {
                            // Unboxing succeeds only for values boxed as int; anything else
                            // throws, is caught here, and leaves result at 0.
                            result |= (ushort)((int)value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    result <<= shift;
                    int channelAddress = UplcIBAssignablePropertyParameters.Channel.Get(par);
                    byte registerAddress = UplcIBAssignablePropertyParameters.Register.Get(par);
                    byte propoffset = UplcIBAssignablePropertyParameters.Offset.Get(par);
                    byte propsize = UplcIBAssignablePropertyParameters.ByteCount.Get(par);
                    // Creates the channel map and a zeroed register entry on first use, so
                    // properties sharing a register accumulate into one word.
                    if (!defs.ContainsKey(channelAddress))
                    {
                        defs.Add(channelAddress, new Dictionary<byte, ushort>());
                    }
                    if (!defs[channelAddress].ContainsKey(registerAddress))
                    {
                        defs[channelAddress].Add(registerAddress, (ushort)0x00);
                    }
                    for (int j = 0; j < propsize; j++)
                    {
                        // Copies byte j of result into byte Offset + j of the word, e.g. result
                        // 0x1234 with Offset 0 and ByteCount 2 ORs 0x34 and then 0x1200, giving
                        // 0x1234; with Offset 1 and ByteCount 1 it ORs 0x3400.
                        defs[channelAddress][registerAddress] |= (ushort)(((result) >> (j << 3) & 0xFF) << ((propoffset + j) * 8));
                    }
                }
            }
            return defs;
        }

        /// <summary>
        /// Controllers on platforms in this set get no sections from SetupUPLCInternalBus; entries
        /// are only ever added.
        /// </summary>
        static HashSet<IControllerPlatform> m_NonNativePlatforms = new HashSet<IControllerPlatform>();

        public static void AddNonNativeInternalBusPlatform(IControllerPlatform platform)
        {
            lock (m_NonNativePlatforms)
            {
                m_NonNativePlatforms.Add(platform);
            }
        }

        public static bool IsNativeInternalBusPlatform(IControllerPlatform platform)
        {
            bool result;
            lock (m_NonNativePlatforms)
            {
                result = !m_NonNativePlatforms.Contains(platform);
            }
            return result;
        }
        #endregion Public
    }
}
