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
		// The integration variables' target types 424's real-time net channel packs besides the ST types
		// (CANopen PDO offsets, a bit-offset variable, IEC 104 single points with quality/time); new values after DT
		RPDOOffset,
		TPDOOffset,
		BitOffsetVar,
		SIQ,
		SIT,
		String = 128,
		StringAscii,
		Timeprog = 138,
		NotAvailable = 0xFF,
		// the names the net-driver values (242) use for the types above
		Int8 = Sint,
		UInt8 = Usint,
		Int16 = Int,
		UInt16 = Uint,
		Int32 = Dint,
		UInt32 = Udint,
		Int64 = Lint,
		Custom = Ulint,
		Real32 = Real,
		Real64 = Lreal,
		TimeOfDay = Tod,
		// the names the WattPrice driver (251) uses
		Real_T = Real,
		LReal_T = Lreal,
		Int32_T = Dint,
	}
}
