using System;

namespace RALROVO.Core.Platforms
{
	/// <summary>
	/// Represents the byte order ordering of <see cref="Type"/> instance.
	/// </summary>
	public enum Endianness
	{
		/// <summary>
		/// The big endianness (also called network order) represents the most significant byte stored at 
		/// the smallest address.
		/// </summary>
		BigEndian = 0,

		/// <summary>
		/// The little endianness represents the least significant byte stored at the smallest address.
		/// </summary>
		LittleEndian = 1,

		// Other names the callers use for the same two orders.
		Big = BigEndian,
		Network = BigEndian,
		Little = LittleEndian,
		Intel = LittleEndian,
		/// <summary>The byte order of the platform the suite runs on (x86/x64).</summary>
		OS = LittleEndian,
	}
}
