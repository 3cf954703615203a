/*
 * Defines a menu predicate that is true when at least one context object is a server device item
 * whose direct parent is a server channel set to the Modbus server protocol.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	public static class HwBaseMenuPredicates {
		public static readonly MenuEnumerablePredicate AnyModbusServerDevice
			= PredicateSources.Contexts.Any(x =>{
				var item = x as Item;
				if (item == null || item.TypeId != "hw.server.device") {
					return false;
				}
				var channel = item.Parent as Item;
				if (channel == null || channel.TypeId != "hw.server.channel") {
					return false;
				}
				// Only the direct parent is checked, and the protocol is read from that channel,
				// not from the device.
				return ChannelProperties.CommunicationProtocol.Get(channel) == ModbusServerProtocol.Key;
			});
	}
}
