using System;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
    internal class Hdlc
	{
		private IClientDataUpdateChannel m_ClientChannel;

		private int m_MaxInfoLengthTx = 128;
		private int m_MaxInfoLengthRx = 128;
		private int m_WindowSizeTx = 1;
		private int m_WindowSizeRx = 7;

		private TimeSpan m_ReadTimeout = TimeSpan.FromMilliseconds(1000);
		private TimeSpan m_ReadPartTimeout = TimeSpan.FromMilliseconds(500);
        
		/// <summary>
		/// Sequence numbers. They are stored as whole bytes, but only the low three bits reach a
		/// control byte through the masks, so they count modulo 8.
		/// </summary>
		private byte m_RecvInvokeId;
		private byte m_SendInvokeId;

		/// <summary>
		/// Outgoing frames are built in m_WorkBuffer. One received frame lands in
		/// m_WorkBufferReadSegment, and the reassembled reply is built in m_WorkBufferRead.
		/// </summary>
		private byte[] m_WorkBuffer = new byte[1024];
		private byte[] m_WorkBufferReadSegment = new byte[1024];
		private byte[] m_WorkBufferRead = new byte[1024];

		public IClientDataUpdateChannel Channel
		{
			get
			{
				return m_ClientChannel;
			}
			set
			{
				m_ClientChannel = value;
			}
		}

		/// <summary>
		/// HDLC addresses carry 7 bits per byte, and bit 0 is set only on the last byte. Address
		/// 0x10 becomes 0x21. Address 144 becomes 0x02 0x21 in the two-byte form, and values above
		/// 0x3FFF take four bytes.
		/// </summary>
		private int EncodeAddress(byte[] buffer, int offset, int address)
		{
			if (address > 0x3FFF)
			{
				// more then two bytes
				buffer[offset++] = (byte)((address >> 22) & 0xFE);
				buffer[offset++] = (byte)((address >> 15) & 0xFE);
				buffer[offset++] = (byte)((address >> 6) & 0xFE);
				buffer[offset++] = (byte)(address << 1);
			}
			else if (address > 0x7F)
			{
				// two bytes
				buffer[offset++] = (byte)((address >> 6) & 0xFE);
				buffer[offset++] = (byte)(address << 1);
			}
			else
			{
				// single byte
				buffer[offset++] = (byte)(address << 1);
			}

			// extended address LSB (EA LSB)
			buffer[offset-1] |= 0x01;
			
			return offset;
		}

		/// <summary>
		/// Picks the smallest value width unless minimalLength forces 2 or 4 bytes. With
		/// minimalLength -1, 128 gives tag 01 80 and 300 gives tag 02 01 2C.
		/// </summary>
		private int EncodeTLV(byte[] buffer, int offset, byte tag, int minimalLength, int value)
		{
			// negotiation parameter tag
			buffer[offset++] = tag;
			
			if (value > 0xFFFF || minimalLength == 4)
			{
				// four byte length, four bytes value
				buffer[offset++] = 4;	// length
				buffer[offset++] = (byte)((value >> 24) & 0xFF);
				buffer[offset++] = (byte)((value >> 16) & 0xFF);
				buffer[offset++] = (byte)((value >> 8) & 0xFF);
				buffer[offset++] = (byte)(value & 0xFF);
			}
			else if (value > 0xFF || minimalLength == 2)
			{
				// two byte length, two bytes value
				buffer[offset++] = 2;	// length
				buffer[offset++] = (byte)((value >> 8) & 0xFF);
				buffer[offset++] = (byte)(value & 0xFF);
			}
			else
			{
				// single byte length, single byte value
				buffer[offset++] = 1;	// length
				buffer[offset++] = (byte)(value & 0xFF);
			}

			return offset;
		}

		/// <summary>
		/// Expects offset at the tag. It reads a 1-, 2- or 4-byte big-endian value and leaves
		/// offset on the last value byte, so the caller's increment reaches the next tag. For 05 01
		/// 80 the value is 128 and offset moves forward by 2. Any other length yields 0 but is
		/// still skipped.
		/// </summary>
		private int GetTLValue(byte[] buffer, ref int offset)
		{
			int value = 0;

			offset++;

			if (buffer[offset]== 1)
			{
				value = buffer[offset+1];
			}
			if (buffer[offset] == 2)
			{
				value = buffer[offset+1] << 8 | buffer[offset+2];
			}
			if (buffer[offset] == 4)
			{
				value = buffer[offset+1] << 24 | buffer[offset+2] << 16 | buffer[offset+3] << 8 | buffer[offset+4];
			}

			offset += buffer[offset];

			return value;
		}

		/// <summary>
		/// Writes the opening flag, reserves two format/length bytes, then writes both addresses,
		/// the control byte and a check sequence over the format through control bytes. A payload
		/// over 2047 bytes, the 11-bit length limit, returns offset with nothing written.
		/// </summary>
		private int CreateBaseFrameHeader(byte[] buffer, int offset, int payloadLength, bool segmentated, int destinationAddress, int sourceAddress, byte controlByte)
		{
			if (payloadLength > 2047)
				return offset;

			int baseOffset = offset;

			buffer[offset++] = 0x7E;	// header format type 3

			offset = EncodeAddress(buffer, offset + 2, destinationAddress);
			offset = EncodeAddress(buffer, offset, sourceAddress);

			buffer[offset++] = controlByte;

			// offset - baseOffset counts the flag, which stands in for one check byte. With
			// one-byte addresses and no payload: 6 + 0 + 1 = 7, which is 2 format + 2 address + 1
			// control + 2 FCS. A payload adds its own length plus 2 for the second check sequence.
			int frameLength = offset - baseOffset + payloadLength + 1 + (payloadLength > 0 ? 2 : 0);
			// 0xA8 sets the segmentation bit in the format byte, and the top three bits of the
			// 11-bit length go into its low bits.
			buffer[baseOffset + 1] = (byte)((segmentated ? (byte)0xA8 : (byte)0xA0) | (frameLength >> 8));
			buffer[baseOffset + 2] = (byte)(frameLength & 0xFF);

			// When a payload follows, this is the header check. Callers append the payload and a
			// second check over everything after the flag.
			ushort fcs = HdlcCrc.Calculate(buffer, baseOffset + 1, offset - baseOffset - 1);
			buffer[offset++] = (byte)(fcs & 0xFF);
			buffer[offset++] = (byte)(fcs >> 8);

			return offset;
		}

		private int AppendEndHeader(byte[] buffer, int offset)
		{
			buffer[offset++] = 0x7E;	// header format type 3

			return offset;
		}

		private int CreateInformationFrame(byte[] buffer, bool segmentated, int destinationAddress, int sourceAddress, byte recvInvokeId, byte sendInvokeId, bool poll, byte[] userInformation, int userOffset, int userLength)
		{
			// control byte encoding
			byte control = (byte)(((recvInvokeId << 5) & 0xE0) | ((sendInvokeId << 1) & 0x0E) | (poll ? 0x10 : 0x00));

			int offset = CreateBaseFrameHeader(buffer, 0, userLength, segmentated, destinationAddress, sourceAddress, control);

			// The copy length is clipped to what remains in userInformation after userOffset and
			// to the space left in buffer.
			int length = (userOffset + userLength) > userInformation.Length ? userInformation.Length - userOffset : userLength;
			length = (offset + length) > buffer.Length ? buffer.Length - offset : length;
			Array.Copy(userInformation, userOffset, buffer, offset, length);
			offset += length;
			   
			ushort fcs = HdlcCrc.Calculate(buffer, 1, offset - 1);
			buffer[offset++] = (byte)(fcs & 0xFF);
			buffer[offset++] = (byte)(fcs >> 8);

			offset = AppendEndHeader(buffer, offset);

			return offset;
		}

		/// <summary>
		/// Control 0x01 gives RR and 0x05 gives RNR, with N(R) in the top three bits. The frame
		/// carries no information field.
		/// </summary>
		private int CreateReceiveReady(byte[] buffer, int destinationAddress, int sourceAddress, byte recvInvokeId, bool poll, bool notReady)
		{
			// control byte encoding
			byte control = (byte)((notReady ? (byte)0x05 : (byte)0x01) | ((recvInvokeId << 5) & 0xE0) | (poll ? 0x10 : 0x00));

			int offset = CreateBaseFrameHeader(buffer, 0, 0, false, destinationAddress, sourceAddress, control);
			
			offset = AppendEndHeader(buffer, offset);

			return offset;
		}

		/// <summary>
		/// The information field is 0x81 0x80, a group length, then four parameters, with both
		/// window sizes forced to 4 bytes. With the defaults, the group is 05 01 80, 06 01 80, 07
		/// 04 00 00 00 01 and 08 04 00 00 00 07, so the group length is 18. With poll, the control
		/// byte is 0x93.
		/// </summary>
		private int CreateSetNormalResponseMode(byte[] buffer, int destinationAddress, int sourceAddress, bool poll, int maxInfoLengthTx, int maxInfoLengthRx, int windowSizeTx, int windowSizeRx)
		{
			// negotiation params
			byte[] negParams = new byte[128];
			int negParamsOffset = 0;

			negParams[negParamsOffset++] =(byte)0x81;	// format id
			negParams[negParamsOffset++] =(byte)0x80;	// group id
			negParams[negParamsOffset++] =(byte)0x00;	// negotiation params length (count to fill later)

			negParamsOffset = EncodeTLV(negParams, negParamsOffset, (byte)0x05, -1, maxInfoLengthTx);	// maximum information lenghth field length transmit
			negParamsOffset = EncodeTLV(negParams, negParamsOffset, (byte)0x06, -1, maxInfoLengthRx);	// maximum information lenghth field length receive
			negParamsOffset = EncodeTLV(negParams, negParamsOffset, (byte)0x07, 4, windowSizeTx); // receive window size transmit
			negParamsOffset = EncodeTLV(negParams, negParamsOffset, (byte)0x08, 4, windowSizeRx); // receive window size receive

			negParams[2] = (byte)(negParamsOffset - 3);	// negotiation params length

			// control byte encoding
			byte control = (byte)(0x83 | (poll ? (byte)0x10 : (byte)0x00));

			int offset = CreateBaseFrameHeader(buffer, 0, negParamsOffset, false, destinationAddress, sourceAddress, control);

			Array.Copy(negParams, 0, buffer, offset, negParamsOffset);
			offset += negParamsOffset;

			ushort fcs = HdlcCrc.Calculate(buffer, 1, offset - 1);
			buffer[offset++] = (byte)(fcs & 0xFF);
			buffer[offset++] = (byte)(fcs >> 8);

			offset = AppendEndHeader(buffer, offset);

			return offset;
		}

        /// <summary>
        /// The DISC control byte is 0x43, or 0x53 with poll. The frame carries no information
        /// field.
        /// </summary>
        private int CreateDisconnect(byte[] buffer, int destinationAddress, int sourceAddress, bool poll)
		{
			// control byte encoding
			byte control = (byte)(0x43 | (poll ? 0x10 : 0x00));

			int offset = CreateBaseFrameHeader(buffer, 0, 0, false, destinationAddress, sourceAddress, control);
			
			offset = AppendEndHeader(buffer, offset);

			return offset;
		}

		static readonly int MAX_FRAME_HEADER_SIZE = 17;

		/// <summary>
		/// Returns the 11-bit length from the low three bits of the format byte plus the next byte.
		/// The length counts from the format byte to the last check byte.
		/// </summary>
		private int GetFrameLength(byte[] buffer, int offset)
		{
			return ((buffer[offset+1] & 0x07) << 8) | buffer[offset + 2];
		}
		private HdlcFrameType GetFrameType(byte controlByte)
		{
			// unifies the P/F bit
			HdlcFrameType frameType = HdlcFrameType.Unknown;
			if ((controlByte & 0x01) == 0x01)
			{
				switch(controlByte & 0x0F)
				{
					case 0x02:
					case 0x04:
					case 0x06:
						break;
					case 0x01:
						frameType = HdlcFrameType.ReceiveReady;
						break;
					case 0x03:
						switch (controlByte & 0xE0)
						{
							case 0x80:
								frameType = HdlcFrameType.SetNormalResponseMode;
								break;
							case 0x40:
								frameType = HdlcFrameType.Disconnect;
								break;
							case 0x60:
								frameType = HdlcFrameType.UnnumberedAck;
								break;
							case 0x00:
								frameType = HdlcFrameType.UnnumberedInformation;
								break;
						}
						break;
					case 0x05:
						frameType = HdlcFrameType.ReceiveNotReady;
						break;
					case 0x07:
						frameType = HdlcFrameType.FrameRejectResponse;
						break;
					case 0x0F:
						frameType = HdlcFrameType.DisconnectedMode;
						break;
				}
			}
			else
			{
				frameType = HdlcFrameType.Information;
			}
			return frameType;
		}

		/// <summary>
		/// Skips two addresses, each ending at a byte with bit 0 set, and returns the index of the
		/// control byte. For 7E A0 07 03 03 93 this returns 5.
		/// </summary>
		private int GetFrameControlPosition(byte[] buffer, int offset)
		{
			int position = offset + 3;
			int end = GetFrameLength(buffer, offset);
			while (position < end && ((buffer[position++] & 0x01) == 0)) ;
			while (position < end && ((buffer[position++] & 0x01) == 0)) ;
			return position;
		}

		/// <summary>
		/// Accepts a header that starts with 0x7E and a format byte whose high nibble is 0xA.
		/// ReceiveFrame passes exactly three bytes, so frameType stays Unknown here and is set
		/// later from the control byte.
		/// </summary>
		public bool GetFrameInfo(byte[] buffer, int offset, int length, ref int frameLength, ref bool segmentated, ref HdlcFrameType frameType)
		{
			if ((length - offset) <= 3 && (buffer[offset] == 0x7E) && ((buffer[offset + 1] & 0xF0) == 0xA0))
			{
				frameLength = GetFrameLength(buffer, offset);
				segmentated = ((buffer[offset + 1] & 0x10)) == 0x10;
				frameType = HdlcFrameType.Unknown;
				if (length > 3)
				{
					byte control = buffer[GetFrameControlPosition(buffer, offset)];
					frameType = GetFrameType(control);
				}
				return true;
			}
			return false;
		}

		public int ReceiveFrame(int destinationAddress, ref HdlcFrameType frameType)
		{
			if (m_ClientChannel.ReadBlock(m_WorkBufferReadSegment, 0, 3, m_ReadTimeout) >= 3)
			{
				int frameLength = 0;
				bool segmentated = false;
				frameType = HdlcFrameType.Unknown;
				if (GetFrameInfo(m_WorkBufferReadSegment, 0, 3, ref frameLength, ref segmentated, ref frameType))
				{
					// The length field excludes both flags, so two is added to get the total byte
					// count from the opening flag to the closing flag.
					frameLength += 2;
					
					int offset = 3;

					// The budget drops by 10 on every pass whether or not data arrived, so the
					// loop runs at most 500 times. It sleeps only on empty reads.
					int timeout = 5000;

					while ((timeout > 0) && (offset < frameLength))
					{
						int read = m_ClientChannel.Read(m_WorkBufferReadSegment, offset, Math.Min(frameLength, m_WorkBufferReadSegment.Length) - offset);
						if (read == 0)
						{
							Thread.Sleep(10);
						}
						timeout -= 10;
						offset += read;
					}

					if (offset == frameLength)
					{
						int controlPosition = GetFrameControlPosition(m_WorkBufferReadSegment, 0);
						// The first check follows the control byte, low byte first, and covers the
						// bytes from the format byte through the control byte.
						ushort fcs = (ushort)((m_WorkBufferReadSegment[controlPosition+2] << 8) | m_WorkBufferReadSegment[controlPosition+1]);
						
						if (fcs == HdlcCrc.Calculate(m_WorkBufferReadSegment, 1, controlPosition))
						{
							bool verified = true;

							frameType = GetFrameType(m_WorkBufferReadSegment[controlPosition]);

							// When an information field is present, the final check sits just
							// before the closing flag and covers everything after the opening
							// flag.
							if (frameLength > (controlPosition + 3))
							{
								// also check hcs
								ushort hcs = (ushort)((m_WorkBufferReadSegment[frameLength-2] << 8) | m_WorkBufferReadSegment[frameLength-3]);
								if (hcs != HdlcCrc.Calculate(m_WorkBufferReadSegment, 1, frameLength - 4))
								{
									verified = false;
								}
							}

							if (verified)
							{
								switch (frameType)
								{
									case HdlcFrameType.Information:
										// The peer's N(S), in bits 1 to 3, must equal
										// m_RecvInvokeId. Only then is its N(R), in bits 5 to 7,
										// adopted as m_SendInvokeId.
										byte invokeId = (byte)(m_WorkBufferReadSegment[controlPosition] >> 5);
										byte receiveInvokeId = (byte)((m_WorkBufferReadSegment[controlPosition] >> 1) & 0x07);
										verified = receiveInvokeId == m_RecvInvokeId;
										if (verified)
										{
											m_SendInvokeId = invokeId;
										}
										break;
									case HdlcFrameType.ReceiveReady:
										break;
									case HdlcFrameType.ReceiveNotReady:
										break;
								}

								if (verified)
								{
									return GetFrameLength(m_WorkBufferReadSegment, 0);
								}
							}
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Receives frames and joins their information fields into one frame in m_WorkBufferRead.
		/// The first frame's header is kept, with zero placeholders for the check bytes. The loop
		/// ends on a failed receive or when the stored control byte has 0x10 set or the stored
		/// format byte lacks the segmentation bit.
		/// </summary>
		public int ReceiveFrameSegmented(int destinationAddress, ref HdlcFrameType frameType)
		{
			int total = 0;
			int offset = 0;
			bool isFirstSegment = false;

			do
			{
				int length = ReceiveFrame(destinationAddress, ref frameType);
				if (length == 0)
					break;

				int controlPosition = GetFrameControlPosition(m_WorkBufferReadSegment, 0);

				int headerLength = controlPosition + 3;
				// The length field counts from the format byte, while headerLength indexes from
				// the flag. A length of 30 with control at 5 gives 30 - 1 - 8 = 21 information
				// bytes.
				int segmentLength = GetFrameLength(m_WorkBufferReadSegment, 0) - 1 - headerLength;
				// Refuses any segment that would run past m_WorkBufferRead, and returns 0 instead.
				if (segmentLength < 0 || (offset == 0 ? headerLength : offset) + segmentLength + 3 > m_WorkBufferRead.Length)
					return 0;

				if (offset == 0)
				{
					offset = controlPosition + 1;

					Array.Copy(m_WorkBufferReadSegment, 0, m_WorkBufferRead, 0, offset);
					m_WorkBufferRead[offset++] = 0x00;	// place holder for hcs
					m_WorkBufferRead[offset++] = 0x00;	// place holder for fcs
				}

				Array.Copy(m_WorkBufferReadSegment, headerLength, m_WorkBufferRead, offset, segmentLength);
				offset += segmentLength;

				isFirstSegment = ((m_WorkBufferRead[controlPosition] & 0x10) == 0x10) || ((m_WorkBufferRead[1] & 0x08) == 0x00);

			} while (!isFirstSegment);

			// Appends zero check bytes and the closing flag, then rewrites the format bytes with
			// the length excluding both flags and with the segmentation bit cleared. The check
			// sequences are not recomputed, so this frame is only parsed, never verified.
			if (offset > 0)
			{
				m_WorkBufferRead[offset++] = 0x00;
				m_WorkBufferRead[offset++] = 0x00;
				m_WorkBufferRead[offset++] = 0x7E;

				m_WorkBufferRead[1] = (byte)(0xA0 | (((offset - 2) >> 8) & 0x07));
				m_WorkBufferRead[2] = (byte)((offset - 2) & 0xFF);

				total = GetFrameLength(m_WorkBufferRead, 0);
			}

			return total;
		}
        
		public int HandleInformationFrame(int destinationAddress, int sourceAddress, bool poll, byte[] userInformation, int userLength)
		{
			if (m_ClientChannel != null)
			{
				int offset = 0;
				int retry = 0;

				m_ClientChannel.ClearInput();

				while ((offset < userLength) && (retry < 3))
				{
					// This is true while more than m_MaxInfoLengthTx bytes remain. It selects a
					// full-size segment and sets the segmentation bit on that frame.
					bool isLastSegment = (userLength - offset) > m_MaxInfoLengthTx;
					int segmentLength = isLastSegment ? m_MaxInfoLengthTx : userLength - offset;
					int frameLength = CreateInformationFrame(m_WorkBuffer, isLastSegment, destinationAddress, sourceAddress, m_RecvInvokeId, m_SendInvokeId, poll, userInformation, offset, segmentLength);
					if (frameLength > 0)
					{
						m_ClientChannel.Write(m_WorkBuffer, 0, frameLength);
						m_SendInvokeId++;
					}
					offset += segmentLength;
				}

				HdlcFrameType frameType = HdlcFrameType.Unknown;

				int length = ReceiveFrameSegmented(destinationAddress, ref frameType);
				if (length > 0)
				{
					int headerLength = GetFrameControlPosition(m_WorkBufferRead, 0) + 3;
					// Uses the same length arithmetic as ReceiveFrameSegmented: the length field
					// minus 1 minus the offset of the information field.
					int userRxLength = length - 1 - headerLength;

					if (userRxLength < 0 || userRxLength > userInformation.Length || headerLength + userRxLength > m_WorkBufferRead.Length)
						return 0;

					Array.Copy(m_WorkBufferRead, headerLength, userInformation, 0, userRxLength);

					// m_SendInvokeId was taken from the peer's N(R) when the reply was verified.
					// Copying it here sets the sequence number the next reply must carry.
					m_RecvInvokeId = m_SendInvokeId;

					return userRxLength;
				}
			}
			
			return 0;
		}

        /// <summary>
        /// Sends an RR or RNR frame and reads nothing back. It always returns 0.
        /// </summary>
        public int HandleReceiveReady(int destinationAddress, int sourceAddress, byte recvInvokeId, bool poll, bool notReady)
        {
			if (m_ClientChannel != null)
			{
				int txLength = CreateReceiveReady(m_WorkBuffer, destinationAddress, sourceAddress, recvInvokeId, poll, notReady);
				if (txLength > 0)
				{
					m_ClientChannel.ClearInput();
					m_ClientChannel.Write(m_WorkBuffer, 0, txLength);
				}
			}
			
			return 0;
		}

        /// <summary>
        /// Resets both sequence counters, then sends SNRM. Without poll it reports success without
        /// reading. With poll it needs a UA reply, and any negotiation parameters found in the UA
        /// overwrite the four stored settings. Any UA counts as success, even one without
        /// parameters.
        /// </summary>
        public bool HandleSetNormalResponseMode(int destinationAddress, int sourceAddress, bool poll)
        {
			if (m_ClientChannel != null)
			{
				int length = CreateSetNormalResponseMode(m_WorkBuffer, destinationAddress, sourceAddress, poll, m_MaxInfoLengthTx, m_MaxInfoLengthRx, m_WindowSizeTx, m_WindowSizeRx);
				if (length > 0)
				{
					m_RecvInvokeId = 0;
					m_SendInvokeId = 0;
					m_ClientChannel.ClearInput();
					m_ClientChannel.Write(m_WorkBuffer, 0, length);
					if (!poll)
					{
						// no check for response
						return true;
					}

					HdlcFrameType frameType = HdlcFrameType.Unknown;

					int rxLength = ReceiveFrameSegmented(destinationAddress, ref frameType);

					if (rxLength > 0 && frameType == HdlcFrameType.UnnumberedAck)
					{
						int headerLength = GetFrameControlPosition(m_WorkBufferRead, 0) + 3;
						int userLength = rxLength - 3 - headerLength;
						if (userLength >= 3)
						{
							if ((m_WorkBufferRead[headerLength] == 0x81) && (m_WorkBufferRead[headerLength + 1] == 0x80))
							{
								byte groupLength = m_WorkBufferRead[headerLength + 3];

								// Moves past 0x81, 0x80 and the group length byte to the first
								// parameter tag.
								headerLength += 3;

								// GetTLValue leaves the index on the last value byte, and the
								// increment below moves to the next tag. Unknown bytes are stepped
								// over one at a time.
								while (headerLength < rxLength - 3)
								{
									switch (m_WorkBufferRead[headerLength])
									{
										case 0x05:
											m_MaxInfoLengthTx = GetTLValue(m_WorkBufferRead, ref headerLength);
											break;
										case 0x06:
											m_MaxInfoLengthRx = GetTLValue(m_WorkBufferRead, ref headerLength);
											break;
										case 0x07:
											m_WindowSizeTx = GetTLValue(m_WorkBufferRead, ref headerLength);
											break;
										case 0x08:
											m_WindowSizeRx = GetTLValue(m_WorkBufferRead, ref headerLength);
											break;
									}
									headerLength++;
								}
							}
						}
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Sends DISC. With poll, it reads a single frame without reassembly and succeeds only on a
        /// UA or DM reply.
        /// </summary>
        public bool HandleDisconnect(int destinationAddress, int sourceAddress, bool poll)
        {
			if (m_ClientChannel != null)
			{
				int length = CreateDisconnect(m_WorkBuffer, destinationAddress, sourceAddress, poll);
				if (length > 0)
				{
					m_ClientChannel.ClearInput();
					m_ClientChannel.Write(m_WorkBuffer, 0, length);
					if (!poll)
					{
						// no check for response
						return true;
					}

					HdlcFrameType frameType = HdlcFrameType.Unknown;

					int rxLength = ReceiveFrame(destinationAddress, ref frameType);
					if (rxLength > 0)
					{
						return ((frameType == HdlcFrameType.UnnumberedAck) || (frameType == HdlcFrameType.DisconnectedMode));
					}
				}
			}
			return false;
		}


	}
}
