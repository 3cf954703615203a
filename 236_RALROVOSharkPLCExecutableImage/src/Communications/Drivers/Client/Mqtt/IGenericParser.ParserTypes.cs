/*
 * Byte-backed enumerations whose values parser classes store as single bytes. ParserType tags
 * which kind of parser a part holds. MappingType is the output type that a mapping parser writes
 * and later reads back by casting a raw byte.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
	public enum ParserType : byte
	{
		None = 0x00,
		Integer = 0x01,
		FloatingPoint = 0x02,
		Hexadecimal = 0x03,
		Date = 0x04,
		Time = 0x05,
		DateTime = 0x06,
		Mapping = 0x07,
		Length = 0x08,
		Raw = 0x09
	}

	public enum MappingType : byte
	{
		Sint = 0x00,
		Int = 0x01,
		Dint = 0x02,
		Lint = 0x03,
		Usint = 0x04,
		Uint = 0x05,
		Udint = 0x06,
		Ulint = 0x07,
		Bool = 0x08,
		Byte = 0x09,
		Word = 0x0A,
		Dword = 0x0B,
		Lword = 0x0C,
		Real = 0x0D,
		Lreal = 0x0E,
		Time = 0x0F,
		Date = 0x10,
		Tod = 0x11, /* Time of day */
		DT = 0x12, /*Date and time*/
		LTime = 0x13,
		LDate = 0x14,
		LTod = 0x15, /* Time of day */
		LDT = 0x16, /*Date and time*/
		/// <summary>
		/// String kinds start at 0x80, after a gap following 0x16.
		/// </summary>
		String = 0x80,
		StringAscii = 0x81,
		Timeprog = 0x8A,
		NotAvailable = 0xFF
	}
}
