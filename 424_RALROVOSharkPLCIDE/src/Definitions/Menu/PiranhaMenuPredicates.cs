/*
 * Provides two menu predicates for Piranha hardware. One is true when the selection is non-empty
 * and every context is a channel using the Piranha protocol; the other is true when every context
 * is a device whose parent uses it.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu {
	public static class PiranhaMenuPredicates {
		#region private

		private static Func<object, bool> m_PiranhaProtocol = x 
			=> ChannelProperties.CommunicationProtocol.Get(x) == PiranhaProtocol.Key;


		/// <summary>
		/// Returns false for non-items and for items without a parent before reading the parent's
		/// protocol.
		/// </summary>
		private static Func<object, bool> m_PiranhaProtocolDevice = x => {
			var item = x as Item;
			return item != null && item.Parent != null && ChannelProperties.CommunicationProtocol.Get(item.Parent) == PiranhaProtocol.Key;						
		};
		#endregion
		
		public static readonly MenuEnumerablePredicate AllPiranhaChannel
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.Channel)
			& PredicateSources.Contexts.All(m_PiranhaProtocol);
			
		public static readonly MenuEnumerablePredicate AllPiranhaDevice
			= PredicateSources.Contexts.NotEmpty()
			& PredicateSources.Contexts.All(IsItem.Device)
			& PredicateSources.Contexts.All(m_PiranhaProtocolDevice);
	}
}
