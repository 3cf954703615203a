/*
 * Works out which serial ports a controller offers and which line settings each port accepts,
 * checks a stored configuration against them, and builds the property-grid rules that show and
 * edit those settings. Every lookup first goes from the given channel or PLC item up to its
 * controller, then reads that controller's hardware capabilities. Ports the capabilities do not
 * name are looked up in the serial-port extensions of devices under the controller. When there is
 * no controller, or a port is not covered, the code falls back to generic lists. The rule builders
 * only capture delegates, so the port lists and value lists are recomputed each time the grid asks
 * for options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public partial class SerialPortHelpers
    {
        /// <summary>
        /// provides list of serial ports available for given controller hw capabilities
        /// </summary>
        /// <param name="channelOrPlc">is plc or channel</param>
        /// <param name="targetKey">key (as used in capabilities) that is read from selected target</param>
        public static SerialPortItem[] GetAvailablePorts(Item channelOrPlc, bool includeDynamicPorts, string targetKey)
        {
            // The item itself is used when it is the controller; otherwise the nearest controller
            // among its parents is used, and this may be null.
            var ctr = channelOrPlc.IsItem("controller") ? channelOrPlc : channelOrPlc.ParentsFirstOrDefault("controller");
            // A channel is known only when the item itself is a channel or a server channel. For a
            // PLC this stays null, which turns off the driver filter below.
            var channel = channelOrPlc.IsAnyItemOf("channel", "hw.server.channel") ? channelOrPlc : null;
            if (ctr != null)
            {
                IEnumerable<SerialPortItem> portTextList = null;
                var hwCaps = ControllerProperties.HwCapabilities.Get(ctr);
                if (hwCaps != null && hwCaps.Loaded)
                {
                    // Only the port numbers are kept here; names are looked up again through
                    // ConvertPortIdToName when the items are built.
                    var ports = hwCaps.GetSerialPortsForTarget(targetKey)
                        .Select(port => port.Number);
                    if (ports != null)
                    {
                        if (channel != null)
                        {
                            // For a channel, only ports that the hardware allows for the channel's
                            // protocol are kept. The check gets the protocol name, whether the
                            // protocol kind is "servercommunication", and the "Serial" transport.
                            portTextList = ports
                                    .Where(y => hwCaps.CheckPortSupportedForDriver(ChannelProperties.CommunicationProtocol.Get(channel).Name, y,
                                       ChannelProperties.CommunicationProtocolKind.Get(channel) == "servercommunication", "Serial"))
                                    .Select(y => new SerialPortItem(hwCaps.ConvertPortIdToName(y), (ushort)y));
                        }
                        else
                        {
                            portTextList = ports
                                    .Select(y => new SerialPortItem(hwCaps.ConvertPortIdToName(y), (ushort)y));
                        }
                    }
                }
                // When the capabilities are missing or not loaded, the list is still null at this
                // point. It becomes an empty array so that device ports can still be appended to
                // it.
                var items = portTextList?.ToArray() ?? new SerialPortItem[] { };

                if (includeDynamicPorts)
                {
                    // Device-provided ports come only from devices with the ServerChannel role. A
                    // device whose parent is the given channel is skipped. With a PLC the channel
                    // is null, so this test drops only a device that has no parent.
                    var dynItems = ctr.Descendants().WhereIsItem("device")
                        .Select(dev => (Item)dev)
                        .Where(dev => DeviceProperties.DeviceRoleProperty.Get(dev) == DeviceRole.ServerChannel && dev.Parent != channel)
                        .Select(dev =>
                        {
                            // Any device extension that is not a SerialPortDeviceExtension adds no
                            // ports, and neither does one without assigned numbers.
                            var ext = DeviceProperties.DeviceExtension.Get(dev);
                            if (ext is SerialPortDeviceExtension)
                            {
                                var assignedNumbers = SerialPortDeviceExtension.AssignedPortNumbersProperty.Get(ext);
                                if (assignedNumbers != null)
                                {
                                    var portNames = SerialPortDeviceExtension.PortNamesProperty.Get(ext);
                                    // Port names are a comma-separated list that is matched to
                                    // ports by position. An empty string means no names, and then
                                    // every port gets a generated name.
                                    var arrPortNames = portNames != string.Empty ? portNames.Split(',') : null;

                                    // One item is built per port, from 1 to NumberOfPorts, and
                                    // port v takes entry v-1 of the assigned numbers. Example:
                                    // with 3 ports and names "A, B", the names come out as "A",
                                    // "B" (trimmed) and "COM3". The assigned-number array must
                                    // therefore hold at least NumberOfPorts entries.
                                    return Enumerable.Range(1, (int)SerialPortDeviceExtension.NumberOfPortsProperty.Get(ext))
                                                     .Select(v =>
                                                      ((arrPortNames != null) && (v - 1 < arrPortNames.Length))
                                                     ? new SerialPortItem(dev.Parent as Item, dev, arrPortNames[v - 1].Trim(), assignedNumbers[v - 1])
                                                     : new SerialPortItem(dev.Parent as Item, dev, $"COM{v}", assignedNumbers[v - 1]))
                                                     .ToArray();
                                }
                            }                           
                            // A non-matching device returns an empty array rather than null, so
                            // that SelectMany can flatten all results.
                            return (new SerialPortItem[] { });
                        })
                        .SelectMany(port => (port)).ToArray();
                    // Fixed hardware ports come first, followed by the device ports in the order
                    // their devices are found.
                    items = items.Concat(dynItems).ToArray();
                }
                return items;
            }
            // With no controller to ask, the generic list COM1 to COM100 is offered, and each
            // port's number equals its index.
            return Enumerable.Range(1, 100)
                .Select(v => new SerialPortItem("COM" + v, (ushort)v))
                .ToArray();
        }

        /// <summary>
        /// Returns false, with a translated message, on the first setting the port does not
        /// support. The checks run in this order: port, baud rate, data bits, parity, stop bits,
        /// flow control, mode. A null property definition skips its check, and true means every
        /// check that ran has passed.
        /// </summary>
        public static bool CheckPortConfiguration(
              Item targetChannelOrPlc,
              object targetParameters,
              ushort comPortNumber,
              bool includeDynamicPorts,
              string targetKey,
              PropertyDefinitionBase<SerialPortBaudRates> baudRateProperty,
              PropertyDefinitionBase<uint> dataBitsProperty,
              PropertyDefinitionBase<Parity> parityProperty,
              PropertyDefinitionBase<StopBits> stopBitsProperty,
              PropertyDefinitionBase<SerialPortFlowControl> flowControlProperty,
              PropertyDefinitionBase<SerialPortMode> modeProperty,
              out string message)
        {
            // The message stays empty on success, so callers can show it without checking for
            // null.
            message = string.Empty;

            var ports = GetAvailablePorts(targetChannelOrPlc, includeDynamicPorts, targetKey);
            // The number is compared with AssignedNumber, so device ports count as available only
            // when dynamic ports are included.
            if (ports != null && ports.All(x => x.AssignedNumber != comPortNumber))
            {
                message = SH.Format(GT._("Selected port {0} is not available or cannot be selected for this item"), comPortNumber);
                return false;
            }

            if (baudRateProperty != null)
            {
                // Each supported-value lookup falls back to a full default list when the port has
                // no capability data. In that case the check accepts any defined value.
                var baudRates = GetSupportedBaudRates(targetChannelOrPlc, comPortNumber);
                var val = baudRateProperty.Get(targetParameters);
                if (baudRates.All(x => x != val))
                {
                    message = SH.Format(GT._("Selected baudrate {0} is not supported by port"), val);
                    return false;
                }
            }

            if (dataBitsProperty != null)
            {
                var dataBits = GetSupportedDataBits(targetChannelOrPlc, comPortNumber);
                var val = dataBitsProperty.Get(targetParameters);
                if (dataBits.All(x => x != val))
                {
                    message = SH.Format(GT._("Selected number of databits {0} is not supported by port"), val);
                    return false;
                }
            }

            if (parityProperty != null)
            {
                var parities = GetSupportedParity(targetChannelOrPlc, comPortNumber);
                var val = parityProperty.Get(targetParameters);
                if (parities.All(x => x != val))
                {
                    message = SH.Format(GT._("Selected parity {0} is not supported by port"), val);
                    return false;
                }
            }

            if (stopBitsProperty != null)
            {
                var stopBits = GetSupportedStopBits(targetChannelOrPlc, comPortNumber);
                var val = stopBitsProperty.Get(targetParameters);
                if (stopBits.All(x => x != val))
                {
                    message = SH.Format(GT._("Selected stop bits {0} is not supported by port"), val);
                    return false;
                }
            }

            if (flowControlProperty != null)
            {
                var flowControls = GetSupportedFlowControl(targetChannelOrPlc, comPortNumber);
                var val = flowControlProperty.Get(targetParameters);
                if (flowControls.All(x => x != val))
                {
                    message = SH.Format(GT._("Selected flow control method {0} is not supported by port"), val);
                    return false;
                }
            }

            if (modeProperty != null)
            {
                var modes = GetSupportedModes(targetChannelOrPlc, comPortNumber);
                var val = modeProperty.Get(targetParameters);
                // Mode is the only setting that may be left unset. An empty mode list skips the
                // check, and the default mode is accepted even when it is not in the list.
                if (modes.Length > 0)
                {
                    if (modes.All(x => x != val) && val != default(SerialPortMode))
                    {
                        message = SH.Format(GT._("Selected mode {0} is not supported by port"), val);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a stored port number into a display item. The capability name is used when there
        /// is one; otherwise the number is looked up among the device extensions.
        /// </summary>
        public static SerialPortItem GetSelectedPortItem(Item targetChannelOrPlc, ushort comPortNumber)
        {
            var ctr = targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller");
            if (ctr != null)
            {
                var hwCaps = ControllerProperties.HwCapabilities.Get(ctr);
                // Unlike GetAvailablePorts, this does not require the capabilities to be loaded.
                if (hwCaps != null)
                {
                    var portName = hwCaps.ConvertPortIdToName(comPortNumber);
                    // An empty name means the capabilities do not cover this number, so every
                    // device under the controller is searched. Here the search does not filter by
                    // device role.
                    if (portName == "")
                    {
                        var item = ctr.Descendants().WhereIsItem("device").Select(xx =>
                        {                           
                            var ext = DeviceProperties.DeviceExtension.Get(xx);
                            if (ext != null && ext is SerialPortDeviceExtension)
                            {
                                var assignedNumbers = SerialPortDeviceExtension.AssignedPortNumbersProperty.Get(ext);
                                var portNames = SerialPortDeviceExtension.PortNamesProperty.Get(ext);
                                var arrPortNames = portNames != string.Empty ? portNames.Split(',') : null;

                                if (assignedNumbers != null)
                                {
                                    // The first position holding the number decides both the
                                    // port's name and the owning device. For example, number 12 at
                                    // position 1 with no names gives "COM2".
                                    for (var i = 0; i < assignedNumbers.Length; i++)
                                    {
                                        if (assignedNumbers[i] == comPortNumber)
                                        {
                                            if ((arrPortNames != null) && (i < arrPortNames.Length))
                                            {
                                                return new[] { new SerialPortItem((xx as Item).Parent as Item, xx as Item, arrPortNames[i].Trim(), assignedNumbers[i]) };                                               
                                            }
                                            return new[] { new SerialPortItem((xx as Item).Parent as Item, xx as Item, "COM" + (i + 1), assignedNumbers[i]) };
                                        }
                                    }
                                }
                            }
                            return (new SerialPortItem[] { });
                        }).SelectMany(xx => (xx)).FirstOrDefault();
                        // A number that no device claims still returns an item, labelled "Invalid
                        // port N", so the grid can show the stored value.
                        return item ?? new SerialPortItem(SH.Format(GT._("Invalid port {0}"), comPortNumber), comPortNumber);
                    }
                    else
                    {
                        return new SerialPortItem(portName, comPortNumber);
                    }
                }
            }
            // Without a controller or capabilities, the name is generated as "COM" plus the
            // number.
            return new SerialPortItem("COM" + comPortNumber, comPortNumber);
        }

        /// <summary>
        /// Returns an empty array when no mode data exists for the port. Callers use an empty
        /// result to hide the mode field and to skip mode validation.
        /// </summary>
        public static SerialPortMode[] GetSupportedModes(Item channelOrPlc, ushort comPortNumber)
        {
            var ctr = channelOrPlc.IsItem("controller") ? channelOrPlc : channelOrPlc.ParentsFirstOrDefault("controller");
            if (ctr != null)
            {
                var hwCaps = ControllerProperties.HwCapabilities.Get(ctr);
                if (hwCaps != null)
                {
                    var dataProfile = "";
                    // Ports known to the capabilities take modes from either a shared serial
                    // profile or a per-port "|"-separated list.
                    if (hwCaps.ConvertPortIdToName(comPortNumber) != "")
                    {
                        // A profile id is read first. When the port has one, the mode ids listed
                        // under that profile are used.
                        dataProfile = hwCaps.TryGetValue<string>(SH.Format("capabilities.communication.portmap.serial.port.id={0}.profile", comPortNumber), "");
                        if (!string.IsNullOrEmpty(dataProfile))
                        {
                            var modeslist = hwCaps.TryGetValue<System.Collections.Generic.List<string>>(SH.Format("capabilities.communication.portmap.serialprofiles.profile.id={0}.modes.item.id", dataProfile), null);
                            if (modeslist != null)
                                return modeslist.Select(x => (SerialPortMode)Enum.Parse(typeof(SerialPortMode), x, true)).ToArray();
                        }
                        else
                        { 
                            // Without a profile, the port's own "modes" string is split on "|".
                            dataProfile = hwCaps.TryGetValue<string>(SH.Format("capabilities.communication.portmap.serial.port.id={0}.modes", comPortNumber), "");
                            if (dataProfile != "")
                                return dataProfile.Split('|')
                                        .Select(x => { SerialPortMode mode = 0; Enum.TryParse(x, out mode); return mode; })
                                        .ToArray();
                        }
                    }
                    else
                    {
                       // Ports unknown to the capabilities are looked up only among devices with
                       // the ServerChannel role, and the first extension holding the number is used.
                       var portProp = ctr.Descendants().WhereIsItem("device").Where(xx => DeviceProperties.DeviceRoleProperty.Get(xx) == DeviceRole.ServerChannel).Select(xx =>
                        {
                            // Only the extension is returned, because the supported modes are
                            // stored for the whole extension rather than per port.
                            var ext = DeviceProperties.DeviceExtension.Get(xx);
                            if (ext != null && ext is SerialPortDeviceExtension)
                            {
                                var portNumbers = SerialPortDeviceExtension.AssignedPortNumbersProperty.Get(ext);
                                if (portNumbers != null)
                                {
                                    for (var i = 0; i < portNumbers.Length; i++)
                                    {
                                        if (portNumbers[i] == comPortNumber)
                                        {
                                             return (SerialPortDeviceExtension)ext;
                                        }
                                    }
                                }
                            }
                            return null;
                        }).Where(xx => xx != null).FirstOrDefault();

                       if (portProp != null)
                       {
                            var supportedModeslist = SerialPortDeviceExtension.SupportedModesProperty.Get(portProp);
                            // An empty SupportedModes string yields no modes, so the empty array
                            // below is returned.
                            if (supportedModeslist != "")
                                return supportedModeslist.Split('|')
                                   .Select(x => { SerialPortMode mode = 0; Enum.TryParse(x, out mode); return mode; })
                                    .ToArray();

                        }
                    }
                }
            }
            return new SerialPortMode[0];
        }

        /// <summary>
        /// Port capabilities are used only for ports the capabilities can name. Any other port, or
        /// a port whose capabilities list no baud rates, gets every SerialPortBaudRates value.
        /// </summary>
        public static SerialPortBaudRates[] GetSupportedBaudRates(Item targetChannelOrPlc, ushort comPortNumber)
        {
            var c = targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller");
            if (c != null)
            {
                var caps = ControllerProperties.HwCapabilities.Get(c);
                if (caps != null && caps.ConvertPortIdToName(comPortNumber) != string.Empty)
                {
                    var portCaps = caps.GetSerialPortCapabilities(comPortNumber);
                    if (portCaps?.BaudRates != null)
                        return portCaps.BaudRates;
                }
            }
            // The result depends on how the enum is declared, because GetValues returns each
            // declared member in value order.
            return (SerialPortBaudRates[])Enum.GetValues(typeof(SerialPortBaudRates));
        }

        public static uint[] GetSupportedDataBits(Item targetChannelOrPlc, ushort comPortNumber)
        {
            var c = targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller");
            if (c != null)
            {
                var caps = ControllerProperties.HwCapabilities.Get(c);
                if (caps != null && caps.ConvertPortIdToName(comPortNumber) != "")
                {
                    var portCaps = caps.GetSerialPortCapabilities(comPortNumber);
                    if (portCaps?.Databits != null)
                        return portCaps.Databits;
                }
            }
            // The fallback range is fixed at 5 to 9 data bits and is not read from any enum.
            return (new uint[] { 5, 6, 7, 8, 9 });
        }

        // The parity, stop-bits and flow-control lists never came; written as the two above
        // (the port's capabilities, else every value of the enum).
        public static Parity[] GetSupportedParity(Item targetChannelOrPlc, ushort comPortNumber)
        {
            return GetSupportedValues(targetChannelOrPlc, comPortNumber, portCaps => portCaps.Parity);
        }

        public static StopBits[] GetSupportedStopBits(Item targetChannelOrPlc, ushort comPortNumber)
        {
            return GetSupportedValues(targetChannelOrPlc, comPortNumber, portCaps => portCaps.StopBits);
        }

        public static SerialPortFlowControl[] GetSupportedFlowControl(Item targetChannelOrPlc, ushort comPortNumber)
        {
            return GetSupportedValues(targetChannelOrPlc, comPortNumber, portCaps => portCaps.FlowControl);
        }

        /// <summary>
        /// Shared lookup for the settings that fall back to the full enum list. The selector picks
        /// one array from the port capabilities, and a null array counts as no data.
        /// </summary>
        private static T[] GetSupportedValues<T>(Item targetChannelOrPlc, ushort comPortNumber, Func<SerialPortCapabilities, T[]> values)
        {
            var c = targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller");
            if (c != null)
            {
                var caps = ControllerProperties.HwCapabilities.Get(c);
                if (caps != null && caps.ConvertPortIdToName(comPortNumber) != string.Empty)
                {
                    var portCaps = caps.GetSerialPortCapabilities(comPortNumber);
                    // The selector runs twice, once for the null test and once for the result, so
                    // it should be a plain property read.
                    if (portCaps != null && values(portCaps) != null)
                        return values(portCaps);
                }
            }
            // The enums also carry the IDE's other names of some values: each value once.
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct().ToArray();
        }

        /// <summary>
        /// Builds the grid rules for the port-number field. Options are the available ports, the
        /// grid works with SerialPortItem values, and only each item's AssignedNumber is written
        /// back through the setter.
        /// </summary>
        public static SimplePropertyGridRules<SerialPortItem> GetPortNumberRules(
                PropertyDefinitionBase<ushort> prop,
                Item targetChannelOrPlc,
                object targetParameters,
                bool includeDynamicPorts,
                string targetKey,
                SerialPortGetter<ushort> getter,
                SerialPortSetter<ushort> setter
            )
        {
            // Options are regenerated on every request, so ports added through devices show up
            // without rebuilding the rules.
            return new SimplePropertyGridRules<SerialPortItem>
            {
                OptionGenerator = (x) => GetAvailablePorts(targetChannelOrPlc, includeDynamicPorts, targetKey),
                View = new EnumeratedPropertyView<SerialPortItem>(targetParameters, prop),
                Setter = (x, val) =>
                {
                    // A cleared selection is ignored, and the stored number stays as it was.
                    if (val != null)
                        setter(targetChannelOrPlc, x, val.AssignedNumber);
                },
                Getter = (x) => GetSelectedPortItem(
                                    targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller"),
                                    getter(targetChannelOrPlc, x)
                               ),
            };
        }

        /// <summary>
        /// The Simple variants read and write the property directly on the parameter object and
        /// ignore the target item. Only the port number comes from the supplied getter.
        /// </summary>
        public static SimplePropertyGridRules<string> GetBaudRateRulesSimple(
            PropertyDefinitionBase<SerialPortBaudRates> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<ushort> portNumberGetter)
        {
            // prop.Get and prop.Set work on the parameter object passed in by the grid, not on the
            // target item.
            return GetBaudRateRules(prop, targetChannelOrPlc, targetParameters,
                (target, param) => prop.Get(param),
                (target, param, value) => prop.Set(param, value),
                portNumberGetter
            );
        }

        public static SimplePropertyGridRules<string> GetBaudRateRules(
            PropertyDefinitionBase<SerialPortBaudRates> prop,
            Item targetChannelOrPlc,
            object targetParameters,
            SerialPortGetter<SerialPortBaudRates> getter,
            SerialPortSetter<SerialPortBaudRates> setter,
            SerialPortGetter<ushort> portNumberGetter)
        {

            // The grid handles baud rates as text with the enum's "CBR_" prefix removed, so
            // CBR_9600 appears as "9600". The setter adds the prefix back before parsing.
            return new SimplePropertyGridRules<string>
            {
                OptionGenerator = (x) => GetSupportedBaudRates(targetChannelOrPlc, portNumberGetter(targetChannelOrPlc, targetParameters)).Select(v => v.ToString().Substring("CBR_".Length)),
                View = new EnumeratedPropertyView<string>(targetParameters, prop),
                Setter = (x, val) =>
                {
                    // Enum.Parse throws when the text plus "CBR_" does not name a
                    // SerialPortBaudRates value, so only option strings round-trip.
                    var newVal = (SerialPortBaudRates)Enum.Parse(typeof(SerialPortBaudRates), "CBR_" + val);
                    setter(targetChannelOrPlc, x, newVal);
                },
                Getter = (x) => getter(targetChannelOrPlc, x).ToString().Substring("CBR_".Length),
            };
        }

        public static SimplePropertyGridRules<uint> GetDataBitsRulesSimple(
            PropertyDefinitionBase<uint> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<ushort> portNumberGetter)
        {
            return GetDataBitsRules(prop, targetChannelOrPlc, targetParameters,
                (target, param) => prop.Get(param),
                (target, param, value) => prop.Set(param, value),
                portNumberGetter
            );
        }

        public static SimplePropertyGridRules<uint> GetDataBitsRules(
            PropertyDefinitionBase<uint> prop, 
            Item targetChannelOrPlc,
            object targetParameters,
            SerialPortGetter<uint> getter,
            SerialPortSetter<uint> setter,
            SerialPortGetter<ushort> portNumberGetter
            )
        {
            // The options are the port's supported data bits, or 5 to 9 when the port is not
            // covered. Reads and writes go straight through the supplied delegates.
            return new SimplePropertyGridRules<uint>
            {
                OptionGenerator = (x) => GetSupportedDataBits(targetChannelOrPlc, portNumberGetter(targetChannelOrPlc, targetParameters)),
                View = new EnumeratedPropertyView<uint>(targetParameters, prop),
                Setter = (x, val) => setter(targetChannelOrPlc, x, val),
                Getter = (x) => getter(targetChannelOrPlc, x),
            };
        }

        public static SimplePropertyGridRules<Parity> GetParityRulesSimple(
            PropertyDefinitionBase<Parity> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<ushort> portNumberGetter)
        {
            return GetParityRules(prop, targetChannelOrPlc, targetParameters,
                (target, param) => prop.Get(param),
                (target, param, value) => prop.Set(param, value),
                portNumberGetter
            );
        }

        public static SimplePropertyGridRules<Parity> GetParityRules(
            PropertyDefinitionBase<Parity> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<Parity> getter,
            SerialPortSetter<Parity> setter,
            SerialPortGetter<ushort> portNumberGetter
            )
        {
            // Parity options come from the shared helper, so an uncovered port offers each Parity
            // value once.
            return new SimplePropertyGridRules<Parity>
            {
                OptionGenerator = (x) => GetSupportedParity(targetChannelOrPlc, portNumberGetter(targetChannelOrPlc, targetParameters)),
                View = new EnumeratedPropertyView<Parity>(targetParameters, prop),
                Setter = (x, val) => setter(targetChannelOrPlc, x, val),
                Getter = (x) => getter(targetChannelOrPlc, x),
            };
        }

        public static SimplePropertyGridRules<StopBits> GetStopBitsRulesSimple(
            PropertyDefinitionBase<StopBits> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<ushort> portNumberGetter)
        {
            return GetStopBitsRules(prop, targetChannelOrPlc, targetParameters,
               (target, param) => prop.Get(param),
               (target, param, value) => prop.Set(param, value),
                portNumberGetter
            );
        }

        public static SimplePropertyGridRules<StopBits> GetStopBitsRules(
            PropertyDefinitionBase<StopBits> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<StopBits> getter,
            SerialPortSetter<StopBits> setter,
            SerialPortGetter<ushort> portNumberGetter
            )
        {
            // Stop-bit options follow the same rule: the port's capability list, or each StopBits
            // value once.
            return new SimplePropertyGridRules<StopBits>
            {
                OptionGenerator = (x) => GetSupportedStopBits(targetChannelOrPlc, portNumberGetter(targetChannelOrPlc, targetParameters)),
                View = new EnumeratedPropertyView<StopBits>(targetParameters, prop),
                Setter = (x, val) => setter(targetChannelOrPlc, x, val),
                Getter = (x) => getter(targetChannelOrPlc, x),
            };
        }

        public static SimplePropertyGridRules<SerialPortFlowControl> GetFlowControlRulesSimple(
            PropertyDefinitionBase<SerialPortFlowControl> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<ushort> portNumberGetter)
        {
            return GetFlowControlRules(prop, targetChannelOrPlc, targetParameters, 
                (target, param) => prop.Get(param),
                (target, param, value) => prop.Set(param, value),
                portNumberGetter);
        }

        public static SimplePropertyGridRules<SerialPortFlowControl> GetFlowControlRules(
            PropertyDefinitionBase<SerialPortFlowControl> prop, 
            Item targetChannelOrPlc,
            object targetParameters,
            SerialPortGetter<SerialPortFlowControl> getter,
            SerialPortSetter<SerialPortFlowControl> setter,
            SerialPortGetter<ushort> portNumberGetter
            )
        {
            // Flow-control options are likewise the port's list, or each SerialPortFlowControl
            // value once.
            return new SimplePropertyGridRules<SerialPortFlowControl>
            {
                OptionGenerator = (x) => GetSupportedFlowControl(targetChannelOrPlc, portNumberGetter(targetChannelOrPlc, targetParameters)),
                View = new EnumeratedPropertyView<SerialPortFlowControl>(targetParameters, prop),
                Setter = (x, val) => setter(targetChannelOrPlc, x, val),
                Getter = (x) => getter(targetChannelOrPlc, x),
            };
        }

        public static SimplePropertyGridRules<SerialPortMode> GetPortModeRulesSimple(
            PropertyDefinitionBase<SerialPortMode> prop, 
            Item targetChannelOrPlc, 
            object targetParameters,
            SerialPortGetter<ushort> portNumberGetter)
        {
            return GetPortModeRules(prop, targetChannelOrPlc, targetParameters,
                (target, param) => prop.Get(param),
                (target, param, value) => prop.Set(param, value),
                portNumberGetter);
        }

        public static SimplePropertyGridRules<SerialPortMode> GetPortModeRules(
            PropertyDefinitionBase<SerialPortMode> prop,
            Item targetChannelOrPlc,
            object targetParameters,
            SerialPortGetter<SerialPortMode> getter,
            SerialPortSetter<SerialPortMode> setter,
            SerialPortGetter<ushort> portNumberGetter
            )
        {
            // Only options and visibility are set for modes. The port number is read from the
            // object the grid passes in, and the field is shown only when GetSupportedModes finds
            // at least one mode for that port.
            return new SimplePropertyGridRules<SerialPortMode>
            {
                OptionGenerator = (x) => GetSupportedModes(targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller"), portNumberGetter(targetChannelOrPlc, x)),
                VisibilityPredicate = (x) => GetSupportedModes(targetChannelOrPlc.IsItem("controller") ? targetChannelOrPlc : targetChannelOrPlc.ParentsFirstOrDefault("controller"), portNumberGetter(targetChannelOrPlc, x)).Length > 0,
            };
        }

        /// <summary>
        /// Reads a value for the target item from its parameter object. Being covariant, a getter
        /// of a derived type can stand in for one of a base type.
        /// </summary>
        public delegate T SerialPortGetter<out T>(Item targetChannelOrPlc, object targetParameters);
        /// <summary>
        /// Writes a value for the target item into its parameter object. Contravariance lets a
        /// setter that takes a base type stand in for one that takes a derived type.
        /// </summary>
        public delegate void SerialPortSetter<in T>(Item targetChannelOrPlc, object targetParameters, T value);
    }
}
