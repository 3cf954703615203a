namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Expression condition operation.
	/// </summary>
    public enum ConditionOperation
	{
		/// <summary>
		/// AND two expression items.
		/// </summary>
        And,

		/// <summary>
		/// OR two expression items.
		/// </summary>
        Or
	}
}
