namespace RALROVO.Core.Nt.Collections
{
	/// <summary>
	/// Single bits of an integer used as a set of flags; index 0 is the lowest bit.
	/// </summary>
	public static class BitFlags
	{
		public static bool Get(long value, int index) => (value & (1L << index)) != 0;

		public static void Set(ref long value, int index, bool bit)
		{
			if (bit)
				value |= 1L << index;
			else
				value &= ~(1L << index);
		}

		public static bool Get(int value, int index) => (value & (1 << index)) != 0;

		public static void Set(ref int value, int index, bool bit)
		{
			if (bit)
				value |= 1 << index;
			else
				value &= ~(1 << index);
		}
	}
}
