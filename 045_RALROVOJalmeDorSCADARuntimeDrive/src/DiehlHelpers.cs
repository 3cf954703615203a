using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
	/// <summary>
	/// Big-endian buffer access of the Diehl telegrams (written from the driver's and the
	/// address's calls): the setters return the count of bytes written.
	/// </summary>
	public static class DiehlHelpers
	{
		public static int SetUInt32ToBufferBE(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
			return 4;
		}

		public static int SetUInt16ToBufferBE(ushort value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 8);
			buffer[offset + 1] = (byte)value;
			return 2;
		}

		public static ushort GetUInt16ToBufferBE(byte[] buffer, int offset)
		{
			return (ushort)(buffer[offset] << 8 | buffer[offset + 1]);
		}

		/// <summary>
		/// A value of <paramref name="length"/> bytes (1, 2 or 4), most significant first, sign
		/// extended when <paramref name="signed"/>, times <paramref name="k"/>.
		/// </summary>
		public static double GetValueFromBuffer(byte[] buffer, int offset, int length, double k, bool signed)
		{
			long raw = 0;
			for (int i = 0; i < length; i++)
				raw = raw << 8 | buffer[offset + i];
			if (signed && length > 0 && length < 8 && (raw & (1L << (length * 8 - 1))) != 0)
				raw -= 1L << (length * 8);
			return raw * k;
		}

		/// <summary>
		/// The serial number as the address shows it with "{0:X}": its decimal digits packed one per
		/// nibble, so serial 12345678 reads "sn12345678".
		/// </summary>
		public static uint ConvertFromSerialNumber(uint serialNumber)
		{
			uint result = 0;
			for (int shift = 0; serialNumber != 0 && shift < 32; shift += 4, serialNumber /= 10)
				result |= (serialNumber % 10) << shift;
			return result;
		}
	}
}
