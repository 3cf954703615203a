/*
 * Converts numbers and strings to and from their bytes in a byte order chosen per call. Every
 * fixed-size read goes through Get, which assembles up to eight bytes into a ulong. Every write
 * goes through Put, which spreads a ulong over bytes; the typed methods only choose the size and
 * cast, and floats travel as raw bit patterns. Reader and stream overloads first pull exactly the
 * needed bytes with ReadBytes. The string and variable-length helpers are built on the same calls.
 */
using System;
using System.IO;
using System.Text;

namespace RALROVO.Core.Platforms
{
	/// <summary>
	/// Reads and writes primitive values in a chosen byte order from/to a BinaryReader/BinaryWriter,
	/// a Stream, or a byte span. Strings are UTF-16 in the given byte order; var-length integers are
	/// 7 bits a byte with the top bit set on every byte but the last (LSB: low group first, MSB: high
	/// group first).
	/// </summary>
	public static class GenericBitConverter
	{
		/// <summary>
		/// Builds the value most significant byte first: big-endian walks the bytes forward,
		/// little-endian backward. Bytes 01 02 with size 2 give 0x0102 big-endian and 0x0201
		/// little-endian. Only the first size bytes are read, and any Endianness other than
		/// LittleEndian is treated as big-endian.
		/// </summary>
		private static ulong Get(Endianness e, ReadOnlySpan<byte> d, int size)
		{
			if (d.Length < size)
				throw new ArgumentOutOfRangeException(nameof(d), "Not enough data");
			ulong v = 0;
			for (var i = 0; i < size; i++)
				v = (v << 8) | d[e == Endianness.LittleEndian ? size - 1 - i : i];
			return v;
		}

		/// <summary>
		/// Writes the low byte first, at index i for little-endian or size - 1 - i for big-endian,
		/// shifting v right by 8 each step. Bits above size bytes are dropped, so 0x0102 with size
		/// 1 writes only 02.
		/// </summary>
		private static void Put(Endianness e, Span<byte> d, ulong v, int size)
		{
			if (d.Length < size)
				throw new ArgumentOutOfRangeException(nameof(d), "Not enough room");
			for (var i = 0; i < size; i++, v >>= 8)
				d[e == Endianness.LittleEndian ? i : size - 1 - i] = (byte)v;
		}

		private static byte[] Bytes(Endianness e, ulong v, int size)
		{
			var result = new byte[size];
			Put(e, result, v, size);
			return result;
		}

		/// <summary>
		/// Exactly size bytes are read first, so a source that runs out throws EndOfStreamException
		/// here rather than the range error in Get.
		/// </summary>
		private static ulong Get(Endianness e, BinaryReader br, int size) => Get(e, ReadBytes(br, size), size);
		private static ulong Get(Endianness e, Stream s, int size) => Get(e, ReadBytes(s, size), size);
		private static void Put(Endianness e, BinaryWriter bw, ulong v, int size) => bw.Write(Bytes(e, v, size));

		private static unsafe float ToSingle(uint v) => *(float*)&v;
		private static unsafe uint FromSingle(float f) => *(uint*)&f;

		public static byte[] ReadBytes(BinaryReader br, int count)
		{
			// BinaryReader.ReadBytes returns a shorter array at the end of the stream instead of
			// throwing, hence the length check.
			var result = br.ReadBytes(count);
			if (result.Length != count)
				throw new EndOfStreamException();
			return result;
		}

		public static byte[] ReadBytes(Stream stream, int count)
		{
			var result = new byte[count];
			// Stream.Read may return fewer bytes than asked, so the loop keeps filling the rest of
			// the buffer, and a return of 0 means the stream ended early. A count of 0 returns an
			// empty array without reading.
			for (int done = 0, n; done < count; done += n)
				if ((n = stream.Read(result, done, count - done)) <= 0)
					throw new EndOfStreamException();
			return result;
		}

		public static void WriteBytes(byte[] data, BinaryWriter bw) => bw.Write(data);
		public static void WriteBytes(ReadOnlySpan<byte> data, BinaryWriter bw) => bw.Write(data.ToArray());
		public static void WriteBytes(ReadOnlyMemory<byte> data, BinaryWriter bw) => bw.Write(data.ToArray());
		/// <summary>
		/// Only Count bytes starting at Offset are written, not the whole underlying array.
		/// </summary>
		public static void WriteBytes(ArraySegment<byte> data, BinaryWriter bw) => bw.Write(data.Array, data.Offset, data.Count);

		// BinaryReader
		public static byte ReadUInt8(Endianness e, BinaryReader br) => (byte)Get(e, br, 1);
		public static sbyte ReadInt8(Endianness e, BinaryReader br) => (sbyte)Get(e, br, 1);
		/// <summary>
		/// Any nonzero byte reads as true.
		/// </summary>
		public static bool ReadBool(Endianness e, BinaryReader br) => Get(e, br, 1) != 0;
		public static ushort ReadUInt16(Endianness e, BinaryReader br) => (ushort)Get(e, br, 2);
		public static short ReadInt16(Endianness e, BinaryReader br) => (short)Get(e, br, 2);
		public static uint ReadUInt32(Endianness e, BinaryReader br) => (uint)Get(e, br, 4);
		public static int ReadInt32(Endianness e, BinaryReader br) => (int)Get(e, br, 4);
		public static ulong ReadUInt64(Endianness e, BinaryReader br) => Get(e, br, 8);
		public static long ReadInt64(Endianness e, BinaryReader br) => (long)Get(e, br, 8);
		public static float ReadFloat32(Endianness e, BinaryReader br) => ToSingle((uint)Get(e, br, 4));
		public static double ReadFloat64(Endianness e, BinaryReader br) => BitConverter.Int64BitsToDouble((long)Get(e, br, 8));

		// Stream
		public static byte ReadUInt8(Endianness e, Stream s) => (byte)Get(e, s, 1);
		public static bool ReadBool(Endianness e, Stream s) => Get(e, s, 1) != 0;
		public static ushort ReadUInt16(Endianness e, Stream s) => (ushort)Get(e, s, 2);
		public static short ReadInt16(Endianness e, Stream s) => (short)Get(e, s, 2);
		public static uint ReadUInt32(Endianness e, Stream s) => (uint)Get(e, s, 4);
		public static int ReadInt32(Endianness e, Stream s) => (int)Get(e, s, 4);
		public static ulong ReadUInt64(Endianness e, Stream s) => Get(e, s, 8);
		public static long ReadInt64(Endianness e, Stream s) => (long)Get(e, s, 8);
		public static float ReadFloat32(Endianness e, Stream s) => ToSingle((uint)Get(e, s, 4));
		public static double ReadFloat64(Endianness e, Stream s) => BitConverter.Int64BitsToDouble((long)Get(e, s, 8));

		// Span (a byte[] converts to it)
		public static byte ReadUInt8(Endianness e, ReadOnlySpan<byte> d) => (byte)Get(e, d, 1);
		public static sbyte ReadInt8(Endianness e, ReadOnlySpan<byte> d) => (sbyte)Get(e, d, 1);
		public static bool ReadBool(Endianness e, ReadOnlySpan<byte> d) => Get(e, d, 1) != 0;
		public static ushort ReadUInt16(Endianness e, ReadOnlySpan<byte> d) => (ushort)Get(e, d, 2);
		public static short ReadInt16(Endianness e, ReadOnlySpan<byte> d) => (short)Get(e, d, 2);
		public static uint ReadUInt32(Endianness e, ReadOnlySpan<byte> d) => (uint)Get(e, d, 4);
		public static int ReadInt32(Endianness e, ReadOnlySpan<byte> d) => (int)Get(e, d, 4);
		public static ulong ReadUInt64(Endianness e, ReadOnlySpan<byte> d) => Get(e, d, 8);
		public static long ReadInt64(Endianness e, ReadOnlySpan<byte> d) => (long)Get(e, d, 8);
		public static float ReadFloat32(Endianness e, ReadOnlySpan<byte> d) => ToSingle((uint)Get(e, d, 4));
		public static double ReadFloat64(Endianness e, ReadOnlySpan<byte> d) => BitConverter.Int64BitsToDouble((long)Get(e, d, 8));

		// byte[] at an offset
		public static byte ReadUInt8(Endianness e, byte[] d, int offset) => ReadUInt8(e, d.AsSpan(offset));
		public static ushort ReadUInt16(Endianness e, byte[] d, int offset) => ReadUInt16(e, d.AsSpan(offset));
		public static short ReadInt16(Endianness e, byte[] d, int offset) => ReadInt16(e, d.AsSpan(offset));
		public static uint ReadUInt32(Endianness e, byte[] d, int offset) => ReadUInt32(e, d.AsSpan(offset));
		public static int ReadInt32(Endianness e, byte[] d, int offset) => ReadInt32(e, d.AsSpan(offset));
		public static ulong ReadUInt64(Endianness e, byte[] d, int offset) => ReadUInt64(e, d.AsSpan(offset));
		public static long ReadInt64(Endianness e, byte[] d, int offset) => ReadInt64(e, d.AsSpan(offset));
		public static float ReadFloat32(Endianness e, byte[] d, int offset) => ReadFloat32(e, d.AsSpan(offset));
		public static double ReadFloat64(Endianness e, byte[] d, int offset) => ReadFloat64(e, d.AsSpan(offset));

		// BinaryWriter
		public static void WriteUInt8(Endianness e, byte v, BinaryWriter bw) => Put(e, bw, v, 1);
		/// <summary>
		/// Signed values reach Put as the unsigned pattern of the same width.
		/// </summary>
		public static void WriteInt8(Endianness e, sbyte v, BinaryWriter bw) => Put(e, bw, (byte)v, 1);
		/// <summary>
		/// true is written as 1 and false as 0.
		/// </summary>
		public static void WriteBool(Endianness e, bool v, BinaryWriter bw) => Put(e, bw, v ? 1UL : 0UL, 1);
		public static void WriteUInt16(Endianness e, ushort v, BinaryWriter bw) => Put(e, bw, v, 2);
		public static void WriteInt16(Endianness e, short v, BinaryWriter bw) => Put(e, bw, (ushort)v, 2);
		public static void WriteUInt32(Endianness e, uint v, BinaryWriter bw) => Put(e, bw, v, 4);
		public static void WriteInt32(Endianness e, int v, BinaryWriter bw) => Put(e, bw, (uint)v, 4);
		public static void WriteUInt64(Endianness e, ulong v, BinaryWriter bw) => Put(e, bw, v, 8);
		public static void WriteInt64(Endianness e, long v, BinaryWriter bw) => Put(e, bw, (ulong)v, 8);
		/// <summary>
		/// Floats are written as their raw IEEE bit patterns, so negative zero and NaN payloads
		/// come back unchanged through the matching read.
		/// </summary>
		public static void WriteFloat32(Endianness e, float v, BinaryWriter bw) => Put(e, bw, FromSingle(v), 4);
		public static void WriteFloat64(Endianness e, double v, BinaryWriter bw) => Put(e, bw, (ulong)BitConverter.DoubleToInt64Bits(v), 8);
		/// <summary>
		/// WriteFloat and WriteDouble are plain aliases of the 32- and 64-bit writers.
		/// </summary>
		public static void WriteFloat(Endianness e, float v, BinaryWriter bw) => WriteFloat32(e, v, bw);
		public static void WriteDouble(Endianness e, double v, BinaryWriter bw) => WriteFloat64(e, v, bw);

		// Span
		public static void WriteUInt8(Endianness e, Span<byte> d, byte v) => Put(e, d, v, 1);
		public static void WriteUInt16(Endianness e, Span<byte> d, ushort v) => Put(e, d, v, 2);
		public static void WriteInt16(Endianness e, Span<byte> d, short v) => Put(e, d, (ushort)v, 2);
		public static void WriteUInt32(Endianness e, Span<byte> d, uint v) => Put(e, d, v, 4);
		public static void WriteInt32(Endianness e, Span<byte> d, int v) => Put(e, d, (uint)v, 4);
		public static void WriteUInt64(Endianness e, Span<byte> d, ulong v) => Put(e, d, v, 8);
		public static void WriteInt64(Endianness e, Span<byte> d, long v) => Put(e, d, (ulong)v, 8);
		public static void WriteFloat32(Endianness e, Span<byte> d, float v) => Put(e, d, FromSingle(v), 4);
		public static void WriteFloat64(Endianness e, Span<byte> d, double v) => Put(e, d, (ulong)BitConverter.DoubleToInt64Bits(v), 8);

		// New byte arrays
		public static byte[] Write(Endianness e, byte v) => Bytes(e, v, 1);
		public static byte[] Write(Endianness e, uint v) => Bytes(e, v, 4);
		public static byte[] Write(Endianness e, int v) => Bytes(e, (uint)v, 4);
		public static byte[] Write(Endianness e, double v) => Bytes(e, (ulong)BitConverter.DoubleToInt64Bits(v), 8);

		/// <summary>
		/// With nullTermination the characters are followed by a zero character; without it they are
		/// preceded by their count as a UInt16.
		/// </summary>
		public static string ReadTerminatedString(Endianness e, bool nullTermination, BinaryReader br)
		{
			var sb = new StringBuilder();
			if (nullTermination)
			{
				// Reads 16-bit units until a zero one, which is consumed but not added. A string
				// that itself held a zero character comes back cut at it.
				for (var c = ReadUInt16(e, br); c != 0; c = ReadUInt16(e, br))
					sb.Append((char)c);
			}
			else
			{
				// The count is read once, before the loop; "Hi" counted and big-endian is 00 02 00
				// 48 00 69.
				for (int i = 0, n = ReadUInt16(e, br); i < n; i++)
					sb.Append((char)ReadUInt16(e, br));
			}
			return sb.ToString();
		}

		public static void WriteTerminatedString(Endianness e, string s, bool nullTermination, BinaryWriter bw)
		{
			// The checked cast throws OverflowException for more than 65535 characters instead of
			// writing a wrapped count.
			if (!nullTermination)
				WriteUInt16(e, checked((ushort)s.Length), bw);
			// Each char is written as one 16-bit unit, so a surrogate pair goes out as its two
			// halves.
			foreach (var c in s)
				WriteUInt16(e, c, bw);
			if (nullTermination)
				WriteUInt16(e, (ushort)0, bw);
		}

		/// <summary>
		/// Reads up to a zero character or the end of the data: single bytes when asciiOnly, else
		/// UTF-16 characters in the given byte order.
		/// </summary>
		public static string ReadZeroTerminatedString(Endianness e, ReadOnlySpan<byte> data, bool asciiOnly, int offset = 0)
		{
			var sb = new StringBuilder();
			// asciiOnly reads one byte per character, taking the byte value as the character code;
			// otherwise it reads two bytes per character in order e.
			var size = asciiOnly ? 1 : 2;
			// The loop stops when fewer than size bytes remain, so a trailing odd byte in UTF-16
			// mode is ignored. With 5 bytes and no zero, units at 0 and 2 are read and byte 4 is
			// left. An offset at or past the end gives an empty string.
			for (var i = offset; i + size <= data.Length; i += size)
			{
				var c = (char)Get(e, data.Slice(i), size);
				if (c == 0)
					break;
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Counts the 7-bit groups needed: 0 to 127 take 1, 128 takes 2 and uint.MaxValue takes 5.
		/// Zero still counts as one group.
		/// </summary>
		public static int Get7BitSegmentCount(uint value)
		{
			var count = 1;
			while ((value >>= 7) != 0)
				count++;
			return count;
		}

		/// <summary>
		/// The 64-bit count used by the MSB writer; ulong.MaxValue takes 10 groups.
		/// </summary>
		private static int Get7BitSegmentCount(ulong value)
		{
			var count = 1;
			while ((value >>= 7) != 0)
				count++;
			return count;
		}

		public static byte[] WriteVarLength32IntLSB(int value)
		{
			// Negative values are encoded through their uint bit pattern, so they always take 5
			// bytes.
			var v = (uint)value;
			var result = new byte[Get7BitSegmentCount(v)];
			// The low group comes first, with the top bit on every byte but the last, so 300
			// becomes AC 02 (0x2C with the flag, then 2).
			for (var i = 0; i < result.Length; i++, v >>= 7)
				result[i] = (byte)((v & 0x7F) | (i < result.Length - 1 ? 0x80 : 0));
			return result;
		}

		public static void WriteVarLength32IntLSB(Endianness e, BinaryWriter bw, int value) => bw.Write(WriteVarLength32IntLSB(value));

		public static int ReadVarLength32IntLSB(Endianness e, BinaryReader br)
		{
			uint value = 0;
			byte b;
			var shift = 0;
			do
			{
				// Each byte's low 7 bits land 7 places above the previous ones, so AC 02 gives
				// 0x2C + (2 << 7) = 300. ReadByte throws EndOfStreamException if the data ends
				// before a byte without the top bit.
				b = br.ReadByte();
				value |= (uint)(b & 0x7F) << shift;
				shift += 7;
			} while ((b & 0x80) != 0);
			return (int)value;
		}

		private static void WriteVarLengthMSB(BinaryWriter bw, ulong v)
		{
			// The highest group comes first, with the top bit on all but the last byte, so 300
			// becomes 82 2C.
			for (var i = Get7BitSegmentCount(v) - 1; i >= 0; i--)
				bw.Write((byte)(((v >> (7 * i)) & 0x7F) | (i > 0 ? 0x80UL : 0)));
		}

		private static ulong ReadVarLengthMSB(BinaryReader br)
		{
			ulong value = 0;
			byte b;
			do
			{
				b = br.ReadByte();
				// Each new group is shifted in below the earlier ones, so 82 2C gives (2 << 7) |
				// 0x2C = 300.
				value = (value << 7) | (uint)(b & 0x7F);
			} while ((b & 0x80) != 0);
			return value;
		}

		/// <summary>
		/// The int is widened through uint, so a negative value is written as its 32-bit pattern in
		/// five bytes.
		/// </summary>
		public static void WriteVarLength32IntMSB(Endianness e, BinaryWriter bw, int value) => WriteVarLengthMSB(bw, (uint)value);
		public static int ReadVarLength32IntMSB(Endianness e, BinaryReader br) => (int)ReadVarLengthMSB(br);
		public static void WriteVarLength64IntMSB(Endianness e, BinaryWriter bw, long value) => WriteVarLengthMSB(bw, (ulong)value);
		public static long ReadVarLength64IntMSB(Endianness e, BinaryReader br) => (long)ReadVarLengthMSB(br);
	}
}
