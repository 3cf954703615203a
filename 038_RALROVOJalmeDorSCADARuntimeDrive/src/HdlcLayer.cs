namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx
{
	/// <summary>
	/// HDLC framing of the CommLynx telegrams (written from CommLynxLayer's calls): flag 0x7E,
	/// address 0xFF, control 0x03, the CommLynx frame from index 3, the frame check sequence
	/// (<see cref="HdlcCrc"/> over address to frame end, low byte first) and the closing flag;
	/// 0x7E and 0x7D inside are sent as 0x7D, byte ^ 0x20.
	/// </summary>
	public static class HdlcLayer
	{
		/// <summary>Fills the envelope around the frame of <paramref name="frameLength"/> bytes at index 3; returns the envelope's length.</summary>
		public static int BuildHdlcEnvelope(byte[] buffer, int frameLength)
		{
			buffer[0] = 0x7E;
			buffer[1] = 0xFF;
			buffer[2] = 0x03;
			int end = 3 + frameLength;
			ushort fcs = HdlcCrc.Calculate(buffer, 1, end - 1);
			buffer[end] = (byte)(fcs & 0xFF);
			buffer[end + 1] = (byte)(fcs >> 8);
			buffer[end + 2] = 0x7E;
			return end + 3;
		}

		/// <summary>Escapes the bytes between the flags in place; returns the new length.</summary>
		public static int DirectByteStuffing(byte[] buffer, int length)
		{
			byte[] frame = (byte[])buffer.Clone();
			int count = 1;
			for (int i = 1; i < length - 1; i++)
			{
				if (frame[i] == 0x7E || frame[i] == 0x7D)
				{
					buffer[count++] = 0x7D;
					buffer[count++] = (byte)(frame[i] ^ 0x20);
				}
				else
					buffer[count++] = frame[i];
			}
			buffer[count++] = frame[length - 1];
			return count;
		}

		/// <summary>Undoes the escapes in place; returns the new length.</summary>
		public static int ReverseByteStuffing(byte[] buffer, int length)
		{
			int count = 0;
			for (int i = 0; i < length; i++)
				buffer[count++] = buffer[i] == 0x7D && i + 1 < length ? (byte)(buffer[++i] ^ 0x20) : buffer[i];
			return count;
		}

		/// <summary>True for a frame between flags whose check sequence matches.</summary>
		public static bool CheckHdlcFrame(byte[] buffer, int length)
		{
			if (length < 6 || buffer[0] != 0x7E || buffer[length - 1] != 0x7E)
				return false;
			ushort fcs = HdlcCrc.Calculate(buffer, 1, length - 4);
			return buffer[length - 3] == (byte)(fcs & 0xFF) && buffer[length - 2] == (byte)(fcs >> 8);
		}
	}
}
