/*
 * Builds menu predicates over the current selection of context objects by combining, with &, a
 * non-empty check, an item-kind check and a protocol or manufacturer check applied to every
 * context. The private delegates read channel properties either from the object itself or from a
 * device's parent.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Views.HwEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	public static class ModbusPredicates {
		#region private (part 1)
		/// <summary>
		/// By De Morgan this is true only when the protocol is Modbus and a link protocol is set;
		/// if either condition fails it returns false.
		/// </summary>
		private static Func<object,bool> m_ModbusWithLinkProtocol = x 
			=> !(ChannelProperties.CommunicationProtocol.Get(x) != ModbusProtocol.Key 
			|| ChannelProperties.LinkProtocol.Get(x) == null);


		private static Func<object,bool> m_ModbusProtocol = x 
			=> ChannelProperties.CommunicationProtocol.Get(x) == ModbusProtocol.Key;

		
		/// <summary>
		/// A device qualifies through its parent's protocol; non-items and items without a parent
		/// return false.
		/// </summary>
		private static Func<object,bool> m_ModbusProtocolDevice = x => {
			var item = x as Item;
			return item != null && item.Parent != null && ChannelProperties.CommunicationProtocol.Get(item.Parent) == ModbusProtocol.Key;						
		};

		
		/// <summary>
		/// Comparison is case-insensitive: "Caldelio" and "CALDELIO" both match.
		/// </summary>
		private static Func<object,bool> m_CaldelioManufacturer = x =>{
			var item = x as Item;
			return item != null && DevicePrototypeProperties.ManufacturerIdProperty.Get(item).ToLowerInvariant() == "caldelio";						
		};
		#endregion
		
		/// <summary>
		/// The NotEmpty term makes an empty selection fail whatever the All terms yield.
		/// </summary>
		public static readonly MenuEnumerablePredicate AllModbusChannelWithLinkProtocol
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.Channel)
			& PredicateSources.Contexts.All(m_ModbusWithLinkProtocol);
			
		public static readonly MenuEnumerablePredicate AllModbusChannel
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.Channel)
			& PredicateSources.Contexts.All(m_ModbusProtocol);
			
		public static readonly MenuEnumerablePredicate AllModbusDevice
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.Device)
			& PredicateSources.Contexts.All(m_ModbusProtocolDevice);
			
		/// <summary>
		/// Same as AllModbusDevice plus the manufacturer test, so every selected device must pass
		/// both.
		/// </summary>
		public static readonly MenuEnumerablePredicate AllCaldelioModbusDevice
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.Device)
			& PredicateSources.Contexts.All(m_ModbusProtocolDevice)
			& PredicateSources.Contexts.All(m_CaldelioManufacturer);
	}
}
