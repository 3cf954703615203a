/*
 * Static helpers for device frames: a one-byte additive checksum, little-endian packing and
 * unpacking of BOOL, BYTE, SHORT and INT values at a byte offset, and a test for command numbers
 * that take a device number.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{
	public class BKPrecisionHelpers
	{
		public static Byte CalculateCrc(Byte[] buffer)
		{
			// The result is the sum of bytes 0 to 24, wrapping modulo 256, so the buffer must hold
			// at least 25 bytes.
			Byte crc = 0;
			for (int i = 0; i < 25; i++)
			{
				crc += buffer[i];
			}
			return crc;
		}
		
		public static void SetValueToBuffer(int offset, long value, byte[] buffer,DataType dataType)
		{
			switch (dataType)
			{
				case DataType.BOOL:
				case DataType.BYTE:
					// Least significant byte first: SHORT 0x1234 at offset 3 sets buffer[3]=0x34
					// and buffer[4]=0x12. Any other data type leaves the buffer unchanged.
					buffer[offset] = (byte)value;
					break;
				case DataType.SHORT:
					buffer[offset] = (byte)value;
					buffer[offset+1] = (byte)(value>>8);
					break;
				case DataType.INT:
					buffer[offset] = (byte)value;
					buffer[offset+1] = (byte)(value>>8);
					buffer[offset+2] = (byte)(value>>16);
					buffer[offset+3] = (byte)(value>>24);
					break;
			}
		}

		public static long GetValueFromBuffer(int offset, byte[] buffer,DataType dataType)
		{
			long value = 0;
			switch (dataType)
			{
				case DataType.BOOL:
				case DataType.BYTE:
					value = buffer[offset];
					break;
				case DataType.SHORT:
					// The cast to short sign-extends, so bytes 0xFF,0xFF read as -1, not 65535.
					// INT is likewise built as a signed int, and any other type returns 0.
					value = (short)(buffer[offset] |
								   (buffer[offset+1] << 8));
					break;
				case DataType.INT:
					value = (((buffer[offset]) | 
							(buffer[offset+1] << 8)) |
							(buffer[offset+2] << 16)) |
							(buffer[offset+3] << 24);
					break;
			}
			return value;
		}

		public static bool CmdHasDeviceNumberParameter(int commadNo)
		{
			switch (commadNo)
			{
				case 0xC9: //201
				case 0x44C: //1100
				case 0x458: //1112 
				case 0x459: //1113 
				case 0x45A: //1114 
					return true;
			}
			return false;
		}
	}
};
