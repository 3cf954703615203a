/*
 * Fixed-size number reads and writes on byte spans, with the byte order handled by
 * BinaryPrimitives. Reads check the length themselves, while writes leave that check to
 * BinaryPrimitives, which throws when the span is shorter than the value. Floats move as raw bit
 * patterns through the two unsafe helpers.
 */
using System;
using System.Buffers.Binary;

namespace RALROVO.Core.Platforms
{
	/// <summary>
	/// Span based byte order helpers: HiLo = big-endian, LoHi = little-endian. A read from a span
	/// shorter than the value gives 0 and reports false in its ok flag.
	/// </summary>
	public static class FastBitConverter
	{
		/// <summary>
		/// Reinterprets the 32 bits as a float without numeric conversion, so 0x3F800000 reads as
		/// 1.0f; FromSingle gives the same pattern back.
		/// </summary>
		private static unsafe float ToSingle(uint v) => *(float*)&v;
		private static unsafe uint FromSingle(float f) => *(uint*)&f;

		/// <summary>
		/// Bytes 01 02 03 04 read as 0x01020304 here and as 0x04030201 through ReadLoHiUint32; only
		/// the first four bytes are used.
		/// </summary>
		public static uint ReadHiLoUInt32(ReadOnlySpan<byte> data, out bool ok)
			=> (ok = data.Length >= 4) ? BinaryPrimitives.ReadUInt32BigEndian(data) : 0;

		/// <summary>
		/// Whatever ok held on entry is overwritten by the length check.
		/// </summary>
		public static uint ReadHiLoUInt32(byte[] data, ref bool ok) => ReadHiLoUInt32(data, out ok);

		public static ushort ReadLoHiUInt16(ReadOnlySpan<byte> data, out bool ok)
			=> (ok = data.Length >= 2) ? BinaryPrimitives.ReadUInt16LittleEndian(data) : (ushort)0;

		public static uint ReadLoHiUint32(ReadOnlySpan<byte> data, out bool ok)
			=> (ok = data.Length >= 4) ? BinaryPrimitives.ReadUInt32LittleEndian(data) : 0;

		/// <summary>
		/// The incoming ok is overwritten; on a short span the zero bits give 0.0f.
		/// </summary>
		public static float ReadLoHiFloat32(ReadOnlySpan<byte> data, ref bool ok)
			=> ToSingle(ReadLoHiUint32(data, out ok));

		/// <summary>
		/// Needs eight bytes, which are read little-endian as a 64-bit pattern and reinterpreted as
		/// a double.
		/// </summary>
		public static double ReadLoHiFloat64(ReadOnlySpan<byte> data, ref bool ok)
			=> (ok = data.Length >= 8) ? BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(data)) : 0;

		public static void WriteHiLoUInt16(Span<byte> data, ushort value) => BinaryPrimitives.WriteUInt16BigEndian(data, value);
		public static void WriteHiLoUInt32(Span<byte> data, uint value) => BinaryPrimitives.WriteUInt32BigEndian(data, value);
		public static void WriteHiLoInt32(Span<byte> data, int value) => BinaryPrimitives.WriteInt32BigEndian(data, value);
		public static void WriteHiLoInt64(Span<byte> data, long value) => BinaryPrimitives.WriteInt64BigEndian(data, value);
		public static void WriteHiLoFloat32(Span<byte> data, float value) => BinaryPrimitives.WriteUInt32BigEndian(data, FromSingle(value));

		public static void WriteLoHiUInt16(Span<byte> data, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(data, value);
		public static void WriteLoHiUInt32(Span<byte> data, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(data, value);
		public static void WriteLoHiInt32(Span<byte> data, int value) => BinaryPrimitives.WriteInt32LittleEndian(data, value);
		public static void WriteLoHiFloat32(Span<byte> data, float value) => BinaryPrimitives.WriteUInt32LittleEndian(data, FromSingle(value));
		public static void WriteLoHiFloat64(Span<byte> data, double value) => BinaryPrimitives.WriteInt64LittleEndian(data, BitConverter.DoubleToInt64Bits(value));
	}
}
