/*
 * Decodes the data information bytes of one M-Bus record. The first byte gives the function field,
 * the data field and the lowest storage bit. Extension bytes after it add higher storage, tariff
 * and subunit bits. The data field then sets the value length, either from the fixed DIB_Length
 * table or, for variable length, from GetVariableLengthCoding together with an encoding kind.
 * Results are kept in fields and read through the properties; StorageNumber, TariffNumber and
 * VariableLengthEncoding can also be set from outside.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{
	public class DIFParser 
	{
        /// <summary>
        /// Byte count of the value, indexed by the low four bits of the first byte. The 16 entries
        /// cover every nibble, so the lookup cannot go out of range. A 0 means there is no fixed
        /// length. For example, 0x04 gives index 4 and a 4-byte value.
        /// </summary>
        public static int[] DIB_Length = {
                                             0,             // 0 - no data
                                             8/8,           // 1 - 8 bit integer 
                                             16/8,						// 2 - 16 bit integer
                                             24/8,						// 3 - 24 bit integer
                                             32/8,						// 4 - 32 bit integer
                                             32/8,						// 5 - 32 bit real 
                                             48/8,						// 6 - 48 bit integer 
                                             64/8,						// 7 - 64 bit integer 
                                             0,             // 8 - selection for readout
                                             8/8,						// 9 - 2 digits BCD
                                             16/8,						// a - 4 digits BCD
                                             24/8,						// b - 6 digits BCD
                                             32/8,						// c - 8 digits BCD
                                             0,             //	d - variable length
                                             48/8,						// e - 12 digits BCD
                                             0,             // f - special functions..
                                         };

		private ulong m_StorageNumber;
		private uint m_TariffNumber;
		private ushort m_DeviceSubunit;
		private DataField m_DataField;
		private FunctionField m_FunctionField;
		private VariableLengthEncoding m_VariableLengthEncoding;
		private int m_ValueLength;

		public ulong StorageNumber
		{
			get { return m_StorageNumber; }
			set { m_StorageNumber = value; }
		}
		public uint TariffNumber
		{
			get { return m_TariffNumber; }
			set { m_TariffNumber = value; }
		}
		
		public ushort DeviceSubunit
		{
			get { return m_DeviceSubunit; }
		}

		public DataField DataField
		{
			get { return m_DataField; }
		}
		
		public FunctionField FunctionField
		{
			get { return m_FunctionField; }
		}

		public VariableLengthEncoding VariableLengthEncoding
		{
			get { return m_VariableLengthEncoding; }
			set { m_VariableLengthEncoding = value; }
		}

		public int ValueLength
		{
			get { return m_ValueLength;	}
		}

		/// <summary>
		/// Expects the first byte at index 0, then its extension bytes, then zero bytes, which is
		/// how MBusMetadata leaves its arrays. The extension loop stops at the first zero byte,
		/// after ten extensions, or at the end of the array.
		/// </summary>
		private void Parse(byte[] DIF) 
		{
			m_FunctionField = (FunctionField)((DIF[0] & 0x30) >> 4);
			m_DataField = (DataField)(DIF[0] & 0xF);
			m_StorageNumber = (ulong)((DIF[0] & 0x40) >> 6);
			m_TariffNumber = 0;
			m_DeviceSubunit = 0;

			// Extensions are read only when bit 7 of the first byte is set and its data field is
			// not 15.
			if((DIF[0] & 0xF) != 15 && (DIF[0] & 0x80) == 0x80)
			{
				int i = 1;
				while(i < 11 && i < DIF.Length && DIF[i] != 0)
				{
					// Each extension byte adds 4 storage bits and 2 tariff bits above the earlier
					// ones. For example, with DIF bit 6 clear, storage nibbles 3 and then 1 give
					// (3 << 1) | (1 << 5) = 38.
					m_StorageNumber |= ((ulong)(DIF[i] & 0xF)) << ((i - 1) * 4 + 1);
					// Tariff bits 4-5 of each extension byte are packed two bits per position. For
					// example, extension 0x20 in the first position gives tariff 2.
					m_TariffNumber |= (uint)(((DIF[i] & 0x30) >> 4) << (i - 1) * 2);
					m_DeviceSubunit |= (ushort)(((DIF[i] & 0x50) >> 6) << (i - 1));
					i++;
				}
			}

			if(m_DataField  == DataField.VariableLength)
			{
				m_ValueLength = GetVariableLengthCoding(DIF[0], out m_VariableLengthEncoding);
			}
			else
			{
				m_VariableLengthEncoding = VariableLengthEncoding.NotUsed;
				m_ValueLength = DIB_Length[(int)m_DataField];
			}
		}

		/// <summary>
		/// Splits a length byte into an encoding and a byte count by range. Below 0xC0 the byte
		/// itself is the ASCII length. The ranges 0xC0-0xCF, 0xD0-0xDF and 0xE0-0xEF subtract their
		/// base. 0xF0-0xF9 gives NotSupported with lvar - 0xF0, and 0xFA and above gives
		/// NotSupported with 0. For example, 0xC4 yields PBCD and 4.
		/// </summary>
		private int GetVariableLengthCoding(byte lvar, out VariableLengthEncoding encoding)
		{
			encoding = VariableLengthEncoding.NotSupported;

			if(lvar < 0xC0)
			{
				encoding = VariableLengthEncoding.ASCII;
				return lvar;
			}
			else if(lvar < 0xD0)
			{
				encoding = VariableLengthEncoding.PBCD;
				return lvar - 0xC0;
			}
			else if(lvar < 0xE0)
			{
				encoding = VariableLengthEncoding.NBCD;
				return lvar - 0xD0;
			}
			else if(lvar < 0xF0)
			{
				encoding = VariableLengthEncoding.Binary;
				return lvar - 0xE0;
			}
			else if(lvar < 0xFA)
			{
				encoding = VariableLengthEncoding.NotSupported;
				return lvar - 0xF0;
			}

			return 0;
		}


	}
}
