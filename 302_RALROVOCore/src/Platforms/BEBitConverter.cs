/*
 * Reads and writes big-endian integers, floats and zero-terminated UTF-16 strings through a small
 * per-thread scratch buffer. ConvertToBuffer copies the wire bytes into that buffer, reversing
 * them on little-endian hosts, and BitConverter then decodes the buffer from index 0. The writers
 * run the same path in reverse: they take the host-order bytes from BitConverter.GetBytes, reorder
 * them into the buffer and write that slice. Each read or write must finish with the buffer before
 * the next call on the same thread refills it. The WriteHilo overloads skip the buffer and return
 * a new reordered array.
 */
using System;
using System.IO;
using System.Text;

namespace RALROVO.Core.Platforms
{
	/// <summary>
	/// A static helper class that provides Big-Endian decoding of primitive datatypes from byte[] arrays.
	/// 
	/// This class provides all methods of System.BitConverter (except IsLittleEndian) but with Big-Endian
	/// decoding.
	/// </summary>
	public static class BEBitConverter
	{
		/// <summary>
		/// There is one 8-byte buffer per thread, so another thread can't overwrite it between
		/// ConvertToBuffer and the BitConverter call that follows.
		/// </summary>
		[ThreadStatic]
		private static byte[] m_BufferStore;
		/// <summary>
		/// The buffer is created on first use in each thread, because a ThreadStatic field
		/// initializer would run only once. Its 8 bytes cover the widest types, long, ulong and
		/// double.
		/// </summary>
		private static byte[] Buffer=> m_BufferStore ?? (m_BufferStore = new byte[8]);

		/// <summary>
		/// Converts bytes from a byte array into a temporary buffer and reorders the bytes from Big-Endian
		/// to Little-Endian if necessary.
		/// 
		/// This function uses no memory allocations.
		/// </summary>
		private static void ConvertToBuffer(byte[] data,int offset,int length)
		{
			// On a little-endian host the bytes go in reversed. For example, data {0x12,0x34}
			// lands in the buffer as {0x34,0x12}, which BitConverter.ToUInt16 reads as 0x1234.
			// Only the first length bytes are set, and callers read exactly that many, so length
			// must not exceed 8.
			if(BitConverter.IsLittleEndian) {
				// Reverse from Big to Little-Endian
				for(var i = 0;i < length;i++)
					Buffer[length - i - 1] = data[offset + i];
			} else {
				// Copy from Big to Big-Endian
				for(var i = 0;i < length;i++)
					Buffer[i] = data[offset + i];
			}
		}

		/// <summary>
		/// Reverses the byte array from Little-Endian to Big-Endian if necessary.
		/// </summary>
		private static byte[] ReverseIfNecessary(byte[] data)
		{
			// The passed array is reversed in place and the same instance is returned, so callers
			// should pass an array they own, such as a fresh GetBytes result.
			if( BitConverter.IsLittleEndian )
				// Reverse from Big to Little-Endian
				Array.Reverse( data );

			return data;
		}

		/// <summary>
		/// A single byte has no byte order, so it is returned directly.
		/// </summary>
		public static byte ReadHiloUInt8(byte[] data,int offset) => data[offset];

		public static sbyte ReadHiloInt8(byte[] data,int offset) => (sbyte)data[offset];

		public static ushort ReadHiloUInt16(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,2);

			return BitConverter.ToUInt16(Buffer,0);
		}

		public static short ReadHiloInt16(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,2);

			return BitConverter.ToInt16(Buffer,0);
		}

		public static uint ReadHiloUInt32(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,4);

			return BitConverter.ToUInt32(Buffer,0);
		}

		public static int ReadHiloInt32(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,4);

			return BitConverter.ToInt32(Buffer,0);
		}

		public static ulong ReadHiloUInt64(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,8);

			return BitConverter.ToUInt64(Buffer,0);
		}

		public static long ReadHiloInt64(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,8);

			return BitConverter.ToInt64(Buffer,0);
		}

		public static double ReadHiloFloat64(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,8);

			return BitConverter.ToDouble(Buffer,0);
		}

		public static float ReadHiloFloat32(byte[] data,int offset)
		{
			ConvertToBuffer(data,offset,4);

			return BitConverter.ToSingle(Buffer,0);
		}

		public static string ReadZeroTerminatedUTF16String(byte[] data,int offset)
		{
			var sb = new StringBuilder();

			ConvertToBuffer(data,offset,2);
			// Each UTF-16 code unit is read as two big-endian bytes. The loop stops at the first
			// 0x0000 unit, which is left out of the result. If no terminator comes before the end
			// of data, indexing past the array throws IndexOutOfRangeException.
			var c = BitConverter.ToChar(Buffer,0);

			while(c != 0) {
				sb.Append(c);
				// The offset advances two bytes per code unit, so a surrogate pair is appended as
				// two separate chars.
				offset += 2;
				ConvertToBuffer(data,offset,2);
				c = BitConverter.ToChar(Buffer,0);
			}

			return sb.ToString();
		}

		public static byte ReadHiloUInt8(BinaryReader br) => br.ReadByte();

		public static sbyte ReadHiloInt8(BinaryReader br) => (sbyte)br.ReadByte();

		public static ushort ReadHiloUInt16(BinaryReader br)
		{
			// At end of stream ReadBytes returns fewer bytes than asked for, and ConvertToBuffer
			// then indexes past the short array and throws.
			ConvertToBuffer(br.ReadBytes(2),0,2);

			return BitConverter.ToUInt16(Buffer,0);
		}

		public static short ReadHiloInt16(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(2),0,2);

			return BitConverter.ToInt16(Buffer,0);
		}

		public static uint ReadHiloUInt32(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(4),0,4);

			return BitConverter.ToUInt32(Buffer,0);
		}

		public static int ReadHiloInt32(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(4),0,4);

			return BitConverter.ToInt32(Buffer,0);
		}

		public static ulong ReadHiloUInt64(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(8),0,8);

			return BitConverter.ToUInt64(Buffer,0);
		}

		public static long ReadHiloInt64(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(8),0,8);

			return BitConverter.ToInt64(Buffer,0);
		}

		public static double ReadHiloFloat64(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(8),0,8);

			return BitConverter.ToDouble(Buffer,0);
		}

		public static float ReadHiloFloat32(BinaryReader br)
		{
			ConvertToBuffer(br.ReadBytes(4),0,4);

			return BitConverter.ToSingle(Buffer,0);
		}

		public static string ReadTerminatedUTF16String(BinaryReader br)
		{
			var sb = new StringBuilder();

			ConvertToBuffer(br.ReadBytes(2),0,2);
			var c = BitConverter.ToChar(Buffer,0);

			while(c != 0) {
				sb.Append(c);
				// No offset is tracked here, because each ReadBytes call already advances the
				// stream by two bytes.
				ConvertToBuffer(br.ReadBytes(2),0,2);
				c = BitConverter.ToChar(Buffer,0);
			}

			return sb.ToString();
		}

		public static void WriteHiloUInt8(byte b, BinaryWriter bw) => bw.Write(b);

		public static void WriteHiloInt8(sbyte b,BinaryWriter bw) => bw.Write(b);

		public static void WriteHiloUInt16(ushort u,BinaryWriter bw)
		{
			// GetBytes gives host-order bytes, and ConvertToBuffer reverses them on little-endian
			// hosts. The buffer therefore holds 0x1234 as 0x12,0x34, high byte first.
			ConvertToBuffer(BitConverter.GetBytes(u),0,2);
			bw.Write(Buffer,0,2);
		}

		public static void WriteHiloInt16(short s,BinaryWriter bw)
		{
			ConvertToBuffer(BitConverter.GetBytes(s),0,2);
			bw.Write(Buffer,0,2);
		}

		public static void WriteHiloUInt32(uint u, BinaryWriter bw)
		{
			ConvertToBuffer( BitConverter.GetBytes(u), 0, 4 );
			bw.Write(Buffer, 0, 4);
		}

		public static void WriteHiloInt32(int i,BinaryWriter bw)
		{
			ConvertToBuffer( BitConverter.GetBytes(i), 0, 4 );
			bw.Write(Buffer, 0, 4);
		}

		public static void WriteHiloUInt64(ulong u,BinaryWriter bw)
		{
			ConvertToBuffer( BitConverter.GetBytes(u), 0, 8 );
			bw.Write(Buffer, 0, 8);
		}

		public static void WriteHiloInt64(long l,BinaryWriter bw)
		{
			ConvertToBuffer( BitConverter.GetBytes(l), 0, 8 );
			bw.Write(Buffer, 0, 8);
		}

		public static void WriteHiloFloat64(double d, BinaryWriter bw)
		{
			ConvertToBuffer( BitConverter.GetBytes(d), 0, 8 );
			bw.Write(Buffer, 0, 8);
		}

		public static void WriteHiloFloat32(float f, BinaryWriter bw)
		{
			ConvertToBuffer( BitConverter.GetBytes(f), 0, 4 );
			bw.Write(Buffer, 0, 4);
		}

		public static void WriteTerminatedUTF16String(string s,BinaryWriter bw)
		{
			for(var i = 0;i < s.Length;i++) {
				// Each char is written as one big-endian UTF-16 code unit with no length prefix,
				// so a reader depends on the trailing zero unit to find the end.
				ConvertToBuffer( BitConverter.GetBytes(s[i]), 0, 2);
				bw.Write(Buffer, 0, 2);
			}

			// Write a zero terminating short
			ConvertToBuffer(BitConverter.GetBytes('\0'), 0, 2);
			bw.Write(Buffer, 0, 2);
		}

		/// <summary>
		/// The byte is widened to short, so two bytes come back, high byte first. For example, 0x7F
		/// gives {0x00,0x7F}, and for the sbyte overload -1 gives {0xFF,0xFF}.
		/// </summary>
		public static byte[] WriteHilo(byte b) => ReverseIfNecessary(BitConverter.GetBytes((short)b));

		public static byte[] WriteHilo(sbyte b) => ReverseIfNecessary(BitConverter.GetBytes((short)b));

		/// <summary>
		/// Every call returns a new array, unlike the Write methods, which reuse the thread buffer.
		/// </summary>
		public static byte[] WriteHilo(ushort u) => ReverseIfNecessary(BitConverter.GetBytes(u));

		public static byte[] WriteHilo(short s) => ReverseIfNecessary(BitConverter.GetBytes(s));

		public static byte[] WriteHilo(uint u) => ReverseIfNecessary(BitConverter.GetBytes(u));

		public static byte[] WriteHilo(int i) => ReverseIfNecessary(BitConverter.GetBytes(i));

		public static byte[] WriteHilo(ulong u) => ReverseIfNecessary(BitConverter.GetBytes(u));

		public static byte[] WriteHilo(long l) => ReverseIfNecessary(BitConverter.GetBytes(l));

		public static byte[] WriteHilo(double d) => ReverseIfNecessary(BitConverter.GetBytes(d));

		public static byte[] WriteHilo(float f) => ReverseIfNecessary(BitConverter.GetBytes(f));
	}
}
