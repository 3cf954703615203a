/*
 * Polls and writes values on stations that use a line protocol framed as 0x01, station character,
 * 0x02, payload, 0x03, one or two checksum bytes, 0x04, over an IClientDataUpdateChannel.
 * UpdateItem and WriteItem build a request into m_WriteBuffer. SendAndReceiveResponse sends it
 * once and retries only the reading, and ReadWholeTelegram gathers bytes into m_ReadBuffer until
 * it accepts a checksummed frame. Each address has a Tar flag: Tar frames carry one XOR checksum
 * and hex-pair values, while the others carry an XOR and an additive checksum and decimal text. A
 * read reply updates every registered item that shares its station, subaddress, Tar flag and
 * telegram number, so AssociatedChannel and RegisterData must be set before polling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
	/// <summary>
	/// Summary description for ElinkDriver.
	/// </summary>
	public class ElinkDriver : IClientUpdatesDriver
	{
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// UpdateItemAsync and WriteItemAsync run the whole blocking exchange on the calling thread
		/// and wrap the result in an already finished task, in line with SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new ElinkDriverParameters();
		public string DefaultName => "elinkDriver";
		/// <summary>
		/// ReadFrom and WriteTo pass LoadFromXML and SaveToXML to LegacyXmlSerialization; as those
		/// two methods stand, they only reset or create m_params.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		#region fields
		private ElinkDriverParameters m_params;

		private IClientDataUpdateChannel m_ClientChannel = null;
		private UpdaterItemsList m_RegisteredItems = null;

		/// <summary>
		/// Every UpdateItem and WriteItem call on this instance reuses these buffers: requests are
		/// built into m_WriteBuffer and replies land in m_ReadBuffer, so two exchanges must not
		/// overlap on one driver.
		/// </summary>
		byte[] m_WriteBuffer = null;
		byte[] m_ReadBuffer = null;
		byte[] m_TmpReadBuffer = null;

		public static readonly Guid DriverGUID = new Guid("81b58fde-853a-4e8c-a2a8-ec58e6e06747");

		#endregion

		public ElinkDriver()
		{
			// ReadWholeTelegram stops reading once the 256-byte read buffer is full.
			m_ReadBuffer = new byte[256];
			m_TmpReadBuffer = new byte[256];

			m_WriteBuffer = new byte[256];
		}


		/// <summary>
		/// States of the exchange loop in SendAndReceiveResponse: Init sends, ReadResponse waits
		/// for a frame, Error drains late data, and Stop ends the loop.
		/// </summary>
		private enum DriverState
		{
			Init,
			ReadResponse,
			Error,
			Stop
		}

		DriverState m_State = DriverState.Init;

		/// <summary>
		/// Accumulates channel bytes into buffer and returns the end index once a frame is
		/// accepted, or offset when the channel stays quiet for 2000 ms or the buffer fills first.
		/// A frame is accepted when a 0x01 start byte has been seen, the last byte is 0x04 and the
		/// checksum bytes before it match; anyResponse drops both the end-byte and the checksum
		/// requirements. tar selects the single-checksum layout. Callers pass offset 0, and the
		/// checksum arithmetic assumes the frame begins at index 0.
		/// </summary>
		private int ReadWholeTelegram(byte[] buffer, int offset, int maxLength, bool anyResponse, bool tar)
		{
			bool bStartDetected = false;
			int cur_offset = offset;
			// Each wait is up to 2000 ms, so a station that keeps sending bytes without a valid
			// end can hold this loop open until the buffer is full.
			while (m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(2000)))
			{
				if (cur_offset >= buffer.Length)
				{
					break;
				}
				int offset_Increment = m_ClientChannel.Read(buffer, cur_offset, buffer.Length - cur_offset);
				// length is the absolute end index of the data in buffer, not a count measured
				// from offset.
				int length = cur_offset += offset_Increment;

				if (offset_Increment > 0)
				{
					if (!bStartDetected)
					{
						// The start byte is searched among all but the last three received bytes,
						// and once found it stays found for later reads.
						for (int s = offset; s < offset + length - 3; s++)
						{
							if (buffer[s] == 1)
							{
								bStartDetected = true;
								break;
							}
						}
					}

					// A single received byte never counts as a frame with a correct end.
					bool bCorrectEnd = ((length > 1) ? (buffer[length - 1] == 0x04) : false);
					if (length > 1)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - ReadWholeTelegram - Length = " + length + ", bCorrectEnd = " + bCorrectEnd));
					}

					if (bStartDetected)
					{
						if (bCorrectEnd || anyResponse)
						{
							bool bCorrectTelegram = false;
							// Tar layout ends 0x03, XOR checksum, 0x04. The XOR starts from
							// buffer[1] and runs over buffer[3] up to the byte before 0x03,
							// skipping the 0x02 at index 2. A result below 5 gets 5 added, as
							// BuildReadTelegram does when sending.
							if (tar)	// Check CS
							{
								byte csNew = buffer[1];
								for (int i = 3; i < length - 3; i++)
								{
									csNew ^= buffer[i];
								}
								if (csNew < 5)
								{
									csNew += 5;
								}

								if (csNew == buffer[length - 2])
								{
									bCorrectTelegram = true;
								}

							}
							else	// Check both CS
							{
								// Two-checksum layout ends 0x03, XOR checksum, additive checksum,
								// 0x04. The same range is XORed and compared with length-3; only
								// if that matches is it summed modulo 256 and compared with
								// length-2. Each checksum is raised by 5 when it is below 5.
								byte csOld = buffer[1];
								for (int i = 3; i < length - 4; i++)
								{
									csOld ^= buffer[i];
								}
								if (csOld < 5)
								{
									csOld += 5;
								}
								if (csOld == buffer[length - 3])
								{
									bCorrectTelegram = true;
								}

								if (bCorrectTelegram)
								{
									byte csNew = buffer[1];
									for (int i = 3; i < length - 4; i++)
									{
										csNew += buffer[i];
									}
									if (csNew < 5)
									{
										csNew += 5;
									}
									if (csNew != buffer[length - 2])
									{
										bCorrectTelegram = false;
									}
								}
							}

							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - ReadWholeTelegram - bCorrectTelegram = " + bCorrectTelegram.ToString() + ", anyResponse = " + anyResponse.ToString() + ", length = " + length.ToString()));

							// A rejected frame does not end the loop; reading continues into the
							// same buffer until silence or a full buffer.
							if (bStartDetected && (bCorrectTelegram || anyResponse))
							{
								return length;
							}
						}
					}
				}

				// A short pause lets more of the frame arrive before the next read.
				System.Threading.Thread.Sleep(20);
			}


			// Returning offset, which is 0 for every caller here, is how callers learn that no
			// frame was accepted.
			return offset;
		}

		/// <summary>
		/// Unread input is dropped first so that a late reply to an earlier request is not taken as
		/// the reply to this one; the 50 ms pause after writing gives the station time to answer
		/// before reading starts.
		/// </summary>
		private void SendBuffer(byte[] buffer, int length)
		{
			m_ClientChannel.ClearInput(); 
			m_ClientChannel.Write(buffer, 0, length);
			System.Threading.Thread.Sleep(50);
		}

		/// <summary>
		/// Returns 0 when nothing starts arriving within 1000 ms; otherwise it returns whatever
		/// ReadWholeTelegram accepts, which is also 0 for a rejected frame.
		/// </summary>
		private int ReceiveBuffer(byte[] buffer, bool anyResponse, bool tar)
		{
			bool bResult = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(1000));
			if (bResult)
			{
				return this.ReadWholeTelegram(buffer, 0, buffer.Length, anyResponse, tar);
			}

			return 0;
		}

		/// <summary>
		/// Sends the request once, then tries up to five reads 200 ms apart, and never resends the
		/// request. After five empty reads it enters Error: it waits 5 s, drains up to 5 s more of
		/// late data into m_ReadBuffer with any frame accepted, and stops. The outcome is reported
		/// only through responseLength, which holds the accepted frame length or 0 after a failure.
		/// </summary>
		private int SendAndReceiveResponse(byte[] request, int length, bool anyResponse, byte[] response, ref int responseLength, bool tar)
		{
			int RetryCount = 5;

			bool bContinue = true;
			responseLength = 0;

			DriverState state = DriverState.Init;
			while (bContinue)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - SendAndReceive, state = " + state.ToString()));

				switch (state)
				{
					case DriverState.Init:
						SendBuffer(request, length);
						state = DriverState.ReadResponse;
						break;
					case DriverState.ReadResponse:
						{
							int iRead = this.ReceiveBuffer(response, anyResponse, tar);
							if (iRead > 0)
							{
								responseLength = iRead;
								state = DriverState.Stop;
							}
							else
							{
								System.Threading.Thread.Sleep(200);
								RetryCount--;
								// Reads at RetryCount 5, 4, 3, 2 and 1 fail in turn; the fifth
								// decrement reaches 0 and moves the loop to Error.
								if (RetryCount == 0)
								{
									state = DriverState.Error;
									RetryCount = 5;
								}
							}
							break;
						}
					case DriverState.Error:
						System.Threading.Thread.Sleep(5000);
						if (m_ClientChannel.WaitForData(System.TimeSpan.FromSeconds(5)))
						{
							ReadWholeTelegram(m_ReadBuffer, 0, m_ReadBuffer.Length, true, false);
						}
						state = DriverState.Stop;
						break;
					case DriverState.Stop:
						bContinue = false;
						break;
				}
			}

			return 0;
		}


		/// <summary>
		/// Reads one item: it builds a read request from the item's ElinkHWAddress, exchanges it,
		/// and parses the reply, which may also update other registered items on the same telegram.
		/// OnCommunicationError is raised with the item when no frame arrives or the frame does not
		/// yield this item's value. Exceptions become channel text and are not rethrown, and an
		/// empty description event follows every call. Items whose parameters are not
		/// ElinkHWAddress send nothing.
		/// </summary>
		public void UpdateItem(UpdaterItem item_to_update)
		{
			try
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - UpdateItem, '" + item_to_update.CommVariable.Name + "'"));
				// The channel is opened on demand, so it also reopens after StopDriver or after
				// InitDriver failed to open it.
				if (!m_ClientChannel.Opened)
				{
					m_ClientChannel.Open();
				}

				ElinkHWAddress communicationParameters = item_to_update.CommVariable.CommunicationParameters as ElinkHWAddress;
				if (communicationParameters != null)
				{
					int readBytes = 0;
					int length = this.BuildReadTelegram(item_to_update, m_WriteBuffer, 0);

					this.SendAndReceiveResponse(m_WriteBuffer, length, false, m_ReadBuffer, ref readBytes, communicationParameters.Tar);

					if (readBytes > 0)
					{
						bool bUpd = ParseReadTelegramAndUpdate(item_to_update, m_ReadBuffer, readBytes);
						if (!bUpd)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - UpdateItem, commerror - Wrong telegram"));
							if (OnCommunicationError != null)
							{
								OnCommunicationError(this, item_to_update);
							}
						}

					}
					else
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - UpdateItem, commerror - Timeout"));
						if (OnCommunicationError != null)
						{
							OnCommunicationError(this, item_to_update);
						}
					}
				}

			}
			catch (System.Exception x)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - Exception: " + x.Message));
			}

			m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(""));
		}

		/// <summary>
		/// Writes one item and returns true as soon as any frame passing ReadWholeTelegram's checks
		/// comes back; the reply's content is not parsed. Returns false on timeout, on an
		/// exception, or when the item has no ElinkHWAddress, and raises OnCommunicationError only
		/// for the timeout.
		/// </summary>
		public bool WriteItem(UpdaterItem item_to_write)
		{
			bool bResult = false;
			try
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - WriteItem, '" + item_to_write.CommVariable.Name + "'"));
				if (!m_ClientChannel.Opened)
				{
					m_ClientChannel.Open();
				}

				ElinkHWAddress communicationParameters = item_to_write.CommVariable.CommunicationParameters as ElinkHWAddress;
				if (communicationParameters != null)
				{
					int readBytes = 0;

					int length = BuildWriteTelegram(item_to_write, m_WriteBuffer, 0);

					this.SendAndReceiveResponse(m_WriteBuffer, length, false, m_ReadBuffer, ref readBytes, communicationParameters.Tar);

					bResult = (readBytes > 0);

					if (!bResult)
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - WriteItem, commerror - Timeout"));
						if (OnCommunicationError != null)
						{
							OnCommunicationError(this, item_to_write);
						}
					}
				}
			}
			catch (System.Exception x)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - Exception: " + x.Message));
			}

			m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(""));

			return bResult;
		}

		// Build telegram for reading
		private int BuildReadTelegram(UpdaterItem item, byte[] buffer, int offset)
		{
			// Returns the request length, written from the start of buffer, or 0 when the item has
			// no ElinkHWAddress.
			int nBuf = 0;

			ElinkHWAddress communicationParameters = item.CommVariable.CommunicationParameters as ElinkHWAddress;
			if (communicationParameters != null)
			{
				// The Tar request is 11 bytes. For station 1 and telegram 12 it is 01 '1' 02 '?'
				// '0' '0' '1' '2' 03, then the XOR of 0x31, 0x3F, 0x30, 0x30, 0x31 and 0x32, which
				// is 0x0D, as the checksum, then 04.
				if (communicationParameters.Tar)
				{
					buffer[0] = 0x01;
					// The station is sent as one character, the address added to '0'.
					buffer[1] = (byte)('0' + communicationParameters.StationAddress);
					buffer[2] = 0x02;
					buffer[3] = (byte)'?';

					// D4 pads the number to four digits, so 12 becomes "0012".
					string telegramNo = string.Format("{0:D4}", communicationParameters.TelegramNo);
					for (int j = 0; j < telegramNo.Length; j++)
					{
						buffer[4 + j] = (byte)telegramNo[j];
					}

					buffer[8] = 0x03;

					// CS
					byte cs = buffer[1];
					for (int i = 3; i < 8; i++)
					{
						cs ^= buffer[i];
					}
					if (cs < 5)
					{
						cs += 5;
					}
					buffer[9] = cs;

					buffer[10] = 0x04;

					nBuf = 11;
				}
				else
				{
					// The non-Tar layout adds optional subaddress digits after the telegram number
					// and carries two checksums, giving 12 bytes plus 0, 2 or 3 subaddress digits.
					buffer[0] = 0x01;
					buffer[1] = (byte)('0' + communicationParameters.StationAddress);
					buffer[2] = 0x02;
					buffer[3] = (byte)'?';

					string telegramNo = string.Format("{0:D4}", communicationParameters.TelegramNo);
					for (int j = 0; j < telegramNo.Length; j++)
					{
						buffer[4 + j] = (byte)telegramNo[j];
					}

					int iUnitSubAddrShift = 0;
					//UnitSubAddress
					if (communicationParameters.UnitSubAddress != -1)
					{
						// UnitSubAddress -1 means no subaddress; 5 is sent as "05" and 150 as
						// "150".
						string subAddress = (communicationParameters.UnitSubAddress > 99) ? string.Format("{0:D3}", communicationParameters.UnitSubAddress) : string.Format("{0:D2}", communicationParameters.UnitSubAddress);
						for (int j = 0; j < subAddress.Length; j++)
						{
							buffer[8 + j] = (byte)subAddress[j];
						}
						iUnitSubAddrShift = subAddress.Length;
					}


					buffer[8 + iUnitSubAddrShift] = 0x03;

					// CS
					byte cs = buffer[1];
					for (int i = 3; i < 8 + iUnitSubAddrShift; i++)
					{
						cs ^= buffer[i];
					}
					if (cs < 5)
					{
						cs += 5;
					}
					buffer[9 + iUnitSubAddrShift] = cs;

					// The second checksum is a byte sum over the same range, wrapping modulo 256,
					// with the same below-5 adjustment.
					cs = buffer[1];
					for (int i = 3; i < 8 + iUnitSubAddrShift; i++)
					{
						cs += buffer[i];
					}
					if (cs < 5)
					{
						cs += 5;
					}
					buffer[10 + iUnitSubAddrShift] = cs;

					buffer[11 + iUnitSubAddrShift] = 0x04;

					nBuf = 12 + iUnitSubAddrShift;

				}
			}

			return nBuf;
		}

		/// <summary>
		/// Decodes two characters by their low four bits only, the inverse of IntToHex: '4' and '1'
		/// give 0x41, and ':' through '?' stand for nibbles 10 to 15.
		/// </summary>
		private int HexToInt(byte c1, byte c2)
		{
			return ((c1 & 0xF) << 4) | (c2 & 0xF);
		}

		/// <summary>
		/// Writes a byte as two characters, 0x30 plus each nibble, high nibble first, so 0xAB
		/// becomes ':' ';'. The returned offset + 2 is ignored by callers, which advance their own
		/// offsets.
		/// </summary>
		private int IntToHex(byte val, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(0x30 | (val >> 4));
			buffer[offset + 1] = (byte)(0x30 | (val & 0xF));

			return offset + 2;
		}

		/// <summary>
		/// Checks the reply, then finds each registered item with the same station, subaddress, Tar
		/// flag and telegram number. It reads that item's field and stores it as the Input value
		/// with NowAndGood status. Returns true only if the item passed in was among those updated.
		/// Returns false for an item that is neither Int64 nor double, a reply under 10 bytes, or
		/// one not starting with 0x01.
		/// </summary>
		private bool ParseReadTelegramAndUpdate(UpdaterItem item, byte[] buffer, int length)
		{
			ElinkHWAddress communicationParameters = item.CommVariable.CommunicationParameters as ElinkHWAddress;

			bool bFound = false;
			if (communicationParameters != null)
			{
				bool bInt = (item.CommVariable.UnderlyingType == typeof(Int64));
				bool bFloat = (item.CommVariable.UnderlyingType == typeof(double));

				if (!bInt && !bFloat)
				{
					return false;
				}

				if (length < 10)
				{
					return false;
				}

				// Verify start of telegram
				if (buffer[0] != 0x01)
				{
					return false;
				}

				for (int i = 0; i < this.m_RegisteredItems.Count; i++)
				{
					ElinkHWAddress itemComm = m_RegisteredItems[i].CommVariable.CommunicationParameters as ElinkHWAddress;
					if ((itemComm.StationAddress == communicationParameters.StationAddress) &&
						(itemComm.UnitSubAddress == communicationParameters.UnitSubAddress) &&
						(itemComm.Tar == communicationParameters.Tar) &&
						(itemComm.TelegramNo == communicationParameters.TelegramNo))
					{
						m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update single item '" + m_RegisteredItems[i].CommVariable.Name + "' / " + itemComm.ToString()));
						// Fields start at index 8 and are separated by commas: Position 1 is the
						// field at index 8, and Position n skips n-1 commas. If the reply has
						// fewer commas, paramNumber stays above 1 and the item is left unchanged.
						int TelegramPosition = 8;
						int paramNumber = itemComm.Position;

						while (paramNumber > 1 && TelegramPosition < length)
						{
							if (buffer[TelegramPosition++] == ',')
							{
								paramNumber--;
							}
						}

						bool bCorrectTelegram = true;
						int fValue = 0;

						if (paramNumber == 1)
						{
							// Tar fields are hex pairs: Char and Byte take one pair, Int and
							// UShort two, and ULong four. "0102" read as Int gives 0x0102 = 258;
							// Int is sign-extended from 16 bits and UShort is not.
							if (itemComm.Tar)	// TAR CALCULATOR
							{
								switch (itemComm.Type)
								{
									case DataType.Char:
										{
											char cChar = (char)HexToInt(buffer[TelegramPosition], buffer[TelegramPosition + 1]);
											fValue = (int)cChar;
											break;
										}
									case DataType.Byte:
										{
											byte byteResult = (byte)HexToInt(buffer[TelegramPosition], buffer[TelegramPosition + 1]);
											fValue = (int)byteResult;
											break;
										}
									case DataType.Int:
										{
											short shortResult = (short)((HexToInt(buffer[TelegramPosition], buffer[TelegramPosition + 1]) << 8) |
														   HexToInt(buffer[TelegramPosition + 2], buffer[TelegramPosition + 3]));
											fValue = (int)shortResult;
											break;
										}
									case DataType.UShort:
										{
											ushort ushortResult = (ushort)((HexToInt(buffer[TelegramPosition], buffer[TelegramPosition + 1]) << 8) |
														   HexToInt(buffer[TelegramPosition + 2], buffer[TelegramPosition + 3]));
											fValue = (int)ushortResult;
											break;
										}
									case DataType.ULong:
										{
											uint uintResult = (uint)((HexToInt(buffer[TelegramPosition], buffer[TelegramPosition + 1]) << 24) |
												(HexToInt(buffer[TelegramPosition + 2], buffer[TelegramPosition + 3]) << 16) |
												(HexToInt(buffer[TelegramPosition + 4], buffer[TelegramPosition + 5]) << 8) |
												HexToInt(buffer[TelegramPosition + 6], buffer[TelegramPosition + 7]));
											fValue = (int)uintResult;
											break;
										}
									// String takes the single character PositionStr bytes into the
									// field and stores its character code, or 0 when that index
									// lies past the reply.
									case DataType.String:
										{
											char cChar = '\0';
											if (TelegramPosition + itemComm.PositionStr < length)
											{
												cChar = (char)buffer[TelegramPosition + itemComm.PositionStr];
											}
											fValue = (int)cChar;
											break;
										}
								}
							}
							else	// COCTEL CALCULATOR
							{
								switch (itemComm.Type)
								{
									case DataType.Char:
									case DataType.Byte:
									case DataType.Int:
									case DataType.UShort:
									case DataType.ULong:
										{
											// Obtain Data
											int cont = TelegramPosition;
											string strValue = "";
											while (buffer[cont] != ',' && buffer[cont] != 3 && cont < length - 1)
											{
												strValue += (char)buffer[cont++];
											}

											// An empty field leaves fValue at 0, and the item is
											// still updated with 0. Text that XmlConvert cannot
											// parse as Int32, such as "12.5", skips the update for
											// that item only.
											if (strValue != "")
											{
												try
												{
													fValue = XmlConvert.ToInt32(strValue);
												}
												catch (System.Exception)
												{
													this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Wrong value format: '" + strValue + "' for variable '" + this.m_RegisteredItems[i].CommVariable.Name + "'"));
													bCorrectTelegram = false;
												}
											}
											break; 
										}

									case DataType.String:
										{
											char cChar = '\0';
											if (TelegramPosition + itemComm.PositionStr < length)
											{
												cChar = (char)buffer[TelegramPosition + itemComm.PositionStr];
											}
											fValue = (int)cChar;
											break;
										}
								}
							}

							if (bCorrectTelegram)
							{
								if (bInt)
								{
									m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.Input, (Int64)fValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.UseTransformation);
								}
								else
								{
									m_RegisteredItems[i].CommVariable.SetDoubleValue(ValueSelection.Input, (double)fValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.UseTransformation);
								}

								// Items on the same telegram are updated even when they are not
								// the one requested; only the requested item decides the return
								// value.
								bFound |= m_RegisteredItems[i] == item;

								this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Elink - ParseAndUpdate - '" + item.CommVariable.Name + "' (" + item.CommVariable.UnderlyingType.ToString() + "), value = " + fValue.ToString()));
							}
						}
					}
				}
			}
			return bFound;
		}

		/// <summary>
		/// Writes the item's Control value, read without transformation, at offset and returns the
		/// number of bytes written. Tar types become hex pairs via IntToHex: 2 characters for Char
		/// and Byte, 4 for Int and UShort, 8 for ULong, and none for other types. Coctel writes
		/// Position commas followed by the value formatted with the invariant culture.
		/// </summary>
		private int EncodeValue(UpdaterItem item, byte[] buffer, int offset)
		{
			int beginOffset = offset;
			ElinkHWAddress communicationParameters = item.CommVariable.CommunicationParameters as ElinkHWAddress;
			if (communicationParameters != null)
			{
				RuntimeValueAttributes status;
				double value = item.CommVariable.GetDouble(ValueSelection.Control, out status, ValueTransformation.UnTransform);
				if (communicationParameters.Tar)	// TAR
				{
					switch (communicationParameters.Type)
					{
						case DataType.Char:
							{
								char cChar = (char)(ushort)value;
								IntToHex((byte)cChar, buffer, offset);
								offset += 2;
								break;
							}
						case DataType.Byte:
							{
								byte byteChar = (byte)value;
								IntToHex(byteChar, buffer, offset);
								offset += 2;
								break;
							}
						case DataType.Int:
							{
								short shortValue = (short)value;
								IntToHex((byte)(shortValue >> 8), buffer, offset);
								IntToHex((byte)(shortValue & 255), buffer, 2 + offset);
								offset += 4;
								break;
							}
						case DataType.UShort:
							{
								ushort ushortValue = (ushort)value;
								IntToHex((byte)(ushortValue >> 8), buffer, offset);
								IntToHex((byte)(ushortValue & 255), buffer, 2 + offset);

								offset += 4;
								break;
							}
						case DataType.ULong:
							{
								uint uintValue = (uint)value;
								IntToHex((byte)((uintValue >> 24) & 255), buffer, offset);
								IntToHex((byte)((uintValue >> 16) & 255), buffer, 2 + offset);
								IntToHex((byte)((uintValue >> 8) & 255), buffer, 4 + offset);
								IntToHex((byte)(uintValue & 255), buffer, 6 + offset);

								offset += 8;
								break;
							}
					}
				}
				else // Coctel
				{
					// "#.0" keeps one decimal and drops a leading zero: 12.34 becomes "12.3", 0.5
					// becomes ".5" and 0 becomes ".0". With Position 2 the bytes are ",,12.3".
					string strValue = string.Format((NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat, "{0:#.0}", value);

					for (int i = 0; i < communicationParameters.Position; i++)
					{
						buffer[offset++] = (byte)',';
					}

					for (int i = 0; i < strValue.Length; i++)
					{
						buffer[offset++] = (byte)strValue[i];
					}
				}
			}
			return offset - beginOffset;
		}

		// Build telegram for writing
		private int BuildWriteTelegram(UpdaterItem item, byte[] buffer, int offset)
		{
			// Returns the request length, written from the start of buffer, or 0 when the item has
			// no ElinkHWAddress.
			int nBuf = 0;

			ElinkHWAddress communicationParameters = item.CommVariable.CommunicationParameters as ElinkHWAddress;
			if (communicationParameters != null)
			{
				if (communicationParameters.Tar)
				{
					int iBufferPos = 0;
					buffer[iBufferPos++] = 0x01;
					buffer[iBufferPos++] = (byte)('0' + communicationParameters.StationAddress);
					buffer[iBufferPos++] = 0x02;
					// '!' is sent when UnitSubAddress is -1 and '#' otherwise; in this Tar branch
					// the subaddress digits themselves are not sent.
					buffer[iBufferPos++] = (byte)(communicationParameters.UnitSubAddress == -1 ? '!' : '#');

					// With DdcParam the number goes out as 'P' plus two uppercase hex digits, so
					// 26 becomes "P1A"; otherwise it goes out as four decimal digits, "0026".
					if (communicationParameters.DdcParam)
					{
						buffer[iBufferPos++] = (byte)'P';
						string telegramNo = string.Format("{0:X2}", communicationParameters.TelegramNo);
						for (int j = 0; j < telegramNo.Length; j++)
						{
							buffer[iBufferPos++] = (byte)telegramNo[j];
						}
					}
					else
					{

						string telegramNo = string.Format("{0:D4}", communicationParameters.TelegramNo);
						for (int j = 0; j < telegramNo.Length; j++)
						{
							buffer[iBufferPos++] = (byte)telegramNo[j];
						}
					}

					iBufferPos += EncodeValue(item, buffer, iBufferPos);

					buffer[iBufferPos++] = 0x03;

					// CS

					byte cs = buffer[1];
					// The loop stops before the 0x03 just written, so the XOR covers buffer[1] and
					// buffer[3] through the end of the value.
					for (int i = 3; i < iBufferPos - 1; i++)
					{
						cs ^= buffer[i];
					}
					if (cs < 5)
					{
						cs += 5;
					}
					buffer[iBufferPos++] = cs;

					buffer[iBufferPos++] = 0x04;

					nBuf = iBufferPos;

				}
				else
				{
					int iBufferPos = 0;
					buffer[iBufferPos++] = 0x01;
					buffer[iBufferPos++] = (byte)('0' + communicationParameters.StationAddress);
					buffer[iBufferPos++] = 0x02;
					buffer[iBufferPos++] = (byte)(communicationParameters.UnitSubAddress == -1 ? '!' : '#');

					string telegramNo = string.Format("{0:D4}", communicationParameters.TelegramNo);
					for (int j = 0; j < telegramNo.Length; j++)
					{
						buffer[iBufferPos++] = (byte)telegramNo[j];
					}

					//UnitSubAddress
					if (communicationParameters.UnitSubAddress != -1)
					{
						string subAddress = (communicationParameters.UnitSubAddress > 99) ? string.Format("{0:D3}", communicationParameters.UnitSubAddress) : string.Format("{0:D2}", communicationParameters.UnitSubAddress);
						for (int j = 0; j < subAddress.Length; j++)
						{
							buffer[iBufferPos++] = (byte)subAddress[j];
						}
					}

					iBufferPos += EncodeValue(item, buffer, iBufferPos);

					buffer[iBufferPos++] = 0x03;

					// sizeAtCS is the length including 0x03. Both checksum loops end just before
					// it, matching the receive-side check in ReadWholeTelegram.
					int sizeAtCS = iBufferPos;

					// CS
					byte cs = buffer[1];
					for (int i = 3; i < sizeAtCS - 1; i++)
					{
						cs ^= buffer[i];
					}
					if (cs < 5)
					{
						cs += 5;
					}
					buffer[iBufferPos++] = cs;

					cs = buffer[1];
					for (int i = 3; i < sizeAtCS - 1; i++)
					{
						cs += buffer[i];
					}
					if (cs < 5)
					{
						cs += 5;
					}
					buffer[iBufferPos++] = cs;

					buffer[iBufferPos++] = 0x04;

					nBuf = iBufferPos;

				}
			}

			return nBuf;
		}
		#region IDataUpdatingDriver Members

		/// <summary>
		/// AssociatedChannel must be set first. A ClientDataUpdateChannelException raises
		/// OnCommunicationError with a null item instead of throwing, while other exceptions
		/// propagate; UpdateItem and WriteItem open the channel again on demand.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				m_ClientChannel.Open();
			}
			catch (ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
				{
					OnCommunicationError(this, null);
				}
			}
		}

		public Guid DriverGuid
		{
			get
			{
				return DriverGUID;
			}
		}

		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList arrItems = new ArrayList();

			ICommunicationParameters comParameters = item.CommVariable.CommunicationParameters;

			switch (relation)
			{
				case ItemRelation.All:
					{
						for (int i = 0; i < this.m_RegisteredItems.Count; i++)
						{
							UpdaterItem p = this.m_RegisteredItems[i];
							ICommunicationParameters tmpCommParams = p.CommVariable.CommunicationParameters;
						}

						break;
					}
			}

			UpdaterItem[] items = new UpdaterItem[arrItems.Count];
			arrItems.CopyTo(items);

			return items;
		}

		/// <summary>
		/// Only one channel type, identified by this fixed GUID, is accepted.
		/// </summary>
		public bool SupportsChannel(Guid channel_type_guid)
		{
			return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
		}

		/// <summary>
		/// Keeps a reference to the list. ParseReadTelegramAndUpdate scans it on every reply, so
		/// this must be called before the first UpdateItem.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}

		/// <summary>
		/// Closes the channel if one is set; a later UpdateItem or WriteItem opens it again.
		/// </summary>
		public void StopDriver()
		{
			if (m_ClientChannel != null)
			{
				m_ClientChannel.Close();
			}
		}

		#endregion

		#region IClientUpdatesDriver Members

		public event CommunicationErrorDelegate OnCommunicationError;

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new ElinkHWAddress();
			}
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return m_ClientChannel;
			}
			set
			{
				// A null value also fails the is check, so clearing the channel throws
				// ArgumentException too.
				if (!(value is IClientDataUpdateChannel))
				{
					throw new ArgumentException("Elink driver: Channel must implment IClientDataUpdateChannel");
				}
				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		#endregion

		#region IKernelListener implementation

		public string DriverDescription
		{
			get
			{
				return "Elink";
			}
		}

		#endregion

		#region IHasParameters Members

		public IDriverParameters DriverParameters
		{
			get
			{
				return m_params;
			}
			set
			{
				// Any value other than an ElinkDriverParameters, null included, leaves m_params
				// null.
				m_params = value as ElinkDriverParameters;
			}
		}

		#endregion

		#region IConfigurationSerializable Members

		/// <summary>
		/// The reader's content is not read; the parameters are reset to a new, empty set.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			m_params = new ElinkDriverParameters();
		}

		/// <summary>
		/// Nothing is written to writer; the call only makes sure m_params exists.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if (m_params == null)
			{
				m_params = new ElinkDriverParameters();
			}
		}

		#endregion

		#region ICommunicationParametersSerializable Members

		/// <summary>
		/// ElinkHWAddress reads its own fields from the reader, and the result replaces the
		/// variable's communication parameters.
		/// </summary>
		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			ElinkHWAddress parameters = new ElinkHWAddress();

			parameters.LoadCommunicationParametersFromXML(comm_params_reader);

			variable.CommunicationParameters = parameters;

		}



		#endregion
	}
}
