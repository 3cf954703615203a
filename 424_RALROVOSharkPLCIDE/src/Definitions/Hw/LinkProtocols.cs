/*
 * Describes a serial-port device extension and keeps its assigned port numbers from colliding with
 * those of other serial-port devices under the same controller. Adding a device item refreshes the
 * port-count property. Any change of that count is handled in OnPropertyChanged, which writes a
 * consecutive block of numbers into AssignedPortNumbersProperty. When the executable image is
 * built, that block is passed to the image-side extension.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceProperties;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    #region Serial port

    // SerialPortBaudRates: 419's (Definitions.SolutionModel, with every rate's label) is the one built

    public class SerialPortDeviceExtension : IDeviceExtension
    {
        public override string Name { get { return "Serial port"; } }

        #region Proxy port assignment

        /// <summary>
        /// The subscription is kept in a static field. Only items that match the device filter
        /// reach the handler, and only those whose extension is a serial port refresh their port
        /// count.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable PlcAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
        {
            var ext = DeviceExtension.Get(x);
            if (ext is SerialPortDeviceExtension)
                NumberOfPortsProperty.Refresh(ext);
        }, ThreadOption.UIThread, x => x.IsAnyItemOf("device"));

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]

        public static readonly PropertyDefinitionBase<ushort> NumberOfPortsProperty =
            PropertyDefinitions.DefineSimple("SerialPortDeviceExtension.NumberOfPorts", (ushort)0);

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == NumberOfPortsProperty.Name)
            {
                // The extension does not hold its device item, so every controller's descendant
                // devices are scanned for the one whose extension equals this instance. If none is
                // found, the extension is not attached yet and nothing is reassigned.
                var controllers = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("controller")
                    .OfType<Item>().ToArray();
                var device = controllers.Select(x => x.Descendants().WhereIsItem("device").OfType<Item>()
                        .FirstOrDefault(y => DeviceExtension.Get(y) != null && DeviceExtension.Get(y).Equals(this)))
                    .FirstOrDefault(x => x != null);
                if (device != null)
                {
                    Item plc = device.ParentsFirstOrDefault("controller");
                    if (plc != null)
                    {
                        // Collects this controller's other serial-port devices that already hold
                        // at least one port, sorted by their first port, so the scan below can
                        // push the start forward in one ascending pass.
                        var cDevices =
                            plc.Descendants().WhereIsItem("device")
                                .Where(x => !x.Equals(device) && DeviceExtension.Get(x) is SerialPortDeviceExtension &&
                                            AssignedPortNumbersProperty.Get((SerialPortDeviceExtension) DeviceExtension.Get(x)) !=
                                            null &&
                                            AssignedPortNumbersProperty.Get(
                                                (SerialPortDeviceExtension) DeviceExtension.Get(x)).Length != 0)
                                .Select(
                                    x =>
                                        DeviceExtension.Get(x)
                                            as SerialPortDeviceExtension).OrderBy(x => AssignedPortNumbersProperty
                                                .Get(x)[0])
                                .ToArray();

                        var thisProps = AssignedPortNumbersProperty.Get(this);
                        ushort numberOfPorts = NumberOfPortsProperty.Get(this);
                        // The block keeps its current start when it has one; otherwise it begins
                        // at 100.
                        ushort startIdx = (thisProps == null || thisProps.Length == 0) 
                            ? (ushort)100 
                            : thisProps[0];

                        for (int i = 0; i < cDevices.Length; i++)
                        {
                            var props = AssignedPortNumbersProperty.Get(cDevices[i]);
                            // Only a range that overlaps the other device's ports is moved past
                            // them.
                            if (startIdx + numberOfPorts > props[0] && startIdx < props[0] + props.Length)
                            {
                                // For example, a start of 100 with 3 ports against a sibling
                                // holding 101 and 102: 103 > 101 and 100 < 103, so the start moves
                                // to 103 and the block becomes 103, 104, 105.
                                startIdx = (ushort) (props[0] + props.Length);
                            }
                        }

                        // A count of zero gives an empty array, which a later change treats as
                        // having no start, so it begins again at 100.
                        var assigned = new ushort[numberOfPorts];
                        if (assigned != null)
                        {
                            for (int i = 0; i < numberOfPorts; i++)
                            {
                                assigned[i] = (ushort)(startIdx + i);
                            }

                            AssignedPortNumbersProperty.Set(this, assigned);
                        }
                        
                    }
                }
            }

            // The base handler runs for every property name, and for the port count it runs after
            // the block has been rewritten.
            base.OnPropertyChanged(propertyName);
        }


        #endregion


        #region Serial port

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]

        public static readonly PropertyDefinitionBase<string> SupportedModesProperty =
            PropertyDefinitions.DefineSimple("SerialPortDeviceExtension.SupportedModes", "");
        
        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]

        public static readonly PropertyDefinitionBase<string> PortNamesProperty =
            PropertyDefinitions.DefineSimple("SerialPortDeviceExtension.PortNames", "");

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]

        public static readonly PropertyDefinitionBase<ushort[]> AssignedPortNumbersProperty =
            PropertyDefinitions.DefineSimple("SerialPortDeviceExtension.AssignedPortNumbers", new ushort[] { 100 });

        #endregion
        public override IImageDeviceExtension GetCorrespondingImageSection(Item controller, Item channel, Item device)
        {
            // The image section receives the stored port array as it is, without reassignment.
            return new SerialPortImageDeviceExt(AssignedPortNumbersProperty.Get(this));
        }
    }

    #endregion
}
