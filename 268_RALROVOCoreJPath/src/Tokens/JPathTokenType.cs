namespace RALROVO.Core.JPath.Tokens {
	/// <summary>
	/// Byte values are persisted, so existing numbers must stay fixed and new kinds appended.
	/// </summary>
	public enum JPathTokenType : byte {

		None                  = 0,
		Root                  = 1,

		Wildcard              = 2,

		ArrayWildcard         = 3,

		// The [123] path specifier selects the 123rd element of the current array
		ArrayElementIndex     = 4,

		ArrayElementIndexes   = 5,

		// The [324:999] path specifier for selecting all elements from 324th to 999th of the current array
		ArrayElementRange     = 6,

		// The [first::3] = [--3] path specifier selects 3 array elements of the current array
		FirstArrayElements    = 7,

		// The [last::2] = [-2:] path specifier for selecting last 2 array elements of the current array
		LastArrayElements     = 8,
		
		OrdinalName           = 9,

		ExpressionToken       = 10,

		ExpressionChainToken  = 11,

		NestedExpressionToken = 12
	}
}
