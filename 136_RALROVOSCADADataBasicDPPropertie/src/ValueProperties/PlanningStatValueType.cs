using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Hodnota ze Statistical value, kterou chce zavolat planovase
	/// </summary>
	public enum PlanningStatValueType
	{
		/// <summary>
		/// Ziskej Index
		/// </summary>
		Index = 0,

		/// <summary>
		/// Ziskej Value
		/// </summary>
		Value = 1
	}
}
