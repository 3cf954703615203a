using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RALROVO.Core.Collections
{
	/// <summary>
	/// Strategy to store the head and tail in different cache lines
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 384)]
	[DebuggerDisplay("Head = {Head}, Tail = {Tail}")]
	internal struct PaddedHeadAndTail
	{
		private const int CACHE_LINE_SIZE = 128;

		/// <summary>
		/// Offsets 128 and 256 put Head and Tail on separate 128-byte blocks, with padding before
		/// and after, so writes to one do not contend with the other.
		/// </summary>
		[FieldOffset(128)]
		public int Head;

		[FieldOffset(256)]
		public int Tail;
	}
}
