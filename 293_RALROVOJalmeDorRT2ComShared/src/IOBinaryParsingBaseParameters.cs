/*
 * Describes where one typed value sits in a device data block and converts it between raw bytes
 * and .NET values. TryGetValue reads a field at a base offset plus DataOffset and assembles its
 * bytes through the BuiltInByteOrder permutation. PlaceValueToBuffer writes the value big-endian
 * into a scratch buffer, then scatters it by the same permutation, so a value written with an
 * order reads back unchanged. The static Set*ToBuffer helpers do the big-endian encoding. ReadFrom
 * and WriteTo store the type, offsets and order as XML attributes, packing the order as decimal
 * digits.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensibility;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	[RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("6640B477-FD12-4E53-894C-D872191FD91F")]
	public class IOBinaryParsingBaseParameters : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
	{
		#region stored
		/// <summary>
		/// Stored type of the field; it selects the branch in both TryGetValue and
		/// PlaceValueToBuffer, and it defaults to Bit when the attribute is missing in ReadFrom.
		/// </summary>
		public VariableType Type { get; private set; }
		/// <summary>
		/// Bit index inside the byte at DataOffset, meaningful only for Bit; a non-zero value with
		/// any other type makes TryGetValue and PlaceValueToBuffer throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public byte BitOffset;
		/// <summary>
		/// Offset from base address of containing group (in bytes for all types except the Bit).
		/// </summary>
		public ushort DataOffset;
		/// <summary>
		/// Specifies byte oder in the built-in data types.
		/// If any position is set to zero, then platfrom-native endian mode is assumed.
		/// Array with all items set to zero is equivalent to null and both values have the same meaning.
		/// Default built-in endian mode is native for platform (used by data base designer - but not controller firmware.)
		/// </summary>
		public byte[] BuiltInByteOrder;
		#endregion
		/// <summary>
		/// Leaves Type at Bit, both offsets at zero and the order null until ReadFrom or field
		/// assignment fills them.
		/// </summary>
		public IOBinaryParsingBaseParameters()
		{
		}
		public IOBinaryParsingBaseParameters(VariableType varType, byte bitOffset, ushort dataOffset, byte[] builtInByteOrder)
		{
			Type = varType;
			BitOffset = bitOffset;
			DataOffset = dataOffset;
			// The order array is cloned, so later edits to the caller's array do not change this
			// instance's layout.
			if (builtInByteOrder != null)
				BuiltInByteOrder = (byte[])builtInByteOrder.Clone();
			else
				BuiltInByteOrder = null;
		}
		public bool IsBitType()
		{
			return Type == VariableType.Bit;
		}

		#region Parsing
		/// <summary>
		/// Eight-byte scratch area, enough for the widest type, reused by every PlaceValueToBuffer
		/// call on this instance. The value is encoded here most significant byte first, then
		/// copied or scattered into the caller's buffer.
		/// </summary>
		private readonly byte[] m_TmpBuffer = new byte[sizeof(ulong)];
		/// <summary>
		/// Tries to parse value from buffer.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns><b>true</b> if value was parsed.</returns>
		/// <seealso cref="PlaceValueToBuffer(byte[], ref int, object)"/>
		public bool TryGetValue(byte[] buffer, int offset, int maxOffset, out object value)
		{
			value = null;
			bool success = true;
			// The null and bit-offset checks run before the try block, so these exceptions reach
			// the caller instead of turning into a false result.
			if (buffer == null)
				throw new System.ArgumentNullException("buffer");
			if (Type != VariableType.Bit && BitOffset != 0)
				throw new System.ArgumentOutOfRangeException("Bit offsets are supported only for Bit variables.");
			// offset becomes the absolute index of the field; only its start is compared with
			// maxOffset here, and the multi-byte parsers additionally require offset + size <=
			// maxOffset.
			offset = offset + DataOffset;
			if (offset > maxOffset)
				return false;	// Blok je moc maly.
			// An exception inside, such as an index past the end of buffer, is caught below and
			// reported as false with a null value.
			try
			{
				switch (Type)
				{
					case VariableType.Bit:
						// Tests a single bit: with BitOffset 3 and byte 0x08 the result is true,
						// with 0xF7 it is false.
						value = (buffer[offset] & (1 << BitOffset)) > 0; break;
					case VariableType.SInt8:
						// The byte is reinterpreted as two's complement, so 0xFF gives -1.
						value = (sbyte)buffer[offset]; break;
					case VariableType.UInt8:
						value = buffer[offset]; break;
					case VariableType.SInt16:
						// The unchecked casts keep only the low bits of the assembled ulong, so
						// 0xFFFF becomes (short)-1, while UInt16 keeps 65535.
						success = ParseBufferIntegral(buffer, offset, maxOffset, 2, (x) => unchecked((short)x), out value); break;
					case VariableType.UInt16:
						success = ParseBufferIntegral(buffer, offset, maxOffset, 2, (x) => unchecked((ushort)x), out value); break;
					case VariableType.SInt32:
						success = ParseBufferIntegral(buffer, offset, maxOffset, 4, (x) => unchecked((int)x), out value); break;
					case VariableType.UInt32:
						success = ParseBufferIntegral(buffer, offset, maxOffset, 4, (x) => unchecked((uint)x), out value); break;
					case VariableType.Float32:
						success = ParseBufferFloat(buffer, offset, maxOffset, 4, out value); break;
					case VariableType.Float64:
						success = ParseBufferFloat(buffer, offset, maxOffset, 8, out value); break;
					case VariableType.SInt48:
						success = ParseBufferIntegral(buffer, offset, maxOffset, 6, (x) => { unchecked
						{
							// Sign-extends 48 bits: when bit 47 is set the value is reduced by
							// 2^48, so 0xFFFFFFFFFFFF gives -1 and 0x800000000000 gives
							// -140737488355328.
							var xx = (long)x;
							// Преобразование значения, занимающего 6 байт
							// в 8-байтовое знаковое:
							long retVal = ((xx & 0x800000000000) > 0) // < 0
								? (-(0xFFFFFFFFFFFF - (xx) + 1))
								: xx;
							return retVal;
						} }, out value); break;
					case VariableType.UInt48:
						// UInt48 and UInt64 return the ulong unchanged, so the boxed value is a
						// ulong, not a narrower type.
						success = ParseBufferIntegral(buffer, offset, maxOffset, 6, (x) => unchecked(x), out value); break;
					case VariableType.SInt64:
						success = ParseBufferIntegral(buffer, offset, maxOffset, 8, (x) => unchecked((long)x), out value); break;
					case VariableType.UInt64:
						success = ParseBufferIntegral(buffer, offset, maxOffset, 8, (x) => unchecked(x), out value); break;
					default:
						// An unknown type is reported as a failed parse rather than an exception.
						return false;
				}
			}
			catch
			{
				success = false;
				value = null;
			}
			return success;
		}
		private int OrderAt(int ctr)
		{
			// Maps the ctr-th byte of the value (0 = most significant) to its 1-based position in
			// the field; without an order it is the identity ctr + 1.
			return (BuiltInByteOrder == null || BuiltInByteOrder.Length == 0) ? ctr + 1 : BuiltInByteOrder[ctr];
		}
		/// <summary>
		/// Builds the value most significant byte first, taking byte n from position
		/// BuiltInByteOrder[n] (1-based) of the field. With order 2,1 and bytes 0x34 0x12 the
		/// result is 0x1234. A null or empty order reads the field as stored, most significant
		/// first, as PlaceValueToBuffer writes it; a zero entry reads the byte before the field.
		/// </summary>
		private bool ParseBufferIntegral(byte[] buff, int offset, int maxOffset, int count, Func<ulong, object> getValue, out object value)
		{
			value = null;
			// Rejects a field that would end past maxOffset, a negative offset, or an order array
			// too short to cover every byte of the value; SInt32 at offset 4 needs maxOffset of at
			// least 8.
			if (buff == null || maxOffset < (offset + count) || offset < 0 || (BuiltInByteOrder != null && BuiltInByteOrder.Length != 0 && BuiltInByteOrder.Length < count))
				return false;
			ulong val = 0;
			for (int ctr = 0; ctr < count; ctr++)
			{
				val <<= 8;		// Сдвигаем предыдущие байты для подготовки к
								// приему текущего байта
				val |= buff[offset + OrderAt(ctr) - 1];
			}
			// getValue narrows or sign-extends the accumulated ulong into the boxed type chosen in
			// TryGetValue.
			value = getValue(val);
			return true;
		}
		private bool ParseBufferFloat(byte[] buff, int offset, int maxOffset, int count, out object value)
		{
			// Only little-endian hosts are handled, because the bytes are reversed below for
			// BitConverter; on other hosts this throws, and TryGetValue's catch turns that into
			// false.
			if (!BitConverter.IsLittleEndian)
				throw new NotImplementedException("Big Endian platform unuspported.");
			value = null;
			if (buff == null || maxOffset < (offset + count) || offset < 0 || (BuiltInByteOrder != null && BuiltInByteOrder.Length != 0 && BuiltInByteOrder.Length < count))
				return false;
			// The value is assembled most significant first, like the integer path, and stored
			// reversed so BitConverter reads it little-endian: field bytes 3F 80 00 00 with no
			// order become 00 00 80 3F, which is 1.0f.
			byte[] buffConv = new byte[count];
			for (int ctr = 0; ctr < count; ctr++)
				buffConv[count - ctr - 1] = buff[offset + OrderAt(ctr) - 1];
			// A count of 4 yields a float; any other count, here only 8, yields a double.
			if (count == 4)
				value = BitConverter.ToSingle(buffConv, 0);
			else
				value = BitConverter.ToDouble(buffConv, 0);
			return true;
		}
		#endregion
		#region Placing
		private static void RotateBytes(byte[] destination, int destOffset, byte[] source, int srcOffset, int len)
		{
			// Produces big-endian bytes on any host: on little-endian it reverses the BitConverter
			// output, on big-endian it copies it as is.
			if (BitConverter.IsLittleEndian)
				for (int ctr = 1; ctr <= len; ctr++)
					destination[destOffset + ctr - 1] = source[srcOffset + len - ctr];
			else
				for (int ctr = 0; ctr < len; ctr++)
					destination[destOffset + ctr] = source[srcOffset + ctr];
		}
		/// <summary>
		/// The Set*ToBuffer helpers write the most significant byte first at offset and return the
		/// index just past the field, so writes can be chained.
		/// </summary>
		public static int SetUint16ToBuffer(byte[] buffer, int offset, ushort value)
		{
			buffer[offset] = (byte)(value >> 8);
			buffer[offset + 1] = (byte)(value & 0xFF);
			return offset + 2;
		}
		public static int SetUint32ToBuffer(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 3] = (byte)((value) & 0xFF);
			return offset + 4;
		}
		/// <summary>
		/// Takes an int but writes only its low 16 bits, so -2 is written as FF FE.
		/// </summary>
		public static int SetSint16ToBuffer(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 8);
			buffer[offset + 1] = (byte)(value & 0xFF);
			return offset + 2;
		}
		public static int SetSint32ToBuffer(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 3] = (byte)((value) & 0xFF);
			return offset + 4;
		}
		public static int SetFloat32ToBuffer(byte[] buffer, int offset, float value)
		{
			byte[] bufferSrc = BitConverter.GetBytes(value);
			RotateBytes(buffer, offset, bufferSrc, 0, 4);
			return offset + 4;
		}
		public static int SetDoubleToBuffer(byte[] buffer, int offset, double value)
		{
			byte[] bufferSrc = BitConverter.GetBytes(value);
			RotateBytes(buffer, offset, bufferSrc, 0, 8);
			return offset + 8;
		}
		public static int SetUint48ToBuffer(byte[] buffer, int offset, ulong value)
		{
			buffer[offset] = (byte)((value >> 40) & 0xFF);
			buffer[offset + 1] = (byte)((value >> 32) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 24) & 0xFF);
			buffer[offset + 3] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 4] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 5] = (byte)((value) & 0xFF);
			return offset + 6;
		}
		/// <summary>
		/// Writes the low 48 bits in two's complement, so -1 becomes six FF bytes, which the SInt48
		/// branch of TryGetValue reads back as -1.
		/// </summary>
		public static int SetSint48ToBuffer(byte[] buffer, int offset, long value)
		{
			buffer[offset] = (byte)((value >> 40) & 0xFF);
			buffer[offset + 1] = (byte)((value >> 32) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 24) & 0xFF);
			buffer[offset + 3] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 4] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 5] = (byte)((value) & 0xFF);
			return offset + 6;
		}
		public static int SetUint64ToBuffer(byte[] buffer, int offset, ulong value)
		{
			buffer[offset] = (byte)(value >> 56);
			buffer[offset + 1] = (byte)((value >> 48) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 40) & 0xFF);
			buffer[offset + 3] = (byte)((value >> 32) & 0xFF);
			buffer[offset + 4] = (byte)((value >> 24) & 0xFF);
			buffer[offset + 5] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 6] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 7] = (byte)((value) & 0xFF);
			return offset + 8;
		}
		public static int SetSint64ToBuffer(byte[] buffer, int offset, long value)
		{
			buffer[offset] = (byte)(value >> 56);
			buffer[offset + 1] = (byte)((value >> 48) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 40) & 0xFF);
			buffer[offset + 3] = (byte)((value >> 32) & 0xFF);
			buffer[offset + 4] = (byte)((value >> 24) & 0xFF);
			buffer[offset + 5] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 6] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 7] = (byte)((value) & 0xFF);
			return offset + 8;
		}
		/// <summary>
		/// Writes value at offset + DataOffset and on success leaves offset just past the written
		/// field. offset has already moved by DataOffset when false is returned or a conversion
		/// throws. Convert failures, such as OverflowException for 70000 as UInt16, are not caught
		/// here.
		/// </summary>
		public bool PlaceValueToBuffer(byte[] buffer, ref int offset, object value)
		{
			if (buffer == null)
				throw new System.ArgumentNullException("buffer");
			if (Type != VariableType.Bit && BitOffset != 0)
				throw new System.ArgumentOutOfRangeException("Bit offsets are supported only for Bit variables.");
			offset = offset + DataOffset;
			int len;
			switch (Type)
			{
				case VariableType.Bit:
					// The current byte is copied first, so only the bit at BitOffset changes and
					// the other bits of that byte are written back as they were.
					m_TmpBuffer[0] = buffer[offset];		// some bits HAVE TO be sent to device (folllowers)
					if (Convert.ToBoolean(value))
						m_TmpBuffer[0] |= unchecked((byte)(1 << BitOffset));
					else
						m_TmpBuffer[0] &= unchecked((byte)~(1 << BitOffset));
					len = 1; break;
				case VariableType.UInt8:
				case VariableType.SInt8:
					// SInt8 goes through ToSByte, so -1 is accepted and stored as 0xFF; ToByte
					// alone would reject it with an OverflowException.
					m_TmpBuffer[0] = (Type == VariableType.SInt8) ? unchecked((byte)Convert.ToSByte(value)) : Convert.ToByte(value);
					len = 1; break;
				case VariableType.UInt16:
					SetUint16ToBuffer(m_TmpBuffer, 0, Convert.ToUInt16(value));
					len = 2; break;
				case VariableType.SInt16:
					SetSint16ToBuffer(m_TmpBuffer, 0, Convert.ToInt16(value));
					len = 2; break;
				case VariableType.UInt32:
					SetUint32ToBuffer(m_TmpBuffer, 0, Convert.ToUInt32(value));
					len = 4; break;
				case VariableType.SInt32:
					SetSint32ToBuffer(m_TmpBuffer, 0, Convert.ToInt32(value));
					len = 4; break;
				case VariableType.Float32:
					SetFloat32ToBuffer(m_TmpBuffer, 0, Convert.ToSingle(value));
					len = 4; break;
				case VariableType.Float64:
					SetDoubleToBuffer(m_TmpBuffer, 0, Convert.ToDouble(value));
					len = 8; break;
				case VariableType.SInt48:
					SetSint48ToBuffer(m_TmpBuffer, 0, Convert.ToInt64(value));
					len = 6; break;
				case VariableType.UInt48:
					SetUint48ToBuffer(m_TmpBuffer, 0, Convert.ToUInt64(value));
					len = 6; break;
				case VariableType.SInt64:
					SetSint64ToBuffer(m_TmpBuffer, 0, Convert.ToInt64(value));
					len = 8; break;
				case VariableType.UInt64:
					SetUint64ToBuffer(m_TmpBuffer, 0, Convert.ToUInt64(value));
					len = 8; break;
				default:
					return false;
			}
			// Without an order, and always for one-byte values, the big-endian scratch bytes are
			// copied straight, matching the identity order the parser uses for null.
			if (BuiltInByteOrder == null || BuiltInByteOrder.Length == 0 || len == 1)
			{
				for (int ctr = 0; ctr < len; ctr++)
					buffer[offset + ctr] = m_TmpBuffer[ctr];
			}
			else if (BuiltInByteOrder.Length >= len)
			{
				// Check for out-of-bounds:
				int offsetMax = offset + len;
				// Every target position is checked before anything is written, so an order
				// pointing past the field leaves the buffer untouched and returns false.
				for (int ctr = 0; ctr < len; ctr++)
				{
					if ((offset + BuiltInByteOrder[ctr] - 1) >= offsetMax)
						return false;
				}
				// Scatters byte ctr to position BuiltInByteOrder[ctr]: UInt16 0x1234 with order
				// 2,1 puts 0x12 at offset+1 and 0x34 at offset, and ParseBufferIntegral reads
				// those bytes back as 0x1234.
				for (int ctr = 0; ctr < len; ctr++)
					buffer[offset + BuiltInByteOrder[ctr] - 1] = m_TmpBuffer[ctr];
			}
			else
				return false;
			offset = offset + len;
			return true;
		}
		#endregion
		#region Serialization
		public void ReadFrom(IReader reader)
		{
			// Missing attributes fall back to Bit, zero offsets and order 12345678, which unpacks
			// to 1..8, the same identity order a null array gives.
			Type = (VariableType)reader.ReadValueAsAttribute<VariableType>(
				RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace, "t", VariableType.Bit);
			this.BitOffset = (byte)reader.ReadValueAsAttribute<byte>(
				RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace, "bo", 0);
			this.DataOffset = (ushort)reader.ReadValueAsAttribute<ushort>(
				RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace, "do", 0);
			uint val = reader.ReadValueAsAttribute<uint>(
				Extensions.Rt2ComsXmlNamespace, "ord", 12345678);
			List<byte> bufferComb = new List<byte>(8);
			// Splits the number into decimal digits, least significant first, then reverses them:
			// 21 gives 2,1. A stored 0 gives an empty array, which the parse and place methods
			// treat like null.
			while (val > 0)
			{
				bufferComb.Add((byte)(val % 10));
				val /= 10;
			}
			bufferComb.Reverse();
			BuiltInByteOrder = bufferComb.ToArray();
		}
		public string DefaultName { get { return "iobp"; } }
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace,
				"t", this.Type, VariableType.Bit);
			writer.WriteValueAsAttribute(RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace,
				"bo", this.BitOffset, (byte)0);
			writer.WriteValueAsAttribute(RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace,
				"do", (int)this.DataOffset, 0);
			// A null order writes no ord attribute, so ReadFrom later loads the default 12345678
			// rather than null.
			if (BuiltInByteOrder != null)
			{
				// Packs each entry as one decimal digit, most significant first: order 2,1 becomes
				// 21.
				uint val = 0;
				for (int ctr = 0; ctr < BuiltInByteOrder.Length; ctr++)
					val = val * 10 + BuiltInByteOrder[ctr];
				writer.WriteValueAsAttribute(RALROVO.JalmeDor.RT2Com.Shared.Extensions.Rt2ComsXmlNamespace,
					"ord", val, 12345678u);
			}
		}
		#endregion
		/// <summary>
		/// The identifier comes from the SerializationGuidAttribute of the runtime type.
		/// </summary>
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
		#region VariableType enum
		/// <summary>
		/// Specifies types of built-in variables.
		/// </summary>
		public enum VariableType
		{
			Bit, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32, Float32, Float64, SInt48, UInt48, SInt64, UInt64
		}
		#endregion
	}
}
