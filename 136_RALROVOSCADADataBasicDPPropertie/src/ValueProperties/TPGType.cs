using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Typy bodu, na kterych lze vytvorit planovaci event
	/// </summary>
	public enum TPGType
	{
		/// <summary>
		/// The values are implicit and start at 0, so insert new members only at the end.
		/// </summary>
		Universal,
		Int,
		Double,
		Bool
	}
}
