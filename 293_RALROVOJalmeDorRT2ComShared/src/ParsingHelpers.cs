/*
 * Low-level helpers for reading and writing integers, floats, null-terminated strings and BCD
 * bytes in raw buffers with a caller-chosen byte order, plus a hex dump formatter for diagnostics.
 * The Place* writers return the offset just past what they wrote, so calls can be chained. The
 * Get* readers leave offset bookkeeping to the caller, except for strings, which report
 * nextOffset. Wider values reuse the 32-bit and 16-bit routines.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
	public static class ParsingHelpers
	{
		readonly static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
		#region String conversion
		public static ushort[] ConvertToUInt16Array(byte[] buffer, bool bigEndian)
		{
			// A null or one-byte buffer yields null; an odd final byte is dropped, so five bytes
			// give two values.
			if (buffer == null || buffer.Length <= 1)
				return null;
			ushort[] retVal = new ushort[buffer.Length / 2];
			for (int ctr = 0; ctr < retVal.Length; ctr++)
			{
				retVal[ctr] = GetUInt16FromBuffer(buffer, ctr * 2, bigEndian);
			}
			return retVal;
		}
		#endregion
		#region Low-level I/O operations
		public static int PlaceUInt32ToBuffer(byte[] buffer, int offset, bool bigEndian, uint value)
		{
			if (bigEndian)
			{
				buffer[offset] = (byte)((value >> 24) & 0xFF);			// MSB first
				buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
				buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
				buffer[offset + 3] = (byte)(value & 0xFF);				// LSB last
			}
			else
			{
				buffer[offset] = (byte)(value & 0xFF);					// LSB first
				buffer[offset + 1] = (byte)((value >> 8) & 0xFF);
				buffer[offset + 2] = (byte)((value >> 16) & 0xFF);
				buffer[offset + 3] = (byte)((value >> 24) & 0xFF);		// MSB last
			}
			return offset + 4;
		}
		/// <summary>
		/// Splits the value into 32-bit halves: big-endian writes the high half first and
		/// little-endian the low half first, giving the full 8-byte order either way.
		/// </summary>
		public static int PlaceUInt64ToBuffer(byte[] buffer, int offset, bool bigEndian, ulong value)
		{
			if (bigEndian)
			{
				PlaceUInt32ToBuffer(buffer, offset, true, (uint)(value >> 32));
				PlaceUInt32ToBuffer(buffer, offset + 4, true, (uint)(value & 0xFFFFFFFF));
			}
			else
			{
				PlaceUInt32ToBuffer(buffer, offset, false, (uint)(value & 0xFFFFFFFF));
				PlaceUInt32ToBuffer(buffer, offset + 4, false, (uint)(value >> 32));
			}
			return offset + 8;
		}
		public static int PlaceUInt16ToBuffer(byte[] buffer, int offset, bool bigEndian, ushort value)
		{
			if (bigEndian)
			{
				buffer[offset] = (byte)(value >> 8);		// MSB first
				buffer[offset + 1] = (byte)(value & 0xFF);	// LSB last
			}
			else
			{
				buffer[offset] = (byte)(value & 0xFF);		// LSB first
				buffer[offset + 1] = (byte)(value >> 8);	// MSB last
			}
			return offset + 2;
		}
		public static int PlaceFloatToBuffer(byte[] buffer, int offset, bool bigEndian, float value)
		{
			byte[] bufferSrc = System.BitConverter.GetBytes(value);
			bool requiresByteReversal = !System.BitConverter.IsLittleEndian;
			// BitConverter returns host order. When the requested order matches the host
			// (big-endian on a big-endian host, little on little) the bytes are copied, otherwise
			// reversed. On a little-endian host, 1.0f with bigEndian true becomes 3F 80 00 00.
			if (bigEndian == requiresByteReversal)
			{
				buffer[offset] = bufferSrc[0];
				buffer[offset + 1] = bufferSrc[1];
				buffer[offset + 2] = bufferSrc[2];
				buffer[offset + 3] = bufferSrc[3];
			}
			else
			{
				buffer[offset] = bufferSrc[3];
				buffer[offset + 1] = bufferSrc[2];
				buffer[offset + 2] = bufferSrc[1];
				buffer[offset + 3] = bufferSrc[0];
			}
			return offset + 4;
		}
		public static int PlaceDoubleToBuffer(byte[] buffer, int offset, bool bigEndian, double value)
		{
			byte[] bufferSrc = System.BitConverter.GetBytes(value);
			bool requiresByteReversal = !System.BitConverter.IsLittleEndian;
			// Same rule as PlaceFloatToBuffer, applied over eight bytes.
			if (bigEndian == requiresByteReversal)
			{
				buffer[offset] = bufferSrc[0];
				buffer[offset + 1] = bufferSrc[1];
				buffer[offset + 2] = bufferSrc[2];
				buffer[offset + 3] = bufferSrc[3];
				buffer[offset + 4] = bufferSrc[4];
				buffer[offset + 5] = bufferSrc[5];
				buffer[offset + 6] = bufferSrc[6];
				buffer[offset + 7] = bufferSrc[7];
			}
			else
			{
				buffer[offset] = bufferSrc[7];
				buffer[offset + 1] = bufferSrc[6];
				buffer[offset + 2] = bufferSrc[5];
				buffer[offset + 3] = bufferSrc[4];
				buffer[offset + 4] = bufferSrc[3];
				buffer[offset + 5] = bufferSrc[2];
				buffer[offset + 6] = bufferSrc[1];
				buffer[offset + 7] = bufferSrc[0];
			}
			return offset + 8;
		}
		public static int PlaceStringToBuffer(byte[] buffer, int offset, string value,
			bool nullTerminated = true, string encoding = "ascii")
		{
			// lastOffset is where the terminator goes, after the encoded bytes. Without the
			// terminator the returned offset is offset plus the byte count.
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding(encoding);
			// For "AB" at offset 3 with a terminator, the bytes go to 3 and 4, the zero to 5, and
			// 6 is returned; without a terminator 5 is returned.
			int byteCount = enc.GetByteCount(value);
			int lastOffset = (nullTerminated ? byteCount + offset : byteCount + offset - 1);
			if (lastOffset > buffer.Length)
				throw new System.ArgumentException("Allocated buffer is too short for the input string.");
			//
			enc.GetBytes(value, 0, value.Length, buffer, offset);
			if (nullTerminated)
				buffer[lastOffset] = 0;
			return lastOffset + 1;
		}
		public static string GetNullTerminatedStringFromBuffer(byte[] buffer, int offset,
			out int nextOffset, string encoding = "ascii")
		{
			int nullOffset = 0;
			// Scans from offset for the first zero byte, and reaching the last byte without one
			// throws. For 41 42 00 at offset 0 the result is "AB" with nextOffset 3; a zero right
			// at offset gives an empty string and nextOffset offset + 1.
			for (int ctr = offset; ctr < buffer.Length; ctr++)
			{
				if (buffer[ctr] == 0)
				{
					nullOffset = ctr;
					break;
				}
				if (ctr == buffer.Length - 1)
					throw new System.ArgumentException("Buffer doesn't contain null character.");
			}
			nextOffset = nullOffset + 1;
			int len = nullOffset - offset;
			string retVal = String.Empty;
			if (len > 0)
			{
				try
				{
					retVal = System.Text.Encoding.GetEncoding(encoding).GetString(buffer, offset, len);
				}
				catch (Exception ex)
				{
					// Decoding errors are rethrown as ArgumentException carrying the original
					// message.
					throw new ArgumentException(String.Format(
						"Cannot parse null terminated string from buffer. {0}", ex.Message));
				}
            }
			return retVal;
		}
		public static short GetInt16FromBuffer(byte[] buffer, int offset, bool bigEndian)
		{
			// Reinterprets the bits, so 0xFFFF gives -1.
			return unchecked((short)GetUInt16FromBuffer(buffer, offset, bigEndian));
		}
		public static ushort GetUInt16FromBuffer(byte[] buffer, int offset, bool bigEndian = false)
		{
			// The default is little-endian: bytes 34 12 give 0x1234 in that mode and 0x3412 with
			// bigEndian.
			if (bigEndian)
				return unchecked((ushort)((buffer[offset] << 8) + buffer[offset + 1]));
			else
				return unchecked((ushort)(buffer[offset] + (buffer[offset + 1] << 8)));
		}
		public static int GetInt32FromBuffer(byte[] buffer, int offset, bool bigEndian = false)
		{
			return unchecked((int)GetUInt32FromBuffer(buffer, offset, bigEndian));
		}
		public static uint GetUInt32FromBuffer(byte[] buffer, int offset, bool bigEndian = false)
		{
			if (bigEndian)
				return unchecked(
					((uint)buffer[offset] << 24) + ((uint)buffer[offset + 1] << 16) +
					((uint)buffer[offset + 2] << 8) + buffer[offset + 3]);
			else
				return unchecked(
					((uint)buffer[offset] + ((uint)buffer[offset + 1] << 8) +
						((uint)buffer[offset + 2] << 16) + ((uint)buffer[offset + 3] << 24)));
		}
		public static ulong GetUInt64FromBuffer(byte[] buffer, int offset, bool bigEndian = false)
		{
			// Both halves are read with the same endianness; in little-endian mode the high half
			// sits at offset + 4.
			uint msb, lsb;
			if (bigEndian)
			{
				msb = GetUInt32FromBuffer(buffer, offset, true);
				lsb = GetUInt32FromBuffer(buffer, offset + 4, true);
			}
			else
			{
				msb = GetUInt32FromBuffer(buffer, offset + 4, false);
				lsb = GetUInt32FromBuffer(buffer, offset, false);
			}
			return (ulong)msb << 32 | lsb;
		}
		public static float GetFloatFromBuffer(byte[] buffer, int offset, bool bigEndian = false)
		{
			byte[] localBuff = new byte[4];
			bool requiresByteReversal = !System.BitConverter.IsLittleEndian;
			// Mirrors PlaceFloatToBuffer: the bytes are copied when the requested order matches
			// the host and reversed otherwise, before BitConverter reads them.
			if (bigEndian == requiresByteReversal)
			{
				localBuff[0] = buffer[offset];
				localBuff[1] = buffer[offset + 1];
				localBuff[2] = buffer[offset + 2];
				localBuff[3] = buffer[offset + 3];
			}
			else
			{
				localBuff[0] = buffer[offset + 3];
				localBuff[1] = buffer[offset + 2];
				localBuff[2] = buffer[offset + 1];
				localBuff[3] = buffer[offset];
			}
			return System.BitConverter.ToSingle(localBuff, 0);
		}
		#endregion
		#region BCD
		public static int BcdToInt(byte bcd)
		{
			// The high nibble gives the tens and the low nibble the units, so 0x42 gives 42;
			// nibbles above 9 are taken as they are, so 0x1A gives 20.
			return (10 * ((int)(bcd >> 4)) + (bcd & 0x0F));
		}
		public static byte ByteToBcd(byte bt)
		{
			// 42 becomes 0x42; for inputs above 99 the tens part spills past four bits, so 123
			// gives 0xC3.
			return (byte)((((int)(bt / 10)) << 4) + (bt % 10));
		}
		#endregion
		#region HexDump
		///<summary>
		///Returns the hexdecimal dump of a number of bytes.
		///</summary>
		///<param name="bytes">The array of bytes to be dumped.</param>
		///<param name="offset">The offset within the array to start the dump.</param>
		///<param name="length">The number of bytes to return in the dump.</param>
		///<param name="bytesPerLine">The number of bytes to return per line of dump.</param>
		///<returns>The string containing the hex dump.</returns>
		public static string HexDump(byte[] bytes, int offset = 0, int length = 0, int bytesPerLine = 16)
		{
			if (bytes == null)
				return "<null>";

			int bytesLength = bytes.Length;

			// A zero length dumps to the end of the array; otherwise the end is clamped to the
			// array length.
			if (length != 0)
				bytesLength = Math.Min(offset + length, bytes.Length);

			char[] HexChars = "0123456789ABCDEF".ToCharArray();

			int firstHexColumn =
				  8						// 8 characters for the address
				+ 3;					// 3 spaces

			int firstCharColumn = firstHexColumn
				+ bytesPerLine * 3
				+ (bytesPerLine - 1) / 8	// extra space every 8 characters from the 9th
				+ 2;					// 2 spaces 

			// With the default 16 bytes per line, the hex pairs start at column 11 and the
			// characters at 11 + 48 + 1 + 2 = 62, so each line is 78 characters plus the newline.
			int lineLength = firstCharColumn
				+ bytesPerLine			// characters to show the ascii value (maybe plus different new line separator
				+ Environment.NewLine.Length;


			// One line buffer, pre-filled with spaces and ending in a newline, is reused for every
			// row; each pass overwrites every column, and positions past the data are blanked on
			// the last row.
			char[] line = (new String(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();

			var expectedLines = (bytesLength + bytesPerLine - 1) / bytesPerLine;

			var result = new StringBuilder(expectedLines * lineLength);

			for (int i = offset; i < bytesLength; i += bytesPerLine)
			{

				// The address is the absolute index into bytes, not relative to offset, printed as
				// eight hex digits.
				line[0] = HexChars[(i >> 28) & 0xF];
				line[1] = HexChars[(i >> 24) & 0xF];
				line[2] = HexChars[(i >> 20) & 0xF];
				line[3] = HexChars[(i >> 16) & 0xF];
				line[4] = HexChars[(i >> 12) & 0xF];
				line[5] = HexChars[(i >> 8) & 0xF];
				line[6] = HexChars[(i >> 4) & 0xF];
				line[7] = HexChars[(i >> 0) & 0xF];

				int hexColumn = firstHexColumn;
				int charColumn = firstCharColumn;

				for (int j = 0; j < bytesPerLine; j++)
				{
					// Adds one extra space before every eighth byte after the first group,
					// matching the (bytesPerLine - 1) / 8 term in the layout.
					if (j > 0 && (j & 7) == 0)
						hexColumn += 1;

					if (i + j >= bytesLength)
					{
						line[hexColumn] = ' ';
						line[hexColumn + 1] = ' ';
						line[charColumn] = ' ';
					}
					else
					{
						byte b = bytes[i + j];
						line[hexColumn] = HexChars[(b >> 4) & 0xF];
						line[hexColumn + 1] = HexChars[b & 0xF];
						// Control bytes below 32 show as a middle dot; other bytes are shown as
						// the char with the same code.
						line[charColumn] = (b < 32 ? '·' : (char)b);
					}
					hexColumn += 3;
					charColumn++;
				}
				result.Append(line);
			}
			return result.ToString();
		}
		#endregion
	}
}
