/*
 * Enums whose values the DB.Net group address writes into the image as single bytes, choosing
 * which of its fields follow.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet
{
	/// <summary>
	/// ZalratorDbNet function
	/// </summary>
	public enum ZalratorDbNetFunction
	{
		Variable = 0x00000000,
		Memory = 0x00000001,
		IoSpace = 0x00000002,
		DateTime = 0x00000003
	}

	/// <summary>
	///  ZalratorDbNet VariableType
	/// </summary>
	public enum ZalratorDbnetVariableType
	{
		Integer = 0x00000000,
		Long = 0x00000001,
		Float = 0x00000002,
		/// <summary>
		/// The three matrix types make the group address also store column, row and both counts.
		/// </summary>
		MatrixInteger = 0x00000003,
		MatrixLong = 0x00000004,
		MatrixFloat = 0x00000005
	}
}
