using System;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	// I only use this for showing explicitly the fact
	// that this interface derives from IGoLink and IPLCVisualBase
	public interface IPLCVisualLinkBase : IGoLink, IPLCVisualBase, IPLCVisualLinkAux
	{
		/// <summary>
		/// Group of links joined through junctions that this link belongs to.
		/// </summary>
		PLCVisualConnectionGroup LinkGroup { get; }

		PLCVisualConnectionsManager LinkManager { get; }

		Type GroupType { get; }

		/// <summary>
		/// "Real" ports are box terminals; junction ports show only through the AsBase getters.
		/// </summary>
		PLCVisualPort FromPortAsReal { get; }
		PLCVisualPort ToPortAsReal { get; }

		PLCVisualPortBase FromPortAsBase { get; }
		PLCVisualPortBase ToPortAsBase { get; }

		/// <summary>
		/// Check these before reading FromPortAsReal or ToPortAsReal.
		/// </summary>
		bool IsFromPortReal { get; }
		bool IsToPortReal { get; }

		/// <summary>
		/// Source and dest give the signal direction, which need not match From and To.
		/// </summary>
		bool IsFromPortSource { get; }
		bool IsFromPortDest { get; }

		bool IsToPortSource { get; }
		bool IsToPortDest { get; }

		/// <summary>
		/// True when one end of the link drives the signal.
		/// </summary>
		bool HasSource { get; }

		/// <summary>
		/// Geometry holds the drawn route of the link.
		/// </summary>
		ICurve Geometry { get; set; }
	}
}
