namespace RALROVO.Core.Collections
{
	public static class HashUtils
	{
		#region Public
		/// <summary>
		/// Combines the given hash codes into a single hash code.
		/// </summary>
		public static int CombineHashCodes(params int[] hashCodes)
		{
			var value1 = unchecked((int)352654597);
			var value2 = value1;
			var n = 0;
			foreach (var item in hashCodes)
			{
				// Even positions feed value1 and odd positions feed value2, so the order of the
				// codes changes the result.
				if (n % 2 == 0)
					value1 = ((value1 << 5) + value1 + (value1 >> 27)) ^ item;
				else
					value2 = ((value2 << 5) + value2 + (value2 >> 27)) ^ item;
				++n;
			}
			// The multiply is unchecked, so it wraps instead of throwing.
			return unchecked(value1 + (value2 * 1566083941));
		}
		#endregion // Public
	}
}
