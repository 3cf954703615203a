/*
 * Pairs a channel item with the server device addresses that belong to it, and exposes the tuple's
 * two elements under the names Channel and Device.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class DeviceVariablesWithChannel : Tuple<Item, ServerDeviceAddress[]>
    {
        public Item Channel { get { return this.Item1; } }
        public ServerDeviceAddress[] Device { get { return this.Item2; } }

        public DeviceVariablesWithChannel(Item channel, ServerDeviceAddress[] serverDeviceAddresses) : base(channel, serverDeviceAddresses)
        {
        }
    }
}
