/*
 * Shared base for the serial telegram procedure. It holds the channel, the registered items and
 * the read and write buffers that subclasses fill. It also provides line direction switching,
 * single-byte acknowledges, DLE escaping, XOR checksums, and decoding of reply bytes into item
 * values. Subclasses implement DoUpdate and DoWrite and call the helpers in order:
 * InitializeSending, write the telegram, WaitForControlChar, InitializeReceiving, read, then
 * CheckCRC and RemoveDoubleDLE. The channel and items are injected through write-only properties
 * before use.
 */
using System;
using System.IO.Ports;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Buderus
{
	public abstract class CommProcedure3964R : IControlsCommunication
	{
		#region Data members
		protected IClientDataUpdateChannel m_ClientChannel;
		protected byte[] m_WriteBuffer;
		protected byte[] m_ReadBuffer;
		protected UpdaterItemsList m_RegisteredItems;
		#endregion

		#region Properties
		public UpdaterItemsList RegisteredItems
		{
			set
			{
				m_RegisteredItems = value;
			}
		}

		public IClientDataUpdateChannel ClientChannel
		{
			set
			{
				m_ClientChannel = value;
			}
		}



		#endregion
		#region Public methods
		/// <summary>
		/// On a serial channel RTS is dropped before sending; other channel types go straight to
		/// the readiness check, whose result is returned.
		/// </summary>
		public bool InitializeSending()
		{
			if(m_ClientChannel is SerialClientChannel)
				((SerialClientChannel)m_ClientChannel).PortInstance.RtsEnable = false;
		
			if(!EstablishReadiness())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Raises RTS on serial channels; it has no failure path and returns true.
		/// </summary>
		public bool InitializeReceiving()
		{
			if(m_ClientChannel is SerialClientChannel)
				((SerialClientChannel)m_ClientChannel).PortInstance.RtsEnable = true;

			return true;
		}
		/// <summary>
		/// Reads one byte into the start of the read buffer and compares it with the expected
		/// character; a mismatch is reported only while the port monitor is active.
		/// </summary>
		public bool WaitForControlChar(byte ctrl_char)
		{
			m_ClientChannel.Read(m_ReadBuffer, 0, 1);
			if(m_ReadBuffer[0] == ctrl_char)
			{
				return true;
			}
			else
			{
				if(m_ClientChannel.PortMonitorActive)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WaitForControlChar: called."));
				}
				return false;
			}
		}
		#endregion

		#region Interface implementation
		public abstract bool DoUpdate(UpdaterItem itemToUpdate);
		public abstract bool DoWrite(UpdaterItem itemToUpdate);
		/// <summary>
		/// Length 1 puts the byte into Value, Min and Max. Length 2 reads little-endian, so bytes
		/// 0x34 then 0x12 give 0x1234 = 4660. Longer lengths copy one byte into each array slot.
		/// Values are set only for double items, and only for the selections from Value to Max that
		/// the item supports, all with GOOD quality and DateTime's default timestamp.
		/// </summary>
		public void UpdateAnalogValue(UpdaterItem item, byte[] buffer, int length, int offset)
		{
			double[] value = new double[3];

			if(length == 1)
			{
				value[(int)ValueSelection.Min] = buffer[offset];
				value[(int)ValueSelection.Max] = buffer[offset];
				value[(int)ValueSelection.Value] = buffer[offset];
				
			}
			if(length == 2)
			{
				value[(int)ValueSelection.Value] = (int)buffer[offset+1] << 8;
				value[(int)ValueSelection.Value] += buffer[offset];
			}
			if(length > 2)
			{
				Array.Copy(buffer, offset, value, 0, length);
			}

			RuntimeValueAttributes attributes = new RuntimeValueAttributes((ushort)ItemQuality.GOOD, item.CommVariable.UpdateType, new DateTime());

			if(item.ServerData.Type == typeof(double))
			{
				
				for(ValueSelection value_type_index = ValueSelection.Value;
					value_type_index <= ValueSelection.Max;
					++value_type_index)
				{
					if(item.SupportsThisPropertyWithGivenValue(value_type_index))
					{
						item.SetValueByLabel(value_type_index, value[(int)value_type_index], ref attributes);
					}
				}
			}
		}
		/// <summary>
		/// The bit is true only when every mask bit is set in the byte. When the mask's highest bit
		/// is 0x08, BitShift gives 4 and the result is inverted. Both bool and double items receive
		/// 1 or 0.
		/// </summary>
		public void UpdateDigitalValue(UpdaterItem item, byte mask, byte[] buffer, int offset)
		{
			byte value = buffer[offset];
			byte bit = BitShift(mask);
			bool real_value = ((value & mask) == mask) ? true : false;

			if(bit == 4)
			{
				real_value = !real_value;
			}
			
			
			RuntimeValueAttributes attributes = new RuntimeValueAttributes((ushort)ItemQuality.GOOD, item.CommVariable.UpdateType, new DateTime());

			if(item.ServerData.Type == typeof(bool))
			{
				if(item.SupportsThisPropertyWithGivenValue(ValueSelection.Value))
				{
					item.SetValueByLabel(ValueSelection.Value,(double)((real_value) ? 1 : 0), ref attributes);
				}
			}
			if(item.ServerData.Type == typeof(double))
			{
				if(item.SupportsThisPropertyWithGivenValue(ValueSelection.Value))
				{
					item.SetValueByLabel(ValueSelection.Value,(double)((real_value) ? 1 : 0), ref attributes);
				}
			}
			
		}

		#endregion

		#region Protected methods
		/// <summary>
		/// Returns the position of the highest set bit plus one: 0x01 gives 1, 0x08 gives 4, and 0
		/// gives 0.
		/// </summary>
		protected byte BitShift(byte value)
		{
			int i;
			for(i = 0; value > 0; ++i)
			{
				value >>=1;
			}
			return (byte)i;
		}

		/// <summary>
		/// Doubles every DLE in place and returns the new length; e.g. 01 10 05 becomes 01 10 10 05
		/// and 4 is returned. The array must have room for the extra bytes.
		/// </summary>
		protected int ExpandDLE(byte[] arrayToExpand, int length)
		{
			int total = 0;
			for(int i = 0; i < length; ++i, ++total)
			{
				if(arrayToExpand[i] == (byte)ControlChars.DLE)
				{
					++total;
				}
			}
			byte[] tempArray = new byte[total+1];
			Array.Copy(arrayToExpand, tempArray, length);

			for(int i = 0, j = 0; i < length; ++i, ++j)
			{
				arrayToExpand[j] = tempArray[i];
				if(tempArray[i] == (byte)ControlChars.DLE)
				{
					++j;
					arrayToExpand[j] = tempArray[i];
				}
			}
			return total;
		}

		/// <summary>
		/// Collapses each DLE pair by shifting the rest of the buffer left by one byte. The buffer
		/// length is unchanged, so the last byte stays where it was.
		/// </summary>
		protected void RemoveDoubleDLE(byte[] arrayToShrink)
		{
			for(int i = 0; i < arrayToShrink.Length - 1; ++i)
			{
				if((arrayToShrink[i] == (byte)ControlChars.DLE) && (arrayToShrink[i+1] == (byte)ControlChars.DLE))
				{
					Array.Copy(arrayToShrink, i+2, arrayToShrink, i+1, arrayToShrink.Length-i-2);
				}
			}
		}
		
		/// <summary>
		/// XOR of the bytes from index 2 up to length-1; the first two bytes are excluded.
		/// </summary>
		protected byte CalculateCRC(byte[] content, int length)
		{
			int ixCRC = 0;
			for(int ix = 2; ix < length; ++ix)
			{
				ixCRC ^= content[ix];
			}
			return (byte) ixCRC;
		}

		/// <summary>
		/// Byte 1 of the reply sets the checked span; e.g. 3 makes length 7, so bytes 2 to 6 are
		/// XORed and compared with byte 7.
		/// </summary>
		protected bool CheckCRC(byte[] content)
		{
			int length = content[1]+4;
			int ixCRC = 0;
			for(int ix = 2; ix < length; ++ix)
			{
				ixCRC ^= content[ix];
			}
			return (ixCRC == content[length]);
		}
		#endregion
	}
}
