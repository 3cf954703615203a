using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Zpusob zpracovani kalendare
	/// </summary>
	public enum PlanningEventState
	{
		/// <summary>
		/// Kalendar se zpracovava
		/// </summary>
		Enabled = 0,

		/// <summary>
		/// Kalendar se nezpracovava
		/// </summary>
		Disabled = 1
	}
}
