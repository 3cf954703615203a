/*
 * Sort and filter parameters for queries, with both enums serialized as names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.StructuredStorage.Shared
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SSOrder
	{
		None = 0,
		Ascending,
		Descending
	}

	public struct SSColumnOrder
	{
		public string Column;
		public SSOrder Order;
	}

	/// <summary>
	/// Values start at 1, so default(SSFilterOperator), which is 0, matches no named member.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SSFilterOperator
	{
		AND = 1,
		OR = 2,
		NOT = 3,
		EQ = 4,
		NQ = 5,
		GT = 6,
		GTE = 7,
		LT = 8,
		LTE = 9
	}
}
