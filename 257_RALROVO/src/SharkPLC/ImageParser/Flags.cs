using System;

namespace RALROVO.SharkPLC.ImageParser
{
	[Flags]
	public enum Flags : UInt32
	{
		None = 0,

		/// <summary>
		/// These bits are not in order of value: Retain is bit 1 and NonRetain is bit 0.
		/// </summary>
		Retain            = 1 << 1,
		NonRetain         = 1 << 0,

		In                = 1 << 4,
		Out               = 1 << 5,

		Readonly          = 1 << 2,
		Writeonly         = 1 << 3,
		/// <summary>A constant block: the compiler's VariableFlags.Const, the same bit as Readonly.</summary>
		Const             = Readonly,

		/// <summary>
		/// Bit 31 does not fit in a signed int, so the unsigned literal is needed.
		/// </summary>
		Binding           = 1u << 31,

		Tls               = 1 << 27,

		Synchronized      = 1 << 26,
		ProxyAddr         = 1 << 25,

		SystemVmt         = 1 << 30,

		/// <summary>
		/// The bits the IDE's metadata export (340's SetupImage) tests to skip a variable: an
		/// unnamed one, a resource's major part, a function-block instance (whose fields are skipped).
		/// No part gives them: chosen on bits left free here and by the compiler's variable flags (6, 8,
		/// 9, 12, 13); the parser passes the raw value through.
		/// </summary>
		Anonymous         = 1 << 16,
		ResourceMajor     = 1 << 17,
		fbinstance        = 1 << 18,

		/// <summary>
		/// A variable the debug engine's retrieval (371) skips, marked as not written (a bit chosen free here).
		/// </summary>
		NotWritten        = 1 << 19
	}
}
