/*
 * Builds DLMS/COSEM application requests in m_WorkBuffer and exchanges them with a meter through
 * the Hdlc layer. Hdlc frames and sends the request, then copies the reply back into the same
 * buffer. The expected order is: set Channel, call Open (SNRM handshake, then the AARQ association
 * request), call Get or GetNumericValue as often as needed, then call Release. When a Get fails,
 * its error details are kept in DataAccessResult, StateError and ServiceError. These are never
 * reset on success, so they only describe the most recent failure. GetNumericValue turns the typed
 * value bytes of a GET reply into a double.
 */
using System;
using System.Text;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
    /// <summary>
    /// Native Implementation of COSEM (Companion Specification for Energy Metering) application layer.
    /// </summary>
    internal class CosemHdlc
    {
		/// <summary>
		/// This Hdlc instance holds the channel and the frame sequence counters for the whole
		/// association, so it is created once and never replaced.
		/// </summary>
		private Hdlc m_HdlcLayer = new Hdlc();

		/// <summary>
		/// Client address used as the HDLC source address in every frame this class sends.
		/// </summary>
		private int m_SourceAddress = 1;
		
		/// <summary>
		/// m_WorkBuffer carries both the request and, after HandleInformationFrame returns, the
		/// reply. Any request data is overwritten by the response.
		/// </summary>
		private byte[] m_WorkBuffer = new byte[2048];
		/// <summary>
		/// Receives the raw value bytes for GetNumericValue. Get is given this 2048-byte array by
		/// ref and fills it from index 0.
		/// </summary>
		private byte[] m_WorkBufferRead = new byte[2048];

		/// <summary>
		/// These start at fixed values and are overwritten only on the error paths of Get, so read
		/// them only after Get returns Error or Exception.
		/// </summary>
		private DataAccessResult m_DataAccessResult = DataAccessResult.otherReason;
		private StateError m_StateError = StateError.ServiceUnknown;
		private ServiceError m_ServiceError = ServiceError.OperationNotPossible;
		
		public DataAccessResult DataAccessResult
		{
			get
			{
				return m_DataAccessResult;
			}
		}

		public StateError StateError
		{
			get
			{
				return m_StateError;
			}
		}

		public ServiceError ServiceError
		{
			get
			{
				return m_ServiceError;
			}
		}

		public IClientDataUpdateChannel Channel
		{
			get
			{
				if (m_HdlcLayer == null) return null;
				return m_HdlcLayer.Channel;
			}
			set
			{
				if (m_HdlcLayer != null) m_HdlcLayer.Channel = value;
			}
		}

		/// <summary>
		/// Appends a fixed 14-byte xDLMS InitiateRequest body and returns the offset after it.
		/// Open's 0xBE block declares length 0x10, which is 16: the two bytes 0x04 0x0E plus these
		/// 14 bytes.
		/// </summary>
		private int BuildxDLMSInitiate(byte[] buffer, int offset)
		{
			buffer[offset++] =0x01; // conformance tag
			buffer[offset++] =0x00; // conformance length
			buffer[offset++] =0x00; // conformance count
			buffer[offset++] =0x00; // conformance unused bits
			buffer[offset++] =0x06; // conformance DLMS version
			buffer[offset++] =0x5F; // conformance service tag 1
			buffer[offset++] =0x1F; // conformance service tag 2
			buffer[offset++] =0x04; // conformance service length
			buffer[offset++] =0x00; // conformance service
			buffer[offset++] =0x1C; // conformance service
			buffer[offset++] =0x1E; // conformance service
			buffer[offset++] =0x3D; // conformance service
			buffer[offset++] =0x00; // client max PDU size
			buffer[offset++] =0x00; // client max PDU size
			return offset;
		}

		/// <summary>
		/// Writes the tag, and for a byte[] value also a one-byte length and the bytes, stopping at
		/// the end of the buffer. Any other value type writes only the tag. The length is cast to
		/// byte, so 300 elements are written as 44.
		/// </summary>
		private int EncodeValue(byte[] buffer, int offset, byte tag, object value)
		{
			buffer[offset++] = tag;
			
			if (value.GetType() == typeof(byte[]))
			{
				byte[] values = (byte[])value;
				buffer[offset++] = (byte)values.Length;
				for (int i = 0; (i < values.Length) && (offset < buffer.Length); i++)
				{
					buffer[offset++] = values[i];
				}
			}
			
			return offset;
		}

		/// <summary>
		/// Sends SNRM first and builds the AARQ only if the HDLC handshake succeeds. It returns
		/// true when the AARQ reply carries at least one byte, and the reply content is not
		/// inspected here.
		/// </summary>
		public bool Open(int destinationAddress, bool lowLevelAuth, string password)
		{
			if (m_HdlcLayer == null) return false;

			if (m_HdlcLayer.HandleSetNormalResponseMode(destinationAddress, m_SourceAddress, true))
			{
				int offset = 0;
				int userNetLength = 0;

    			m_WorkBuffer[offset++] = 0xE6;	// Destination LSAP
    			m_WorkBuffer[offset++] = 0xE6;	// Source LSAP
    			m_WorkBuffer[offset++] = 0x00;	// LLC Quality of Service
    			
    			m_WorkBuffer[offset++] = 0x60;	// AARQ TAG
				// Remembers where the AARQ length byte sits, so it can be patched once the full
				// request size is known.
				userNetLength = offset;
				m_WorkBuffer[offset++] = 0x00;	// AARQ length
				
				m_WorkBuffer[offset++] = 0xA1;	// Application Context TAG
				m_WorkBuffer[offset++] = 0x09;	// Application Context length
				m_WorkBuffer[offset++] = 0x06;
				m_WorkBuffer[offset++] = 0x07;
				m_WorkBuffer[offset++] = 0x60;
				m_WorkBuffer[offset++] = 0x85;
				m_WorkBuffer[offset++] = 0x74;
				m_WorkBuffer[offset++] = 0x05;
				m_WorkBuffer[offset++] = 0x08;
				m_WorkBuffer[offset++] = 0x01;
				m_WorkBuffer[offset++] = 0x01;
				
				// When lowLevelAuth is true, password must be non-null because its Length is read.
				if (lowLevelAuth)
				{
					m_WorkBuffer[offset++] = 0x8A;	// Mechanism TAG
					m_WorkBuffer[offset++] = 0x02;	// Mechanism length
					m_WorkBuffer[offset++] = 0x07;
					m_WorkBuffer[offset++] = 0x80;
					
					m_WorkBuffer[offset++] = 0x8B;	// Mechanism name TAG
					m_WorkBuffer[offset++] = 0x07;	// Mechanism name length
					m_WorkBuffer[offset++] = 0x60;
					m_WorkBuffer[offset++] = 0x85;
					m_WorkBuffer[offset++] = 0x74;
					m_WorkBuffer[offset++] = 0x05;
					m_WorkBuffer[offset++] = 0x08;
					m_WorkBuffer[offset++] = 0x02;
					m_WorkBuffer[offset++] = 0x01;
					
					m_WorkBuffer[offset++] = 0xAC;	// Mechanism password TAG
					// The length covers the inner tag, the inner length byte and the password.
					// ASCII encoding gives one byte per character, so password.Length matches the
					// number of bytes copied.
					m_WorkBuffer[offset++] = (byte)(2 + password.Length);	// Mechanism password length
					
					m_WorkBuffer[offset++] = 0x80;
					m_WorkBuffer[offset++] = (byte)password.Length;
					
					byte[] passwordBytes = Encoding.ASCII.GetBytes(password);
					for (int i = 0; i < passwordBytes.Length; i++)
					{
						m_WorkBuffer[offset++] = passwordBytes[i];
					}
				}
				
				m_WorkBuffer[offset++] = 0xBE;	// Header/xDLMS Initiate TAG
				m_WorkBuffer[offset++] = 0x10;	// Header/xDLMS Initiate length
				m_WorkBuffer[offset++] = 0x04;
				m_WorkBuffer[offset++] = 0x0E;
				
				offset = BuildxDLMSInitiate(m_WorkBuffer, offset);

				// The length covers everything after the length byte. Without authentication: the
				// length byte is at 4, the application context adds 11 bytes, the 0xBE block 4 and
				// the initiate 14, so offset ends at 34 and the length is 34 - 4 - 1 = 29.
				m_WorkBuffer[userNetLength] = (byte)(offset - userNetLength - 1);
				
				int read = m_HdlcLayer.HandleInformationFrame(destinationAddress, m_SourceAddress, true, m_WorkBuffer, offset);
				return (read > 0);
			}
			return false;
		}

        public bool Release(int destinationAddress)
		{
			if (m_HdlcLayer == null) return false;
			return m_HdlcLayer.HandleDisconnect(destinationAddress, m_SourceAddress, true);
		}

		/// <summary>
		/// Builds a normal GET request for one attribute and parses the reply from the same buffer.
		/// It returns Ok with the value bytes, Error with the data access result, Exception with
		/// state and service errors, or Timeout for anything else.
		/// </summary>
		public Result Get(int destinationAddress, ClassId classId, string objectId, int attribute, ref byte[] rawValue, ref int rawValueLength)
		{
			int offset = 0;
			
			m_WorkBuffer[offset++] = 0xE6;	// Destination LSAP
			m_WorkBuffer[offset++] = 0xE6;	// Source LSAP
			m_WorkBuffer[offset++] = 0x00;	// LLC DLMS Quality of Service
			m_WorkBuffer[offset++] = 0xC0;	// Get request
			m_WorkBuffer[offset++] = 0x01;	// Invoke ID and Priority
			m_WorkBuffer[offset++] = 0x81;	// Get request type
			
			int classIdentifier = (int)classId;
			// The class id goes out as two bytes, high byte first, so a class value of 3 becomes
			// 0x00 0x03.
			m_WorkBuffer[offset++] = (byte)(classIdentifier >> 8);
			m_WorkBuffer[offset++] = (byte)(classIdentifier & 0xFF);
			
			// Each dot-separated part becomes one byte, and a non-numeric part becomes 0xFF.
			// "1.0.1.8.0.255" gives six bytes. The number of parts is not checked, so it sets the
			// request length.
			string[] parts = objectId.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				try
				{
					m_WorkBuffer[offset] = (byte)XmlConvert.ToInt32(parts[i]);
				}
				catch
				{
					m_WorkBuffer[offset] = 0xFF;
				}
				offset++;
			}

			// Only the low byte of attribute is sent. The zero byte after it ends the request
			// without an access selector.
			m_WorkBuffer[offset++] = (byte)(attribute & 0xFF);
			m_WorkBuffer[offset++] = 0;

			int response = m_HdlcLayer.HandleInformationFrame(destinationAddress, m_SourceAddress, true, m_WorkBuffer, offset);
			
			// response is the number of reply bytes now in m_WorkBuffer. Bytes 0 to 2 must be the
			// LLC header E6 E7 00, and byte 3 selects the PDU type.
			if (response >= 4)
			{
				if ((m_WorkBuffer[0] == 0xE6) && (m_WorkBuffer[1] == 0xE7) && (m_WorkBuffer[2] == 0x00))
				{
					CosemPduChoice pduChoice = (CosemPduChoice)(m_WorkBuffer[3]);
					switch (pduChoice)
					{
						case CosemPduChoice.getResponse:

							int getResponseChoice = m_WorkBuffer[4];
							// Only response type 0x01 is decoded. Any other type breaks out and
							// ends as Timeout.
							switch (getResponseChoice)
							{
								case 0x01:

									byte invokeIdAndPriority = m_WorkBuffer[5];
									byte result = m_WorkBuffer[6];
									if (result == 0)
									{
										// Value bytes start at index 7. The copy stops at the end
										// of rawValue, but rawValueLength still reports the full
										// response - 7.
										for (int i = 0; (i < response - 7) && (i < rawValue.Length); i++)
										{
											rawValue[i] = m_WorkBuffer[i + 7];
										}
										rawValueLength = response - 7;
										return Result.Ok;
									}
									else
									{
										// A non-zero result byte means byte 7 holds the data
										// access result code.
										m_DataAccessResult = (DataAccessResult)m_WorkBuffer[7];
										return Result.Error;
									}
							}
							break;

						case CosemPduChoice.exceptionResponse:
							m_StateError = (StateError)m_WorkBuffer[4];
							m_ServiceError = (ServiceError)m_WorkBuffer[5];
							return Result.Exception;
					}
				}
			}
			// Timeout also covers short replies, a wrong LLC header and unknown PDU types, not
			// only a missing reply.
			return Result.Timeout;
		}
		
		/// <summary>
		/// Byte 0 of the value is the type tag and the following bytes are big-endian. On
		/// little-endian hosts they are reversed in place before BitConverter reads them. For
		/// example, LongUnsigned bytes 0x01 0x2C give 300. Any non-numeric tag returns
		/// Result.DataType with value left at 0.
		/// </summary>
		public Result GetNumericValue(int destinationAddress, ClassId classId, string objectId, int attribute, out double value)
		{
			value = 0;

			int rawValueLength = 0;

			Result result = Get(destinationAddress, classId, objectId, attribute, ref m_WorkBufferRead, ref rawValueLength);

			if (result == Result.Ok)
			{
				DataType dataType = (DataType)m_WorkBufferRead[0];
				switch (dataType)
				{
					case DataType.Integer:
					case DataType.Unsigned:
						// The casts decide the sign: byte 0xFF reads as -1 for Integer and 255 for
						// Unsigned.
						value = (dataType == DataType.Integer) ? (sbyte)m_WorkBufferRead[1] : m_WorkBufferRead[1];
						break;
					case DataType.Long:
					case DataType.LongUnsigned:
						if (BitConverter.IsLittleEndian)
							Array.Reverse(m_WorkBufferRead, 1, 2);
						value = (dataType == DataType.LongUnsigned) ? BitConverter.ToUInt16(m_WorkBufferRead, 1) : BitConverter.ToInt16(m_WorkBufferRead, 1);
						break;
					case DataType.DoubleLong:
					case DataType.DoubleLongUnsigned:
						if (BitConverter.IsLittleEndian)
							Array.Reverse(m_WorkBufferRead, 1, 4);
						// The unsigned value is widened to double explicitly, so readings above
						// int.MaxValue stay positive.
						value = (dataType == DataType.DoubleLongUnsigned) ? (double)BitConverter.ToUInt32(m_WorkBufferRead, 1) : BitConverter.ToInt32(m_WorkBufferRead, 1);
						break;
					case DataType.Float32:
						if (BitConverter.IsLittleEndian)
							Array.Reverse(m_WorkBufferRead, 1, 4);
						value = BitConverter.ToSingle(m_WorkBufferRead, 1);
						break;
					case DataType.Float64:
						if (BitConverter.IsLittleEndian)
							Array.Reverse(m_WorkBufferRead, 1, 8);
						value = BitConverter.ToDouble(m_WorkBufferRead, 1);
						break;
					default:
						result = Result.DataType;
						break;
				}
			}

			return result;
		}
    }
}
