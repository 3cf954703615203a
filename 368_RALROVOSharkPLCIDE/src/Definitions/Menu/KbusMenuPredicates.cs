/*
 * Builds the menu predicates that limit commands to KBUS items. Both predicates require a
 * non-empty selection. A device qualifies when its parent's communication protocol is
 * KbusProtocol.Key, and a channel qualifies when its own protocol is that Key.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	using ApplicationModel.Infrastructure;
	using SolutionModel;

	using static ApplicationModel.Infrastructure.PredicateSources;
	using static SolutionModel.ChannelProperties;
	using static Hw.KbusProtocol;
	using static ApplicationModel.Infrastructure.MenuPredicateExtensions;

	public static class KbusMenuPredicates
	{
		private static System.Func<object, bool> m_KbusProtocol =
			  x => CommunicationProtocol.Get(x) == Key;

		private static System.Func<object, bool> m_KbusProtocolDevice =
			x => x is ApplicationModel.Infrastructure.Document.Item i && i.Parent != null && CommunicationProtocol.Get(i.Parent) == Key;

		public static readonly MenuEnumerablePredicate AllKbusDevice =
			Contexts.NotEmpty() & Contexts.All(IsItem.Device) & Contexts.All(m_KbusProtocolDevice);

		public static readonly MenuEnumerablePredicate AllKbusChannel =
			Contexts.NotEmpty() & Contexts.All(IsItem.Channel) & Contexts.All(m_KbusProtocol);
	}
}
