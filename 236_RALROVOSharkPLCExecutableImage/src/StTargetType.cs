using RALROVO.Core.Persistence;
using System;

namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Byte-backed. String types start at 128, and 0xFF marks a type that is not available.
	/// </summary>
	public enum StTargetType : byte
	{
		Sint,
		Int,
		Dint,
		Lint,
		Usint,
		Uint,
		Udint,
		Ulint,
		Bool,
		Byte,
		Word,
		Dword,
		Lword,
		Real,
		Lreal,
		Time,
		Date,
		Tod,
		DT,
		String = 128,
		StringAscii,
		Timeprog = 138,
		NotAvailable = 0xFF
	}
}
