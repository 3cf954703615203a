/*
 * Splits the next M-Bus record header out of a telegram buffer. Parse skips 0x2F filler bytes and
 * returns early on the 0x0F and 0x1F marker bytes. It then copies the DIF block and the VIF block
 * into two reused 11-byte arrays and reports where the value starts.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{	
	public class MBusMetadata
	{
		private byte[] m_DIF;
		private byte[] m_VIF;

		public byte[] DIF
		{
			get { return m_DIF; }
			set { m_DIF = value; }
		}

		public byte[] VIF
		{
			get { return m_VIF; }
			set { m_VIF = value; }
		}

		public MBusMetadata()
		{
			m_DIF = new byte[11];
			m_VIF = new byte[11];
		}


		/// <summary>
		/// Copies bytes while bit 7 is set, plus the first byte with it clear, and returns the
		/// index after that byte. It returns -1 if it would pass length or the array end, or would
		/// need a twelfth byte. For example, from offset 10 with 0x84 0x10 0x13, it copies 0x84
		/// 0x10 and returns 12.
		/// </summary>
		private int ParseMetadataPart(byte[] source, int offset, int length, byte[] destination)
		{
			int i = -1;
			do
			{
				i++;

				if(i + offset >= length || i + offset >= source.Length)
					return -1;

				if(i == 11)
					return -1;

				destination[i] = source[i + offset];

			} while((source[i + offset] & 0x80) == 0x80);

			return i + offset + 1;
		}

		public MetaDataInfo Parse(byte[] buffer, int offset, int length, out int valueOffset)
		{
			valueOffset = -1;

			// Cleared on each call so no bytes from a longer earlier record remain; DIFParser
			// stops reading extensions at the first zero byte.
			Array.Clear(m_DIF, 0, 11);
			Array.Clear(m_VIF, 0, 11);

			while(offset <= (length - 1) && buffer[offset] == 0x2F)
				offset = offset + 1;

			if(offset < 0 || offset >= length || offset >= buffer.Length)
				return MetaDataInfo.Overflow;

			if(buffer[offset] == 0x0f)
				return MetaDataInfo.EndOfUserData;

			if(buffer[offset] == 0x1f)
				return MetaDataInfo.NextTelegramFollow;

			offset = ParseMetadataPart(buffer, offset, length, m_DIF);
			if(offset == -1)
				return MetaDataInfo.Overflow;

			offset = ParseMetadataPart(buffer, offset, length, m_VIF);
			if(offset == -1)
				return MetaDataInfo.Overflow;

			valueOffset = offset;
			return MetaDataInfo.Success;
		}
	}
}
