/*
 * Builds CommLynx request telegrams in a fixed 512-byte write buffer and sends them through the
 * client channel after HdlcLayer wraps and byte-stuffs them. It then collects the reply in a read
 * buffer and decodes it into communication variables. A caller fills m_WriteBuffer with a Build
 * method, adding BuildDataContent for CanKingdom writes, and then calls a Send method. After that
 * it calls CheckReplyFrame and ParseCanKingdomDataContent or ParseNodeInformationFrame, which read
 * fixed offsets of m_ReadBuffer. Every call shares both buffers as instance state, so one exchange
 * must finish before the next is built.
 */
using System;
using System.Threading;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using DataBlockSelection = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.CommLynx
{
	/// <summary>
	/// Summary description for CommLynxLayer.
	/// </summary>
	public class CommLynxLayer
	{
		/// <summary>
		/// Covers bytes 3 to 8 of a telegram: the source subnet and address, the packed
		/// destination, the data length at byte 7 and byte 8. The frame length handed to HdlcLayer
		/// is this value plus the data length in byte 7.
		/// </summary>
		private const int CommLynxHeaderLength = 6;

		/// <summary>
		/// This is the offset, in both buffers, of a CanKingdom telegram's 4-byte data content. The
		/// type byte sits just before it, at offset 14.
		/// </summary>
		public const int CanKingdomDataContentOffset = 15; 

		public const int CanKingdomDataTypeOffset = 14; 

		private CommLynxDriverParams m_DriverParameters;

		private IClientDataUpdateChannel m_ClientChannel;

		/// <summary>
		/// Receives reply bytes. CheckReplyFrame and the Parse methods read fixed offsets from it,
		/// so their results only mean something after a successful send.
		/// </summary>
		private byte[] m_ReadBuffer = new byte[512];

		/// <summary>
		/// Holds the request telegram, starting at offset 3. HdlcLayer wraps and stuffs this buffer
		/// in place, and the channel then writes it from offset 0.
		/// </summary>
		private byte[] m_WriteBuffer = new byte[512];

		private byte[] m_TmpBuffer = new byte[512];

		/// <summary>
		/// Scratch space for float conversion. BuildDataContent replaces it with the 4-byte array
		/// returned by BitConverter.GetBytes, so it stays 4 bytes long for
		/// ParseCanKingdomDataContent.
		/// </summary>
		private byte[] m_PpcConversion = new byte[4];

		public CommLynxDriverParams DriverParams
		{
			get { return m_DriverParameters; }
			set { m_DriverParameters = value; }
		}

		public IClientDataUpdateChannel ClientChannel 
		{ 
			get { return m_ClientChannel; }
			set { m_ClientChannel = value; }
		}

		public CommLynxLayer(IClientDataUpdateChannel clientChannel, CommLynxDriverParams driverParams)
		{
			m_ClientChannel = clientChannel;
			m_DriverParameters = driverParams;
		}

		/// <summary>
		/// Fills a 16-byte CanKingdom request: a header at bytes 3 to 8 with data length 10 (0x0A),
		/// then module, index and subindex at bytes 9 to 13. Byte 14 combines the direction flag
		/// with the variable type, and the zeroed data bytes 15 to 18 may later be overwritten by
		/// BuildDataContent. Destination byte 5 puts the network in the high nibble and the subnet
		/// in the low nibble, so network 2 with subnet 3 gives 0x23.
		/// </summary>
		public void BuildCanKingdomMessageFrame(CommLynxHWAddress commLynxHWAddress, CommDirectionFlag commDirectionFlag)
		{
			// Only the low nibble of the source subnet goes into this frame, while the ping and
			// information requests send the whole byte.
			m_WriteBuffer[3] = (byte)(this.m_DriverParameters.SourceSubnet & 0x0F);
			m_WriteBuffer[4] = this.m_DriverParameters.SourceAddress;

			m_WriteBuffer[5] = (byte)((commLynxHWAddress.Network << 4) | commLynxHWAddress.Subnet);
			m_WriteBuffer[6] = commLynxHWAddress.Address;

			m_WriteBuffer[7] = 0x0A;
			m_WriteBuffer[8] = 0x01;
											
			m_WriteBuffer[9] = 200; //Node Obj Id Low
			m_WriteBuffer[10] = commLynxHWAddress.ModuleId;

			m_WriteBuffer[11] = 208; //Can Kingdom Object Id Low 
			m_WriteBuffer[12] = commLynxHWAddress.Index;

			m_WriteBuffer[13] = commLynxHWAddress.SubIndex; //SubIndex

			m_WriteBuffer[14] = (byte)((byte)commDirectionFlag  | (byte)(commLynxHWAddress.WriteVariableType));
			m_WriteBuffer[15] = 0x00;
			m_WriteBuffer[16] = 0x00;
			m_WriteBuffer[17] = 0x00;
			m_WriteBuffer[18] = 0x00;
		}

		/// <summary>
		/// Checks the reply in m_ReadBuffer against the request still in m_WriteBuffer. The reply's
		/// source (bytes 3 and 4) must equal the request's destination (bytes 5 and 6), and the
		/// reply's destination must equal the request's source. Byte 8 must then have the reply bit
		/// 0x80 set and neither 0x40 nor 0x20. Each failure is logged to the channel and returns
		/// false; only the 0x20 bit counts as a transmission error, and all other failures count as
		/// application errors.
		/// </summary>
		public bool CheckReplyFrame(out CommLynxErrorKind commLynxErrorKind)
		{
			if((this.m_ReadBuffer[3] != this.m_WriteBuffer[5]) || (this.m_ReadBuffer[4] != this.m_WriteBuffer[6]))
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format(
					"Wrong source address in reply. Expected : {0}.{1}.{2} Got : {3}.{4}.{5}",
					m_WriteBuffer[5] & 0x0f, m_WriteBuffer[5] & 0x0f, m_WriteBuffer[6],
					m_ReadBuffer[3] & 0x0f, m_ReadBuffer[3] & 0x0f, m_ReadBuffer[4])));

				commLynxErrorKind = CommLynxErrorKind.ApplicationError;
				return false;
			}

			if((this.m_ReadBuffer[5] != this.m_WriteBuffer[3]) || (this.m_ReadBuffer[6] != this.m_WriteBuffer[4]))
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format(
					"Wrong destination address in reply. Expected : {0}.{1}.{2} Got : {3}.{4}.{5}",
					m_WriteBuffer[3] & 0x0f, m_WriteBuffer[3] & 0x0f, m_WriteBuffer[4],
					m_ReadBuffer[5] & 0x0f, m_ReadBuffer[5] & 0x0f, m_ReadBuffer[6])));

				commLynxErrorKind = CommLynxErrorKind.ApplicationError;
				return false;
			}

			if((this.m_ReadBuffer[8] & 0x80) != 0x80)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format(
					"No reply type.")));
				commLynxErrorKind = CommLynxErrorKind.ApplicationError;
				return false;
			}

			// For both error bits, the reply carries its error code in byte 12, which is logged in
			// hex.
			if ((this.m_ReadBuffer[8] & 0x40) == 0x40) 
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format(
					"ComLynx application error. Code = {0:X}",this.m_ReadBuffer[12])));
				commLynxErrorKind = CommLynxErrorKind.ApplicationError;
				return false;
			}
			
			if ((this.m_ReadBuffer[8] & 0x20) == 0x20)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format(
					"ComLynx transmission error. Code = {0:X}",this.m_ReadBuffer[12])));
				commLynxErrorKind = CommLynxErrorKind.TransmissionError;
				return false;
			}
			
			commLynxErrorKind = CommLynxErrorKind.WithoutError;
			return true;
		}

		#region ComLynx Direct PING


		/// <summary>
		/// The ping carries no data bytes (length 0), so the method returns 6, the header length
		/// alone.
		/// </summary>
		public int BuildPingRequest(
			byte destNetwork,byte destSubnet,byte destAddress)
		{
			m_WriteBuffer[3] = this.m_DriverParameters.SourceSubnet;
			m_WriteBuffer[4] = this.m_DriverParameters.SourceAddress;

			m_WriteBuffer[5] = (byte)((destNetwork << 4) | destSubnet);
			m_WriteBuffer[6] = destAddress;

			m_WriteBuffer[7] = 0x00;
			m_WriteBuffer[8] = 0x15;

			return 6;
		}

		#endregion



		#region ComLynx Direct Get Node Information


		/// <summary>
		/// After the header come 29 data bytes, all set to 0xFF, so the method returns 29 + 6 = 35.
		/// ParseNodeInformationFrame decodes the reply.
		/// </summary>
		public int BuildGetInformationRequest(
			byte destNetwork,byte destSubnet,byte destAddress)
		{
			m_WriteBuffer[3] = this.m_DriverParameters.SourceSubnet;
			m_WriteBuffer[4] = this.m_DriverParameters.SourceAddress;

			m_WriteBuffer[5] = (byte)((destNetwork << 4) | destSubnet);
			m_WriteBuffer[6] = destAddress;

			m_WriteBuffer[7] = 0x1d;
			m_WriteBuffer[8] = 0x13;

			for(int i=0; i<29; i++)
			{
				this.m_WriteBuffer[9 + i] = 0xff;
			}

			return 29 + 6;
		}


		/// <summary>
		/// Sends the request in m_WriteBuffer twice and throws away whatever comes back. After each
		/// write it reads every 400 ms until a read returns 0 or less or 5 seconds have passed.
		/// Both loops measure from the same start time, so once 5 seconds are gone the second loop
		/// makes only one round. The method returns true whenever the channel was open or could be
		/// opened, whatever arrived.
		/// </summary>
		public bool SendCommLynxBroadcastFrameAndTrashResponse(out CommLynxErrorKind errorKind)
		{
			// A closed channel is reopened after a 250 ms pause. If Open throws
			// ClientDataUpdateChannelException, nothing is sent and the method returns NoResponse.
			if(!this.m_ClientChannel.Opened)
			{
				System.Threading.Thread.Sleep(250);
				try
				{
					this.m_ClientChannel.Open();
				}
				catch(ClientDataUpdateChannelException)
				{
					errorKind = CommLynxErrorKind.NoResponse;
                    return false;
				}
			}

			// The length is the header plus the data length from byte 7; for a CanKingdom request
			// that is 6 + 10 = 16.
			int hldcFrameLength = HdlcLayer.BuildHdlcEnvelope(m_WriteBuffer, 6 + m_WriteBuffer[7]);

			//std hdlc stuffing
			int lengthAfterByteStuffing = HdlcLayer.DirectByteStuffing(m_WriteBuffer, hldcFrameLength);

			this.m_ClientChannel.Write(m_WriteBuffer, 0, lengthAfterByteStuffing);

			System.DateTime currentTime = System.DateTime.UtcNow;
			int readLength = 0;

			do
			{
				System.Threading.Thread.Sleep(400);

				readLength = this.m_ClientChannel.Read(m_ReadBuffer, 0, m_ReadBuffer.Length);

				if(readLength <= 0)
				{
					break;
				}

			}while((System.DateTime.UtcNow - currentTime).TotalSeconds < 5);


			// The already stuffed buffer is sent a second time without being built again.
			this.m_ClientChannel.Write(m_WriteBuffer, 0, lengthAfterByteStuffing);

			
			readLength = 0;

			do
			{
				System.Threading.Thread.Sleep(400);

				readLength = this.m_ClientChannel.Read(m_ReadBuffer, 0, m_ReadBuffer.Length);

				if(readLength <= 0)
				{
					break;
				}

			}while((System.DateTime.UtcNow - currentTime).TotalSeconds < 5);

			// Wait for fix times
			System.Threading.Thread.Sleep(DriverParams.DelayBetweenTelegrams);

			errorKind = CommLynxErrorKind.WithoutError;

			return true;
		}

		#endregion
		
		/// <summary>
		/// Sends the built request and then polls for one reply, reading every 50 ms. It stops when
		/// more than one byte has arrived and the last one is 0x7E, the HDLC flag, or when the
		/// rounds derived from ResponseTimeout run out. A timeout clears the channel input and
		/// returns NoResponse. A reply that fails HdlcLayer.CheckHdlcFrame after unstuffing returns
		/// TransmissionError. Only on success does it wait DelayBetweenTelegrams before returning,
		/// leaving the unstuffed reply in m_ReadBuffer.
		/// </summary>
		public bool SendCommLynxFrameAndWaitForResponse(out CommLynxErrorKind errorKind)
		{
			// Reopens a closed channel the same way the broadcast send does.
			if(!this.m_ClientChannel.Opened)
			{
				System.Threading.Thread.Sleep(250);
				try
				{
					this.m_ClientChannel.Open();
				}
				catch(ClientDataUpdateChannelException)
				{
					errorKind = CommLynxErrorKind.NoResponse;
                    return false;
				}
			}

			int hldcFrameLength = HdlcLayer.BuildHdlcEnvelope(m_WriteBuffer, CommLynxLayer.CommLynxHeaderLength + m_WriteBuffer[7]);

			//std hdlc stuffing
			int lengthAfterByteStuffing = HdlcLayer.DirectByteStuffing(m_WriteBuffer, hldcFrameLength);

			this.m_ClientChannel.Write(m_WriteBuffer, 0, lengthAfterByteStuffing);
			
			int totalReadBytes = 0;

			// This is integer division: the default 130 gives 2 rounds, and any timeout below 50
			// gives 0. Even at 0 the do-while still makes one read.
			int intervalCount = this.m_DriverParameters.ResponseTimeout / 50;
			
			if (m_ClientChannel.PortMonitorActive) {m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Intervalcount =  " + Convert.ToString(intervalCount)));}

			bool replyWasReceived = false;

			do
			{
				intervalCount--;

				// Read may be nonblocking so need to wait for delay
				System.Threading.Thread.Sleep(50);

				// Each read appends at totalReadBytes, so a reply split across rounds is assembled
				// in order. The shrinking count keeps writes inside the 512-byte buffer.
				totalReadBytes += m_ClientChannel.Read(m_ReadBuffer, totalReadBytes, m_ReadBuffer.Length  - totalReadBytes);
				
				if (m_ClientChannel.PortMonitorActive) 
				{m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Read attempt ic = {0} rl = {1}", intervalCount, totalReadBytes)));}

				// Requiring more than one byte means a lone 0x7E does not end the wait.
				if(totalReadBytes > 1 && m_ReadBuffer[totalReadBytes - 1] == 0x7E)
				{
					replyWasReceived = true;
				}
			}
			while(replyWasReceived == false && intervalCount > 0);

			if(replyWasReceived == false)
			{
				errorKind = CommLynxErrorKind.NoResponse;
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error : No response timeout"));
				this.m_ClientChannel.ClearInput();
				return false;
			}
			
			//std hdlc stuffing
			int lengthAfterByteReverseStuffing = HdlcLayer.ReverseByteStuffing(m_ReadBuffer, totalReadBytes);

			if(!HdlcLayer.CheckHdlcFrame(m_ReadBuffer, lengthAfterByteReverseStuffing))
			{
				errorKind = CommLynxErrorKind.TransmissionError;
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error : HDLC frame CRC fault"));
				return false;
			}

			// Wait for fix times
			System.Threading.Thread.Sleep(DriverParams.DelayBetweenTelegrams);

			errorKind = CommLynxErrorKind.WithoutError;

			return true;
		}

		/// <summary>
		/// Decodes the 4-byte data content at offset 15 of the reply, using the type in the low
		/// nibble of byte 14. Bool, integer and float values go to commVar as raw values marked
		/// NowAndGood. PackedBytes instead updates each matching registered item through
		/// ParsePackedBytes. Any other type is logged and returns ApplicationError.
		/// </summary>
		public bool ParseCanKingdomDataContent(CommLynxHWAddress hwAddress, CommunicationVariable commVar,
			UpdaterItemsList registeredItems, out CommLynxErrorKind errorKind)
		{
			CommLynxDataType commLynxDataType = (CommLynxDataType)((byte)(m_ReadBuffer[14] & 0x0F));

			switch(commLynxDataType)
			{
				case CommLynxDataType.PackedBytes:
					
					if(!this.ParsePackedBytes(15, hwAddress, commVar, registeredItems))
					{
						errorKind = CommLynxErrorKind.ApplicationError;
						return false;
					}
					break;
				
				case CommLynxDataType.Bool:

					commVar.SetBoolValue(ValueSelection.RawValue, m_ReadBuffer[15] != 0x00, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Variable name = {0} Value = {1} Type = {2}",
						commVar.Name, m_ReadBuffer[15] != 0x00,hwAddress.WriteVariableType.ToString())));

					break;

				case CommLynxDataType.Signed8:
				case CommLynxDataType.Signed16:
				case CommLynxDataType.Signed32:
				case CommLynxDataType.Unsigned8:
				case CommLynxDataType.Unsigned16:
				case CommLynxDataType.Unsigned32:

					// Integers outside PackedBytes are decoded with excited set to false, so the
					// unsigned types come out as plain unsigned values.
					long integerValue = this.ParseIntegerValue(commLynxDataType, CommLynxLayer.CanKingdomDataContentOffset, false);

					commVar.SetInt64Value(ValueSelection.RawValue, integerValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Variable name = {0} Value = {1} Type = {2}",
						commVar.Name, integerValue, hwAddress.WriteVariableType.ToString())));

					break;
				
				case CommLynxDataType.Float:

					// The bytes are reversed only on a big-endian host, so the wire float is
					// always read as little-endian.
					Array.Copy(m_ReadBuffer, CommLynxLayer.CanKingdomDataContentOffset, m_PpcConversion, 0, 4);

					if (!BitConverter.IsLittleEndian)
						Array.Reverse(m_PpcConversion);
                
					float floatValue = BitConverter.ToSingle(m_PpcConversion, 0);

					commVar.SetDoubleValue(ValueSelection.RawValue, (double)floatValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Variable name = {0} Value = {1} Type = {2}",
						commVar.Name, floatValue, hwAddress.WriteVariableType.ToString())));
					break;
			
				default:
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Type = {0}",
						hwAddress.WriteVariableType.ToString())));

					errorKind = CommLynxErrorKind.ApplicationError;
					return false;
			}

			errorKind = CommLynxErrorKind.WithoutError;
			return true;
		}


		/// <summary>
		/// Scans the registered items for those whose CommLynxHWAddress matches hwAddress in
		/// network, subnet, address, index, subindex and module id. Each match gets its raw value
		/// from its own PackedBytesType at dataOffset plus its PackedBytesOffset, decoded with its
		/// own ExcitedFlag. A matching item whose block includes WriteBlock is skipped without
		/// being updated. The first match with a non-integer packed type ends the scan with false,
		/// and items processed before it stay updated.
		/// </summary>
		private bool ParsePackedBytes(int dataOffset,
			CommLynxHWAddress hwAddress,
			CommunicationVariable commVar,
			UpdaterItemsList registeredItems)
		{
			for(int i = 0; i < registeredItems.Count ; i++)
			{
				if(registeredItems[i].CommVariable.CommunicationParameters == null || !(registeredItems[i].CommVariable.CommunicationParameters is CommLynxHWAddress))
				{
					continue;
				}

				CommLynxHWAddress itemHWAddress = (registeredItems[i].CommVariable.CommunicationParameters as CommLynxHWAddress);

				if(hwAddress.Network != itemHWAddress.Network || 
					hwAddress.Subnet != itemHWAddress.Subnet || 
					hwAddress.Address != itemHWAddress.Address ||
					hwAddress.Index != itemHWAddress.Index ||
					hwAddress.SubIndex != itemHWAddress.SubIndex ||
					hwAddress.ModuleId != itemHWAddress.ModuleId)
				{
					continue;
				}

				switch(itemHWAddress.PackedBytesType)
				{
					case CommLynxDataType.Signed8:
					case CommLynxDataType.Signed16:
					case CommLynxDataType.Signed32:
					case CommLynxDataType.Unsigned8:
					case CommLynxDataType.Unsigned16:
					case CommLynxDataType.Unsigned32:

						if((registeredItems[i].CommVariable.CommunicationBlock & DataBlockSelection.WriteBlock) != DataBlockSelection.WriteBlock)
						{
							// For example, PackedBytesOffset 2 with Unsigned16 reads bytes 17 and
							// 18 of the reply.
							long value = this.ParseIntegerValue(itemHWAddress.PackedBytesType, dataOffset + itemHWAddress.PackedBytesOffset, itemHWAddress.ExcitedFlag);

							registeredItems[i].CommVariable.SetInt64Value(ValueSelection.RawValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);

							this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Variable name = {0} Value = {1} Type = PackedBytes Ptype = {2} Poffset = {3} Excited = {4}",
								commVar.Name, value, itemHWAddress.WriteVariableType.ToString(), itemHWAddress.PackedBytesType.ToString(), itemHWAddress.PackedBytesOffset, itemHWAddress.ExcitedFlag)));
						}

						break;

					default:
						this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("ParsePackedBytes error : Unsupported PacketBytesType - {0}",
							hwAddress.PackedBytesType.ToString())));

						return false;
				}
			}

			return true;

		}

		/// <summary>
		/// Copies the last reply's 4 data bytes into the request's data area at offset 15. A later
		/// BuildDataContent at an offset inside that area then changes only its own bytes, and the
		/// rest keep the values read.
		/// </summary>
		public void CopyDataContentFromReadToWriteBuffer()
		{
			Array.Copy(m_ReadBuffer, CommLynxLayer.CanKingdomDataContentOffset, m_WriteBuffer, CommLynxLayer.CanKingdomDataContentOffset, 4);
		}

		/// <summary>
		/// Writes commVar's write value, with the inverse transformation applied, into
		/// m_WriteBuffer at offset. A Bool becomes one byte of 1 or 0, integers go through
		/// BuildIntegerValue, and a Float becomes 4 little-endian bytes. PackedBytes and any other
		/// type write nothing.
		/// </summary>
		public void BuildDataContent(CommLynxDataType dataType, int offset, bool excited, CommunicationVariable commVar)
		{
			RuntimeValueAttributes attributes;
			long integerValue;
			float floatValue;

			switch(dataType)
			{
				case CommLynxDataType.Bool:
					this.m_WriteBuffer[offset] = (byte)(commVar.GetBool(ValueSelection.WriteValue, out attributes, ValueTransformation.Inverse)?(1):(0));
					break;

				case CommLynxDataType.Signed8:
				case CommLynxDataType.Signed16:
				case CommLynxDataType.Signed32:
				case CommLynxDataType.Unsigned8:
				case CommLynxDataType.Unsigned16:
				case CommLynxDataType.Unsigned32:
					integerValue = commVar.GetInt64(ValueSelection.WriteValue, out attributes, ValueTransformation.Inverse);
					BuildIntegerValue(dataType, offset, excited, integerValue);
					break;

				case CommLynxDataType.Float:
					
					floatValue = (float)commVar.GetDouble(ValueSelection.WriteValue, out attributes, ValueTransformation.Inverse);

					this.m_PpcConversion = BitConverter.GetBytes(floatValue);
					if (!BitConverter.IsLittleEndian)
						Array.Reverse(this.m_PpcConversion);
					
					Array.Copy(this.m_PpcConversion, 0, m_WriteBuffer, offset, 4);

					break;
			}
		}

		/// <summary>
		/// Decodes a little-endian integer from m_ReadBuffer at offset. Signed types sign-extend
		/// through the cast, so Signed16 bytes 0xFE 0xFF give -2. With excited set, unsigned types
		/// treat the top bit of the highest byte as a sign and the rest as the magnitude, so
		/// Unsigned8 0x85 gives -5 instead of 133. A type not listed returns 0.
		/// </summary>
		private long ParseIntegerValue(CommLynxDataType type, int offset, bool excited)
		{
			long parsedValue = 0;

			switch(type)
			{
				case CommLynxDataType.Signed8:

					parsedValue = (sbyte)(m_ReadBuffer[offset]);
					
					break;

				case CommLynxDataType.Signed16:

					parsedValue = (Int16)((uint)m_ReadBuffer[offset] | ((uint)m_ReadBuffer[offset + 1] << 8));

					break;

				case CommLynxDataType.Signed32:

					parsedValue = (Int32)((uint)m_ReadBuffer[offset] | ((uint)m_ReadBuffer[offset + 1] << 8) |
						((uint)m_ReadBuffer[offset + 2] << 16) | ((uint)m_ReadBuffer[offset + 3] << 24));
					
					break;

				case CommLynxDataType.Unsigned8:

					if(excited)
					{
						parsedValue = (uint)(m_ReadBuffer[offset] & 0x7F);

						if(m_ReadBuffer[offset] >= 128)
						{
							parsedValue = parsedValue * -1;
						}
					}
					else
					{
						parsedValue = (uint)m_ReadBuffer[offset];
					}

					break;

				case CommLynxDataType.Unsigned16:

					if(excited)
					{
						parsedValue = (UInt16)((uint)m_ReadBuffer[offset] | ((uint)(m_ReadBuffer[offset + 1] & 0x7F) << 8));

						if(m_ReadBuffer[offset + 1] >=128)
						{
							parsedValue = parsedValue * -1;
						}
					}
					else
					{
						parsedValue = (UInt16)((uint)m_ReadBuffer[offset] | ((uint)m_ReadBuffer[offset + 1] << 8));
					}

					break;

				case CommLynxDataType.Unsigned32:

					if(excited)
					{
						parsedValue = (UInt32)((uint)m_ReadBuffer[offset] | ((uint)m_ReadBuffer[offset + 1] << 8) |
							((uint)m_ReadBuffer[offset + 2] << 16) | ((uint)(m_ReadBuffer[offset + 3] & 0x7F) << 24));

						if(m_ReadBuffer[offset + 3] >=128)
						{
							parsedValue = parsedValue * -1;
						}
					}
					else
					{
						parsedValue = (UInt32)((uint)m_ReadBuffer[offset] | ((uint)m_ReadBuffer[offset + 1] << 8) |
							((uint)m_ReadBuffer[offset + 2] << 16) | ((uint)m_ReadBuffer[offset + 3] << 24));
					}

					break;
			}

			return parsedValue;
		}

		/// <summary>
		/// Does the reverse of ParseIntegerValue: the low bytes of value go little-endian into
		/// m_WriteBuffer at offset, and bits beyond the type's width are dropped. With excited set,
		/// a negative value is negated and the top bit of its highest byte is set. Unsigned16 -300
		/// therefore becomes 0x2C 0x81, which ParseIntegerValue reads back as -300.
		/// </summary>
		private void BuildIntegerValue(CommLynxDataType type, int offset, bool excited, long value)
		{
			switch(type)
			{
				case CommLynxDataType.Signed8:

					this.m_WriteBuffer[offset] = (byte)(value & 0xFF);

					break;

				case CommLynxDataType.Signed16:

					this.m_WriteBuffer[offset] = (byte)(value & 0xFF);
					this.m_WriteBuffer[offset + 1] = (byte)((value >> 8) & 0xFF);

					break;

				case CommLynxDataType.Signed32:

					this.m_WriteBuffer[offset] = (byte)(value & 0xFF);
					this.m_WriteBuffer[offset + 1] = (byte)((value >> 8) & 0xFF);
					this.m_WriteBuffer[offset + 2] = (byte)((value >> 16) & 0xFF);
					this.m_WriteBuffer[offset + 3] = (byte)((value >> 24) & 0xFF);

					break;

				case CommLynxDataType.Unsigned8:

					
					if(excited && value < 0)
					{
						value *= -1;

						this.m_WriteBuffer[offset] = (byte)((value & 0xFF) | 0x80);
					}
					else
					{
						this.m_WriteBuffer[offset] = (byte)value;
					}
					
					break;

				case CommLynxDataType.Unsigned16:
					
					if(excited && value < 0)
					{
						value *= -1;

						this.m_WriteBuffer[offset] = (byte)(value & 0xff);
						this.m_WriteBuffer[offset + 1] = (byte)(((value >> 8) & 0xFF) | 0x80);
					}
					else
					{
						this.m_WriteBuffer[offset] = (byte)(value & 0xFF);
						this.m_WriteBuffer[offset + 1] = (byte)((value >> 8) & 0xFF);
					}
					
					break;

				case CommLynxDataType.Unsigned32:

					if(excited && value < 0)
					{
						value *= -1;

						this.m_WriteBuffer[offset] = (byte)(value & 0xFF);
						this.m_WriteBuffer[offset + 1] = (byte)((value >> 8) & 0xFF);
						this.m_WriteBuffer[offset + 2] = (byte)((value >> 16) & 0xFF);
						this.m_WriteBuffer[offset + 3] = (byte)(((value >> 24) & 0xFF) | 0x80);
					}
					else
					{
						this.m_WriteBuffer[offset] = (byte)(value & 0xFF);
						this.m_WriteBuffer[offset + 1] = (byte)((value >> 8) & 0xFF);
						this.m_WriteBuffer[offset + 2] = (byte)((value >> 16) & 0xFF);
						this.m_WriteBuffer[offset + 3] = (byte)((value >> 24) & 0xFF);
					}

					break;
			}
		}

		/// <summary>
		/// Takes the product number from 11 ASCII bytes at offset 9 and the serial number from 11
		/// bytes at offset 21 of the reply, cutting each at its first NUL. Any exception sets both
		/// strings to empty and returns false.
		/// </summary>
		public bool ParseNodeInformationFrame(out string productNumber, out string serialNumber)
		{
			try
			{
				productNumber = System.Text.Encoding.ASCII.GetString(this.m_ReadBuffer, 9, 11);
				serialNumber = System.Text.Encoding.ASCII.GetString(this.m_ReadBuffer, 21, 11);

				int i = productNumber.IndexOf('\x00');
				if( i != -1)
				{
					productNumber = productNumber.Substring(0, i);
				}

				i = serialNumber.IndexOf('\x00');
				if( i != -1)
				{
					serialNumber = serialNumber.Substring(0, i);
				}
			}
			catch
			{
				productNumber = serialNumber = string.Empty;
				return false;
			}

			return true;
		}
	}
}
