/*
 * Mirrors ModbusPredicates for the server side. These predicates compare against the Modbus server
 * protocol key and use the server channel and server device item checks, requiring a non-empty
 * selection in which every context passes.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	public static class ModbusServerPredicates {
		#region private (part 1)

		private static Func<object,bool> m_ModbusProtocol = x 
			=> ChannelProperties.CommunicationProtocol.Get(x) == ModbusServerProtocol.Key;

		
		/// <summary>
		/// Devices are judged by their parent's protocol; an object that is not an Item, or that
		/// has no parent, fails.
		/// </summary>
		private static Func<object,bool> m_ModbusProtocolDevice = x => {
			var item = x as Item;
			return item != null && item.Parent != null && ChannelProperties.CommunicationProtocol.Get(item.Parent) == ModbusServerProtocol.Key;						
		};

		
		#endregion
			
		public static readonly MenuEnumerablePredicate AllModbusChannel
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.ServerChannel)
			& PredicateSources.Contexts.All(m_ModbusProtocol);
			
		public static readonly MenuEnumerablePredicate AllModbusDevice
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.ServerDevice)
			& PredicateSources.Contexts.All(m_ModbusProtocolDevice);
	}
}
