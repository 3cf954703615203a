/*
 * Reads and writes controller variables by building binary request frames, sending them on the
 * associated channel, then checking and decoding the replies into the variables' runtime values.
 * UpdateItem and WriteItem are the entry points. They open the channel when needed, and
 * BuildTelegram lays out a read or write frame, prefixed by a 6-byte sequence header when the
 * channel is the UDP type. A reply then passes through CheckResponse and ResponseHoldsValue before
 * ParseValue stores it. The two 256-byte buffers, the sequence counter and the UDP retry state are
 * instance fields used by every call with no locking, so concurrent calls on one instance would
 * share them. AssociatedChannel must be set before any call that touches the channel, and
 * DriverParameters or LoadFromXML before any request, since retry counts and timeouts are read
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco
{
  /// <summary>
  /// Summary description for TecoDriver.
  /// </summary>	
  public class TecoDriver : IClientUpdatesDriver
  {
      /// <summary>
      /// Async support is nominal: SupportsAsync is false and cancellation does nothing.
      /// UpdateItemAsync and WriteItemAsync run the synchronous methods to completion and then
      /// return an already finished task.
      /// </summary>
      public void CancelAllAsyncOperations() { }
      public bool SupportsAsync => false;
      public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
      public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
      public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new TecoDriverParameters();
      public string DefaultName => "tecoDriver";
      /// <summary>
      /// ReadFrom and WriteTo route the persisted settings through LoadFromXML and SaveToXML.
      /// </summary>
      public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
      public System.Guid TypeId => DriverGUID;
      public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
    /// <summary>
    /// Returned by both TypeId and DriverGuid.
    /// </summary>
    public static readonly Guid DriverGUID = new Guid("B7DD93F4-4544-4702-8155-2A931F978A73");

#region Link to JalmeDor
    /// <summary>
    /// Set only through AssociatedChannel; every request path dereferences it without a null check,
    /// so the channel must be assigned first.
    /// </summary>
    private IClientDataUpdateChannel m_ClientChannel;
    /// <summary>
    /// Kept only for GetRelatedItems and replaced by each RegisterData call.
    /// </summary>
    private UpdaterItemsList m_RegisteredItems;
    /// <summary>
    /// Request frames are built into m_WriteBuffer and replies accumulate in m_ReadBuffer. Both are
    /// reused by every call, so the read buffer holds the last reply, which ParseValue decodes in
    /// place.
    /// </summary>
    private byte[] m_WriteBuffer;
    private byte[] m_ReadBuffer;
    /// <summary>
    /// True when the assigned channel's GUID matches the one compared in AssociatedChannel. It
    /// switches framing, timeouts and read strategy between the UDP path and the serial path.
    /// </summary>
    private bool mUdpTransport;
#endregion

    /// <summary>
    /// Written as byte 5 of every request frame, right after the unit address.
    /// </summary>
    private byte mPcAddress = 0x7E;
    /// <summary>
    /// Sequence counter for UDP headers, incremented before use and wrapping as a ushort: ids run
    /// 0xFFFB, 0xFFFC ... 0xFFFF, 0, 1. WriteItem and UpdateUdpChannel both advance it, and
    /// CheckSequenceId compares replies against its current value.
    /// </summary>
    private ushort mUdpSequence = 0xFFFA;
    /// <summary>
    /// While false, UpdateUdpChannel keeps retrying the same request id. It returns to true on a
    /// matched reply, when attempts run out, and in RegisterData.
    /// </summary>
    private bool mUdpFirstRun = true;
    /// <summary>
    /// Attempts left for the pending UDP read; reloaded from NumberOfRequestAttempts whenever a new
    /// sequence id is taken.
    /// </summary>
    int mUdpCountOfReadAttempts;

    /// <summary>
    /// Stays null until DriverParameters or LoadFromXML assigns it. Only SaveToXML creates defaults
    /// on its own, and the request paths read it directly.
    /// </summary>
    private TecoDriverParameters m_DriverParameters = null;


    /// <summary>
    /// Static scratch array that ParseValue uses to reassemble a float; it is shared by every
    /// driver instance.
    /// </summary>
    private static byte[] m_FloatConversionBuffer = new byte[4];

    /// <summary>Конструктор класса</summary>
    public TecoDriver()
    {
      m_WriteBuffer = new byte[256];
      m_ReadBuffer = new byte[256];
    }

    #region IDataUpdatingDriver Members

    /// <summary>Реализация интерфейса IDataUpdatingDriver.UpdateItem</summary>
    /// <param name="item_to_update">Параметр интерфейса IDataUpdatingDriver.UpdateItem</param>
    public void UpdateItem(UpdaterItem item_to_update)
    {
      // Any exception is logged to the channel monitor and reported through OnCommunicationError
      // instead of propagating to the caller. Input is not cleared on that path.
      try
      {
        // If the updating driver has no Channel associated, strange things will probably happen - it's here on purpose.
        if (!m_ClientChannel.Opened)
        {
          m_ClientChannel.Open();
        }

        bool result_ok = false;

        // The UDP path may return true without a value while its retry budget lasts (see
        // UpdateUdpChannel), so over UDP an error is reported here only once its attempts are
        // spent.
        if (mUdpTransport)
          result_ok = UpdateUdpChannel(item_to_update);
        else
          result_ok = UpdateSerialChannel(item_to_update);

        // Failure is logged unconditionally, unlike the per-attempt messages that need
        // PortMonitorActive. Clearing input drops any late reply so it is not taken as the answer
        // to the next request.
        if (result_ok == false)
        {
          m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: CommError.'" + item_to_update.CommVariable.Name + "'"));

          // Communication has failed - launch the communication error event
          if (this.OnCommunicationError != null)
            OnCommunicationError(this, item_to_update);

          m_ClientChannel.ClearInput();
        }
      }
      catch (Exception e)
      {
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem - Exception '" + e.Message + "'"));

        if (this.OnCommunicationError != null)
          OnCommunicationError(this, item_to_update);
      }
    }


    /// <summary>Реализация интерфейса IDataUpdatingDriver.WriteItem</summary>
    /// <param name="item_to_write">Параметр интерфейса IDataUpdatingDriver.WriteItem</param>
    public bool WriteItem(UpdaterItem item_to_write)
    {
      try
      {
        // If the updating driver has no Channel associated, strange things will probably happen - it's here on purpose.
        if (!m_ClientChannel.Opened)
        {
          m_ClientChannel.Open();
        }

        // Items without a TecoAddress skip the whole exchange and fall through to return false
        // without raising OnCommunicationError.
        TecoAddress addr = item_to_write.CommVariable.CommunicationParameters as TecoAddress;

        if (addr != null)
        {
          int attempts = m_DriverParameters.NumberOfRequestAttempts;

          // One id is taken per write and reused on every retry, so repeated attempts carry the
          // same header; reads then compare replies against this advanced counter.
          ushort seqId = (ushort) ++mUdpSequence;

          // Let amount of retries be the driver parameters number
          for(;attempts > 0;--attempts)
          {
            // Attempt numbers count up from 1: with 3 attempts, the attempts variable goes 3, 2, 1
            // and the message shows 1, 2, 3.
            if( m_ClientChannel.PortMonitorActive )
              m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription(
                "WriteItem '" + item_to_write.CommVariable.Name + "' address: " + addr.ToString() + " attempt No. " + ( m_DriverParameters.NumberOfRequestAttempts - attempts + 1 ) ) );

            // The frame is rebuilt on every attempt, which reads the variable's current value
            // again each time.
            int iLength = BuildTelegram(m_WriteBuffer, true, mUdpTransport, item_to_write, seqId );

            // Input is cleared before sending so stale bytes cannot be taken for this write's
            // reply.
            m_ClientChannel.ClearInput();
            m_ClientChannel.Write(m_WriteBuffer, 0, iLength);

            int iByteCount = 0;
            // UDP waits up to 200 ms for a block and serial up to 50 ms; the whole buffer length
            // is offered as the limit.
            if(mUdpTransport)
              iByteCount = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, m_ReadBuffer.Length, TimeSpan.FromMilliseconds(200) );
            else
              iByteCount = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, m_ReadBuffer.Length, TimeSpan.FromMilliseconds(50) );

            if( m_ClientChannel.PortMonitorActive )
              m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("WriteItem: Readblock. Received length = " + iByteCount ) );
            
            // Over UDP any received bytes count as success without being inspected. Over serial,
            // the reply must pass the frame and checksum test at offset 0, since serial replies
            // carry no header.
            if (iByteCount > 0)
            {
              if (mUdpTransport )
                return true;

              // check the answer
              if (CheckResponse(0, iByteCount))
                return true;
            }
          }
          // Reached when every attempt got no bytes or, on serial, only invalid replies; also
          // reached at once when NumberOfRequestAttempts is zero or negative.
          if( m_ClientChannel.PortMonitorActive )
            m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("WriteItem: Write failed." ) );
                          
          // faild
          return false;
        }
      }
      catch
      {
        if (this.OnCommunicationError != null)
          OnCommunicationError(this, item_to_write);
      }

      // faild
      return false;
    }

    /// <summary>
    /// Checksum: the byte-wise sum, wrapping modulo 256, of buffer[offset+4] through
    /// buffer[offset+length-1]. The first four frame bytes are left out, and a length of 4 or less
    /// gives 0. Example: bytes 4..11 of 0x01, 0x7E, 0x6C, 0x0B, 0x04, 0x10, 0x00, 0x02 sum to 268,
    /// giving 0x0C.
    /// </summary>
    private byte CrcCalc(byte[] buffer, int offset, int length)
    {
      byte b = 0x00;

      if (length > 4)
      {
        for (int i = 4; i < length; i++)
          b += buffer[offset + i];
      }

      return b;
    }

    

    /// <summary>
    /// Builds a complete request in buffer and returns the byte count to send. Over UDP the frame
    /// starts at offset 6, behind a header holding the sequence id big-endian in bytes 0-1, the
    /// bytes 2 and 0, and the frame length in bytes 4-5. Serial frames start at 0 with no header,
    /// and sequenceId is then ignored.
    /// </summary>
    private int BuildTelegram(byte[] buffer, bool write, bool udpTransport, UpdaterItem item, ushort sequenceId )
    {
      int offset = 0;
      if ( udpTransport )
      {
        buffer[0] = (byte) (sequenceId >> 8 & 0xFF);
        buffer[1] = (byte) (sequenceId & 0xFF);
        buffer[2] = 2;
        buffer[3] = 0;

        offset = 6;
      }
      
      int iLen = 0;

      if (write)
        iLen = BuildEpsNetWriteTelegram(buffer, offset, item);
      else
        iLen = BuildEpsNetReadTelegram(buffer, offset, item);

      if ( udpTransport )
      {
        // The header length counts only the frame, not the 6 header bytes: a 14-byte read frame
        // gives iLen 20 and len 14, stored as 0x00 0x0E.
        int len = iLen - offset;

        buffer[4] = (byte) ( len >> 8 & 0xFF );
        buffer[5] = (byte) ( len & 0xFF );

        // The sent length is rounded up to an even count, and the added byte is not written here.
        // Example: a 15-byte write frame for a one-byte register makes iLen 21, and 22 bytes are
        // sent.
        if ( ( iLen & 1 ) == 1 )
          iLen++;
      }

      return iLen;
    }

    /// <summary>
    /// Serial read. Each attempt sends the request and gathers the reply in chunks until 100 ms
    /// pass with no new byte or the buffer fills. The reply is accepted only if the frame at offset
    /// 0 passes CheckResponse and is long enough for the item's value. Returns false only after
    /// every attempt fails.
    /// </summary>
    private bool UpdateSerialChannel(UpdaterItem updaterItem)
    {
      for (int i = m_DriverParameters.NumberOfRequestAttempts; i > 0; i--)
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("UpdateSerialChannel: '" + updaterItem.CommVariable.Name + "' address: " + updaterItem.CommVariable.CommunicationParameters.ToString() + " attempt No. " + ( m_DriverParameters.NumberOfRequestAttempts - i + 1 ) ) );

        // mUdpSequence is passed but unused, since a serial frame has no header.
        int len = BuildTelegram(m_WriteBuffer, false, mUdpTransport, updaterItem, mUdpSequence );
        
        m_ClientChannel.ClearInput();
        m_ClientChannel.Write(m_WriteBuffer, 0, len);

        int responseLength = 0;
        bool bufferOverflow = false;
        while (true)
        {
          // Each wait covers only the gap before the next byte, so a long reply streaming without
          // 100 ms pauses keeps the loop going until the buffer fills.
          if (m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(100), 1) == false)
            break;

          // read this buffer with it's offset
          responseLength += m_ClientChannel.Read(m_ReadBuffer, responseLength, m_ReadBuffer.Length - responseLength);

          // A full buffer ends collection, but the gathered bytes are still checked below, so a
          // valid frame at the start can still be accepted.
          if ((m_ReadBuffer.Length - responseLength) <= 0)
          {
            bufferOverflow = true;
            if( m_ClientChannel.PortMonitorActive )
              m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("UpdateSerialChannel: Buffer overflow." ) );
            break;
          }
        }
        if( !bufferOverflow && m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("UpdateSerialChannel: End of receiving. Total received bytes:" + responseLength ) );


        int startOffset = 0;
        if( CheckResponse(startOffset, responseLength ) && ResponseHoldsValue(updaterItem, startOffset) )
        {
          // Value bytes start right after frame byte 6, the last fixed byte CheckResponse tests.
          ParseValue(updaterItem, startOffset + 7);

          if( m_ClientChannel.PortMonitorActive )
            m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("UpdateSerialChannel: Valid response. Value parsed." ) );

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// UDP read with retries spread over calls. Each call sends one request and polls for the reply
    /// for up to MaximumUdpTimeout. A new sequence id and a fresh attempt budget are taken only
    /// after the previous request has finished. A call that sees no matching reply returns true
    /// while attempts remain, so the caller reports no error and the next call resends under the
    /// same id.
    /// </summary>
    private bool UpdateUdpChannel(UpdaterItem updaterItem)
    {
      ushort seqId = 0;
      if (mUdpFirstRun)
      {
        seqId = ++mUdpSequence;
        mUdpCountOfReadAttempts = m_DriverParameters.NumberOfRequestAttempts;
        mUdpFirstRun = false;
      }
      else
      {
        seqId = mUdpSequence;
      }

      // The attempt number is derived from the remaining budget: with 3 attempts and 2 left it
      // shows 2.
      if (m_ClientChannel.PortMonitorActive)
        m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription(
          String.Format("UpdateUdpChannel '{0}' address: {1} attempt No. {2}", updaterItem.CommVariable.Name, updaterItem.CommVariable.CommunicationParameters.ToString(), ( m_DriverParameters.NumberOfRequestAttempts - mUdpCountOfReadAttempts + 1 ) ) ) );

      // Unlike the serial path, the request is built once per call, and each retry is a separate
      // call.
      int requestLength = BuildTelegram(m_WriteBuffer, false, mUdpTransport, updaterItem, seqId );

      m_ClientChannel.ClearInput();
      m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);


      // Bytes accumulate across polls, so frames from several datagrams, including stale replies
      // to older ids, sit side by side and are walked one after another.
      int responseLength = 0;

      // Repeat reading  until response valid or timeout elapsed
      for (int loopCount = (int) Math.Ceiling(m_DriverParameters.MaximumUdpTimeout.TotalMilliseconds / 20); loopCount > 0; loopCount--)
      {
        // The poll count is MaximumUdpTimeout in 20 ms steps, rounded up: 500 ms gives 25 sleeps
        // and 50 ms gives 3. A zero timeout makes no poll at all, and the call counts as a failed
        // attempt.
        System.Threading.Thread.Sleep(20);

        // Append current packet
        responseLength += m_ClientChannel.Read(m_ReadBuffer, responseLength, m_ReadBuffer.Length - responseLength);

        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("UpdateUdpChannel: Total received bytes:" + responseLength ) );

        // Repeat reading from thegiven offset until CRC and length are correct or no data left in buffer
        for (int i = 6; i < responseLength; i += m_ReadBuffer[i + 1] + 12)
        {

          // Check CRC, length etc. 
          if (CheckResponse( i, responseLength ) == false)
          {
            // Stop parsing buffer, because current packet is malformed or fragmented
            // Continue receiving packets from device
            break;
          }

          // Each packet is a 6-byte header followed by a frame of length byte + 6 bytes. The walk
          // therefore starts at offset 6 and steps by length byte + 12; a frame at 6 with length
          // 10 spans 6-21, and the next frame starts at 28. The id sits 6 bytes before each frame,
          // and a frame with another id is skipped while the walk goes on. A frame failing
          // CheckResponse stops the walk until the next poll adds bytes.
          if (CheckSequenceId(i - 6) && ResponseHoldsValue(updaterItem, i))
          {
            ParseValue(updaterItem, i + 7);

            if( m_ClientChannel.PortMonitorActive )
              m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("UpdateUdpChannel: Valid response. Value parsed." ) );

            // Resetting here makes the next call take a new id and a full attempt budget.
            mUdpFirstRun = true;

            return true;
          }
        }
      }

      // When all attempts exhausted
      if (--mUdpCountOfReadAttempts == 0)
      {
        // Budget spent: only now does the UDP path report failure, and the next call starts with a
        // new request id.
        mUdpFirstRun = true;
        return false;
      }
      else
        return true;
    }

    /// <summary>
    /// Compares the big-endian 16-bit id at offsetOfId with the counter's current value: bytes 0xFF
    /// 0xFB match 0xFFFB.
    /// </summary>
    private bool CheckSequenceId( int offsetOfId )
    {
      int respSeqId = (ushort)(( m_ReadBuffer[offsetOfId] << 8 ) + m_ReadBuffer[offsetOfId + 1]);
      
      if ( respSeqId != mUdpSequence )
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("CheckSequenceId: Wrong sequence Id in response. Expected " + mUdpSequence + ". Got " + respSeqId + "." ) );

        return false;
      }

      return true;
    }

    // Check CRC and length
    private bool CheckResponse( int offset, int responseLength )
    {
      // Validates the frame starting at offset within the first responseLength bytes of
      // m_ReadBuffer. No data, or an offset past the data, counts as a timeout. Beyond that, at
      // least 7 bytes must be present and the frame must extend to offset + len + 5, where len is
      // byte 1. Byte 0 must be 0x68, byte 6 must be 0x08 and the byte after the checksum must be
      // 0x16. Finally the checksum must equal CrcCalc over the bytes before it.
      if( responseLength < offset || responseLength == 0 )
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("CheckResponse: Response timeout." ) );

        return false;
      }
      

      // Seven bytes are needed before byte 6 and the length byte can be read.
      if (offset + 7 > responseLength)
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("CheckResponse: Invalid response structure." ) );

        return false;
      }

      int len = m_ReadBuffer[offset + 1];
      // The length byte counts the bytes from frame byte 4 up to the checksum, so the checksum
      // sits at offset + len + 4 and the end byte right after it. For example, len 8 puts the
      // checksum at 12 and the end byte at 13, for 14 bytes in all.
      int respEndPos = offset + len + 4;
        
      if (respEndPos + 2 > responseLength || m_ReadBuffer[offset] != 0x68 || m_ReadBuffer[offset + 6] != 0x08 || m_ReadBuffer[respEndPos + 1] != 0x16)
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("CheckResponse: Invalid response structure." ) );

        return false;
      }

      // CrcCalc gets respEndPos - offset so that it sums frame bytes 4 up to just before the
      // checksum.
      byte crc = CrcCalc(m_ReadBuffer, offset, respEndPos - offset);
      if (crc != m_ReadBuffer[respEndPos])
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("CheckResponse: Wrong crc") );

        return false;
      }
      return true;
    }

    // Check that the data part of a checked response holds the whole value of the item
    private bool ResponseHoldsValue(UpdaterItem updaterItem, int offset)
    {
      // Returns false for items without a TecoAddress; ParseValue runs only after this check
      // passes, so it never sees such items.
      TecoAddress addr = updaterItem.CommVariable.CommunicationParameters as TecoAddress;
      if (addr == null)
        return false;

      // Number of bytes the decoder will read, chosen by variable type first and then by address
      // type. DateTime takes 6 and a TPG takes 3 per structured entry, 28 for hours-and-minutes
      // and 14 for the other layouts. Int takes 2, long and real take 4, and anything else takes
      // 1.
      int valueLength;
      if (updaterItem.CommVariable.UnderlyingType == typeof(DateTime))
        valueLength = 6;
      else if (updaterItem.CommVariable.UnderlyingType == typeof(TPGValue))
      {
        if (addr.TPGType == TecoTPGType.tpgStructured)
          valueLength = addr.TpgCount * 3;
        else if (addr.TPGType == TecoTPGType.tpgHoursMinsDefined)
          valueLength = 28;
        else
          valueLength = 14;
      }
      else if (addr.DataType == TecoDataType.typeInt)
        valueLength = 2;
      else if (addr.DataType == TecoDataType.typeLong || addr.DataType == TecoDataType.typeReal)
        valueLength = 4;
      else
        valueLength = 1;

      // Value bytes run from offset + 7 up to the checksum at offset + len + 4. Example: an int
      // needs offset + 9 <= offset + len + 4, so len must be at least 5.
      int respEndPos = offset + m_ReadBuffer[offset + 1] + 4;
      if (offset + 7 + valueLength > respEndPos)
      {
        if( m_ClientChannel.PortMonitorActive )
          m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription("CheckResponse: Response too short for value." ) );

        return false;
      }
      return true;
    }

    /// <summary>
    /// Lays out a read request frame at offset and returns the index just past it. TPG addresses
    /// with the hours-defined or hours-and-minutes layouts get a 66-byte frame with start and end
    /// register descriptors for each of the 7 days. Every other item gets a 14-byte frame naming
    /// one register and the byte count, or the bit index for a bit read. Returns 0 for an address
    /// that is not a TecoAddress, and offset when buffer is null.
    /// </summary>
    private int BuildEpsNetReadTelegram(byte[] buffer, int offset, UpdaterItem item_to_update)
    {
      TecoAddress addr = item_to_update.CommVariable.CommunicationParameters as TecoAddress;
      if (addr == null)
        return 0;   // send message should faild

      // An item is read as a bit only when the variable is bool and the address type is bool; a
      // bool variable on a byte register reads a whole byte instead.
      bool isBoolItem = item_to_update.CommVariable.UnderlyingType == typeof(bool) && addr.DataType == TecoDataType.typeBool;


      if (buffer != null)
      {
        if (addr.DataType == TecoDataType.typeTpg && addr.TPGType != TecoTPGType.tpgHoursSequential && addr.TPGType != TecoTPGType.tpgStructured )
        {
          buffer[offset + 0] = 0x68;
          // Length 60 covers bytes 4-63, that is four header bytes plus 7 days of 8 descriptor
          // bytes, which places the checksum at 64.
          buffer[offset + 1] = 60;          // lng1
          buffer[offset + 2] = 60;          // lng2
          buffer[offset + 3] = 0x68;
          buffer[offset + 4] = addr.UnitAddress; // Ethernet address
          buffer[offset + 5] = mPcAddress;          // Ethernet initiator address
          buffer[offset + 6] = 0x6c;
          buffer[offset + 7] = (byte)(isBoolItem ? 0x0F : 0x0B);  //ATTN

          // Register space byte: for DB registers, 0x80 plus the address bits above bit 16;
          // otherwise the register type's numeric value. Example: a DB address of 0x21234 gives
          // 0x82, with 0x34 and 0x12 as the low and high address bytes.
          byte memtype = 0;
          if (addr.RegisterType == TecoRegisterType.regDB)
            memtype = (byte)(0x80 + (addr.Address >> 16));
          else
            memtype = (byte)addr.RegisterType;


          // Each day takes 8 bytes: space, start address little-endian and layout code, then the
          // same for the end address. Day i occupies bytes 8 + 8i through 15 + 8i.
          for (int i = 0; i < 7; i++)
          {
            buffer[offset + 8 + i * 8] = memtype;
            buffer[offset + 9 + i * 8] = (byte)(addr.TPGDays[i].StartAddress & 0xFF);  // ne normalno !!!.
            buffer[offset + 10 + i * 8] = (byte)(addr.TPGDays[i].StartAddress >> 8);
            buffer[offset + 11 + i * 8] = (byte)addr.TPGType;
            buffer[offset + 12 + i * 8] = memtype;
            buffer[offset + 13 + i * 8] = (byte)(addr.TPGDays[i].EndAddress & 0xFF);  // ne normalno !!!.
            buffer[offset + 14 + i * 8] = (byte)(addr.TPGDays[i].EndAddress >> 8);
            buffer[offset + 15 + i * 8] = (byte)addr.TPGType;
  
          }


          // 52 + 12 = 64: the checksum covers bytes 4-63, the end byte goes at 65, and the frame
          // is 66 bytes long.
          buffer[offset + 52 + 12] = CrcCalc(buffer, offset, 52 + 12);
          buffer[offset + 52 + 13] = 0x16;

          return offset + 52 + 14;
        }
        else
        {
          buffer[offset + 0] = 0x68;
          // Length 8 covers bytes 4-11, so the checksum lands at 12.
          buffer[offset + 1] = 0x08;          // lng1
          buffer[offset + 2] = 0x08;          // lng2
          buffer[offset + 3] = 0x68;
          buffer[offset + 4] = addr.UnitAddress; // Ethernet address
          buffer[offset + 5] = mPcAddress;          // Ethernet initiator address
          buffer[offset + 6] = 0x6c;
          buffer[offset + 7] = (byte)(isBoolItem ? 0x0F : 0x0B);  //ATTN

          if (addr.RegisterType == TecoRegisterType.regDB)
            buffer[offset + 8] = (byte)(0x80 + (addr.Address >> 16));
          else
            buffer[offset + 8] = (byte)addr.RegisterType;

          buffer[offset + 9] = (byte)(addr.Address & 0xFF);  // ne normalno !!!.
          buffer[offset + 10] = (byte)(addr.Address >> 8);

          // Byte 11 holds the number of bytes to read, or the bit index for a bit read.
          if (!isBoolItem)
          {
            // Address types without a case, such as a bool register read by a non-bool variable,
            // keep the default of 1. A structured TPG asks for 3 bytes per entry, truncated to a
            // byte.
            byte readLen = 1;
            switch (addr.DataType)
            {
              case TecoDataType.typeByte : readLen = 1;
                break;
              case TecoDataType.typeInt : readLen = 2;
                break;
              case TecoDataType.typeLong : readLen = 4;
                break;
              case TecoDataType.typeReal : readLen = 4;
                break;
              case TecoDataType.typeTpg : switch (addr.TPGType)
                                          {
                                            case TecoTPGType.tpgHoursSequential : readLen = 14;
                                              break;
                                            case TecoTPGType.tpgHoursDefined    : readLen = 14;
                                              break;
                                            case TecoTPGType.tpgHoursMinsDefined: readLen = 40;
                                              break;
                                            case TecoTPGType.tpgStructured      : readLen = (byte)(addr.TpgCount * 3);
                                              break;
                                          }
                break;
              case TecoDataType.typeTime  : readLen = 7;
                break;
            }
            buffer[offset + 11] = readLen;
          }
          else
          {
            buffer[offset + 11] = addr.BitIndex;
          }
          
          buffer[offset + 12] = CrcCalc(buffer, offset, 12);
          buffer[offset + 13] = 0x16;

          return offset + 14;
        }
      }
      return offset;
    }

    /// <summary>
    /// Lays out a write request carrying the variable's current driver-side value and returns the
    /// index just past it. ln is the data length after byte 11, and the length bytes hold 8 + ln.
    /// For non-TPG frames the checksum follows the data at 12 + ln, giving 14 + ln bytes. TPG
    /// frames use their own layout from byte 8 on. Returns 0 for a non-Teco address and offset when
    /// buffer is null.
    /// </summary>
    private int BuildEpsNetWriteTelegram(byte[] buffer, int offset, UpdaterItem item_to_update)
    {
      TecoAddress addr = item_to_update.CommVariable.CommunicationParameters as TecoAddress;
      if (addr == null)
        return 0;   // send message should faild

      bool isBoolItem = item_to_update.CommVariable.UnderlyingType == typeof(bool) && addr.DataType == TecoDataType.typeBool;


      if (buffer != null)
      {
        byte ln = 1;

        switch (addr.DataType)
        {
          case TecoDataType.typeBool: ln = 0;
            break;
          case TecoDataType.typeByte: ln = 1;
            break;
          case TecoDataType.typeInt: ln = 2;
            break;
          case TecoDataType.typeLong: ln = 4;
            break;
          case TecoDataType.typeReal: ln = 4;
            break;
          case TecoDataType.typeTpg:
                                      switch (addr.TPGType)
                                      {
                                        case TecoTPGType.tpgHoursSequential   : ln = 14;
                                          break;
                                        // Both defined layouts compute their length from the
                                        // numeric value of TPGType.
                                        case TecoTPGType.tpgHoursDefined      : ln = (byte)(60 + 14 * (byte)addr.TPGType - 8);
                                          break;
                                        case TecoTPGType.tpgHoursMinsDefined  : ln = (byte)(60 + 14 * (byte)addr.TPGType - 8);
                                          break;
                                        case TecoTPGType.tpgStructured        : ln = (byte)(addr.TpgCount * 3);
                                          break;
                                      }
            break;

          case TecoDataType.typeTime: ln = 7;
            break;
        }


        buffer[offset + 0] = 0x68;
        buffer[offset + 1] = (byte)(0x08 + ln);   // lng1
        buffer[offset + 2] = (byte)(0x08 + ln);   // lng2
        buffer[offset + 3] = 0x68;
        buffer[offset + 4] = addr.UnitAddress;      // Ethernet address
        buffer[offset + 5] = mPcAddress;            // Ethernet initiator address
        buffer[offset + 6] = 0x63;
        // Byte 7 is 0x10 for bit writes and 0x0C for register writes, paralleling the 0x0F and
        // 0x0B of read frames.
        buffer[offset + 7] = (byte)(isBoolItem ? 0x10 : 0x0C); // ATTN not change byte to 16 bits!

        byte memtype = 0;
        if (addr.RegisterType == TecoRegisterType.regDB)
          memtype = (byte)(0x80 + (addr.Address >> 16));
        else
          memtype = (byte)addr.RegisterType;

        // Non-TPG frames put space and address in bytes 8-10. Byte 11 is then either the data
        // length with the value from byte 12 on, or, for a bit write, the bit index with its high
        // bit set for true.
        if (addr.DataType != TecoDataType.typeTpg)
        {
          buffer[offset + 8] = memtype;
          buffer[offset + 9] = (byte)(addr.Address & 0xFF);  // ne normalno !!!.
          buffer[offset + 10] = (byte)(addr.Address >> 8);

          if (!isBoolItem)
          {
            buffer[offset + 11] = ln;

            if (addr.DataType != TecoDataType.typeReal)
            {
              if (addr.DataType != TecoDataType.typeTime)
              {
                // Integer-like values are gathered into a long first. A true bool becomes -1, so
                // every written byte is 0xFF; a Double is truncated toward zero; any other
                // variable type writes 0. Bytes go out little-endian: 0x1234 to an int register
                // gives 0x34, 0x12.
                long longValue = 0;
                if (item_to_update.CommVariable.UnderlyingType == typeof(bool))
                    if (item_to_update.CommVariable.GetBool(ValueSelection.FromDriver, out _,
                        ValueTransformation.ClientToDriver))
                            longValue = -1;
                        
                    if (item_to_update.CommVariable.UnderlyingType == typeof(System.Int64))
                    longValue = (System.Int64) item_to_update.CommVariable.GetInt64(ValueSelection.FromDriver, out _,
                ValueTransformation.ClientToDriver);
                        
                    if (item_to_update.CommVariable.UnderlyingType == typeof(System.Double))
                    longValue = (long) item_to_update.CommVariable.GetDouble(ValueSelection.FromDriver, out _,
                ValueTransformation.ClientToDriver);

                switch (addr.DataType)
                {
                  case TecoDataType.typeByte:
                    buffer[12 + offset] = (byte)((longValue) & 0xFF);
                    break;

                  case TecoDataType.typeInt:
                    buffer[12 + offset] = (byte)((longValue) & 0xFF);
                    buffer[13 + offset] = (byte)((longValue >> 8) & 0xFF);
                    break;

                  case TecoDataType.typeLong:
                    buffer[12 + offset] = (byte)((longValue) & 0xFF);
                    buffer[13 + offset] = (byte)((longValue >> 8) & 0xFF);
                    buffer[14 + offset] = (byte)((longValue >> 16) & 0xFF);
                    buffer[15 + offset] = (byte)((longValue >> 24) & 0xFF);
                    break;
                }
              }
              else
              {
                // Time registers take 7 bytes: year, month, day, hour, minute, second and day of
                // week, counted as DateTime.DayOfWeek does with Sunday as 0.
                if (item_to_update.CommVariable.UnderlyingType == typeof(System.DateTime))
                {
                  DateTime dateTime = (DateTime)item_to_update.CommVariable.GetValue(ValueSelection.FromDriver, out _,
                      ValueTransformation.NoTransform);
                  
                  // Years after 2000 are stored as offsets from 2000, others as offsets from 1900.
                  // So 2024 gives 24, 1999 gives 99, and 2000 itself gives 100, which ParseValue
                  // reads back as 2000 because 100 is not below 95.
                  int year = dateTime.Year;
                  if (year > 2000)
                    year -= 2000;
                  else
                    year -= 1900;

                  buffer[12 + offset] = (byte)year;
                  buffer[13 + offset] = (byte)dateTime.Month;
                  buffer[14 + offset] = (byte)dateTime.Day;
                  buffer[15 + offset] = (byte)dateTime.Hour;
                  buffer[16 + offset] = (byte)dateTime.Minute;
                  buffer[17 + offset] = (byte)dateTime.Second;
                  buffer[18 + offset] = (byte)dateTime.DayOfWeek;
                }
              }
            }
            else	// typeFloat
            {
              // Real registers take the value as a single-precision float in little-endian byte
              // order regardless of host order. Int64 and Double variables are converted, and
              // other types send 0.0.
              double doubleValue = 0;
              if (item_to_update.CommVariable.UnderlyingType == typeof(System.Int64))
                doubleValue = (System.Int64)item_to_update.CommVariable.GetInt64(ValueSelection.FromDriver, out _,
                    ValueTransformation.ClientToDriver);
              if (item_to_update.CommVariable.UnderlyingType == typeof(System.Double))
                doubleValue = (System.Double)item_to_update.CommVariable.GetDouble(ValueSelection.FromDriver, out _,
                    ValueTransformation.ClientToDriver);

              float floatValue = (float)doubleValue;
              byte[] floatArray = System.BitConverter.GetBytes(floatValue);
              if (floatArray != null)
              {
                // BitConverter yields host order, so on little-endian hosts the bytes are copied
                // as they are and otherwise reversed.
                if (System.BitConverter.IsLittleEndian == true)
                {
                  buffer[15 + offset] = floatArray[3];
                  buffer[14 + offset] = floatArray[2];
                  buffer[13 + offset] = floatArray[1];
                  buffer[12 + offset] = floatArray[0];
                }
                else
                {
                  buffer[15 + offset] = floatArray[0];
                  buffer[14 + offset] = floatArray[1];
                  buffer[13 + offset] = floatArray[2];
                  buffer[12 + offset] = floatArray[3];
                }
              }
            }
          }
          else
          {
            // Bit write: ln is 0, so no data follows, and byte 11 carries the bit index plus 0x80
            // when setting; bit 3 set true gives 0x83.
            bool boolValue = item_to_update.CommVariable.GetBool(ValueSelection.FromDriver, out _,
                ValueTransformation.ClientToDriver);
            buffer[11 + offset] = (byte)(addr.BitIndex + (boolValue ? 0x80 : 0x00));
          }
          // The checksum covers bytes 4 through 11 + ln. For example, an int write has ln 2, so
          // the checksum is at 14, the end byte at 15, and the frame is 16 bytes.
          buffer[12 + ln + offset] = CrcCalc(buffer, offset, 12 + ln);
          buffer[13 + ln + offset] = 0x16;

          return offset + 14 + ln;
        }
        else // if ( addr.DataType == TecoDataType.typeTpg )
        {
          // Any failure while reading the schedule or filling the buffer is swallowed; the
          // checksum and end byte are still written below over whatever was laid out.
          try
          {
            int i = 0;
            RuntimeValueAttributes attributes;
            // The schedule comes from the variable cast to TPGCommunicationVariable; any other
            // variable type throws inside this try, and that is swallowed.
            TPGValue tpgValue = (item_to_update.CommVariable as TPGCommunicationVariable)
                .GetTPGValue(ValueSelection.FromDriver, out attributes, ValueTransformation.DriverToClient);

            // Day layouts write, for each of 7 days: the space byte, the start register and layout
            // code (except in the sequential layout), and the start hour, plus the minute for
            // hours-and-minutes. The same then follows for the end. This comes to 10 bytes per day
            // for hours-defined and 12 for hours-and-minutes, matching the 70 and 84 set below.
            if (addr.TPGType != TecoTPGType.tpgStructured)
            {
              for (int day = 0; day < 7; day++)
              {
                buffer[8 + offset + i++] = memtype;

                if (addr.TPGType != TecoTPGType.tpgHoursSequential)
                {
                  buffer[8 + offset + i++] = (byte)(addr.TPGDays[day].StartAddress & 0xFF);
                  buffer[8 + offset + i++] = (byte)(addr.TPGDays[day].StartAddress >> 8);
                  buffer[8 + offset + i++] = (byte)addr.TPGType;
                }

                buffer[8 + offset + i++] = GetFirstTrueEventTime(tpgValue, day, true, false);
                if (addr.TPGType == TecoTPGType.tpgHoursMinsDefined)
                  buffer[8 + offset + i++] = GetFirstTrueEventTime(tpgValue, day, true, true);

                if (addr.TPGType != TecoTPGType.tpgHoursSequential)
                {
                  buffer[8 + offset + i++] = memtype;
                  buffer[8 + offset + i++] = (byte)(addr.TPGDays[day].EndAddress & 0xFF);
                  buffer[8 + offset + i++] = (byte)(addr.TPGDays[day].EndAddress >> 8);
                  buffer[8 + offset + i++] = (byte)addr.TPGType;
                }

                buffer[8 + offset + i++] = GetFirstTrueEventTime(tpgValue, day, false, false);
                if (addr.TPGType == TecoTPGType.tpgHoursMinsDefined)
                  buffer[8 + offset + i++] = GetFirstTrueEventTime(tpgValue, day, false, true);
              }
            }
            else // tpgStructured
            {
              // Structured layout: space, address little-endian and entry-area size, followed by
              // up to TpgCount 3-byte entries. Each entry holds hour, minute and a flag byte whose
              // bit 0 is the on/off value and whose bits 1-7 mark days 0-6.
              i = offset + 8;
           
              buffer[i++] = memtype;
              buffer[i++] = (byte)(addr.Address & 0xFF);
              buffer[i++] = (byte)(addr.Address >> 8);

              buffer[i++] = (byte)(addr.TpgCount * 3);

              int pTpg = i;
              int cnt = 0;

              // The entry area is zeroed first, so unused entries stay zero and in-place merging
              // starts from clear flags. Here ln is still TpgCount * 3 from the first switch.
              for ( int j = pTpg; j < pTpg + ln; j++ )
                buffer[j] = 0;

              foreach ( TPGItem item in tpgValue )
              {
                bool itemFound = false;

                // Items with the same start hour, minute and value on different days share one
                // entry by OR-ing in another day bit. Example: a true item at 06:30 on day 0
                // creates 6, 30, 0x03; the same item on day 2 turns the flag into 0x0B.
                for ( int k = 0; k < cnt && !itemFound; k++ )
                {
                  if ( buffer[pTpg + k * 3]  == item.Start.Hours &&
                       buffer[pTpg + k * 3 + 1] == item.Start.Minutes &&
                      ( buffer[pTpg + k * 3 + 2] & 0x01 ) == ( item.BoolValue ? 1 : 0 ) )
                  {
                    buffer[pTpg + k * 3 + 2] |= (byte)( 1 << ( item.Start.Days + 1 ) );
                    itemFound = true;
                  }
                }

                if ( !itemFound )
                {
                  // A new entry beyond TpgCount ends the scan, so the rest of the schedule is not
                  // written.
                  if ( ++cnt > addr.TpgCount )
                    break;
                  
                  buffer[i++] = (byte)item.Start.Hours;
                  buffer[i++] = (byte)item.Start.Minutes;
                  buffer[i++] = (byte)( ( item.BoolValue ? 1 : 0 ) | ( 1 << ( item.Start.Days + 1 ) ));
                }
              }
            }
          }
          catch {}

          // ln is recomputed as the length of the TPG data from byte 8 on; the checksum goes at 8
          // + ln and the frame is 10 + ln bytes. Structured means 4 header bytes plus 3 per entry,
          // so 10 entries give 34 and a 44-byte frame.
          switch ( addr.TPGType )
          {
            case TecoTPGType.tpgHoursSequential : ln = 14;
              break;
            case TecoTPGType.tpgHoursDefined    : ln = 70;
              break;
            case TecoTPGType.tpgHoursMinsDefined: ln = 84;
              break;
            case TecoTPGType.tpgStructured      : ln = (byte)( 4 + addr.TpgCount * 3 );
              break;

          }

          buffer[8 + offset + ln] = CrcCalc(buffer, offset, 8 + ln);
          buffer[9 + offset + ln] = 0x16;

          return offset + 10 + ln;
        }
      }
      return offset;
    }

    /// <summary>
    /// Returns one hour or minute byte for a day's on period, taken from the first item in schedule
    /// order that starts on that day with a true value, or 0 when there is none. Hours round up
    /// from 30 minutes and wrap at 24, so a start of 07:45 gives 8 and 23:30 gives 0. For the end,
    /// a period ending on a later day gives hour 24 and minute 0.
    /// </summary>
    private byte GetFirstTrueEventTime(TPGValue tpgValue, int day, bool startTime, bool minutes)
    {
      byte result = 0;
      foreach ( TPGItem tpgItem in tpgValue )
      {
        if ( tpgItem.Start.Days == day && tpgItem.BoolValue == true )
        {
          if ( startTime )
          {
            if ( minutes )
              result = (byte)( tpgItem.Start.Minutes % 60 );
            else
              result = (byte)( ( tpgItem.Start.Hours + ( tpgItem.Start.Minutes > 29 ? 1 : 0 ) ) % 24 );
            
            break;
          }
          else
          {
            if ( tpgItem.End.Days != day )
            {
              if ( minutes )
                result = 0;
              else
                result = 24;

              break;
            }
            else
            {
              if ( minutes )
                result = (byte)( tpgItem.End.Minutes % 60 );
              else
                result = (byte)( ( tpgItem.End.Hours + ( tpgItem.End.Minutes > 29 ? 1 : 0 ) ) % 24 );
              
              break;
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Decodes the value at iValuePos of m_ReadBuffer into the item's variable, marked good and
    /// current. Numeric register types are first gathered into longValue, and then the variable's
    /// type picks the setter. Callers run ResponseHoldsValue first, which rejects non-Teco
    /// addresses and frames too short for the value.
    /// </summary>
    private void ParseValue(UpdaterItem updaterItem, int iValuePos)
    {
      long longValue = 0;
      TecoAddress addr = updaterItem.CommVariable.CommunicationParameters as TecoAddress;
      
      switch (addr.DataType)
      {
        case TecoDataType.typeBool:
          byte b = m_ReadBuffer[iValuePos];
          longValue = b;
          break;

        case TecoDataType.typeByte:
          b = m_ReadBuffer[iValuePos];
          longValue = b;
          break;

        case TecoDataType.typeInt:
          // Int registers are signed 16-bit little-endian: 0xFE 0xFF gives -2.
          short i = (short)(m_ReadBuffer[iValuePos] + ((m_ReadBuffer[iValuePos + 1] << 8)));
          longValue = i;
          break;

        case TecoDataType.typeLong:
          // Long registers are 32-bit little-endian, built in int arithmetic, so a set top bit
          // yields a negative value: 0xFF 0xFF 0xFF 0xFF gives -1.
          longValue =  m_ReadBuffer[iValuePos]
                    + ((m_ReadBuffer[iValuePos + 1] << 8)
                    + ((m_ReadBuffer[iValuePos + 2] << 16)
                    + ((m_ReadBuffer[iValuePos + 3] << 24))));
          break;
          
        // Real, TPG and time leave longValue at 0; these are decoded below from the raw bytes
        // according to the variable type.
        case TecoDataType.typeReal :
          break;

        case TecoDataType.typeTpg:
          break;

        case TecoDataType.typeTime:
          break;
      }

      // A double variable on a real register decodes the 4 bytes as a little-endian float; on any
      // other register it takes longValue.
      if (updaterItem.CommVariable.UnderlyingType == typeof(double))
      {
        if (addr.DataType == TecoDataType.typeReal)
        {
				
          if (System.BitConverter.IsLittleEndian == true)
          {
            m_FloatConversionBuffer[0] = m_ReadBuffer[iValuePos];
            m_FloatConversionBuffer[1] = m_ReadBuffer[iValuePos + 1];
            m_FloatConversionBuffer[2] = m_ReadBuffer[iValuePos + 2];
            m_FloatConversionBuffer[3] = m_ReadBuffer[iValuePos + 3];
          }
          else
          {
            m_FloatConversionBuffer[3] = m_ReadBuffer[iValuePos];
            m_FloatConversionBuffer[2] = m_ReadBuffer[iValuePos + 1];
            m_FloatConversionBuffer[1] = m_ReadBuffer[iValuePos + 2];
            m_FloatConversionBuffer[0] = m_ReadBuffer[iValuePos + 3];
          }
          double floatValue = System.BitConverter.ToSingle(m_FloatConversionBuffer, 0);

          updaterItem.CommVariable.SetDoubleValue(ValueSelection.FromDevice, floatValue,
              RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToClient);
        }
        else
        {
          updaterItem.CommVariable.SetDoubleValue( ValueSelection.FromDevice, (double)longValue,
              RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToClient);
        }
      }

      // Int64 and bool variables take longValue, and a bool is true for any nonzero value; a real,
      // TPG or time register mapped to them therefore yields 0 or false.
      if (updaterItem.CommVariable.UnderlyingType == typeof(Int64))
      {
        updaterItem.CommVariable.SetInt64Value(ValueSelection.FromDevice, longValue,
            RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToClient);
      }

      if (updaterItem.CommVariable.UnderlyingType == typeof(bool))
      {
        updaterItem.CommVariable.SetBoolValue(ValueSelection.FromDevice, longValue != 0,
            RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToClient);
      }

      // Rebuilds a schedule from the reply. Day layouts read 2 bytes per day (start hour, end
      // hour) or 4 (start hour and minute, end hour and minute). Each day adds an on item with ID
      // 1 at the start and an off item with ID 0 at the end, except a day whose start equals its
      // end, which adds nothing.
      if ( updaterItem.CommVariable.UnderlyingType == typeof( TPGValue ) )
      {
        TPGCommunicationVariable commVariable = updaterItem.CommVariable as TPGCommunicationVariable;
        List<TPGItem> tpgItems = new List<TPGItem>();
        switch ( addr.TPGType )
        {
          case TecoTPGType.tpgHoursSequential:
          case TecoTPGType.tpgHoursDefined:
            for ( int day = 0; day < 7; day++ )
            {
              if ( m_ReadBuffer[iValuePos + day * 2] != m_ReadBuffer[iValuePos + day * 2 + 1] )
              {
                byte hour = m_ReadBuffer[iValuePos + day * 2];
                TPGItem item = new TPGItem();
                item.Start = TimeSpan.FromDays( day ) + TimeSpan.FromHours( hour );
                item.ID = 1;
                item.BoolValue = true;
                item.Int64Value = item.BoolValue ? 1 : 0;
                item.DoubleValue = item.Int64Value;
                item.StringValue = item.BoolValue.ToString();
                tpgItems.Add( item );

                hour = m_ReadBuffer[iValuePos + day * 2 + 1];
                item = new TPGItem();
                item.Start = TimeSpan.FromDays( day ) + TimeSpan.FromHours( hour );
                item.ID = 0;
                item.BoolValue = false;
                item.Int64Value = item.BoolValue ? 1 : 0;
                item.DoubleValue = item.Int64Value;
                item.StringValue = item.BoolValue.ToString();
                tpgItems.Add( item );
              }
            }
            break;
          case TecoTPGType.tpgHoursMinsDefined:
            for ( int day = 0; day < 7; day++ )
            {
              // With minutes, both the hours and the minutes must differ; a day from 06:00 to
              // 18:00 has equal minutes and adds nothing.
              if ( m_ReadBuffer[iValuePos + day * 4] != m_ReadBuffer[iValuePos + day * 4 + 2] &&
                 m_ReadBuffer[iValuePos + day * 4 + 1] != m_ReadBuffer[iValuePos + day * 4 + 3] )
              {
                byte hour = m_ReadBuffer[iValuePos + day * 4];
                byte minute = m_ReadBuffer[iValuePos + day * 4 + 1];
                TPGItem item = new TPGItem();
                item.Start = TimeSpan.FromDays( day ) + TimeSpan.FromHours( hour ) + TimeSpan.FromMinutes( minute );
                item.ID = 1;
                item.BoolValue = true;
                item.Int64Value = item.BoolValue ? 1 : 0;
                item.DoubleValue = item.Int64Value;
                item.StringValue = item.BoolValue.ToString();
                tpgItems.Add( item );

                hour = m_ReadBuffer[iValuePos + day * 4 + 2];
                minute = m_ReadBuffer[iValuePos + day * 4 + 3];
                item = new TPGItem();
                item.Start = TimeSpan.FromDays( day ) + TimeSpan.FromHours( hour ) + TimeSpan.FromMinutes( minute );
                item.ID = 0;
                item.BoolValue = false;
                item.Int64Value = item.BoolValue ? 1 : 0;
                item.DoubleValue = item.Int64Value;
                item.StringValue = item.BoolValue.ToString();
                tpgItems.Add( item );
              }
            }
            break;
          case TecoTPGType.tpgStructured:
            // Structured entries add one item per day bit set in bits 1-7, with bit 0 as the
            // value; flag 0x0B at 06:30 gives true items on days 0 and 2.
            for ( int i = 0; i < addr.TpgCount; i++ )
              for ( int day = 1; day <= 7; day++ )
                if ( ( m_ReadBuffer[iValuePos + i * 3 + 2] & ( 1 << day ) ) != 0 )
                {
                  TPGItem item = new TPGItem();
                  item.Start = TimeSpan.FromDays( day - 1 ) + TimeSpan.FromHours( m_ReadBuffer[iValuePos + i * 3] ) + TimeSpan.FromMinutes( m_ReadBuffer[iValuePos + i * 3 + 1] );
                  item.BoolValue = ( m_ReadBuffer[iValuePos + i * 3 + 2] & 0x01 ) != 0;
                  item.Int64Value = item.BoolValue ? 1 : 0;
                  item.DoubleValue = item.Int64Value;
                  item.StringValue = item.BoolValue.ToString();
                  tpgItems.Add( item );
                }
            break;
        }
        // CreateWellDefined receives the items in the order they were added: by day for the day
        // layouts, by entry for the structured one.
        TPGItem[] items = new TPGItem[tpgItems.Count];
        tpgItems.CopyTo( items );
        TPGValue tpgValue = TPGValue.CreateWellDefined( items );
        commVariable.SetTPGValue( ValueSelection.FromDevice, tpgValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToClient );
      }

      if (updaterItem.CommVariable.UnderlyingType == typeof(DateTime))
      {
        // A year byte below 95 maps to 2000 onward and any other to 1900 onward, so 24 gives 2024
        // and 99 gives 1999. Bytes that make no valid date, such as month 0, make the DateTime
        // constructor throw, which UpdateItem catches and reports.
        int year = m_ReadBuffer[iValuePos];
        if (year < 95)
          year += 2000;
        else
          year += 1900;
        DateTime dt = new DateTime(year, m_ReadBuffer[iValuePos + 1], m_ReadBuffer[iValuePos + 2], m_ReadBuffer[iValuePos + 3], m_ReadBuffer[iValuePos + 4], m_ReadBuffer[iValuePos + 5]);
        updaterItem.CommVariable.SetValue(ValueSelection.FromDevice, dt,
            RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransform);
      }
    }

    /// <summary>Реализация интерфейса IDataUpdatingDriver.InitDriver</summary>
    /// <param name="init_data">Параметр интерфейса IDataUpdatingDriver.InitDriver</param>
    public void InitDriver(IDriverInitializationData init_data)
    {
      // Opens the channel at start-up. A channel failure is reported with a null item, while other
      // exceptions propagate.
      try
      {
        m_ClientChannel.Open();
      }
      catch (ClientDataUpdateChannelException)
      {
        if (OnCommunicationError != null)
          OnCommunicationError(this, null);
      }
    }

    /// <summary>Реализация интерфейса IDataUpdatingDriver.DriverGuid</summary>
    public Guid DriverGuid
    {
      get
      {
        return DriverGUID;
      }
    }

    /// <summary>Реализация интерфейса IDataUpdatingDriver.GetRelatedItems</summary>
    /// <returns>Реализация метода IDataUpdatingDriver.GetRelatedItems</returns>
    public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
    {
      // The result - collection of UpdaterItem items
      System.Collections.ArrayList arResult = new System.Collections.ArrayList();

      // Only SameUnit is handled: it returns every registered item whose TecoAddress has the same
      // unit address, including the given item if it is registered. Other relations assert in
      // debug builds and yield an empty array.
      TecoAddress addr = item.CommVariable.CommunicationParameters as TecoAddress;

      switch (relation)
      {
        case ItemRelation.SameUnit:
          for (int i = 0; i < m_RegisteredItems.Count; i++)
          {
            UpdaterItem tmpItem = m_RegisteredItems[i];

            TecoAddress tmpAddr = tmpItem.CommVariable.CommunicationParameters as TecoAddress;
            if (tmpAddr != null)
            {
              if (addr.UnitAddress == tmpAddr.UnitAddress)
                arResult.Add(tmpItem);
            }
          }
          break;

        default:
          System.Diagnostics.Debug.Assert(false);
          break;
      }

      UpdaterItem[] result = new UpdaterItem[arResult.Count];
      arResult.CopyTo(result);

      return result;
    }

    /// <summary>Реализация интерфейса IDataUpdatingDriver.RegisterData</summary>
    /// <param name="items_list">Параметр интерфейса IDataUpdatingDriver.RegisterData</param>
    public void RegisterData(UpdaterItemsList items_list)
    {
      // Drops any UDP request in progress, so the next read takes a new id and a fresh attempt
      // budget.
      m_RegisteredItems = items_list;

      mUdpFirstRun = true;
    }

    /// <summary>Реализация интерфейса IDataUpdatingDriver.SpecialFunction</summary>
    public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
    {
      // No special functions exist; the output is always null.
      out_params = null;
    }

    /// <summary>
    /// Объединитель сообщений об ошибках коммуникации (коллекция делегатов)
    /// </summary>
    public event CommunicationErrorDelegate OnCommunicationError;

    /// <summary>Реализация интерфейса IDataUpdatingDriver.StopDriver</summary>
    public void StopDriver()
    {
      // Closing is skipped when no channel was ever assigned.
      if (m_ClientChannel != null)
        m_ClientChannel.Close();
    }
    #endregion

    #region IDriverAdditionalFunctions Members

    /// <summary>Реализация интерфейса IDriverAdditionalFunctions.CreateCommunicationParameters</summary>
    public void CreateCommunicationParameters(CommunicationVariable variable)
    {
      // Gives a variable a new default TecoAddress; a null variable is ignored.
      if (variable != null)
        variable.CommunicationParameters = new TecoAddress();
    }

    #endregion

    #region IXMLLoadableAndSavable Members

    public void LoadFromXML(XmlReader reader)
    {
      // Starts from fresh defaults, so settings absent from the XML are reset rather than kept.
      m_DriverParameters = new TecoDriverParameters();

      // Reads until the closing DriverParams element or the end of input; empty elements and
      // unknown names are skipped.
      while (Auxiliary.ReadAndMoveToContent(reader))
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            if (!reader.IsEmptyElement)
            {
              switch (reader.LocalName)
              {
                case "MaximumUdpTimeout":
                  {
                    // A value that does not parse as a whole number of milliseconds is ignored,
                    // and the default stays.
                    try
                    {
                      m_DriverParameters.MaximumUdpTimeout = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(reader.ReadString()));
                    }
                    catch { };
                  } break;

                case "NumberOfRequestAttempts":
                  {
                    try
                    {
                      m_DriverParameters.NumberOfRequestAttempts = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch { };
                  } break;
              }
            }
            break;

          case XmlNodeType.EndElement:
            if (reader.LocalName == "DriverParams")
              return; // we are done
            break;

          default:
            // No need to do anything else
            break;
        }
      }
    }

    #endregion

    #region IClientUpdatesDriver Members

    /// <summary>
    /// Associated channel: read-write-set
    /// </summary>
    public IDataUpdateChannel AssociatedChannel
    {
      get
      {
        return m_ClientChannel;
      }
      set
      {
        // Channels not implementing IClientDataUpdateChannel, null included, are refused with an
        // ArgumentException before any state changes.
        if (!(value is IClientDataUpdateChannel))
          throw new ArgumentException("Teco driver: Channel must implment IClientDataUpdateChannel");

        m_ClientChannel = value as IClientDataUpdateChannel;

        // The transport is fixed here: this GUID selects UDP framing, and any other channel takes
        // the serial path.
        mUdpTransport = m_ClientChannel.ChannelGuid == new System.Guid("{E6A0EFBB-22D8-479e-8779-D7631F86B878}");
      }
    }
    #endregion

    #region IDataUpdatingDriver Members


    /// <summary>
    /// DriverParameters: read-write-set
    /// </summary>
    public IDriverParameters DriverParameters
    {
      set
      {
        // Parameters of any other type store null.
        m_DriverParameters = value as TecoDriverParameters;
      }
      get
      {
        return m_DriverParameters;
      }
    }

    /// <summary>
    /// Driver informative description string.
    /// </summary>
    public string DriverDescription
    {
      get
      {
        return "Teco - EPSNET";
      }
    }

    /// <summary>
    /// - Supports serial transport
    /// - Supports UDP transport
    /// </summary>
    /// <param name="channel_type_guid">Channel guid</param>
    public bool SupportsChannel(System.Guid channel_type_guid)
    {
      // Accepts two channel types: the UDP GUID tested in AssociatedChannel and one more, which
      // takes the serial path.
      return ( channel_type_guid == new System.Guid("{2974506A-1C82-4423-ACA9-761A6629E2DE}") || channel_type_guid == new System.Guid("{E6A0EFBB-22D8-479e-8779-D7631F86B878}") );
    }
    #endregion

    #region ISelfPersisting Members

    /// <summary>
    /// Saves the driver and perhaps channel information related to it.
    /// </summary>
    /// <param name="writer">Serialization encoder</param>
    public void SaveToXML(XmlWriter writer)
    {
      // Saving without parameters creates default parameters and keeps them.
      if (m_DriverParameters == null)
        m_DriverParameters = new TecoDriverParameters();

      // The timeout is written as total milliseconds while LoadFromXML parses it as an int, so
      // only whole-millisecond values round-trip.
      writer.WriteElementString("MaximumUdpTimeout", XmlConvert.ToString(m_DriverParameters.MaximumUdpTimeout.TotalMilliseconds));
      writer.WriteElementString("NumberOfRequestAttempts", XmlConvert.ToString(m_DriverParameters.NumberOfRequestAttempts));
    }
    #endregion


    #region IDriverAdditionalFunctions Members

    public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
    {
      TecoAddress address = new TecoAddress();

      // The new address reads its own fields from the reader and then replaces the variable's
      // parameters.
      address.LoadCommunicationParametersFromXML(comm_params_reader);

      variable.CommunicationParameters = address;
    }
    #endregion
  }
}
