/*
 * Converts between byte buffers and their display or value forms for the address view:
 * space-separated binary and hexadecimal text, CLR values encoded in a chosen endianness, and
 * digit-coded byte permutations. ToFormattedString and FromFormattedString pick the binary or
 * hexadecimal pair based on ByteFormat. The text parsers pad on the left, so short input becomes
 * the high-order zeros of the first byte. The reordering helpers share one encoding, a decimal
 * number whose digits name 1-based byte positions, and they consult the m_NoopByteOrder table to
 * decide when to skip reordering.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DeviceProperties;
using System;
using System.Buffers.Binary;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView
{
	public static class ConversionUtils
	{
		#region Methods

		/// <summary>
		/// Only Binary and Hexadecimal are handled; any other ByteFormat value throws
		/// ArgumentException instead of falling back to another format.
		/// </summary>
		public static string ToFormattedString(ByteFormat format, ReadOnlyMemory<byte> bytes)
		{
			switch (format)
			{
				case ByteFormat.Binary:
					return ToBinaryString(bytes);
				case ByteFormat.Hexadecimal:
					return ToHexadecimalString(bytes);
				default:
					throw new ArgumentException($"Unsupported format: `{format}`.");
			}
		}

		/// <summary>
		/// Reverses ToFormattedString for the same two formats; null or blank text returns null,
		/// which converts to an empty Memory.
		/// </summary>
		public static Memory<byte> FromFormattedString(ByteFormat format, string value)
		{
			switch (format)
			{
				case ByteFormat.Binary:
					return FromBinaryString(value);
				case ByteFormat.Hexadecimal:
					return FromHexadecimalString(value);
				default:
					throw new ArgumentException($"Unsupported format: `{format}`.");
			}
		}

		/// <summary>
		/// Writes each byte as eight zero-padded binary digits separated by single spaces, so {5,
		/// 255} becomes "00000101 11111111"; an empty buffer returns null, not an empty string.
		/// </summary>
		public static string ToBinaryString(this ReadOnlyMemory<byte> bytes)
		{
			if (bytes.IsEmpty)
				return null;

			// Capacity 9n-1 is exact: eight digits per byte plus n-1 separators.
			var result = new System.Text.StringBuilder(bytes.Length * 9 - 1);
			for (int i = 0; i < bytes.Length; i++)
			{
				if (i > 0)
					result.Append(' ');

				result.Append(Convert.ToString(bytes.Span[i], 2).PadLeft(8, '0'));
			}
			return result.ToString();
		}

		public static Memory<byte> FromBinaryString(this string value)
		{
			if(value == null)
				return null;

			// Spaces are only separators, so they are removed before the digits are grouped into
			// bytes.
			value = value.Replace(" ", "");
			if (value.Length == 0)
				return null;

			// Padding goes on the left, so an incomplete group becomes the high bits of the first
			// byte: "101" becomes "00000101", giving 0x05, and nine digits become two bytes.
			if (value.Length % 8 != 0)
				value = value.PadLeft(value.Length + (8 - (value.Length % 8)), '0');

			byte[] result = new byte[value.Length / 8];
			for (int i = 0; i < result.Length; ++i)
			{
				// Convert.ToByte with base 2 throws FormatException on any character other than 0
				// or 1.
				result[i] = Convert.ToByte(value.Substring(i * 8, 8), 2);
			}

			return result;
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits separated by spaces, for example {0x0A, 0xFF}
		/// gives "0A FF"; an empty buffer returns null.
		/// </summary>
		public static string ToHexadecimalString(this ReadOnlyMemory<byte> bytes)
		{
			if (bytes.IsEmpty)
				return null;

			var result = new System.Text.StringBuilder(bytes.Length * 2 + 2);
			for (int i = 0; i < bytes.Length; i++)
			{
				if (i > 0)
					result.Append(' ');

				// The "X" format drops the leading zero for values below 16, hence the padding to
				// two characters.
				result.Append(bytes.Span[i].ToString("X").PadLeft(2, '0'));
			}

			return result.ToString();
		}

		public static Memory<byte> FromHexadecimalString(this string value)
		{
			if (value == null)
				return null;

			// The prefix check is case-sensitive and runs before spaces are removed, so "0x" must
			// be the very first two characters to be stripped.
			if (value.StartsWith("0x"))
				value = value.Substring(2);

			value = value.Replace(" ", "");
			if (value.Length == 0)
				return null;

			// An odd digit count gets one leading zero: "0x1A2" becomes "01A2", parsed as {0x01,
			// 0xA2}.
			value = value.PadLeft(value.Length + value.Length % 2, '0');

			byte[] result = new byte[value.Length / 2];
			for (int i = 0; i < result.Length; ++i)
			{
				result[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
			}

			return result;
		}

		/// <summary>
		/// Returns the address of a serial target that has one set, or the DeviceAddress of a
		/// device target whose parameters are Modbus parameters; any other target, including null,
		/// which matches no case, throws ArgumentException.
		/// </summary>
		public static byte GetSlave(this ICommTarget target)
		{
			switch (target)
			{
				case SerialCommTarget serialTarget when serialTarget.Address != null:
					return serialTarget.Address.Value;
				case DeviceCommTarget devTarget when devTarget.DeviceRef != null:
					var item = devTarget.DeviceRef.GetElementSafe();
					if (DeviceParameters.Get(item) is ModbusDeviceParameters mbParams)
					{
						return mbParams.DeviceAddress;
					}
					break;
			}

			throw new ArgumentException("Could not retrieve slave from CommTarget.");
		}

		/// <summary>
		/// Maps an elementary type kind to the CLR type of the same width and signedness; BYTE and
		/// USINT both map to byte, and any kind not listed throws ArgumentException.
		/// </summary>
		public static System.Type GetClrType(ElementaryType type)
		{
			if (type == null)
				throw new ArgumentNullException();

			switch (type.Type)
			{

				case ElementaryType.Kind.BOOL:
					return typeof(bool);
				case ElementaryType.Kind.BYTE:
				case ElementaryType.Kind.USINT:
					return typeof(byte);
				case ElementaryType.Kind.SINT:
					return typeof(sbyte);
				case ElementaryType.Kind.INT:
					return typeof(short);
				case ElementaryType.Kind.UINT:
					return typeof(ushort);
				case ElementaryType.Kind.DINT:
					return typeof(int);
				case ElementaryType.Kind.UDINT:
					return typeof(uint);
				case ElementaryType.Kind.LINT:
					return typeof(long);
				case ElementaryType.Kind.ULINT:
					return typeof(ulong);
				case ElementaryType.Kind.REAL:
					return typeof(float);
				case ElementaryType.Kind.LREAL:
					return typeof(double);
				default:
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Encodes a value as bytes in the requested endianness; because the value is dynamic,
		/// BitConverter.GetBytes resolves its overload from the runtime type, so an unsupported
		/// type fails only at runtime. bool and byte-sized values become one byte and are never
		/// reordered, and null returns null.
		/// </summary>
		public static Memory<byte> GetBytesDynamic(dynamic value, Endianness endianness = Endianness.BigEndian)
		{
			if (value == null)
				return null;
			if (value is bool)
				return new byte[1] { value ? (byte)1 : (byte)0 };
			if (value is byte || value is sbyte)
				return new byte[1] { (byte)value };

			// The bytes are reversed exactly when host order and target order differ: on a
			// little-endian host asking for BigEndian, true ^ false is true, so ushort 0x1234 goes
			// from 34 12 to 12 34.
			bool reverseByteOrder = BitConverter.IsLittleEndian ^ (endianness == Endianness.LittleEndian);
			byte[] bytes = BitConverter.GetBytes(value);
			if (reverseByteOrder == true )
				return Enumerable.Reverse(bytes).ToArray();
			else
				return bytes;
		}

		/// <summary>
		/// Reads a T from the start of the span in the given byte order; trailing bytes are
		/// ignored, and too few bytes make BinaryPrimitives throw. An empty span returns
		/// default(T), and a Nullable T is read as its underlying type.
		/// </summary>
		public static T ValueFromBytes<T>(ReadOnlySpan<byte> bytes, Endianness sourceEndianness = Endianness.BigEndian)
		{
			if (bytes.IsEmpty)
				return default;

			var bigEndian = sourceEndianness == Endianness.BigEndian;

			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (type == typeof(ushort))
				return (T)(object)(bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(bytes) : BinaryPrimitives.ReadUInt16LittleEndian(bytes));
			else if (type == typeof(short))
				return (T)(object)(bigEndian ? BinaryPrimitives.ReadInt16BigEndian(bytes) : BinaryPrimitives.ReadInt16LittleEndian(bytes));
			else if (type == typeof(uint))
				return (T)(object)(bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(bytes) : BinaryPrimitives.ReadUInt32LittleEndian(bytes));
			else if (type == typeof(int))
				return (T)(object)(bigEndian ? BinaryPrimitives.ReadInt32BigEndian(bytes) : BinaryPrimitives.ReadInt32LittleEndian(bytes));
			else if (type == typeof(ulong))
				return (T)(object)(bigEndian ? BinaryPrimitives.ReadUInt64BigEndian(bytes) : BinaryPrimitives.ReadUInt64LittleEndian(bytes));
			else if (type == typeof(long))
				return (T)(object)(bigEndian ? BinaryPrimitives.ReadInt64BigEndian(bytes) : BinaryPrimitives.ReadInt64LittleEndian(bytes));
			else if (type == typeof(float))
			{
				// The float is read as a 32-bit integer pattern so the byte order is applied
				// before the bits are reinterpreted; the double branch does the same with 64 bits.
				var value = bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(bytes) : BinaryPrimitives.ReadUInt32LittleEndian(bytes);
				return (T)(object)System.Runtime.CompilerServices.Unsafe.As<uint, float>(ref value);
			}
			else if (type == typeof(double))
			{
				var value = bigEndian ? BinaryPrimitives.ReadUInt64BigEndian(bytes) : BinaryPrimitives.ReadUInt64LittleEndian(bytes);
				return (T)(object)System.Runtime.CompilerServices.Unsafe.As<ulong, double>(ref value);
			}

			// bool, byte and sbyte are not handled here and reach this throw, unlike in
			// GetBytesDynamic.
			throw new ArgumentException("Unsupported type: " + typeof(T).FullName);
		}

		/// <summary>
		/// Indexed by buffer length minus one, so the reordering methods accept lengths one to
		/// eight; each entry lists positions 1 to n in order.
		/// </summary>
		private static readonly int[] m_NoopByteOrder =
		{
			1,
			12,
			123,
			1234,
			12345,
			123456,
			1234567,
			12345678,
		};

		/// <summary>
		/// Read from the left, each decimal digit of byteOrder gives the 1-based destination of the
		/// next source byte. For four bytes, 2143 puts bytes[0] at position 2, bytes[1] at 1,
		/// bytes[2] at 4 and bytes[3] at 3, producing b1 b0 b3 b2. The input array itself is
		/// returned when no reordering is done, and a new array otherwise.
		/// </summary>
		public static byte[] ReorderBytes(byte[] bytes, int byteOrder)
		{
			if (bytes == null)
				throw new ArgumentNullException();

			// If ANDing byteOrder with this length's table entry leaves byteOrder unchanged, the
			// bytes are left alone; for example, 21 on two bytes gives 21 & 12 = 4, so the swap
			// runs.
			if ((byteOrder & m_NoopByteOrder[bytes.Length - 1]) == byteOrder)
				return bytes;

			var result = new byte[bytes.Length];
			// Digits are consumed from the right while bo walks the source back from the last
			// byte, so the digit count must equal the buffer length and each digit must lie in 1
			// to n.
			for (int bo = bytes.Length, i; bo > 0;)
			{
				i = (byteOrder % 10) - 1;
				result[i] = bytes[--bo];
				byteOrder /= 10;
			}

			return result;
		}

		/// <summary>
		/// Undoes ReorderBytes: output index k-1 takes the byte at the 1-based position named by
		/// digit k, so ReorderBytes followed by this method, with the same byteOrder, restores the
		/// input.
		/// </summary>
		public static byte[] ReorderBytesInverse(byte[] bytes, int byteOrder)
		{
			if (bytes == null)
				throw new ArgumentNullException();

			if ((byteOrder & m_NoopByteOrder[bytes.Length - 1]) == byteOrder)
				return bytes;

			var result = new byte[bytes.Length];
			for (int bo = bytes.Length, i; bo > 0;)
			{
				i = (byteOrder % 10) - 1;
				result[--bo] = bytes[i];
				byteOrder /= 10;
			}

			return result;
		}

		/// <summary>
		/// Uses the same mapping as the array overload but always returns a new array: the
		/// unchanged case copies through ToArray, and an empty buffer returns null.
		/// </summary>
		public static byte[] ReorderBytesInverse(this ReadOnlyMemory<byte> bytes, int byteOrder)
		{

			if (bytes.IsEmpty)
				return null;

			if ((byteOrder & m_NoopByteOrder[bytes.Length - 1]) == byteOrder)
				return bytes.ToArray();

			var result = new byte[bytes.Length];
			for (int bo = bytes.Length, i; bo > 0;)
			{
				i = (byteOrder % 10) - 1;
				result[--bo] = bytes.Span[i];
				byteOrder /= 10;
			}

			return result;
		}

		/// <summary>
		/// Does the same as the ReadOnlyMemory overload for writable memory, with the same
		/// null-on-empty and copy-when-unchanged results.
		/// </summary>
		public static byte[] ReorderBytesInverse(this Memory<byte> bytes, int byteOrder)
		{

			if (bytes.IsEmpty)
				return null;

			if ((byteOrder & m_NoopByteOrder[bytes.Length - 1]) == byteOrder)
				return bytes.ToArray();

			var result = new byte[bytes.Length];
			for (int bo = bytes.Length, i; bo > 0;)
			{
				i = (byteOrder % 10) - 1;
				result[--bo] = bytes.Span[i];
				byteOrder /= 10;
			}

			return result;
		}


		/// <summary>
		/// Reorder and ReorderInvert rearrange the bytes in place; the Memory overloads write
		/// through the memory's span into its backing storage.
		/// </summary>
		public static void Reorder(this byte[] bytes, int byteOrder) =>
			ReorderInternal(bytes, byteOrder);
		public static void Reorder(this Memory<byte> bytes, int byteOrder) =>
			ReorderInternal(bytes.Span, byteOrder);
		public static void Reorder(this Span<byte> bytes, int byteOrder) =>
			ReorderInternal(bytes, byteOrder);

		public static void ReorderInvert(this byte[] bytes, int byteOrder) =>
			ReorderInvertInternal(bytes, byteOrder);
		public static void ReorderInvert(this Memory<byte> bytes, int byteOrder) =>
			ReorderInvertInternal(bytes.Span, byteOrder);
		public static void ReorderInvert(this Span<byte> bytes, int byteOrder) =>
			ReorderInvertInternal(bytes, byteOrder);


		/// <summary>
		/// The bytes are first copied to a stack buffer, because writing positions in place would
		/// overwrite source bytes not yet read; the table limits that buffer to eight bytes.
		/// </summary>
		private static void ReorderInternal(Span<byte> bytes, int byteOrder)
		{
			if ((byteOrder & m_NoopByteOrder[bytes.Length - 1]) == byteOrder)
				return;

			Span<byte> temp = stackalloc byte[bytes.Length];
			bytes.CopyTo(temp);

			for (int bo = bytes.Length, i; bo > 0;)
			{
				i = (byteOrder % 10) - 1;
				bytes[i] = temp[--bo];
				byteOrder /= 10;
			}
			return;
		}

		/// <summary>
		/// Returns the same span it modified, but the public ReorderInvert wrappers discard that
		/// return value.
		/// </summary>
		private static Span<byte> ReorderInvertInternal(Span<byte> bytes, int byteOrder)
		{
			if ((byteOrder & m_NoopByteOrder[bytes.Length - 1]) == byteOrder)
				return bytes;

			Span<byte> temp = stackalloc byte[bytes.Length];
			bytes.CopyTo(temp);

			for (int bo = bytes.Length, i; bo > 0;)
			{
				i = (byteOrder % 10) - 1;
				bytes[--bo] = temp[i];
				byteOrder /= 10;
			}

			return bytes;
		}

		#endregion
	}
}
