namespace RALROVO.SharkPLC.ExecutableImage
{
	/// <summary>
	/// Byte-backed identifiers. Invalid is 0 and Last marks the top of the range. Adding a type
	/// after FLOAT64 requires moving Last to it, or range checks against Last will miss the new
	/// type.
	/// </summary>
	public enum BuiltInTypeVmUids : byte
	{
		Invalid = 0,
		/// <summary>
		/// Unsigned integer type in one byte (8bits), from 0 to 255.
		/// </summary>
		UINT8 = 1,

		/// <summary>
		/// Signed integer type in one byte (8bits), from -128 to 127.
		/// </summary>
		SINT8,

		/// <summary>
		/// Unsigned integer type stored in 2 bytes (16bits), from 0 to 65,535.
		/// </summary>
		UINT16,

		/// <summary>
		/// Signed integer type stored in 2 bytes (16bits), from -32,768 to 32,767.
		/// </summary>
		SINT16,

		/// <summary>
		/// Unsigned integer type stored in 4 bytes (32bits), from 0 to 4,294,967,295.
		/// </summary>
		UINT32,

		/// <summary>
		/// Signed integer type stored in 4 bytes (32bits), from -2,147,483,648 to 2,147,483,647.
		/// </summary>
		SINT32,

		/// <summary>
		/// Unsigned integer type stored in 8 bytes (64bits), from 0 to 18,446,744,073,709,551,615.
		/// </summary>
		UINT64,

		/// <summary>
		/// Signed integer type stored in 8 bytes (64bits), from -9,223,372,036,854,775,808 to 9,223,372,036,854,775,807.
		/// </summary>
		SINT64,

		/// <summary>
		/// 32bit floating point (IEEE754).
		/// </summary>
		FLOAT32,

		/// <summary>
		/// 64bit floating point (IEEE754).
		/// </summary>
		FLOAT64,

		Last = FLOAT64,

		// An enumerated variable of 424's Modbus server export; no part gives its code: the next free one
		ENUM = 12,

		// the IDE's (419) names: the codes of the ST elementary types
		UsintTypeUid = UINT8, SintTypeUid = SINT8, UintTypeUid = UINT16, IntTypeUid = SINT16,
		UdintTypeUid = UINT32, DintTypeUid = SINT32, UlintTypeUid = UINT64, LintTypeUid = SINT64,
		RealTypeUid = FLOAT32, LrealTypeUid = FLOAT64,

		// The CAN server deploy's (149) names of the types a communication object takes: none (Invalid), one
		// byte, two bytes signed, REAL, LREAL, and the bit-string kind (BOOL, BYTE, WORD), which no part gives a code:
		// the one free below ENUM (the deploy only tells it from Invalid; no image holds it)
		Undefined = Invalid, U1 = UINT8, S2 = SINT16, R4 = FLOAT32, R8 = FLOAT64,
		Bit = 11
	};
}
