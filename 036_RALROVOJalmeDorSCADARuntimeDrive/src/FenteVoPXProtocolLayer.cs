/*
 * Builds PX telegrams in one request buffer, sends them over the channel and gathers replies into
 * a receive buffer checked with a table-driven CRC-16. Every builder writes STX to byte 0 before
 * the first telegram, increments the telegram id, which wraps within 1 to 1023, fills header bytes
 * 1 to 4 and the payload, and then appends two CRC bytes through ComputeCrc16.
 * SendRequestAndWaitForResponse sends that buffer and receives until a frame with a matching
 * control sum arrives or the timeout or a channel error ends the wait. A static mutex and lock
 * counter make channel use one at a time across all instances in the process. Because the buffers
 * and the id counter are per-instance fields, each build must be followed by its send, and by any
 * parse, before the next build.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX
{
	internal partial class FenteVoPXProtocolLayer
	{
		// Description, how to calculate CRC
		// http://www.digitalairlines.com/repost/nn/GetSolved4/CRC%20Calculations.htm
		private ushort[] crc16Table =
		{
			0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
			0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef,
			0x1231, 0x0210, 0x3273, 0x2252, 0x52b5, 0x4294, 0x72f7, 0x62d6,
			0x9339, 0x8318, 0xb37b, 0xa35a, 0xd3bd, 0xc39c, 0xf3ff, 0xe3de,
			0x2462, 0x3443, 0x0420, 0x1401, 0x64e6, 0x74c7, 0x44a4, 0x5485,
			0xa56a, 0xb54b, 0x8528, 0x9509, 0xe5ee, 0xf5cf, 0xc5ac, 0xd58d,
			0x3653, 0x2672, 0x1611, 0x0630, 0x76d7, 0x66f6, 0x5695, 0x46b4,
			0xb75b, 0xa77a, 0x9719, 0x8738, 0xf7df, 0xe7fe, 0xd79d, 0xc7bc,
			0x48c4, 0x58e5, 0x6886, 0x78a7, 0x0840, 0x1861, 0x2802, 0x3823,
			0xc9cc, 0xd9ed, 0xe98e, 0xf9af, 0x8948, 0x9969, 0xa90a, 0xb92b,
			0x5af5, 0x4ad4, 0x7ab7, 0x6a96, 0x1a71, 0x0a50, 0x3a33, 0x2a12,
			0xdbfd, 0xcbdc, 0xfbbf, 0xeb9e, 0x9b79, 0x8b58, 0xbb3b, 0xab1a,
			0x6ca6, 0x7c87, 0x4ce4, 0x5cc5, 0x2c22, 0x3c03, 0x0c60, 0x1c41,
			0xedae, 0xfd8f, 0xcdec, 0xddcd, 0xad2a, 0xbd0b, 0x8d68, 0x9d49,
			0x7e97, 0x6eb6, 0x5ed5, 0x4ef4, 0x3e13, 0x2e32, 0x1e51, 0x0e70,
			0xff9f, 0xefbe, 0xdfdd, 0xcffc, 0xbf1b, 0xaf3a, 0x9f59, 0x8f78,
			0x9188, 0x81a9, 0xb1ca, 0xa1eb, 0xd10c, 0xc12d, 0xf14e, 0xe16f,
			0x1080, 0x00a1, 0x30c2, 0x20e3, 0x5004, 0x4025, 0x7046, 0x6067,
			0x83b9, 0x9398, 0xa3fb, 0xb3da, 0xc33d, 0xd31c, 0xe37f, 0xf35e,
			0x02b1, 0x1290, 0x22f3, 0x32d2, 0x4235, 0x5214, 0x6277, 0x7256,
			0xb5ea, 0xa5cb, 0x95a8, 0x8589, 0xf56e, 0xe54f, 0xd52c, 0xc50d,
			0x34e2, 0x24c3, 0x14a0, 0x0481, 0x7466, 0x6447, 0x5424, 0x4405,
			0xa7db, 0xb7fa, 0x8799, 0x97b8, 0xe75f, 0xf77e, 0xc71d, 0xd73c,
			0x26d3, 0x36f2, 0x0691, 0x16b0, 0x6657, 0x7676, 0x4615, 0x5634,
			0xd94c, 0xc96d, 0xf90e, 0xe92f, 0x99c8, 0x89e9, 0xb98a, 0xa9ab,
			0x5844, 0x4865, 0x7806, 0x6827, 0x18c0, 0x08e1, 0x3882, 0x28a3,
			0xcb7d, 0xdb5c, 0xeb3f, 0xfb1e, 0x8bf9, 0x9bd8, 0xabbb, 0xbb9a,
			0x4a75, 0x5a54, 0x6a37, 0x7a16, 0x0af1, 0x1ad0, 0x2ab3, 0x3a92,
			0xfd2e, 0xed0f, 0xdd6c, 0xcd4d, 0xbdaa, 0xad8b, 0x9de8, 0x8dc9,
			0x7c26, 0x6c07, 0x5c64, 0x4c45, 0x3ca2, 0x2c83, 0x1ce0, 0x0cc1,
			0xef1f, 0xff3e, 0xcf5d, 0xdf7c, 0xaf9b, 0xbfba, 0x8fd9, 0x9ff8,
			0x6e17, 0x7e36, 0x4e55, 0x5e74, 0x2e93, 0x3eb2, 0x0ed1, 0x1ef0
		};

		private enum FenteVoPXCommands
		{
			ping = 0,
			reset = 2,
			resetDevice = 3,
			psTest = 6,
			readCommObjValue = 12,
			writeCommObjValue = 13,
			setConfirmation = 15,
			lockedWriteCommObj = 131,
			lockedReadCommObj = 132,
		}

		/// <summary>
		/// Byte 4 of every telegram built here carries None.
		/// </summary>
		[Flags]
		private enum FenteVoPXComPort
		{
			None = 0,
			P1 = 1,
			P2SAT = 2,
			GSM = 4,
			P3SGS = 8
		}

		/// <summary>
		/// Zero only before the first telegram, which is the one time a builder writes STX into
		/// byte 0 of the request buffer.
		/// </summary>
		private int m_TelegramRequestId;
		private int m_TelegramResponseId;

		private IClientDataUpdateChannel m_Channel;
		private FenteVoPXDriverParameters m_DriverParameters;

		private byte[] m_ReceiveBuffer = new byte[FenteVoPXProtocolLayer.MaxTelegramLength + FenteVoPXProtocolLayer.ControlFields  - 1];

		/// <summary>
		/// Ids fit in 10 bits: bits 8 to 9 go into byte 1 and bits 0 to 7 into byte 2, so 1000
		/// gives 3 and 0xE8.
		/// </summary>
		private const int MaxTelegramId = 1023;

		/// <summary>
		/// Shared by every instance; it counts callers between LockChannel and UnLockChannel and
		/// decides when TxLineIdle is set.
		/// </summary>
		private static int m_ChannelLockCounter = 0;

		internal FenteVoPXProtocolLayer(IClientDataUpdateChannel channel, FenteVoPXDriverParameters driverParameters)
		{
			m_Channel = channel;
			m_DriverParameters = driverParameters;
		}

		/// <summary>
		/// Each variable adds two bytes from offset 5: bits 8 to 9 of its comm object id, then bits
		/// 0 to 7. Three variables fill bytes 5 to 10, and the CRC goes into bytes 11 and 12.
		/// </summary>
		internal int BuildRequestTelegram(List<CommunicationVariable> variableGroup)
		{
			if (m_TelegramRequestId == 0 && m_TelegramResponseId == 0) // Telegram Ids are positive
			{
				m_RequestBuffer[0] = STX;
		}

			m_TelegramRequestId++;

			if (m_TelegramRequestId > FenteVoPXProtocolLayer.MaxTelegramId)
			{
				// Reset counter
				m_TelegramRequestId = 1; // Here is the telegram Ids are from 1 to 1023
			}

			// Telegram Id
			ushort borderMask = (ushort)(FenteVoPXProtocolLayer.STX << 8);
			m_RequestBuffer[1] = (byte)((m_TelegramRequestId >> 8) | borderMask);
			m_RequestBuffer[2] = (byte)(m_TelegramRequestId & 0xFF);
			m_DriverParameters.PauseBetweenRequests = DefaultPauseBetweenRequests;

			// Scaling is from LSB to MSB
			// Precision is from MSB to LSB (in one byte)
			m_RequestBuffer[3] = (byte)(((byte)FenteVoPXCommands.lockedReadCommObj << 6) | (m_RequestBuffer.Length - 3));
			m_RequestBuffer[4] =(byte)FenteVoPXComPort.None;
			
			ushort commId;
			int bufferPosition = 5;

			FenteVoPXHWAddress address;
			int variableGroupPosition = 0;

			while (variableGroupPosition < variableGroup.Count)
			{
				address = (variableGroup[variableGroupPosition].CommunicationParameters as FenteVoPXHWAddress);

				commId = (ushort)address.CommObjectId;
				m_RequestBuffer[bufferPosition++] = (byte)((commId >> 8) & 0x03);
				m_RequestBuffer[bufferPosition++] = (byte)(commId & 0xFF);

				variableGroupPosition++;
			}
			
			//Control Field (CF)
			ComputeCrc16(bufferPosition);

			// Zeroing the response counter makes ResponseIsValid start over for this telegram.
			m_DriverParameters.PauseBetweenRequests = DefaultPauseBetweenRequests;
			m_ResponseCounter = 0;

			return m_TelegramRequestId;
		}

		/// <summary>
		/// Places one comm object id at bytes 5 and 6 and its value from byte 7, most significant
		/// byte first. For 16-bit and 32-bit types the first value byte is ORed with 0x60, so
		/// UINT16 0x1234 gives 0x72, 0x34; 8-bit types are ORed with 0x70.
		/// </summary>
		internal int BuildWriteTelegram(CommunicationVariable variable)
		{
			if (m_TelegramRequestId == 0 && m_TelegramResponseId == 0) // Telegram Ids are positive
			{
				m_RequestBuffer[0] = STX;
			}

			m_TelegramRequestId++;

			if (m_TelegramRequestId > FenteVoPXProtocolLayer.MaxTelegramId)
			{
				// Reset counter
				m_TelegramRequestId = 1; // Here is the telegram Ids from 1 to 1023
			}

			// Telegram Id
			ushort borderMask = (ushort)(FenteVoPXProtocolLayer.STX << 8);
			m_RequestBuffer[1] = (byte)((m_TelegramRequestId >> 8) | borderMask);
			m_RequestBuffer[2] = (byte)(m_TelegramRequestId & 0xFF);
			m_DriverParameters.PauseBetweenRequests = DefaultPauseBetweenRequests;

			// Scaling is from LSB to MSB
			// Precision is from MSB to LSB (in one byte)
			m_RequestBuffer[3] = unchecked((byte)(((byte)FenteVoPXCommands.lockedWriteCommObj << 6) | 16));
			m_RequestBuffer[4] = (byte)FenteVoPXComPort.None;

			FenteVoPXHWAddress address = (variable.CommunicationParameters as FenteVoPXHWAddress);
			ushort commId = (ushort)address.CommObjectId;

			m_RequestBuffer[5] = (byte)((commId >> 8) & 0x03);
			m_RequestBuffer[6] = (byte)(commId & 0xFF);

			int pos = 7;
			byte[] doubleArray;

			switch(address.CommObjectDataType)
			{
				case FenteVoCommObjectDataType.INT16:
					// Convert throws OverflowException for out-of-range values, such as 40000 for
					// INT16, and the exception reaches WriteItem's caller.
					Int16 dataInt16 = Convert.ToInt16(variable.GetValue(ValueSelection.Current));
					m_RequestBuffer[pos++] = (Byte)((dataInt16 >> 8) | 0x60);
					m_RequestBuffer[pos++] = (Byte)(dataInt16 & 0xff);
					break;

				case FenteVoCommObjectDataType.UINT16:
				case FenteVoCommObjectDataType.BIN16:
					UInt16 dataUInt16 = Convert.ToUInt16(variable.GetValue(ValueSelection.Current));
					m_RequestBuffer[pos++] = (Byte)((dataUInt16 >> 8) | 0x60);
					m_RequestBuffer[pos++] = (Byte)(dataUInt16 & 0xff);
					break;

				case FenteVoCommObjectDataType.INT32:
					Int32 dataInt32 = Convert.ToInt32(variable.GetValue(ValueSelection.Current));
					m_RequestBuffer[pos++] = (Byte)((dataInt32 >> 24) | 0x60);
					m_RequestBuffer[pos++] = (Byte)((dataInt32 >> 16) & 0xff);
					m_RequestBuffer[pos++] = (Byte)((dataInt32 >> 8) & 0xff);
					m_RequestBuffer[pos++] = (Byte)(dataInt32 & 0xff);  
					break;

				case FenteVoCommObjectDataType.UINT32:
				case FenteVoCommObjectDataType.BIN32:
					UInt32 dataUInt32 = Convert.ToUInt32(variable.GetValue(ValueSelection.Current));
					m_RequestBuffer[pos++] = (Byte)((dataUInt32 >> 24) | 0x60);
					m_RequestBuffer[pos++] = (Byte)((dataUInt32 >> 16) & 0xff);
					m_RequestBuffer[pos++] = (Byte)((dataUInt32 >> 8) & 0xff);
					m_RequestBuffer[pos++] = (Byte)(dataUInt32 & 0xff);  
					break;

				case FenteVoCommObjectDataType.INT8:
					SByte dataInt8 = Convert.ToSByte(variable.GetValue(ValueSelection.Current));
					m_RequestBuffer[pos++] = (Byte)(dataInt8 | 0x70);
					break;

				case FenteVoCommObjectDataType.UINT8:
				case FenteVoCommObjectDataType.BIN8:
				case FenteVoCommObjectDataType.CHAR:
					Byte dataUInt8 = Convert.ToByte(variable.GetValue(ValueSelection.Current));
					m_RequestBuffer[pos++] = (Byte)(dataUInt8 | 0x70);
					break;

				case FenteVoCommObjectDataType.FDATE:
				case FenteVoCommObjectDataType.FTIME:
				case FenteVoCommObjectDataType.NOT_IMPLEMENTED:
				default: // String or array
					// The value must be a byte array; any other value throws InvalidCastException.
					// Each element contributes its low four bits ORed with 0x70.
					doubleArray = (byte[])variable.GetValue(ValueSelection.Current);

					for (int i = 0; i < doubleArray.Length; i++)
					{
						m_RequestBuffer[pos++] = (Byte)(0x70 |(doubleArray[i] & 0x0F));
				}
					break;
			}

			// Control Field (CF)
			ComputeCrc16(pos);

			m_DriverParameters.PauseBetweenRequests = DefaultPauseBetweenRequests;
			m_ResponseCounter = 0;

			return m_TelegramRequestId;
		}

		/// <summary>
		/// Walks the receive buffer from DataOffset, advancing 2, 4 or 1 bytes for INT16, INT32 or
		/// INT8. For an INT16, INT32, INT8 group the terminator check falls at DataOffset plus 7.
		/// Any other data type throws InvalidCastException, which UpdateItem reports.
		/// </summary>
		internal void ParseResponse(List<CommunicationVariable> variableGroup)
		{
			int commVariablesIndex = 0;
			int readBuffPosition = FenteVoPXProtocolLayer.DataOffset;

			while (readBuffPosition < m_ReceiveBuffer.Length)
			{

				if (commVariablesIndex >= variableGroup.Count)
				{
					// After the last variable the reply must continue with 0x00, 0xFF; otherwise a
					// Wrong data event is raised, but parsing still ends normally.
					if (m_ReceiveBuffer[readBuffPosition] != 0 || m_ReceiveBuffer[readBuffPosition + 1] != 0xFF)
					{
						// Wrong data
						m_Channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ParseResponse Wrong data", true));
					}
					break;
				}

				FenteVoPXHWAddress fenteVoPXHWAddress = variableGroup[commVariablesIndex].CommunicationParameters as FenteVoPXHWAddress;

				switch (fenteVoPXHWAddress.CommObjectDataType)
				{
					case FenteVoCommObjectDataType.INT16:
						int val16;
						val16 = BitConverter.ToInt16(m_ReceiveBuffer, readBuffPosition);
						readBuffPosition += 2;
						break;

					case FenteVoCommObjectDataType.INT32:
						int val32;
						val32 = BitConverter.ToInt32(m_ReceiveBuffer, readBuffPosition);
						readBuffPosition += 4;
						break;

					case FenteVoCommObjectDataType.INT8:
						int val8;
						val8 = (sbyte)m_ReceiveBuffer[readBuffPosition++];
						break;

					default:
						// This point may not be reached!
						throw new InvalidCastException("CAPX: Wrong DataType");
				}

				commVariablesIndex++;
		}

			if (commVariablesIndex > 0)
			{
				m_ResponseCounter = 0;
			}

		}

		/// <returns>False if error occured</returns>
		internal bool SendRequestAndWaitForResponse(int requestId)
		{
			// The deadline is fixed before the lock is taken, so time spent waiting for the mutex
			// counts against ResponseTimeout.
			DateTime waitInterval = DateTime.Now.AddMilliseconds((double)m_DriverParameters.ResponseTimeout);
			int receivedCount = 0;
			bool checksummSuccefull;

			// The lock and the error handler are held for the whole exchange and released in the
			// finally block, even on the early returns.
			LockChannel();

			ManualResetEvent dataTransmissionErrorEvent = new ManualResetEvent(false);
			m_DataTransmissionErrorEvent = dataTransmissionErrorEvent;

			try
			{
				m_Channel.OnDataTransmittedError += OnChannelDataTransmittedError;

				// After a failed send it waits up to 200 ms on TxLineIdle and tries once more. A
				// second failure multiplies the pause by 2.5 and returns false.
				if (m_Channel.Send(m_RequestBuffer) == false)
				{
					TxLineIdle.WaitOne(200, true);

					if(m_Channel.Send(m_RequestBuffer) == false)
					{
						// Send failed
						m_DriverParameters.PauseBetweenRequests = (ushort)(m_DriverParameters.PauseBetweenRequests * 2.5);
						return false;
					}
				}

				// Each receive asks the channel for at most MaxTelegramLength plus ControlFields
				// bytes into this local array, and the bytes are then appended to m_ReceiveBuffer
				// until it is full.
				byte[] readBuffer = new byte[800];
				int receivedCounter;
				checksummSuccefull = false;


				while (true)
				{
					if (ReceiveMessage(readBuffer, out receivedCounter))
					{
						// Message received
						if (receivedCount < 0)
						{
							receivedCount = 0;
						}

						for (int i = 0; i < receivedCounter && receivedCount < m_ReceiveBuffer.Length; i++)
						{
							m_ReceiveBuffer[receivedCount++] = readBuffer[i];
						}

						// Searches backward from the newest byte, down to index 9, for a position
						// where an ETX and a matching control sum line up; the first hit ends the
						// wait with success.
						while (--receivedCount >= 9) // Minimal packet size is 9
						{
							if (readBuffer[receivedCount] == FenteVoPXProtocolLayer.ETX &&
								CheckControlSum(0, receivedCount - 1))
							{
								// The control sums are the same
								checksummSuccefull = true;
								break;
							}
						}
					}

					if (checksummSuccefull)
					{
						// All data succesfully received
						break;
					}

					TimeSpan waitTS = waitInterval.Subtract(DateTime.Now);

					// A zero wait checks the error event without blocking. A channel error returns
					// false without scaling the pause, unlike a timeout.
					if (dataTransmissionErrorEvent.WaitOne(waitTS > TimeSpan.Zero ? waitTS : TimeSpan.Zero, false))
					{
						// Error
						return false;
					}

					if (waitTS.TotalMilliseconds <= 0)
					{
			// Timeout
						m_DriverParameters.PauseBetweenRequests = (ushort)(m_DriverParameters.PauseBetweenRequests * 2.5);
						return false;
					}
				}

			}
			finally
			{
				// Always unhooks the handler, closes this call's event and releases the lock, so a
				// return inside the loop cannot leave the channel locked.
				m_Channel.OnDataTransmittedError -= OnChannelDataTransmittedError;

				dataTransmissionErrorEvent.Close();
				UnLockChannel();
			}

			if (checksummSuccefull == false)
			{
				m_Channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Control sum in response telegram is wrong! Request id: " + requestId.ToString(), true));
			}

			return checksummSuccefull;
		}

		#region Utils

		/// <summary>
		/// Compared with bytes 1 and 2 of a ReadUInt16CommObject reply.
		/// </summary>
		private const UInt16 DriverVersion = 13;

		/// <summary>
		/// The single request buffer shared by all three builders; every builder overwrites bytes 1
		/// onward.
		/// </summary>
		private readonly byte[] m_RequestBuffer = new byte[FenteVoPXProtocolLayer.MaxTelegramLength + FenteVoPXProtocolLayer.ControlFields];

		// Mutex is used in this class
		// because this class is used in background thread
		private static Mutex ChannelLockMutex = new Mutex(false);
		/// <summary>
		/// Static and initially reset; it is set only when the last nested lock is released.
		/// </summary>
		private static ManualResetEvent TxLineIdle = new ManualResetEvent(false);

		/// <summary>
		/// Replaced on each SendRequestAndWaitForResponse call, so a channel error signals only the
		/// exchange in progress.
		/// </summary>
		private ManualResetEvent m_DataTransmissionErrorEvent;

		private void OnChannelDataTransmittedError(object sender, TransmittedDataDescription td)
		{
			m_DataTransmissionErrorEvent.Set();
		}

		/// <summary>
		/// One table-driven CRC-16 step, with the high byte of the CRC combined with the input
		/// byte; it returns the new value without storing it.
		/// </summary>
		private ushort ProcessChar(byte rData)
		{
			//Process the character received from the serial or TCP.
			return (ushort)((m_CRC << 8) ^ crc16Table[((m_CRC >> 8) ^ rData) & 0xFF]);
		}

		private void CalculateCrc16(byte rData)
		{
			// The updated CRC plus 1 is stored, and CheckControlSum subtracts 1 from the received
			// value to match.
			m_CRC = (ushort)(((m_CRC << 8) ^ crc16Table[((m_CRC >> 8) ^ rData) & 0xFF]) + 1);
		}

		/// <summary>
		/// Computes the CRC from 0xFFFF over bytes 0 to Length minus 1. From index 3 on, a byte
		/// equal to 0x55, 0x05 or 0xAC also feeds the current CRC's high and low bytes back in. The
		/// result goes into bytes Length and Length plus 1, so callers must leave two bytes free;
		/// ReadUInt16CommObject uses Length 8 and gets the CRC in bytes 8 and 9.
		/// </summary>
		private void ComputeCrc16(int Length)
		{
			m_CRC = 0xFFFF;
			ushort tmpCrc;
			byte data;

			for (int i = 0; i < Length; i++)
			{
				data = m_RequestBuffer[i];// crcbuff is the telegram character buffer.
				CalculateCrc16(data);

				if (i >= 3 && (data == 0x55 || data == 0x05 || data == 0xac))
				{
					tmpCrc = m_CRC;
					CalculateCrc16((byte)(tmpCrc / 256));
					CalculateCrc16((byte)(tmpCrc % 256));
				}
			}
			m_RequestBuffer[Length] = (byte)(m_CRC >> 8); //High byte of crc is written to transmitted buffer
			m_RequestBuffer[Length + 1] = (byte)(m_CRC % 0x100); //Low byte of crc is written to transmitted buffer.
		}

		/// <summary>
		/// Runs ProcessChar over bytes startPosition to Length minus 1 of the receive buffer and
		/// compares the result with the big-endian value in bytes Length and Length plus 1, minus
		/// 1. CheckControlSum(0, 8) covers bytes 0 to 7 and reads bytes 8 and 9.
		/// </summary>
		private bool CheckControlSum(int startPosition, int Length)
		{
			bool result;
			m_CRC = 0xFFFF;
			byte data;

			for (int i = startPosition; i < Length; i++)
			{
				data = m_ReceiveBuffer[i];// crcbuff is the telegram character buffer.
				m_CRC = ProcessChar(data);
			}

			result = (m_CRC == ((uint)((m_ReceiveBuffer[Length] * 0x100) + m_ReceiveBuffer[Length + 1] - 1)));

			return result;
		}

		/// <summary>
		/// Only ClientDataUpdateChannelException is turned into false with a count of 0; other
		/// exceptions propagate to SendRequestAndWaitForResponse.
		/// </summary>
		private bool ReceiveMessage(byte[] receiveBuffer, out int receivedCount)
		{
			try
			{
				// Everytime reconstruct receive buffer
				m_Channel.InterframeTimeoutPeriod = TimeSpan.Zero; // so that the interframe timeout is disabled
				int i = m_Channel.Receive(receiveBuffer, FenteVoPXProtocolLayer.MaxTelegramLength + FenteVoPXProtocolLayer.ControlFields);
				receivedCount = i;
				return true;
			}
			catch (ClientDataUpdateChannelException)
			{
				receivedCount = 0;
				return false;
			}
		}
		#endregion

		#region TransmitLock
		/// <summary>
		/// Mutex ownership belongs to a thread, so the acquire and the release must happen on the
		/// same thread and in pairs.
		/// </summary>
		internal static void S_AcquireChannelAccessPermition()
		{
			ChannelLockMutex.WaitOne();
		}

		internal static void S_ReleaseChannelAccessPermition()
		{
			ChannelLockMutex.ReleaseMutex();
		}

		/// <summary>
		/// Every lock takes the process-wide mutex (nested locks re-enter it); TxLineIdle stays
		/// reset until the last unlock.
		/// </summary>
		private void LockChannel()
		{
			TxLineIdle.Reset();

			S_AcquireChannelAccessPermition();

			// The counter changes only while the mutex is owned, so updates to it are not
			// interleaved between threads.
			m_ChannelLockCounter++; // Pridam uzivatele channelu.
		}

		private void UnLockChannel()
		{
			m_ChannelLockCounter--; // Odeberu uzivatele channelu.

			// TxLineIdle is set before the mutex is released, while the counter still reads 0.
			if (m_ChannelLockCounter == 0)
			{
				TxLineIdle.Set();
			}

			S_ReleaseChannelAccessPermition();
		}
		#endregion

		#region PXcommObject

		/// <summary>
		/// Sends an 8-byte request made of the header, the comm object id in bytes 5 and 6, ETX in
		/// byte 7 and the CRC in bytes 8 and 9. A reply is accepted only when its header bytes, the
		/// ETX in byte 6 and the CRC over bytes 0 to 7 all match. On any failure data stays 0 and
		/// the result is false.
		/// </summary>
		internal bool ReadUInt16CommObject(int hwAddress, int commObjectId, out ushort data)
		{
			data = ushort.MinValue;
			m_DriverParameters.PauseBetweenRequests = DefaultPauseBetweenRequests;

			if (m_TelegramRequestId == 0 && m_TelegramResponseId == 0) // Telegram Ids are positive
		{
				m_RequestBuffer[0] = STX;
			}

			m_TelegramRequestId++;

			if (m_TelegramRequestId > FenteVoPXProtocolLayer.MaxTelegramId)
			{
				// Reset counter
			m_TelegramRequestId = 1;
			}

			// Telegram Id
			ushort borderMask = (ushort)(FenteVoPXProtocolLayer.STX << 8);
			m_RequestBuffer[1] = (byte)((m_TelegramRequestId >> 8) | borderMask);
			m_RequestBuffer[2] = (byte)(m_TelegramRequestId & 0xFF);

			// Scaling is from LSB to MSB
			// Precision is from MSB to LSB (in one byte)
			m_RequestBuffer[3] = unchecked((byte)(((byte)FenteVoPXCommands.readCommObjValue << 6) | 3));
			m_RequestBuffer[4] = (byte)FenteVoPXComPort.None;

			m_RequestBuffer[5] = (byte)((commObjectId >> 8) & 0x03);
			m_RequestBuffer[6] = (byte)(commObjectId & 0xFF);
			m_RequestBuffer[7] = (byte)FenteVoPXProtocolLayer.ETX;

			ComputeCrc16(8);

			if (SendRequestAndWaitForResponse(m_TelegramRequestId))
			{
				// Telegram description
				if (m_ReceiveBuffer[0] == FenteVoPXProtocolLayer.STX &&
					m_ReceiveBuffer[1] == (FenteVoPXProtocolLayer.STX << 2) +
													(FenteVoPXProtocolLayer.DriverVersion >> 8) &&
					m_ReceiveBuffer[2] == (FenteVoPXProtocolLayer.DriverVersion & 0xFF) &&
					m_ReceiveBuffer[3] == unchecked((byte)(((byte)FenteVoPXCommands.readCommObjValue << 6) | 2)) &&
					m_ReceiveBuffer[6] == FenteVoPXProtocolLayer.ETX &&
					CheckControlSum(0, 8))
				{
					// Bytes 4 and 5 form the value, most significant first: 0x12, 0x34 gives
					// 0x1234, or 4660.
					data = (ushort)(m_ReceiveBuffer[4] << 8);
					data += m_ReceiveBuffer[5];
					return true;
				}
			}

			m_Channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("ReadUInt16CommObject: O.K.", true));

			return false;
		}
		#endregion

		#region PXHelpers

		/// <summary>
		/// Set to 0 by both builders and by ParseResponse after at least one variable;
		/// ResponseIsValid is true while it stays below HardwareTimeouts.
		/// </summary>
		private int m_ResponseCounter;
		internal bool ResponseIsValid
		{
			get 
			{
				if (m_ResponseCounter < FenteVoPXProtocolLayer.HardwareTimeouts)
				{
					return true;
				}
				return false;
			} 
		}
		#endregion
	}
}
