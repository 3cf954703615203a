namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	/// <summary>
	/// Co má být s událostí v plánovacím systému provedeno
	/// </summary>
	public enum PlanningEventCommand
	{
		/// <summary>
		/// Neni k dispozici
		/// </summary>
		Undefined,

		/// <summary>
		/// Vytvoření plánu
		/// </summary>
		Create,

		/// <summary>
		/// Aktualizace plánu
		/// </summary>
		Update,

		/// <summary>
		/// Smazání plánu
		/// </summary>
		Delete
	}
}
