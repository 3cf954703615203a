/*
 * Gives a device a serial port extension that keeps a block of consecutive port numbers, so that
 * serial devices on the same controller don't share ports. When an item matching "device" is added
 * to the solution and it carries this extension, the port-count property is refreshed. A change of
 * port count makes OnPropertyChanged find the owning device and its controller. It then picks a
 * start number past any overlapping peer block and stores the new block. The stored numbers are
 * passed on when the executable image section is built.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class SerialPortDeviceExtension : IDeviceExtension
    {
        [EventSubscription]
        private static readonly IDisposable PlcAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
        {
            // Extensions of any other type are ignored, so only serial devices get the refresh.
            var deviceExt = DeviceProperties.DeviceExtension.Get(x);

            if (deviceExt is SerialPortDeviceExtension)
                NumberOfPortsProperty.Refresh(deviceExt);
        }, filter: x => x.IsAnyItemOf("device"));

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]
        public static readonly PropertyDefinitionBase<ushort> NumberOfPortsProperty = PropertyDefinitions.DefineSimple(
            $"{nameof(SerialPortDeviceExtension)}.NumberOfPorts", default(ushort));

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]
        public static readonly PropertyDefinitionBase<string> SupportedModesProperty = PropertyDefinitions.DefineSimple(
            $"{nameof(SerialPortDeviceExtension)}.SupportedModes", "");

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]
        public static readonly PropertyDefinitionBase<string> PortNamesProperty = PropertyDefinitions.DefineSimple(
            $"{nameof(SerialPortDeviceExtension)}.PortNames", "");

        [ItemDefinition, Definition(typeof(SerialPortDeviceExtension))]
        public static readonly PropertyDefinitionBase<ushort[]> AssignedPortNumbersProperty = PropertyDefinitions.DefineSimple(
            $"{nameof(SerialPortDeviceExtension)}.AssignedPortNumbers", new ushort[] { 100 });

        public override string Name => "Serial port";

        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == NumberOfPortsProperty.Name)
            {
                var cRoot = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().ToArray();

                // Searches every controller tree for the first device item whose extension equals
                // this instance. If none is found, or the device has no controller ancestor, the
                // ports stay as they are.
                var device = cRoot.Select(x => x.Descendants().WhereIsItem("device").OfType<Item>().FirstOrDefault(y => DeviceProperties.DeviceExtension.Get(y)?.Equals(this) == true)).FirstOrDefault(x => x != null);

                if(device != null)
                {
                    var controller = device.ParentsFirstOrDefault("controller");

                    if(controller != null)
                    {
                        // Find all serial devices with assigned port numbers on the same controller but NOT including this one
                        var otherPeers = controller.Descendants().WhereIsItem("device").Where(x => !x.Equals(device) && DeviceProperties.DeviceExtension.Get(x) is SerialPortDeviceExtension peer && AssignedPortNumbersProperty.Get(peer)?.Length > 0).Select(x => DeviceProperties.DeviceExtension.Get(x) as SerialPortDeviceExtension).OrderBy(x => AssignedPortNumbersProperty.Get(x)[0]).ToArray();

                        var myPorts = AssignedPortNumbersProperty.Get(this);
                        // Allocation starts from the current first port, so a device keeps its
                        // numbers when they don't clash.
                        ushort portsRequired = NumberOfPortsProperty.Get(this), nextStart = (myPorts == null || myPorts.Length == 0) ? (ushort)100 : myPorts[0];

                        // Makes one pass over the peers, sorted by first port, and treats each
                        // peer block as running from its first port for its length. Example: 2
                        // ports needed from 100, a peer holds 100–101, so the start moves to 102.
                        // A next peer at 103 with 1 port still overlaps 102–103, so the start
                        // moves to 104.
                        for (var i = 0; i < otherPeers.Length; i++)
                        {
                            var otherPorts = AssignedPortNumbersProperty.Get(otherPeers[i]);

                            if ((nextStart + portsRequired) > otherPorts[0] && nextStart < (otherPorts[0] + otherPorts.Length))
                                nextStart = (ushort)(otherPorts[0] + otherPorts.Length);
                        }

                        // A port count of zero gives an empty array, which is stored as the
                        // assignment.
                        var newPorts = new ushort[portsRequired];

                        if (newPorts != null)
                        {
                            for (var loop = 0; loop < portsRequired; loop++)
                                newPorts[loop] = (ushort)(nextStart + loop);

                            AssignedPortNumbersProperty.Set(this, newPorts);
                        }
                    }
                }
            }
           
            // The base handler runs after any reassignment.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// The image section gets this extension's assigned port numbers.
        /// </summary>
        public override IImageDeviceExtension GetCorrespondingImageSection(Item controller, Item channel, Item device) => new SerialPortImageDeviceExt(AssignedPortNumbersProperty.Get(this));
    }

    public class SerialPortTargetKeys
    {
        public const string Client = "client";

        public const string Server = "server";

        public const string Messaging = "messaging";
    }
}
