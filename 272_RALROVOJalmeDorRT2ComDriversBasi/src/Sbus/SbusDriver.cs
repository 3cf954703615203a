/*
 * Drives S-Bus devices over a serial or UDP channel. Init picks the transport from the channel's
 * type ID. Each group read or element write builds a request telegram in a shared write buffer and
 * appends a CRC. SendRequestAndReceiveResponse then fills the shared read buffer and returns how
 * many bytes count as received. Reads check the CRC and, on UDP, the sequence ID before passing
 * the payload to the read group, and flag every element with a communication error when all
 * attempts fail. Driver mode and the three timeouts persist as attributes through ReadFrom and
 * WriteTo.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	[SerializationGuid("2862DEBE-43E3-D3BD-4BC9-69036EB85BD8")]
	public class SbusDriver : AsyncDriverWithAsyncChannel<SbusDevice, SbusReadGroup, SbusReadElement, SbusWriteElement>
	{
		/// <summary>
		/// Set only by Init, and every build, send and check branch tests it, so Init must run
		/// before any read or write.
		/// </summary>
		private SbusTransport m_Transport;

		private DriverMode m_DriverMode;

		private const int RetryCount = 3;

		private TimeSpan m_ParityTimeout = TimeSpan.FromSeconds(0.0);

		private TimeSpan m_ResponseTimeout = TimeSpan.FromMilliseconds(2000.0);

		private TimeSpan m_ByteTimeout = TimeSpan.FromMilliseconds(30.0);

		/// <summary>
		/// One CRC helper shared by request building (CalcCrc) and response checking in every mode.
		/// </summary>
		private Crc16Helper m_SaiaCrc = Crc16Helper.GetInstance(4129);

		/// <summary>
		/// Written into each UDP header and compared with the sequence ID at offset 6 of UDP read
		/// responses.
		/// </summary>
		private ushort m_SequenceId;

		/// <summary>
		/// The three 384-byte buffers are shared by reads and writes: each request overwrites
		/// m_WriteBuffer, each response overwrites m_ReadBuffer, and m_TmpBuffer is scratch space
		/// for serial and data-mode conversions.
		/// </summary>
		private byte[] m_TmpBuffer = new byte[384];

		private byte[] m_ReadBuffer = new byte[384];

		private byte[] m_WriteBuffer = new byte[384];

		/// <summary>
		/// Defaults: no channel, parity mode, no parity pause, 2 s response timeout, 30 ms byte
		/// timeout.
		/// </summary>
		public SbusDriver()
			: this(null, DriverMode.Parity, TimeSpan.FromSeconds(0.0), TimeSpan.FromMilliseconds(2000.0), TimeSpan.FromMilliseconds(30.0))
		{
		}

		public SbusDriver(IAsyncCommunicationChannel channel, DriverMode driverMode, TimeSpan parityTimeout, TimeSpan responseTimeout, TimeSpan oneByteTimeout)
			: base(channel)
		{
			m_DriverMode = driverMode;
			m_ParityTimeout = parityTimeout;
			m_ResponseTimeout = responseTimeout;
			m_ByteTimeout = oneByteTimeout;
		}

		public override void ReadFrom(IReader reader)
		{
			// The timeouts fall back to their current values, but the mode falls back to Data, not
			// to the constructor's Parity default.
			m_DriverMode = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "drvMod", DriverMode.Data);
			m_ParityTimeout = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "pTout", m_ParityTimeout);
			m_ResponseTimeout = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "rTout", m_ResponseTimeout);
			m_ByteTimeout = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "bTout", m_ByteTimeout);
			base.ReadFrom(reader);
		}

		public override void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "drvMod", m_DriverMode);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "pTout", m_ParityTimeout);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "rTout", m_ResponseTimeout);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "bTout", m_ByteTimeout);
			base.WriteTo(writer);
		}

		protected override void Init()
		{
			base.Init();
			// The transport depends only on the channel's serialization type ID; any other ID
			// makes Init throw NotSupportedException, and the cast requires the channel to
			// implement IRalrovoSerializable.
			if (((IRalrovoSerializable)base.Channel).TypeId == Guid.Parse("CA855C86-DB50-4fb0-B1FF-8EECA1B90C77"))
			{
				m_Transport = SbusTransport.Serial;
				return;
			}
			if (((IRalrovoSerializable)base.Channel).TypeId == Guid.Parse("a3b922df-94a0-c19a-4059-b449d13da41a"))
			{
				m_Transport = SbusTransport.UDP;
				return;
			}
			throw new NotSupportedException();
		}

		protected override void Destroy()
		{
		}

		protected override async Task ReadFromDevice(SbusDevice device, SbusReadGroup readGroup)
		{
			try
			{
				SbusTelegramBase groupAddress = readGroup.Address;
				// A group larger than its telegram type allows is rejected by throwing, which the
				// catch below turns into CommError on every element.
				if (groupAddress.GetElementCountLimit() < readGroup.Address.ElementCount)
				{
					throw new ArgumentException($"Group element count = {readGroup.Address.ElementCount} ");
				}
				int requestLength = 0;
				if (m_Transport == SbusTransport.UDP)
				{
					// UDP telegrams start at offset 9, leaving room for the header that
					// BuilUdpHeader writes in front using the telegram length.
					requestLength = SbusParser.BuildReadTelegram(m_WriteBuffer, 9, device, readGroup);
					SbusParser.BuilUdpHeader(m_WriteBuffer, m_SequenceId, requestLength);
				}
				if (m_Transport == SbusTransport.Serial)
				{
					requestLength = SbusParser.BuilSerialReadTelegram(m_WriteBuffer, m_TmpBuffer, device, readGroup, m_DriverMode);
				}
				// CalcCrc returns the length including the appended CRC, so requestLength becomes
				// the full byte count to send.
				requestLength = SbusParser.CalcCrc(m_WriteBuffer, requestLength, m_DriverMode, m_SaiaCrc);
				// With the post-decrement test below, attemptCount = 1 allows at most two
				// exchanges: after the first, 1 > 0 permits a retry; after the second, 0 > 0
				// stops.
				int attemptCount = 1;
				int minimalExpectedLength = SbusParser.GetExpectedLengthForRead(readGroup, m_DriverMode, m_Transport);
				bool telegramCorrect = false;
				do
				{
					int responseLength = await SendRequestAndReceiveResponse(requestLength, minimalExpectedLength);
					int actualPayloadCount = 0;
					if (responseLength >= minimalExpectedLength)
					{
						if (m_DriverMode == DriverMode.Data)
						{
							// The data-mode checker reads the copy in m_TmpBuffer and writes the
							// decoded telegram back into m_ReadBuffer; the two CRC bytes are then
							// dropped from the payload count.
							Array.Copy(m_ReadBuffer, m_TmpBuffer, responseLength);
							telegramCorrect = SbusParser.CheckAndCompleteDataTelegram(m_TmpBuffer, responseLength, m_ReadBuffer, m_SaiaCrc, out actualPayloadCount);
							actualPayloadCount -= 2;
						}
						else
						{
							// The received CRC is taken from the final two bytes of the reply.
							ushort receivedCrc = ParsingHelpers.GetUInt16FromBuffer(m_ReadBuffer, responseLength - 2, true);
							telegramCorrect = m_SaiaCrc.CrcCheck(m_ReadBuffer, 0, responseLength - 3, receivedCrc);
							if (m_Transport == SbusTransport.UDP)
							{
								ushort receivedSequenceId = ParsingHelpers.GetUInt16FromBuffer(m_ReadBuffer, 6, true);
								telegramCorrect &= (receivedSequenceId == m_SequenceId);
								// Shifting out the 9-byte UDP header moves the payload to index 0
								// for SetValues; for example, a 20-byte reply becomes 11 bytes, 9
								// of payload plus 2 of CRC.
								Array.Copy(m_ReadBuffer, 9, m_ReadBuffer, 0, responseLength - 9);
								responseLength -= 9;
								actualPayloadCount = responseLength - 2;
							}
						}
					}
					if (telegramCorrect)
					{
						readGroup.SetValues(m_ReadBuffer, actualPayloadCount);
					}
				}
				while (attemptCount-- > 0 && !telegramCorrect);
				// Once every attempt has failed, each element of the group is flagged and the
				// group is scheduled for an immediate update.
				if (!telegramCorrect)
				{
					for (int i = 0; i < readGroup.ElementsCount; i++)
					{
						readGroup.GetElement(i).m_ValueFromDriver.CommError = true;
					}
					readGroup.ScheduleUpdateNow();
				}
			}
			catch (Exception)
			{
				// Any exception, including the element-count rejection and channel errors, is
				// handled the same way as a failed exchange.
				for (int j = 0; j < readGroup.ElementsCount; j++)
				{
					readGroup.GetElement(j).m_ValueFromDriver.CommError = true;
				}
				readGroup.ScheduleUpdateNow();
			}
		}

		protected override async Task WriteToDevice(WriteQueueItem<SbusReadGroup, SbusReadElement, SbusWriteElement> elementToWrite)
		{
			bool telegramCorrect = false;
			// Same post-decrement pattern as reads: counter = 3 allows up to four attempts.
			int counter = 3;
			do
			{
				int requestLength = 0;
				if (m_Transport == SbusTransport.UDP)
				{
					requestLength = SbusParser.BuildWriteTelegram(elementToWrite.WriteElement, (SbusDevice)elementToWrite.Device, m_WriteBuffer, elementToWrite.Value, 9);
					SbusParser.BuilUdpHeader(m_WriteBuffer, m_SequenceId, requestLength);
				}
				if (m_Transport == SbusTransport.Serial)
				{
					requestLength = SbusParser.BuildWriteTelegram(elementToWrite.WriteElement, (SbusDevice)elementToWrite.Device, m_WriteBuffer, elementToWrite.Value, 0);
					if (m_DriverMode == DriverMode.Data)
					{
						requestLength = SbusParser.CreateDataModeTelegram(m_TmpBuffer, m_WriteBuffer, 0, requestLength);
					}
				}
				requestLength = SbusParser.CalcCrc(m_WriteBuffer, requestLength, m_DriverMode, m_SaiaCrc);
				telegramCorrect = false;
				int minimalExpectedLength = SbusParser.GetExpectedLengthForWrite(m_DriverMode, m_Transport);
				// A write counts as done only when the reply is at least the expected length and
				// its fixed acknowledgement bytes match for the current mode and transport; the
				// method returns after the final attempt either way.
				if (await SendRequestAndReceiveResponse(requestLength, minimalExpectedLength) >= minimalExpectedLength)
				{
					if (m_DriverMode == DriverMode.Data)
					{
						telegramCorrect = (m_ReadBuffer[0] == 181 && m_ReadBuffer[1] == 2 && m_ReadBuffer[2] == 0 && m_ReadBuffer[3] == 0);
					}
					else if (m_Transport == SbusTransport.UDP)
					{
						int responseCode = m_ReadBuffer[9] << 16 | m_ReadBuffer[10];
						telegramCorrect = (m_ReadBuffer[8] == 2 && responseCode == 0);
					}
					else
					{
						telegramCorrect = (m_ReadBuffer[0] == 6);
					}
				}
			}
			while (counter-- > 0 && !telegramCorrect);
		}

		/// <summary>
		/// Returns the number of usable bytes in m_ReadBuffer: on serial, exactly expectedLength,
		/// or 0 on timeout; on UDP, whatever one ReadAsync delivers, up to 384.
		/// </summary>
		private async Task<int> SendRequestAndReceiveResponse(int requestLength, int expectedLength)
		{
			int result = 0;
			if (m_Transport == SbusTransport.Serial)
			{
				// Discarding pending input stops leftover bytes from a previous exchange from
				// being read as this reply.
				await m_Channel.ClearInputAsync();
				if (m_DriverMode != DriverMode.Parity)
				{
					await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);
				}
				else
				{
					// In parity mode the first byte is sent under one IoControl setting, an
					// optional pause of m_ParityTimeout follows, and the remaining requestLength -
					// 1 bytes are sent under another.
					m_Channel.IoControl(1, 3);
					await m_Channel.WriteAsync(m_WriteBuffer, 0, 1);
					if (m_ParityTimeout.TotalMilliseconds > 0.0)
					{
						await AsyncDriverBase.AsyncSleepTimeBase50ms.Sleep(m_Sleeper, m_ParityTimeout);
					}
					m_Channel.IoControl(1, 4);
					await m_Channel.WriteAsync(m_WriteBuffer, 1, requestLength - 1);
				}
				try
				{
					// Only the minimum expected length is awaited, so any extra bytes of a longer
					// reply are left for ClearInputAsync at the next exchange.
					await m_Channel.ReadBlockAsync(m_ReadBuffer, 0, expectedLength, m_ResponseTimeout);
					result = expectedLength;
				}
				catch (TimeoutException)
				{
					result = 0;
				}
			}
			if (m_Transport == SbusTransport.UDP)
			{
				await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);
				result = await m_Channel.ReadAsync(m_ReadBuffer, 0, m_ReadBuffer.Length);
			}
			return result;
		}
	}
}
