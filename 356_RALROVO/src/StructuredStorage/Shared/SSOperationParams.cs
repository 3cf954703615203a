using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.StructuredStorage.Shared
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum SSColumnType
	{
		/// <summary>
		/// Numbers are fixed but JSON uses the names, so renaming members breaks stored or sent
		/// schemas.
		/// </summary>
		AutoIncrementedPrimaryKeyInt64 = 1,
		Int64 = 2,
		ShortString = 3,
		Boolean = 4,
		Double = 5,
		Guid = 6,
		DateTime = 7,
		TimeSpan = 8,
		LongString = 9,
		Binary = 10,

		/// <summary>
		/// Added after Binary with new numbers so existing values stay unchanged.
		/// </summary>
		AutoIncrementedPrimaryKeyInt32 = 11,
		Int32 = 12
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum SSOrder
	{
		/// <summary>
		/// None means no ordering for that column.
		/// </summary>
		None = 0,
		Ascending,
		Descending
	}

	public struct SSColumnOrder
	{
		public string Column;
		public SSOrder Order;
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum SSFilterOperator
	{
		/// <summary>
		/// AND, OR and NOT combine other filters; the rest compare a column with a value.
		/// </summary>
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
