namespace RALROVO.SCADA.Shared.Data
{
	/// <summary> what type of variable/tag it is </summary>
	public enum TagValueType
	{
        /// <summary> type of binary - uint(1) maybe </summary>
        Bool,
        /// <summary> UTF-8 or UTF-16 </summary>
        String,
        /// <summary> integer or double, uint, long, </summary>
        Number
	}
}
