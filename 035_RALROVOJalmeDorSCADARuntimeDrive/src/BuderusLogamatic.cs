/*
 * Implements the EMS side of the serial telegram exchange. A read sends a short request telegram,
 * waits for a DLE acknowledge, switches to receiving and reads the reply. It then checks the
 * reply's XOR checksum and its echo of the code, and answers with DLE or NAK. After a successful
 * read, every registered item that shares the same address, data type and code is decoded from the
 * one reply buffer. Writes send a five-byte telegram carrying the value and retry until
 * acknowledged. Framing, checksums, DLE escaping and value decoding come from CommProcedure3964R.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus
{
	/// <summary>
	/// Control bytes written and expected by the telegram exchange.
	/// </summary>
	internal enum ControlChars
	{
		DLE = 0x10,
		ETX = 0x03,
		STX = 0x02,
		NAK = 0x15,
		DIRECT_MODE = 0xDD,
		NORMAL_MODE = 0xDC
	}

	internal class EMSCommunication : CommProcedure3964R
	{
		#region Class implementation

		public EMSCommunication() : base()
		{
		}
		#endregion 

		#region Public methods
		/// <summary>
		/// Fans one reply out to every registered item whose address, data type and code match, so
		/// those items need no telegram of their own; values start at Offset+4 in the reply. Double
		/// items with a zero mask are decoded as analog values, and any item with a nonzero mask is
		/// decoded as a bit.
		/// </summary>
		public void UpdateRelatedItems(BuderusHWAddress address)
		{
			foreach(UpdaterItem item_for_updating in m_RegisteredItems)
			{
				if(item_for_updating.CommVariable == null){continue;}
				BuderusHWAddress temp_addr = item_for_updating.CommVariable.CommunicationParameters as BuderusHWAddress;
				if(temp_addr.Address == address.Address && temp_addr.DataType == address.DataType && temp_addr.Code == address.Code)
				{
					Type type = item_for_updating.CommVariable.UnderlyingType;
					if((typeof(double) == type) && (temp_addr.Mask == 0))
					{
						UpdateAnalogValue(item_for_updating, this.m_ReadBuffer, temp_addr.Length, temp_addr.Offset+4);
					}
					if(temp_addr.Mask != 0)
					{
						UpdateDigitalValue(item_for_updating, temp_addr.Mask, this.m_ReadBuffer, temp_addr.Offset+4);
					}
				}
			}
		}
		#endregion 

		#region Override methods
		/// <summary>
		/// Tries up to four polling cycles: failures one to three find the counter at 0, 1 and 2,
		/// and the fourth failure finds it at 3 and returns false. Related items are updated only
		/// after a successful cycle.
		/// </summary>
		public override bool DoUpdate(UpdaterItem itemToUpdate)
		{
			BuderusHWAddress hwAddress = (BuderusHWAddress)itemToUpdate.CommVariable.CommunicationParameters;

			int i = 0;
			while(!ProcessOnePoolingCycle(hwAddress))
			{
				if(i++ == 3)
				{
					return false;
				}
			}
			UpdateRelatedItems(hwAddress);
			return true;
		}

		private bool ProcessOnePoolingCycle(BuderusHWAddress hwAddress)
		{
			if(!InitializeSending())
			{
				return false;
			}

			int bytes_to_write = BuildReadTelegram(hwAddress);

			m_ClientChannel.Write(m_WriteBuffer, 0, bytes_to_write);

			if(!WaitForControlChar((byte)ControlChars.DLE))
			{
				return false;
			}

			if(!InitializeReceiving())
			{
				return false;
			}
			
			
			// Waits only 10 ms for the first reply bytes, then sleeps 200 ms so the rest of the
			// telegram can arrive before a single read fills the buffer.
			bool arrived = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(10));
			if(!arrived)
			{
				return false;
			}

			System.Threading.Thread.Sleep(200);
			m_ClientChannel.Read(m_ReadBuffer, 0, m_ReadBuffer.Length);

			// The checksum is verified on the bytes as received, before doubled DLEs are
			// collapsed. Byte 2 of the reply must also echo the requested code.
			bool crc_ok = CheckCRC(m_ReadBuffer);
			RemoveDoubleDLE(m_ReadBuffer);
			if(crc_ok && (m_ReadBuffer[2] == hwAddress.Code))
			{
				m_WriteBuffer[0] = (byte)ControlChars.DLE;
				m_ClientChannel.Write(m_WriteBuffer, 0, 1);
				System.Threading.Thread.Sleep(100);
				return true;
			}
			else
			{
				m_WriteBuffer[0] = (byte)ControlChars.NAK;
				m_ClientChannel.Write(m_WriteBuffer, 0, 1);
				System.Threading.Thread.Sleep(100);
				return false;
			}
		}

		/// <summary>
		/// A null variable returns false, and a ReadOnly address returns true without sending.
		/// Otherwise the raw value is cast to a byte and sent up to three times, stopping at the
		/// first DLE acknowledge.
		/// </summary>
		public override bool DoWrite(UpdaterItem itemToUpdate)
		{
			if(itemToUpdate.CommVariable != null)
			{
				BuderusHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as BuderusHWAddress;

				if(	hwAddress.VariableAccess == BuderusVariableAccess.ReadWrite ||
					hwAddress.VariableAccess == BuderusVariableAccess.WriteOnly)
				{
					int i = 0;
					
					do
					{
						if(!InitializeSending())
						{
							return false;
						}

						RuntimeValueAttributes attributes;
						double value_to_write = itemToUpdate.CommVariable.GetDouble(ValueSelection.Value, out attributes, ValueTransformation.Raw);
						int bytes_to_write = BuildWriteTelegram(hwAddress, (byte)value_to_write);

						m_ClientChannel.Write(m_WriteBuffer, 0, bytes_to_write);

						i++;
						// Up to three sends. It stops at the first DLE acknowledge, and reports
						// false if none was acknowledged.
						if(WaitForControlChar((byte)ControlChars.DLE))
						{
							return true;
						}
					}
					while(i < 3);
					return false;
				}
				return true;
			}
			return false;
		}		

		/// <summary>
		/// The telegram is DataType, Address, Code, Offset and value, with any DLE byte doubled,
		/// followed by DLE, ETX and an XOR checksum over everything from index 2 on. With no DLE in
		/// the data it is eight bytes long.
		/// </summary>
		private int BuildWriteTelegram(BuderusHWAddress hwAddress, byte valueToWrite)
		{
			m_WriteBuffer[0] = hwAddress.DataType;
			m_WriteBuffer[1] = hwAddress.Address;
			m_WriteBuffer[2] = hwAddress.Code;
			m_WriteBuffer[3] = hwAddress.Offset;
			m_WriteBuffer[4] = valueToWrite;
			
			int bytes_to_write = ExpandDLE(m_WriteBuffer, 5);

			m_WriteBuffer[bytes_to_write]   = (byte)ControlChars.DLE;
			m_WriteBuffer[bytes_to_write+1] = (byte)ControlChars.ETX;
			m_WriteBuffer[bytes_to_write+2] = CalculateCRC(m_WriteBuffer, bytes_to_write+2);

			return bytes_to_write + 3;
		}

		/// <summary>
		/// Same layout without Offset and value. With no DLE among the three bytes, bytes 3 and 4
		/// are DLE and ETX, byte 5 is Code XOR DLE XOR ETX, and six bytes are sent.
		/// </summary>
		private int BuildReadTelegram(BuderusHWAddress hwAdress)
		{
			m_WriteBuffer[0] = hwAdress.DataType;
			m_WriteBuffer[1] = hwAdress.Address;
			m_WriteBuffer[2] = hwAdress.Code;
			
			int bytes_to_write = ExpandDLE(m_WriteBuffer, 3);

			m_WriteBuffer[bytes_to_write]   =(byte)ControlChars.DLE;
			m_WriteBuffer[bytes_to_write+1] =(byte)ControlChars.ETX;
			m_WriteBuffer[bytes_to_write+2] = CalculateCRC(m_WriteBuffer, bytes_to_write+2);

			return bytes_to_write + 3;
		}
		#endregion
	}
}
