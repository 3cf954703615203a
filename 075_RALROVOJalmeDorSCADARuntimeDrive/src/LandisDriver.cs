/*
 * Reads and writes single values and seven-day time programs on a family of heating controllers
 * (selected by RegulatorType) over a byte-stream channel, and reports every step as a diagnostic
 * event on that channel. UpdateItem and WriteItem drive one exchange per item. They may first send
 * the HandleOc preamble, then build a framed telegram with BuildReadTelegram or
 * BuildWriteTelegram, pass it to SendAndReceiveResponse (send, collect the reply through
 * ReadWholeTelegram and DleDelete, acknowledge), and for reads decode the payload with
 * ParseReadTelegramAndUpdate. Every telegram is 0x10 0x02, the DLE-stuffed body, 0x10 0x03, and a
 * complemented byte-sum checksum. All of these methods share fixed 256-byte buffers, the
 * transaction counters and the time-program accumulation fields, so one item's sequence must
 * finish before the next one starts. Driver parameters come from and go to XML through LoadFromXML
 * and SaveToXML.
 */
using System;
using System.Collections;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Xml;

namespace  RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
  /// <summary>
  /// Summary description for LandisDriver.
  /// 
  /// Prehlad protokolov podla regulatorov:
  /// 1. Rwp80 v1
  ///    - telegram = PA, KL
  ///    - testovane regulatorom RWP80 v 1.001 c 0.19
  /// 2. Rwp80 v2.4 - v2.6
  ///    - telegram = PAnDta, KLnDta
  ///    - testovane regulatorom RWP80 3CNO23001 v 2.054a c 0.1028
  /// 3. Pru1
  ///    - telegram = PA, KL 
  ///    - testovane regulatorom PRU1 v 1.000
  /// 4. Pru2
  ///    - telegram = PA, KL 
  ///    - testovane regulatorom PRU2 v 1.000
  /// 5. Pru10
  ///    - telegram = PA, KL 
  ///    - testovane regulatorom PRU10 v 1.11f
  /// 6. Pru10_v6
  ///    - telegram = PA, KL, PAnDta, KLnDta 
  ///    - testovane regulatorom PRU10 v 6.52
  /// </summary>

  public class LandisDriver: IClientUpdatesDriver
  {
      public void CancelAllAsyncOperations() { }
      public bool SupportsAsync => false;
      /// <summary>
      /// Runs the synchronous UpdateItem on the caller's thread and returns an already completed
      /// task, matching SupportsAsync being false.
      /// </summary>
      public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
      /// <summary>
      /// Wraps WriteItem's result in a completed task, so the task's value is whatever WriteItem
      /// returns.
      /// </summary>
      public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
      public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new LandisDriverParameters();
      public string DefaultName => "landisDriver";
      /// <summary>
      /// Delegates persistence to the legacy XML helper, which calls LoadFromXML to rebuild
      /// m_params; WriteTo below mirrors this through SaveToXML.
      /// </summary>
      public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
      public System.Guid TypeId => DriverGUID;
      public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
    // =====================================================
    #region private members

    private LandisDriverParameters m_params;
    /// <summary>
    /// Carries all controller traffic and also the diagnostic TransmittedDataDescription events. It
    /// is assigned through AssociatedChannel and must be set before any update, write or init call.
    /// </summary>
    IClientDataUpdateChannel       m_ClientChannel;
    /// <summary>
    /// Holds the list handed over by RegisterData; only GetRelatedItems reads it.
    /// </summary>
    UpdaterItemsList               m_RegisteredItems;

    /// <summary>
    /// Holds the outgoing framed telegram. It also holds the two-byte 0x10 0x06 acknowledge and the
    /// six-byte HandleOc sequences, so those overwrite any request that was built earlier.
    /// </summary>
    byte[]  m_WriteBuffer;
    /// <summary>
    /// Receives the de-stuffed reply (starting with the leading 0x10, so index 1 is the transaction
    /// number) that ParseReadTelegramAndUpdate decodes.
    /// </summary>
    byte[]  m_ReadBuffer;
    /// <summary>
    /// Collects raw received bytes, still DLE-stuffed and framed, before DleDelete copies them out.
    /// </summary>
    byte[]  m_TmpReadBuffer;
    /// <summary>
    /// Scratch area for the unframed, unstuffed telegram body that the build methods fill before
    /// checksumming and stuffing; SendAndReceiveResponse also dumps a discarded second reply here.
    /// </summary>
    byte[]  m_TmpBuffer;
    /// <summary>
    /// Holds the payload bytes: four value bytes or the 24-byte time-program block, either decoded
    /// from a reply or prepared for a write.
    /// </summary>
    byte[]  m_TmpBuffer2;

    /// <summary>
    /// Copy of the transaction number put into the last built telegram; a reply is accepted only if
    /// its byte 1 equals it.
    /// </summary>
    byte    mExpectedTns;
    /// <summary>
    /// Transaction number written into byte 1 of each telegram and incremented after each build; as
    /// a byte it wraps from 255 to 0.
    /// </summary>
    byte    mTns;
    /// <summary>
    /// Entries per day in a time-program block: 6 two-byte start times (bytes 0 to 11), 6 values
    /// (bytes 12 to 17) and 6 defined flags (bytes 18 to 23), 24 bytes in all.
    /// </summary>
    const byte MAX_LANDIS_TPG = 6;
    /// <summary>
    /// Day index 0 to 6 of the time-program block being transferred. It offsets the controller
    /// address by 24 bytes per day and sets the day part of each decoded start time.
    /// </summary>
    byte    mTpgOperationIndex;
    /// <summary>
    /// Count of defined time-program entries collected so far over the days of one read. It is
    /// reset before each item and after the value is committed on day 6.
    /// </summary>
    byte    mTpgCounter;
    /// <summary>
    /// Accumulates decoded entries for all seven days; 7 days of at most 6 entries is 42, within
    /// the 50 slots.
    /// </summary>
    TPGItem[] mTpgItems;

    private DriverState m_State;
    private DriverState m_LastState;


    
    #endregion // private members
    // =====================================================

    public static readonly Guid DriverGUID = new Guid("85D411B8-3E12-4fed-B2A0-23AA4EE7AAF8");

    /// <summary>
    /// Only allocates the working buffers; the channel and parameters must be assigned through
    /// AssociatedChannel and DriverParameters before use.
    /// </summary>
    public LandisDriver()
    {
      m_ReadBuffer    = new byte[256];
      m_TmpReadBuffer = new byte[256];
      m_WriteBuffer   = new byte[256];
      m_TmpBuffer     = new byte[256];
      m_TmpBuffer2    = new byte[256];
      mTpgItems       = new TPGItem[50];
    }

    void SetNewState(DriverState newState)
    {
      // Keeps the previous state so that both the current and the prior value stay available.
      m_LastState = m_State;
      m_State	= newState;
    }
    DriverState GetState()
    {
      return m_State;
    }

    #region Buffer Helpers

    /// <summary>
    /// Reads until a complete, checksum-valid telegram is present, polling the channel with a
    /// 2-second wait per chunk. It returns the de-stuffed length written into buffer starting at
    /// index 0, or offset when nothing usable arrives. With anyResponse set, any received data is
    /// accepted without the start and checksum checks.
    /// </summary>
    int ReadWholeTelegram(byte[] buffer, int offset, int maxLength,  bool anyResponse)
    {
      bool bFindSTX = false;
      // Raw bytes accumulate in m_TmpReadBuffer from index offset; dataRcvd is the fill level and
      // grows with each read.
      int dataRcvd = offset;

      // ----------------------------
      // READ RESPONSE
      
      while(m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(2000)))
      {
        int nRcvd     = m_ClientChannel.Read(m_TmpReadBuffer, dataRcvd, m_TmpReadBuffer.Length - dataRcvd);
        int rcvdSoFar = dataRcvd += nRcvd;
				
        if(nRcvd > 0)
        {
          // nasli sme zaciatok telegramu ?	
          if(!bFindSTX)
          {
            int i, n;
					
            // Looks for 0x10 0x02 followed by 0x10 0x10: the frame start, then the stuffed leading
            // 0x10 of the body, because DleInsert doubles that first byte on every telegram.
            for(i = offset, n = (offset + (rcvdSoFar)) - 3; i < n; i++)
            {
              if((m_TmpReadBuffer[i] == 0x10) && (m_TmpReadBuffer[i + 1] == 0x02) && (m_TmpReadBuffer[i + 2] == 0x10) && (m_TmpReadBuffer[i + 3] == 0x10))
              {
                bFindSTX = true;
                break;
              }
            }
          }
          // delete everything after 0x1003, doesn't count Xor
          int length  = rcvdSoFar;
          bool bEtxAt13;
          // je to znak docisti nas dat + 13, odkazuje sa to na regulator PRU10 v6.52
          // pri posielani niee je to 13 a to CRC je nahodou 13 tak to ide iba tak sme to
          // odtial odstranili
					if((m_TmpReadBuffer[length - 1] == 0x0D) && (length > 3))
					{
                bEtxAt13 = ((m_TmpReadBuffer[length - 4] != 0x10) && (m_TmpReadBuffer[length - 3] == 0x10) && (m_TmpReadBuffer[length - 2] == 0x03));

            if(!bEtxAt13)
            {
              length--;
            }
          }
          // Complete when 0x10 0x03 sits just before the last byte, which is the checksum.
          bool finish         = ((length > 3) && (m_TmpReadBuffer[length - 3] == 0x10) && (m_TmpReadBuffer[length - 2] == 0x03));
          // For RegulatorType.Pru10_v6, more than 30 bytes is taken as complete even when the end
          // marker has not been seen.
          bool bPru10v6WorkAround = ((m_params.RegulatorType == RegulatorType.Pru10_v6) && (length > 30));

          if(length > 3)
          {
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ReadWholeTelegram - Length = " + length + ", " + string.Format("{0:X2} {1:X2}", m_TmpReadBuffer[length - 3], m_TmpReadBuffer[length - 2]) + ", " + finish) );
          }
          // De-stuffing is attempted only once the start is found and the frame looks complete, or
          // whenever the caller accepts any response.
          if((bFindSTX && ((finish || bPru10v6WorkAround))) || (anyResponse))
          {
            // DleDelete always writes to buffer from index 0, sets length to the body plus an
            // appended 0x10 0x03, and returns the byte that followed the end marker, which is the
            // received checksum.
            int ret = DleDelete(m_TmpReadBuffer, 0, ref length, buffer, 0);

            byte receivedBcc = (byte)ret;
            // The checksum covers the same bytes the sender summed, from the leading 0x10 through
            // the trailing 0x10 0x03. Five bytes or fewer is never accepted.
            bool correctTelegram = ((length > 5) && (receivedBcc == BccCalc(buffer, 0, length)));
            // Recomputed because length now holds the de-stuffed size, which is smaller than the
            // raw size tested earlier.
            bPru10v6WorkAround = ((m_params.RegulatorType == RegulatorType.Pru10_v6) && (length > 30));
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ReadWholeTelegram - bCorrectTelegram = " + (correctTelegram).ToString() + ", bPru10v6WorkAround = " + (bPru10v6WorkAround).ToString() + ", anyResponse = " + (anyResponse).ToString() + ", length = " + length.ToString()) );
            if((bFindSTX && ((correctTelegram) || (bPru10v6WorkAround))) || (anyResponse))
            {
              return length;				
            }
          }
        }
        // Stops once the raw buffer is full, so reads never run past its 256 bytes.
        if(dataRcvd >= m_TmpReadBuffer.Length)
        {
          break;
        }
        System.Threading.Thread.Sleep(20); // important, if too fast, receives partial telegram, and then need to wait 2 seconds !!
      }
      // Callers pass offset 0, so this return reads as "nothing received" to them.
      return offset;
    }

    #endregion // Buffer Helpers
    // =====================================================
    #region SendAndReceive

    void SendBuffer(byte[] buffer, int length)
    {
      // Discards unread input before writing so that stale bytes are not taken as the reply to
      // this request; the 50 ms pause gives the line time before reading starts.
      m_ClientChannel.ClearInput();
      m_ClientChannel.Write(buffer, 0, length);
      System.Threading.Thread.Sleep(50);
    }

    /// <summary>
    /// Waits up to one second for the first byte before collecting a telegram; returns 0 on silence
    /// so the caller can retry.
    /// </summary>
    int ReceiveBuffer(byte[] buffer, bool anyResponse)
    {
      bool b = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(1000));
      if(b)
      {
        return ReadWholeTelegram(buffer, 0, buffer.Length,  anyResponse);
      }
      return 0;
    }

    /// <summary>
    /// Runs one request/acknowledge exchange as a small state machine. It sends once, then tries to
    /// read a reply up to 5 times without resending, with a 200 ms pause after each empty attempt.
    /// On success it stores the reply length in responseLength and sends the 0x10 0x06 acknowledge.
    /// The return value is always 0; callers test responseLength, which stays 0 on failure.
    /// </summary>
    int SendAndReceiveResponse(byte[] request, int length, bool anyResponse, byte[] response, ref int responseLength, bool pru10v6WorkAround)
    {
      int repeatCounter = 5;
      bool loop = true;
      responseLength = 0;
      // State is local to this call, so each exchange starts fresh at Init.
      DriverState state = DriverState.Init;

      while(loop)
      {
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - SendAndReceive, state = " + state.ToString()));

        switch(state) 
        {
          case DriverState.Init:
          {
            SendBuffer(request, length);
            state = DriverState.ReadResponse;
            break;
          }
          case DriverState.ReadResponse:
          {
            // Worst case per attempt is the one-second first-byte wait plus the two-second gaps
            // inside ReadWholeTelegram.
            int nReceived = ReceiveBuffer(response, anyResponse);

            if(nReceived > 0)
            {
              responseLength = nReceived;
              state = DriverState.SendAck;
            }
            else
            {
              System.Threading.Thread.Sleep(200);
            
              repeatCounter--;
              if(repeatCounter == 0)
              {
                state = DriverState.Error;
                repeatCounter = 5;
              }
            }
            break;
          }
          case DriverState.SendAck:
          {
            System.Threading.Thread.Sleep(100);
            m_WriteBuffer[0] = 0x10;
            m_WriteBuffer[1] = 0x06;
            SendBuffer(m_WriteBuffer, 2);
            System.Threading.Thread.Sleep(40);
            
            if(pru10v6WorkAround)
            {
              // For KL reads on RegulatorType.Pru10_v6 the controller sends another reply after
              // the acknowledge; it must be consumed before the next request.
              state = DriverState.ReadPru10v6NextResponse;
            }
            else
            {
              state = DriverState.Stop;
            }

            break;
          }
          case DriverState.ReadPru10v6NextResponse:
          {
            // The extra reply is read with anyResponse set and discarded; m_TmpBuffer is rebuilt
            // by the next telegram build, so overwriting it does no harm.
            ReceiveBuffer(m_TmpBuffer, true);
            System.Threading.Thread.Sleep(40);
            state = DriverState.Stop;
            break;
          }
          case DriverState.Error:
          {
            // After 5 empty reads this waits 5 seconds, sends an acknowledge and drains any late
            // reply into m_ReadBuffer; responseLength is still 0, so the caller still sees a
            // failure.
            System.Threading.Thread.Sleep(5000);

            m_WriteBuffer[0] = 0x10;
            m_WriteBuffer[1] = 0x06;

            SendBuffer(m_WriteBuffer, 2);

            bool b = m_ClientChannel.WaitForData(TimeSpan.FromSeconds(5));
            if(b)
            {
              ReadWholeTelegram(m_ReadBuffer, 0, m_ReadBuffer.Length, true);
            }
            state = DriverState.Stop;
            break;
          }
          case DriverState.Stop:
          {
            loop = false;
            break;
          }
          default:
            break;
        }
      }

      return 0;
    }
    #endregion // SendAndReceive
    // =====================================================

    #region IUpdateProvider Members

    public void UpdateItem(UpdaterItem item_to_update)
    {
      try
      {
        // Reads one item: opens the channel if needed, sends one read per day for time programs (7
        // days) or a single read otherwise, and decodes each reply into the variable. The first
        // timeout or undecodable reply raises OnCommunicationError and stops the loop. Exceptions
        // are turned into a diagnostic event, and an empty event always ends the sequence.
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - UpdateItem, '" + item_to_update.CommVariable.Name + "'"));
        if(!(m_ClientChannel.Opened))
        {
          m_ClientChannel.Open();
        }
        // Items whose parameters are not a LandisHWAddress produce no traffic at all.
        LandisHWAddress address = item_to_update.CommVariable.CommunicationParameters as LandisHWAddress;
        if(address != null)
        {
          bool b_is_TPG = (item_to_update.CommVariable.UnderlyingType == typeof(TPGValue));
          // Resets the time-program accumulation, because ParseReadTelegramAndUpdate adds entries
          // across the 7 day reads and commits only on day index 6.
          mTpgOperationIndex = mTpgCounter = 0;
          // A non-zero sub-address means the HandleOc preamble is sent before the first request.
          if(address.SubAddress > '\0')
          {
            HandleOc(item_to_update);
          }
          int max_day_counter = b_is_TPG ? 7 : 1;
          int length          = 0;
          // Only KL telegrams to a RegulatorType.Pru10_v6 controller need the extra reply after
          // the acknowledge to be consumed.
          bool bPru10v6WorkAround = (address.TelegramType == TelegramType.KL) && (m_params.RegulatorType == RegulatorType.Pru10_v6);
          for(int day_counter = 0; day_counter < max_day_counter; day_counter++)
          {
            // Sets the day before building, because BuildReadTelegram uses it to offset the
            // address by 24 bytes per day.
            mTpgOperationIndex = (byte) day_counter;
            int length2 = BuildReadTelegram(item_to_update, m_WriteBuffer, 0);
            // length is passed by reference and reset to 0 by the callee, so a value from an
            // earlier day never carries over.
            SendAndReceiveResponse(m_WriteBuffer, length2, false, m_ReadBuffer, ref length, bPru10v6WorkAround);
            
            if(length > 0)
            {
              // A time program read that fails on any day stops before day index 6, so the
              // variable keeps its previous value.
              if(!ParseReadTelegramAndUpdate(item_to_update, m_ReadBuffer, length))
              {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - UpdateItem, commerror - Wrong telegram"));
                if(OnCommunicationError != null)
                  OnCommunicationError(this, item_to_update);
                break;
              }
            }
            else
            {
              m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - UpdateItem, commerror - Timeout"));
              if(OnCommunicationError != null)
                OnCommunicationError(this, item_to_update);
              break;
            }
          }
        }
      }
      catch(Exception ex)
      {
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ( "Exception - " + ex.Message));
      }
      m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription (""));
    }

    public bool WriteItem(UpdaterItem item_to_write)
    {
      try
      {
        // Writes one item and does not decode the replies: one write for a plain value, or 7
        // day-block writes for a time program. A timeout raises OnCommunicationError and stops.
        // When all writes got a reply and QuickUpdate is enabled, the item is read back through
        // UpdateItem. The return value is false on every path.
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - WriteItem, '" + item_to_write.CommVariable.Name + "'"));
        if(!(m_ClientChannel.Opened))
        {
          m_ClientChannel.Open();
        }
        LandisHWAddress address = item_to_write.CommVariable.CommunicationParameters as LandisHWAddress;
        if(address != null)
        {
          bool b_is_TPG = (item_to_write.CommVariable.UnderlyingType == typeof(TPGValue));
          mTpgOperationIndex = mTpgCounter = 0;
          if(address.SubAddress > '\0')
          {
            HandleOc(item_to_write);
          }
          int max_day_counter = b_is_TPG ? 7 : 1;
          int length          = 0;
          // Non-time-program items still need some value to pass to BuildWriteTelegram, which
          // ignores it for them.
          TPGValue tpgValue = TPGValue.CreateMinimalWellDefined();
          if(b_is_TPG)
          {
            TPGCommunicationVariable tpgVar = item_to_write.CommVariable as TPGCommunicationVariable;
            RuntimeValueAttributes attributes;
            // Taken once from the variable's output side; each day's write then picks its own
            // entries from this same value.
            tpgValue = tpgVar.GetTPGValue(ValueSelection.Output, out attributes, ValueTransformation.Output);
          }
          // ak vsetky dni uspesne updatne aj query, ak nie necha query na dust quick update
          bool bUpdateDone = false;
          for(int day_counter = 0; day_counter < max_day_counter; day_counter++)
          {
            mTpgOperationIndex = (byte) day_counter;
            // Each day's telegram uses the next mTns; a write reply is waited for but its content
            // is not checked.
            int length2 = BuildWriteTelegram(item_to_write, tpgValue, m_WriteBuffer, 0);
            SendAndReceiveResponse(m_WriteBuffer, length2, false, m_ReadBuffer, ref length, false);
            
            if(length == 0)
            {
              if(OnCommunicationError != null)
                OnCommunicationError(this, item_to_write);
              bUpdateDone = true;
              break;
            }
          }

          // RWP80
          // pri RREG mozu sporadicky nasledovat problemy, je to zname, postup bude taky ze
          // ak sa sekvencia write - read fail-ne, nasleduje quick update = v parametroch driveru vyberie sa
          if(!bUpdateDone)
          {
          	// QuickUpdate comes from the driver parameters and is loaded from XML.
          	if(m_params.QuickUpdate)
            {
					    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("### Quick update"));
            	UpdateItem(item_to_write);
            }
          }
        }
      }
      catch(Exception ex)
      {
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Exception - " + ex.Message));
      }

      m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription (""));
      return false;
    }

    /// <summary>
    /// Sends three raw six-byte sequences without framing, stuffing or checksum: twice with 0x30 as
    /// the last byte, then once with the item's sub-address. There is a 10 ms pause after each. It
    /// overwrites the start of m_WriteBuffer, so it must run before the request is built there.
    /// </summary>
    void HandleOc(UpdaterItem item)
    {
      for(int i = 0; i < 3; i++)
      {
        switch(i)
        {
          case 0:
          case 1:
          {
            m_WriteBuffer[0]  = 0x1B;
            m_WriteBuffer[1]  = 0x52; // R
            m_WriteBuffer[2]  = 0x53; // S
            m_WriteBuffer[3]  = 0x4F; // O
            m_WriteBuffer[4]  = 0x4E; // N
            m_WriteBuffer[5]  = 0x30; // '0'
            break;
          }
          case 2:
          {
            LandisHWAddress address = item.CommVariable.CommunicationParameters as LandisHWAddress;
            m_WriteBuffer[0]  = 0x1B;
            m_WriteBuffer[1]  = 0x52; // R
            m_WriteBuffer[2]  = 0x53; // S
            m_WriteBuffer[3]  = 0x4F; // O
            m_WriteBuffer[4]  = 0x4E; // N
            // SubAddress is a char; the cast keeps only its low 8 bits.
            m_WriteBuffer[5]  = (byte)((address.SubAddress));
            break;
          }
        }
        m_ClientChannel.Write(m_WriteBuffer, 0, 6);
        System.Threading.Thread.Sleep(10);
      }
    }

    /// <summary>
    /// Checksum used in both directions: sum of the bytes modulo 256, then bitwise complement.
    /// Example: 0x10, 0x01, 0x03 sum to 0x14, giving 0xEB.
    /// </summary>
    byte BccCalc(byte[] buffer, int offset, int length)
    {
      byte uResult = 0;
      for(int i = offset; i < (offset + length); i++)
      {
        uResult += buffer[i];
      }
      uResult = (byte) (~uResult);
      return uResult;
    }
    
    
    /// <summary>
    /// Converts an IEEE single into the controller's 4-byte real. The first byte is the exponent
    /// (IEEE biased exponent minus 0x7E), the second byte is the sign bit plus the top 7 mantissa
    /// bits, and the last two bytes hold the rest. The mantissa carries its leading 1 explicitly at
    /// bit 22, so the value is a binary fraction 0.1xxx times 2 to the power of the exponent.
    /// </summary>
    void RealToLnd(float f, byte[] buffer, int offset)
    {
      byte[] tmp = null;
      // Normalises to little-endian byte order so that the bit assembly below gets the same 32-bit
      // pattern on any host.
      if(!BitConverter.IsLittleEndian)
      {
        byte[] tmp2 = BitConverter.GetBytes(f);
        tmp = new byte[4];
        tmp[3] = tmp2[0];
        tmp[2] = tmp2[1];
        tmp[1] = tmp2[2];
        tmp[0] = tmp2[3];
      }
      else
      {
        tmp = BitConverter.GetBytes(f);
      }
      int b32 = (tmp[3] << 24) | (tmp[2] << 16) | (tmp[1] << 8) | (tmp[0]);

      // Example: 1.0f is 0x3F800000; exponent 0x7F − 0x7E = 1 and mantissa 0x400000, so the bytes
      // are 01 40 00 00, which is 0.5 × 2¹.
      int e = ((b32 >> 23) & 0xFF) - 0x7E;
      int s = ((b32 >> 24) & 0x80);
      // The IEEE mantissa is shifted down one bit (dropping its lowest bit) to make room for the
      // explicit leading 1.
      int m = ((b32 >> 1) & 0x007FFFFF) | (1 << 22);

      buffer[offset]     = (byte)e;
      buffer[offset + 1] = ((byte) (s | (m >> 16 & 255)));
      buffer[offset + 2] = ((byte) (m >> 8 & 255));
      buffer[offset + 3] = ((byte) (m >> 0 & 255));
    }

    /// <summary>
    /// Uses the int's bytes in host order as the four controller bytes.
    /// </summary>
    float LndToReal(int ll)
    {
      byte[] tmp = BitConverter.GetBytes(ll);
      return LndToReal(tmp, 0);
    }

    /// <summary>
    /// Inverse of RealToLnd: the first byte becomes the IEEE exponent plus 126, bit 7 of the second
    /// byte is the sign, and the remaining 23 bits shifted left by one (dropping the explicit
    /// leading 1) form the mantissa. The bytes are read from pl[0] to pl[3]. Example: 01 40 00 00
    /// gives exponent 0x7F and mantissa 0, which is 1.0f.
    /// </summary>
    float LndToReal(byte[] pl, int offset)
    {
      uint pl2 = (uint) (pl[0] << 24 | pl[1] << 16 | pl[2] << 8 | pl[3]);

      uint e = ((pl2 >> 24) + 126) & 0xFF;
      uint s = (pl2 >> 16) & 0x80;
      uint m = (pl2 << 1) & 0x7fffff;

      uint b32 = s << 24 | e << 23 | m;

      // Raw bytes 80 00 00 00 map to the pattern 0x7F000000; that value is reported and returned
      // as 0 instead.
      if(b32 == 0x7F000000)
      {
        b32 = 0;
        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - LndToReal - Received value 0x80000000 for analog value, maybe block disabled"));
      }

      float result        = 0;
      // Converting through the host-order bytes of b32 keeps the bit pattern intact, so ToSingle
      // reads the assembled IEEE value.
      byte[] b            = BitConverter.GetBytes(b32);
      result              = BitConverter.ToSingle(b, 0);

      return result;
    }

    // inBuffer je o 2 bytes dlhsi, lebo sa pride pred telegram
    // cele aj za telegram (kde je bcc) 
    int DleInsert(byte[] inBuffer, int offset, int length, byte[] outBuffer, int outOffset)
    {
      int i_in     = offset;
      int i_out    = outOffset;

      for(int i = 0; i < length; i++)
      {
        if(inBuffer[i_in] == 0x10)
        {
          outBuffer[i_out++] = 0x10;
        }

        outBuffer[i_out++]   = inBuffer[i_in++];
      }

      return (i_out - outOffset);
    }

    /// <summary>
    /// Undoes DleInsert on a received frame. It skips to the first 0x10 0x02, copies the body while
    /// collapsing 0x10 0x10 into 0x10, stops at 0x10 0x03 or 0x10 0x17, and always appends 0x10
    /// 0x03. It sets length to the body plus those two bytes and returns the byte after the end
    /// marker as the checksum. Example: 10 02 10 10 05 10 03 C7 gives 10 05 10 03, length 4, and
    /// returns C7.
    /// </summary>
    int DleDelete(byte[] inBuffer, int offset, ref int length, byte[] outBuffer, int outOffset)
    {
      int i_out            = outOffset;
      int from1            = offset;
      int from2            = from1 + 1;
      // Limits the scan to data actually inside inBuffer even if length claims more.
      int length2          = Math.Min(length, inBuffer.Length - offset);
      int end              = offset + length2;
      int iter             = 0;

      // - - - - - - - - - - - - - - - - 
      // Try to find sequence 0x10 0x02

      while((length2 > 1) && ((inBuffer[from1] != 0x10) || (inBuffer[from2] != 0x02)))
      {
        from1++;
        from2++;
        length2--;
      }

      // Without a start marker, 0 is returned and length is left unchanged.
      if(length2 < 2)
      {
        return 0;
      }

      // - - - - - - - - - - - - - - -
      // Skip the starting "0x10 0x02"

      from1++;
      from2++;
      length2--;

      from1++;
      from2++;
      length2--;

      // - - - - - - - - - - - - - - -
      // Delete doubled 0x10 within, quit at ending 0x10 0x03 or 0x10 0x17
      for(; ((length2 > 1) && ((inBuffer[from1] != 0x10) || ((inBuffer[from2] != 0x03) && (inBuffer[from2] != 0x17)))); from1++, from2++, length2--)
      {
        if(inBuffer[from1] == 0x10)
        {
          if(inBuffer[from2] == 0x10)
          {
            // Stops two bytes short of the end of outBuffer so the appended 0x10 0x03 always fits.
            if(i_out >= outBuffer.Length - 2)
            {
              break;
            }
            outBuffer[i_out] = inBuffer[from1];
            i_out++;
            from1++;
            from2++;
            length2--;
            iter++;
          }
        }
        else
        {
          if(i_out >= outBuffer.Length - 2)
          {
            break;
          }
          outBuffer[i_out] = inBuffer[from1];
          i_out++;
          iter++;
        }
      }

      outBuffer[i_out++] = 0x10;
      outBuffer[i_out++] = 0x03;

      length = iter + 2;
      // When the end marker is the last received data, no checksum byte is present and 0 is
      // returned in its place.
      if(from2 + 1 >= end)
      {
        return 0;
      }
      return inBuffer[from2 + 1];
    }
    
    /// <summary>
    /// Build read telegram
    /// </summary>
    int BuildReadTelegram(UpdaterItem item, byte[] buffer, int offset)
    {
      int length = 0;

      LandisHWAddress address = item.CommVariable.CommunicationParameters as LandisHWAddress;
      if(address != null)
      {
        switch(m_params.RegulatorType)
        {
          case RegulatorType.Rwp80_v1:
          case RegulatorType.Rwp80_v2_6:
          case RegulatorType.Pru1:
          case RegulatorType.Pru2:
          case RegulatorType.Pru10:
          case RegulatorType.Pru10_v6:
          {
            // Plain values and time programs are built in separate branches; only long, double,
            // bool and TPGValue items get a request body here.
            if((item.CommVariable.UnderlyingType == typeof(long)) || 
              (item.CommVariable.UnderlyingType == typeof(double)) || 
              (item.CommVariable.UnderlyingType == typeof(bool)))
            {
              switch(m_params.RegulatorType)
              {
                case RegulatorType.Rwp80_v1:
                case RegulatorType.Rwp80_v2_6:
                case RegulatorType.Pru1:
                  switch(address.TelegramType)
                  {
                    case TelegramType.KL:
                    case TelegramType.KL_DTIM:
                    case TelegramType.KL_DTIMLONG:
                      m_TmpBuffer[0]  = 0x10;
                      m_TmpBuffer[1]  = mTns;
                      m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                      m_TmpBuffer[3]  = 0x00; // 2 = write req., 0 = read req. 
                      m_TmpBuffer[4]  = 0x07; // 'Q' some code to drive, req
                      // Register address is sent high byte first, for example 0x0123 as 01 23.
                      m_TmpBuffer[5]  = (byte)(address.Address >> 8);
                      m_TmpBuffer[6]  = (byte)(address.Address & 0xFF);
                      m_TmpBuffer[7]  = 0x00; // dont care
                      m_TmpBuffer[8]  = 0x04; // # of bytes to transfer
                      m_TmpBuffer[9]  = 0x10; 
                      m_TmpBuffer[10] = 0x03;
                      length = 11;
                      break; 
                    case TelegramType.PA:
                    case TelegramType.PA_DTIM:
                      m_TmpBuffer[0]  = 0x10;
                      m_TmpBuffer[1]  = mTns;
                      m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                      m_TmpBuffer[3]  = 0x00; // 2 = write req., 0 = read req. 
                      m_TmpBuffer[4]  = 0x09; // 'Q' some code to drive, req
                      m_TmpBuffer[5]  = 0x01; // # of bytes to transfer
                      m_TmpBuffer[6]  = (byte)(address.Address >> 8);
                      m_TmpBuffer[7]  = (byte)(address.Address & 0xFF);
                      m_TmpBuffer[8]  = 0x10;
                      m_TmpBuffer[9]  = 0x03;
                      length = 10;
                      break;
                  }
                  break;
                case RegulatorType.Pru2:
                case RegulatorType.Pru10:
                case RegulatorType.Pru10_v6:
                  switch(address.TelegramType)
                  {
                    case TelegramType.KL:
                    case TelegramType.KL_DTIM:
                    case TelegramType.KL_DTIMLONG:
                      m_TmpBuffer[0]  = 0x10;
                      m_TmpBuffer[1]  = mTns;
                      m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                      m_TmpBuffer[3]  = 0x00; // 2 = write req., 0 = read req. 
                      m_TmpBuffer[4]  = 0x11; // 'Q' some code to drive, req
                  
                      m_TmpBuffer[5]  = 0x00; // # of bytes to transfer
                      m_TmpBuffer[6]  = 0x00; // # of bytes to transfer
                  
                      m_TmpBuffer[7]  = (byte)(address.Address >> 8);
                      m_TmpBuffer[8]  = (byte)(address.Address & 0xFF);

                      m_TmpBuffer[9]  = 0x00;
                      // RegulatorType.Pru10_v6 asks for 2 bytes for long and bool items and 4 for
                      // doubles.
                      if(m_params.RegulatorType == RegulatorType.Pru10_v6)
                      {
                        if(((item.CommVariable.UnderlyingType == typeof(long)) || (item.CommVariable.UnderlyingType == typeof(bool))))
                          m_TmpBuffer[10] = 2;
                        else
                          m_TmpBuffer[10] = 4;
                      }
                      else
                      {
                        m_TmpBuffer[10] = 4; // for all except PRU10 v6, 4 is always OK
                      }
                      m_TmpBuffer[11] = 0x10; // end of telegram
                      m_TmpBuffer[12] = 0x03;
                      length = 13;
                      break; 
                    case TelegramType.PA:
                    case TelegramType.PA_DTIM:
                      m_TmpBuffer[0]  = 0x10;
                      m_TmpBuffer[1]  = mTns;
                      m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                      m_TmpBuffer[3]  = 0x00; // 2 = write req., 0 = read req. 
                      m_TmpBuffer[4]  = 0x13; // 'Q' some code to drive, req
                      m_TmpBuffer[5]  = 0x00; // # of bytes to transfer
                      m_TmpBuffer[6]  = 0x01; // # of bytes to transfer
                      m_TmpBuffer[7]  = (byte)(address.Address >> 8);
                      m_TmpBuffer[8]  = (byte)(address.Address & 0xFF);
                      m_TmpBuffer[9]  = 0x10;
                      m_TmpBuffer[10] = 0x03;
                      length = 11;
                      break;

                  }
                  break;
              }
            }

            if(item.CommVariable.UnderlyingType == typeof(TPGValue))
            {
              byte uNoOfBytes =  24;
              // Each day's 24-byte block follows the previous one; for example, address 0x0200 on
              // day index 3 reads from 0x0248.
              int nStartAdr       = address.Address + mTpgOperationIndex * 24;


              switch(m_params.RegulatorType)
              {
                case RegulatorType.Rwp80_v1:
                case RegulatorType.Rwp80_v2_6:
                case RegulatorType.Pru1:
                  m_TmpBuffer[0]  = 0x10;
                  m_TmpBuffer[1]  = mTns;
                  m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                  m_TmpBuffer[3]  = 0x00; // 2 = write req., 0 = read req. 
                  m_TmpBuffer[4]  = 0x07; // 'Q' some code to drive, req
                  m_TmpBuffer[5]  = (byte)(nStartAdr >> 8);
                  m_TmpBuffer[6]  = (byte)(nStartAdr & 0xFF);
                  m_TmpBuffer[7]  = 0x00; // dont care
                  m_TmpBuffer[8]  = uNoOfBytes; // # of bytes to transfer
                  m_TmpBuffer[9]  = 0x10; 
                  m_TmpBuffer[10] = 0x03;
                  length = 11;
                  break; // PRU1 nepozna TPG
                case RegulatorType.Pru2:
                case RegulatorType.Pru10:
                case RegulatorType.Pru10_v6:
                  m_TmpBuffer[0]  = 0x10;
                  m_TmpBuffer[1]  = mTns;
                  m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                  m_TmpBuffer[3]  = 0x00; // 2 = write req., 0 = read req. 
                  m_TmpBuffer[4]  = 0x11; // 'Q' some code to drive, req
                  m_TmpBuffer[5]  = 0x00; 
                  m_TmpBuffer[6]  = 0x00; 
                  m_TmpBuffer[7]  = (byte)(nStartAdr >> 8);
                  m_TmpBuffer[8]  = (byte)(nStartAdr & 0xFF);
                  m_TmpBuffer[9]  = 0x00; 
                  m_TmpBuffer[10] = uNoOfBytes;
                  m_TmpBuffer[11] = 0x10;
                  m_TmpBuffer[12] = 0x03;
                  length = 13;
                  break;
              }
            }

            // The checksum is taken over the whole unstuffed body, including its leading 0x10 and
            // the trailing 0x10 0x03, before those last two bytes are cut off for stuffing.
            byte uBcc = BccCalc(m_TmpBuffer, 0, length);
            length    -= 2; // do not count 0x10, 0x03

            // insert DLE
            length    = DleInsert(m_TmpBuffer, 0, length, buffer, offset + 2);

            // add 0x10 2 at begining and bcc, 0x10 3 at the end of telegram
            buffer[offset] = 0x10;
            buffer[offset + 1] = 0x02;

            buffer[offset + length + 2] = 0x10;
            buffer[offset + length + 3] = 0x03;
            buffer[offset + length + 4] = uBcc;

            // Adds the start pair, end pair and checksum. Example: a 13-byte KL body for
            // RegulatorType.Pru2 leaves 11 bytes after the cut, at least 12 after stuffing, and at
            // least 17 on the wire.
            length = length + 5;
  
            // Records which transaction number the reply must echo, then advances the counter for
            // the next telegram.
            mExpectedTns = mTns;
						mTns++;
            break;
          }
          default:
          {
            break;
          }
        } //switch
      } //address != null

      return length;
    }

    /// <summary>
    /// Decodes a de-stuffed reply into the item's input value and returns false on a wrong
    /// transaction number, a short reply, an address mismatch or an unsupported type. Plain values
    /// take 4 payload bytes from index 9. Time programs take 24 bytes after a count byte that must
    /// equal 24. When the item has no LandisHWAddress, nothing is decoded and true is returned.
    /// </summary>
    bool ParseReadTelegramAndUpdate(UpdaterItem item, byte[] buffer, int length)
    {
      int nAddress      = 0;

      LandisHWAddress address = item.CommVariable.CommunicationParameters as LandisHWAddress;

      if(address != null)
      {
        bool b_digital    = (item.CommVariable.UnderlyingType == typeof(bool));
        bool b_long       = (item.CommVariable.UnderlyingType == typeof(long));
        bool b_double     = (item.CommVariable.UnderlyingType == typeof(double));
        bool b_is_TPG     = (item.CommVariable.UnderlyingType == typeof(TPGValue));

        if((b_digital) || (b_long) || (b_double) || (b_is_TPG))
        {  
          if(!b_is_TPG)
          {
            switch(m_params.RegulatorType)
            {
              case RegulatorType.Rwp80_v1:
              case RegulatorType.Rwp80_v2_6:
              case RegulatorType.Pru1:
                // The reply must echo the transaction number of the last built telegram; a late
                // reply to an earlier request fails here.
                if(mExpectedTns != buffer[1])
                {
                  m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseReadAndUpdate, SN mismatch, req=" + mExpectedTns + " / rec=" + buffer[1]));
                  return false;
                }
                switch(address.TelegramType)
                {
                  case TelegramType.KL:
                  case TelegramType.KL_DTIM:
                  case TelegramType.KL_DTIMLONG:
                    for(int i = 0; i < 4; i++)
                    {
                      // Rejects a reply too short to contain the 4 payload bytes starting at index
                      // 9.
                      if(9 + i > length)
                      {
                        return false;
                      }
                      m_TmpBuffer2[i] = buffer[9 + i];
                    }
                    // The echoed register address sits at bytes 5–6 for KL and 6–7 for PA on these
                    // regulator types, matching where the request placed it.
                    nAddress  = (buffer[5] << 8) + buffer[6];
                    break;
                  case TelegramType.PA:
                  case TelegramType.PA_DTIM:
                    for(int i = 0; i < 4; i++)
                    {
                      if(9 + i > length)
                      {
                        return false;
                      }
                      m_TmpBuffer2[i] = buffer[9 + i];
                    }
                    nAddress  = (buffer[6] << 8) + buffer[7];
                    break;
                }
                break;
              case RegulatorType.Pru2:
              case RegulatorType.Pru10:
              case RegulatorType.Pru10_v6:

                if(mExpectedTns != buffer[1])
                {
                 m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseReadAndUpdate, SN mismatch, req=" + mExpectedTns + " / rec=" + buffer[1]));
                 return false;
                }

                switch(address.TelegramType)
                {
                  case TelegramType.KL:
                  case TelegramType.KL_DTIM:
                  case TelegramType.KL_DTIMLONG:
                    for(int i = 0; i < 4; i++)
                    {
                      if(9 + i > length)
                      {
                        return false;
                      }
                      m_TmpBuffer2[i] = buffer[9 + i];
                    }
                    nAddress = (buffer[7] << 8) + buffer[8];
                    break;
                  case TelegramType.PA:
                  case TelegramType.PA_DTIM:
                    for(int i = 0; i < 4; i++)
                    {
                      if(9 + i > length)
                      {
                        return false;
                      }
                      m_TmpBuffer2[i] = buffer[9 + i];
                    }
                    nAddress = (buffer[7] << 8) + buffer[8];
                    break;
                }
                break;

            }
          } // if(!b_is_TPG)
          else // is TPG
          {
            byte uNoOfBytes = 24;
            switch(m_params.RegulatorType)
            {
              case RegulatorType.Rwp80_v2_6:
                // For RegulatorType.Rwp80_v2_6 the byte count is at index 8 and the block starts
                // at 9; the Pru types below use index 10 and 11. Other regulator types have no
                // time-program case here.
                if(uNoOfBytes != buffer[8]) 
                {
                  return false;
                }
                if(mExpectedTns != buffer[1])
                {
                  m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseReadAndUpdate, SN mismatch, req=" + mExpectedTns + " / rec=" + buffer[1]));
                  return false;
                }
                for(int i = 0; i < uNoOfBytes; i++)
                {
                  if(9 + i > length)
                  {
                    return false;
                  }
                  m_TmpBuffer2[i] = buffer[9 + i];
                }
                nAddress = (buffer[5] << 8) + buffer[6];
                break;
              case RegulatorType.Pru2:
              case RegulatorType.Pru10:
              case RegulatorType.Pru10_v6:
                if(uNoOfBytes != buffer[10]) 
                {
                  return false;
                }
                if(mExpectedTns != buffer[1])
                {
                  m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseReadAndUpdate, SN mismatch, req=" + mExpectedTns + " / rec=" + buffer[1]));
                  return false;
                }
                for(int i = 0; i < uNoOfBytes; i++)
                {
                  if(11 + i > length)
                  {
                    return false;
                  }
                  m_TmpBuffer2[i] = buffer[11 + i];
                }
                nAddress = (buffer[7] << 8) + buffer[8];
                break;
	          }
				  }
  
				  // Time programs skip the address comparison, because the echoed address is
				  // offset by the day.
				  if(address.Address != nAddress && !(b_is_TPG))
				  {
					  m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseReadAndUpdate, Address mismatch, req=" + address.Address + " / rec=" + nAddress));
					  return false;
				  }

				  if(b_double)
				  {
					  byte [] tmpValue = new byte[4];
					  float nValue = 0;

					  int iValue = 0;
					  switch(address.TelegramType)
					  {
						  // DTIM values are 32-bit integers sent as two 16-bit words, low word
						  // first, each high byte first. Example: 300 arrives as 01 2C 00 00.
						  case TelegramType.KL_DTIM:
						  case TelegramType.PA_DTIM:
							  tmpValue[0] = m_TmpBuffer2[1];
							  tmpValue[1] = m_TmpBuffer2[0];
							  tmpValue[2] = m_TmpBuffer2[3];
							  tmpValue[3] = m_TmpBuffer2[2];

							  iValue = BitConverter.ToInt32(tmpValue, 0);
							  nValue = (float)iValue;
							  break;
						  // DTIMLONG values are 32-bit integers sent fully high byte first.
						  // Example: 300 arrives as 00 00 01 2C.
						  case TelegramType.KL_DTIMLONG:
							  tmpValue[0] = m_TmpBuffer2[3];
							  tmpValue[1] = m_TmpBuffer2[2];
							  tmpValue[2] = m_TmpBuffer2[1];
							  tmpValue[3] = m_TmpBuffer2[0];

							  iValue = BitConverter.ToInt32(tmpValue, 0);
							  nValue = (float)iValue;
							  break;
						  default:
							  switch(m_params.RegulatorType)
							  {
                  case RegulatorType.Rwp80_v1:
                  case RegulatorType.Rwp80_v2_6:
                  case RegulatorType.Pru1:
                    // musime previest lnd to real
									  nValue = LndToReal(m_TmpBuffer2, 0);
                    break;
                  case RegulatorType.Pru2:
                  case RegulatorType.Pru10:
                  case RegulatorType.Pru10_v6:
                    // Pru types send IEEE singles with the same word swap as DTIM; for example,
                    // 1.0f arrives as 00 00 3F 80.
                    if(BitConverter.IsLittleEndian)
                    {
                      tmpValue[0] = m_TmpBuffer2[1];
                      tmpValue[1] = m_TmpBuffer2[0];
                      tmpValue[2] = m_TmpBuffer2[3];
                      tmpValue[3] = m_TmpBuffer2[2];
                    }
                    else
                    {
                      tmpValue[3] = m_TmpBuffer2[1];
                      tmpValue[2] = m_TmpBuffer2[0];
                      tmpValue[1] = m_TmpBuffer2[3];
                      tmpValue[0] = m_TmpBuffer2[2];
                    }
                 
                    nValue = BitConverter.ToSingle(tmpValue, 0);
                    break;
                }
                break;
					  }

            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseAndUpdate - '" + item.CommVariable.Name + "' (" + item.CommVariable.UnderlyingType.ToString() + "), value = " + nValue.ToString()));
					  // Stored as the variable's input value, marked current and good.
					  item.CommVariable.SetDoubleValue(ValueSelection.Input, nValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.Input);
				  }
				  if(b_digital || b_long)
				  {
					  // Long and bool values are a single unsigned byte taken from the 4-byte
					  // window at this offset. With the window starting at reply index 9, the Pru
					  // types read index 11 for KL and 12 for PA.
					  int nDataOffset = 0;

					  switch(m_params.RegulatorType)
					  {
						  case RegulatorType.Rwp80_v2_6:
							  if((address.TelegramType == TelegramType.PA) || (address.TelegramType == TelegramType.PA_DTIM))
								  nDataOffset = 1;
							  else
								  nDataOffset = 0;
							  break;
						  case RegulatorType.Pru2:
						  case RegulatorType.Pru10:
							  if((address.TelegramType == TelegramType.PA) || (address.TelegramType == TelegramType.PA_DTIM))
								  nDataOffset = 3;
							  else
								  nDataOffset = 2;
							  break;
						  case RegulatorType.Pru10_v6:
							  if((address.TelegramType == TelegramType.PA) || (address.TelegramType == TelegramType.PA_DTIM))
								  nDataOffset = 3;
							  else
								  nDataOffset = 2;
							  break;
                // Other regulator types log the problem and fall back to the first payload byte.
                default:
                  m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Unsupported regulator for digital value " + m_params.RegulatorType.ToString()));
                  break;
					  }

            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseAndUpdate - '" + item.CommVariable.Name + "' (" + item.CommVariable.UnderlyingType.ToString() + "), value = " + ((long)(m_TmpBuffer2[nDataOffset])).ToString()));
					  if(b_long)
					  {
						  // Only one byte is read, so long values decode as 0 to 255.
						  item.CommVariable.SetInt64Value(ValueSelection.Input, m_TmpBuffer2[nDataOffset], RuntimeValueAttributes.NowAndGood, ValueTransformation.Input);
					  }
					  else
					  {
						  item.CommVariable.SetBoolValue(ValueSelection.Input, (m_TmpBuffer2[nDataOffset] != 0 ? true : false), RuntimeValueAttributes.NowAndGood, ValueTransformation.Input);
					  }
				  }
				  if(b_is_TPG)
				  {
					  TPGCommunicationVariable tpgVar = item.CommVariable as TPGCommunicationVariable;
					  // For each of the 6 slots, the start is a big-endian minute count in bytes
					  // 2i and 2i+1, the value is byte 12+i, and the slot is used only when byte
					  // 18+i equals 1.
					  for(byte i = 0; i < MAX_LANDIS_TPG; i++)
					  {
						  int minutes = (m_TmpBuffer2[i << 1] << 8) + (m_TmpBuffer2[(i << 1) + 1]);
						  if(m_TmpBuffer2[18 + i] == 1)
						  {//value defined
							  // Example: on day index 2, minutes bytes 01 E0 (480) give a start of
							  // 2 days 8 hours.
							  mTpgItems[mTpgCounter].Start = TimeSpan.FromDays((double)mTpgOperationIndex) + TimeSpan.FromMinutes(minutes);
							  mTpgItems[mTpgCounter].ID = (int)m_TmpBuffer2[12 + i];
							  mTpgItems[mTpgCounter].BoolValue = (m_TmpBuffer2[12 + i] == 0 ? false : true);
							  mTpgItems[mTpgCounter].Int64Value = m_TmpBuffer2[12 + i];
							  mTpgItems[mTpgCounter].DoubleValue = m_TmpBuffer2[12 + i];
							  mTpgItems[mTpgCounter++].StringValue = m_TmpBuffer2[12 + i].ToString();
						  }
					  }
					  // Only the last day commits, so the variable receives all seven days'
					  // entries at once and the counter is cleared for the next read.
					  if(mTpgOperationIndex == 6)
					  {
						  TPGItem[] tpgfinals = new TPGItem[mTpgCounter];
						  Array.Copy(mTpgItems, tpgfinals, mTpgCounter);
						  TPGValue tpgValue = TPGValue.CreateWellDefined(tpgfinals);
						  
              m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis - ParseAndUpdate - '" + item.CommVariable.Name + "' (" + item.CommVariable.UnderlyingType.ToString() + ")"));
							
              tpgVar.SetTPGValue(ValueSelection.Input, tpgValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.Input);
						  mTpgCounter = (byte) 0;
					  }
				  }
			  }
			  else
     	  {
			    return false;
			  }
      }
      return true;
    }

    /// <summary>
    /// Builds a complete framed write request and returns its length. Plain values are first
    /// encoded into m_TmpBuffer2, then placed behind a header that depends on regulator type and
    /// telegram type. Time programs send a 24-byte day block. The body is checksummed, stuffed and
    /// framed exactly as in BuildReadTelegram, and mTns advances the same way.
    /// </summary>
    int BuildWriteTelegram(UpdaterItem item, TPGValue tpgValue, byte[] buffer, int offset)
    {
      int length = 0;

      LandisHWAddress address = item.CommVariable.CommunicationParameters as LandisHWAddress;
      
      int ndatasize = 0;
      int doffset = 0;

      switch(m_params.RegulatorType)
      {
			  case RegulatorType.Rwp80_v1:
        case RegulatorType.Rwp80_v2_6:
        case RegulatorType.Pru1:
        case RegulatorType.Pru2:
        case RegulatorType.Pru10:
        case RegulatorType.Pru10_v6:
        {
          bool bDigital   = item.CommVariable.UnderlyingType == typeof(bool);
          bool bLong      = item.CommVariable.UnderlyingType == typeof(long);
          bool bDouble    = item.CommVariable.UnderlyingType == typeof(double);
          bool bString    = item.CommVariable.UnderlyingType == typeof(string);
          bool bTPG       = item.CommVariable.UnderlyingType == typeof(TPGValue);

          if((bDigital) || (bLong) || (bDouble))
          {
            if(bDouble)
            {
              // doffset is sent in the PA header; doubles use 1 unless a RegulatorType.Rwp80_v1,
              // Rwp80_v2_6 or Pru1 PA_DTIM write sets it to 3 below.
              doffset     = 0x01;
              ndatasize   = 4;

              RuntimeValueAttributes attr;
              double dd = item.CommVariable.GetDouble(ValueSelection.Output, out attr, ValueTransformation.Output);
              float fd  = (float)dd;

              int iVal  = 0;
              switch(address.TelegramType)
              {
                case TelegramType.KL_DTIM:
                case TelegramType.PA_DTIM:
                  // DTIM writes truncate the value toward zero to an int and send it low word
                  // first, each word high byte first (300 becomes 01 2C 00 00), which matches the
                  // read decoding on a little-endian host.
                  iVal = (int)fd;

                  byte[] w4 = BitConverter.GetBytes(iVal);

                  m_TmpBuffer2[0] = w4[1];
                  m_TmpBuffer2[1] = w4[0];
                  m_TmpBuffer2[2] = w4[3];
                  m_TmpBuffer2[3] = w4[2];
                  break;
                case TelegramType.KL_DTIMLONG:
                  iVal = (int)fd;
                  byte[] wl4 = BitConverter.GetBytes(iVal);

                  // DTIMLONG writes send the int fully high byte first, for example 300 as 00 00
                  // 01 2C.
                  m_TmpBuffer2[0] = wl4[3];
                  m_TmpBuffer2[1] = wl4[2];
                  m_TmpBuffer2[2] = wl4[1];
                  m_TmpBuffer2[3] = wl4[0];
                  break;
                default:
                  switch(m_params.RegulatorType)
                  {
                    case RegulatorType.Rwp80_v1:
                    case RegulatorType.Rwp80_v2_6:
                    case RegulatorType.Pru1:
                      RealToLnd(fd, m_TmpBuffer2, 0);
                      break;
                    case RegulatorType.Pru2:
                    case RegulatorType.Pru10:
                    case RegulatorType.Pru10_v6:
                      byte[] wr4 = BitConverter.GetBytes(fd);
                      // Pru types receive the IEEE single high byte first on either host byte
                      // order; for example, 1.0f is sent as 3F 80 00 00.
                      if(BitConverter.IsLittleEndian)
                      {
                        m_TmpBuffer2[0] = wr4[3];
                        m_TmpBuffer2[1] = wr4[2];
                        m_TmpBuffer2[2] = wr4[1];
                        m_TmpBuffer2[3] = wr4[0];
                      }
                      else
                      {
                        m_TmpBuffer2[3] = wr4[3];
                        m_TmpBuffer2[2] = wr4[2];
                        m_TmpBuffer2[1] = wr4[1];
                        m_TmpBuffer2[0] = wr4[0];
                      }
                      break;
                  }
                  break;
              }
            }
            if(bDigital || bLong)
            {
              doffset = 0;
              ndatasize = 4;
              long ll = 0;
              RuntimeValueAttributes attrl;
              if(bLong)
                ll = item.CommVariable.GetInt64(ValueSelection.Output, out attrl, ValueTransformation.Output);
              else
              {
                bool b = false;
                b = item.CommVariable.GetBool(ValueSelection.Output, out attrl,ValueTransformation.Output);
                // Bool values go out as 1 or 0.
                ll = ( b ? 1 : 0);
              }
              m_TmpBuffer2[0] = 0;
              m_TmpBuffer2[1] = 0;
              m_TmpBuffer2[2] = 0;
              m_TmpBuffer2[3] = 0;

              switch(address.TelegramType)
              {
                case TelegramType.KL:
                case TelegramType.KL_DTIM:
                case TelegramType.KL_DTIMLONG:
                  // Only the low byte is sent, so a long of 300 is written as 0x2C (44).
                  m_TmpBuffer2[0] = (byte)(ll & 0xFF);
                  ndatasize   = 1;
                  break;
                case TelegramType.PA:
                case TelegramType.PA_DTIM:
                  // For PA writes the value byte position depends on regulator type: byte 0 with
                  // 0x55 in bytes 2 and 3 for RegulatorType.Rwp80_v1 and Pru1, byte 1 for
                  // Rwp80_v2_6, Pru2 and Pru10, and byte 0 with a two-byte size for Pru10_v6.
                  switch(m_params.RegulatorType)
                  {
                    case RegulatorType.Rwp80_v1:
                    case RegulatorType.Pru1:
                      m_TmpBuffer2[0] = (byte)(ll & 0xFF);
                      m_TmpBuffer2[2] = 0x55;
                      m_TmpBuffer2[3] = 0x55;
                      break;
                    case RegulatorType.Rwp80_v2_6:
                    case RegulatorType.Pru2:
                    case RegulatorType.Pru10:
                      m_TmpBuffer2[1] = (byte)(ll & 0xFF);
                      break;
                    case RegulatorType.Pru10_v6:
                      m_TmpBuffer2[0] = (byte)(ll & 0xFF);
                      ndatasize = 2;
                      break;
                  }
                  break;
              }
            }

            switch(m_params.RegulatorType)
            {
              case RegulatorType.Rwp80_v1:
              case RegulatorType.Rwp80_v2_6:
              case RegulatorType.Pru1:
                switch(address.TelegramType)
                {
                  case TelegramType.PA:
                  case TelegramType.PA_DTIM:
                  {
                    if (address.TelegramType == TelegramType.PA_DTIM)
                    {
                      doffset = 3;
                    }
                    
                    // PA bodies for the older types are 15 bytes: header, address, doffset, the 4
                    // payload bytes and the end pair. All four payload bytes are sent regardless
                    // of the data size.
                    m_TmpBuffer[0] = 0x10;
                    m_TmpBuffer[1] = (byte)(mTns & 0xFF);
                    m_TmpBuffer[2] = (byte)address.ConfigNumber;
                    m_TmpBuffer[3] = 0x02; // 2 = write req., 0 = read req. 
                    m_TmpBuffer[4] = 0x09; // 'Q' some code to drive, req
                    m_TmpBuffer[5] = 0x01;
  
                    m_TmpBuffer[6] = (byte)(address.Address >> 8);
                    m_TmpBuffer[7] = (byte)(address.Address & 0xFF);

                    m_TmpBuffer[8]  = (byte)(doffset);
                    m_TmpBuffer[9]  = m_TmpBuffer2[0];
                    m_TmpBuffer[10] = m_TmpBuffer2[1];
                    m_TmpBuffer[11] = m_TmpBuffer2[2];
                    m_TmpBuffer[12] = m_TmpBuffer2[3];
                    
                    m_TmpBuffer[13] = 0x10; // end of telegram
                    m_TmpBuffer[14] = 0x03;
                    length = 15;
                    break;
                  }
                  case TelegramType.KL:
                  case TelegramType.KL_DTIM:
                  case TelegramType.KL_DTIMLONG:
                    m_TmpBuffer[0] = 0x10;
                    m_TmpBuffer[1] = (byte)(mTns & 0xFF);
                    m_TmpBuffer[2] = (byte)address.ConfigNumber;
                    m_TmpBuffer[3] = 0x02; // write req.
                    m_TmpBuffer[4] = 0x07; // no. of commands
  
                    m_TmpBuffer[5] = (byte)(address.Address >> 8);
                    m_TmpBuffer[6] = (byte)(address.Address & 0xFF);
                    m_TmpBuffer[7] = 0x00;

                    // KL writes carry either all 4 payload bytes (doubles) or only the first byte
                    // (long and bool), with the count in byte 8.
                    if(ndatasize == 4)
                    {
                      m_TmpBuffer[8]  = (byte) 4;
                      m_TmpBuffer[9]  = m_TmpBuffer2[0];
                      m_TmpBuffer[10] = m_TmpBuffer2[1];
                      m_TmpBuffer[11] = m_TmpBuffer2[2];
                      m_TmpBuffer[12] = m_TmpBuffer2[3];
                      m_TmpBuffer[13] = 0x10; // end of telegram
                      m_TmpBuffer[14] = 0x03;
                      length = 15;
                    }
                    else
                    {
                      m_TmpBuffer[8]  = (byte) 1;
                      m_TmpBuffer[9]  = m_TmpBuffer2[0];
                      m_TmpBuffer[10] = 0x10; // end of telegram
                      m_TmpBuffer[11] = 0x03;
                      length = 12;
                    }
                    break;
                }
                break;
              case RegulatorType.Pru2:
              case RegulatorType.Pru10:
              case RegulatorType.Pru10_v6:
                switch(address.TelegramType)
                {
                  case TelegramType.PA:
                  case TelegramType.PA_DTIM:
                  {
                    // Pru PA bodies are 17 bytes, with doffset at index 9 and a zero at index 10
                    // before the 4 payload bytes.
                    m_TmpBuffer[0] = 0x10;
                    m_TmpBuffer[1] = (byte)(mTns & 0xFF);
                    m_TmpBuffer[2] = (byte)address.ConfigNumber;
                    m_TmpBuffer[3] = 0x02; // 2 = write req., 0 = read req. 
                    m_TmpBuffer[4] = 0x13; // 'Q' some code to drive, req
                    m_TmpBuffer[5] = 0x00;
                    m_TmpBuffer[6] = 0x01;
  
                    m_TmpBuffer[7] = (byte)(address.Address >> 8);
                    m_TmpBuffer[8] = (byte)(address.Address & 0xFF);
                    m_TmpBuffer[9] = (byte)doffset;
                    m_TmpBuffer[10] = 0x00;
                    m_TmpBuffer[11] = m_TmpBuffer2[0];
                    m_TmpBuffer[12] = m_TmpBuffer2[1];
                    m_TmpBuffer[13] = m_TmpBuffer2[2];
                    m_TmpBuffer[14] = m_TmpBuffer2[3];
                    
                    m_TmpBuffer[15] = 0x10; // end of telegram
                    m_TmpBuffer[16] = 0x03;
                    length = 17;
                    break; 
                  }
                  case TelegramType.KL:
                  case TelegramType.KL_DTIM:
                  case TelegramType.KL_DTIMLONG:
                    m_TmpBuffer[0] = 0x10;
                    m_TmpBuffer[1] = (byte)(mTns & 0xFF);
                    m_TmpBuffer[2] = (byte)address.ConfigNumber;
                    m_TmpBuffer[3] = 0x02; // write req.
                    m_TmpBuffer[4] = 0x11; // no. of commands
  
                    m_TmpBuffer[5] = 0x00;
                    m_TmpBuffer[6] = 0x00;

                    m_TmpBuffer[7] = (byte)(address.Address >> 8);
                    m_TmpBuffer[8] = (byte)(address.Address & 0xFF);
                    m_TmpBuffer[9] = 0x00;

                    // Pru KL writes send 4, 2 or 1 payload bytes according to ndatasize, with the
                    // count at index 10.
                    if(ndatasize == 4)
                    {
                      m_TmpBuffer[10]  = (byte) 4;
                      m_TmpBuffer[11] = m_TmpBuffer2[0];
                      m_TmpBuffer[12] = m_TmpBuffer2[1];
                      m_TmpBuffer[13] = m_TmpBuffer2[2];
                      m_TmpBuffer[14] = m_TmpBuffer2[3];
                      m_TmpBuffer[15] = 0x10; // end of telegram
                      m_TmpBuffer[16] = 0x03;
                      length = 17;
                    }
                    else if(ndatasize == 2)
                    {
                      m_TmpBuffer[10]  = (byte) 2;
                      m_TmpBuffer[11] = m_TmpBuffer2[0];
                      m_TmpBuffer[12] = m_TmpBuffer2[1];
                      m_TmpBuffer[13] = 0x10; // end of telegram
                      m_TmpBuffer[14] = 0x03;
                      length = 15;
                    }
                    else
                    {
                      m_TmpBuffer[10]  = (byte) 1;
                      m_TmpBuffer[11] = m_TmpBuffer2[0];
                      m_TmpBuffer[12] = 0x10; // end of telegram
                      m_TmpBuffer[13] = 0x03;
                      length = 14;
                    }
                    break;
                }
                break;
            }
          }
          if(bTPG)
          {
            byte uNoOfBytes = 24;

            int nStart = address.Address + mTpgOperationIndex * 24;
            // tu to zapiseme 
            for(int i = 0; i < uNoOfBytes; i++)
            {
              m_TmpBuffer2[i] = 0;
            }
            byte toSend = 0;
            foreach(TPGItem itm in tpgValue)
            {
              // Picks the entries whose whole-day part of Start equals the current day index;
              // later days are handled by later calls.
              if((int)itm.Start.TotalDays == mTpgOperationIndex)
              {
                // At most 6 entries fit a day block; a seventh is reported and everything after it
                // that day is dropped.
                if(toSend >= 6)
                {
                  m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription ("Landis driver - TPG maximal item count exceeded, TPG truncated"));
                  break;
                }
                // Minutes since the start of the day, sent high byte first. Example: Start 1 day
                // 06:30 on day index 1 gives 390, sent as 01 86.
                int minutes = (int)(itm.Start - TimeSpan.FromDays((double)mTpgOperationIndex)).TotalMinutes;
                m_TmpBuffer2[toSend << 1] = (byte)(minutes >> 8);
                m_TmpBuffer2[(toSend << 1) + 1] = (byte)(minutes);
                // Only the low byte of each entry's integer value is sent.
                m_TmpBuffer2[12 + toSend] = (byte)(itm.Int64Value);
                m_TmpBuffer2[18 + toSend] = (byte)(1);
                toSend++;
              }
            }
            switch(m_params.RegulatorType)
            {
              case RegulatorType.Rwp80_v1:
              case RegulatorType.Rwp80_v2_6:
              case RegulatorType.Pru1:
                m_TmpBuffer[0]  = 0x10;
                m_TmpBuffer[1]  = (byte)(mTns & 0xFF);
                m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                m_TmpBuffer[3]  = 0x02; // 2 = write req., 0 = read req. 
                m_TmpBuffer[4]  = 0x07; // 'Q' some code to drive, req
          
                m_TmpBuffer[5]  = (byte)(nStart >> 8);
                m_TmpBuffer[6]  = (byte)(nStart & 0xFF);
                m_TmpBuffer[7]  = 0x00; // dont care
                m_TmpBuffer[8]  = uNoOfBytes; // # of bytes to transfer
  
                length = 9;
                break;
              case RegulatorType.Pru2:
              case RegulatorType.Pru10:
              case RegulatorType.Pru10_v6:
                m_TmpBuffer[0]  = 0x10;
                m_TmpBuffer[1]  = (byte)(mTns & 0xFF);
                m_TmpBuffer[2]  = (byte)address.ConfigNumber;
                m_TmpBuffer[3]  = 0x02; // 2 = write req., 0 = read req. 
                m_TmpBuffer[4]  = 0x11; // 'Q' some code to drive, req
          
                m_TmpBuffer[5]  = 0x00;
                m_TmpBuffer[6]  = 0x00; 
                m_TmpBuffer[7]  = (byte)(nStart >> 8);
                m_TmpBuffer[8]  = (byte)(nStart & 0xFF);
                m_TmpBuffer[9]  = 0x00; 
                m_TmpBuffer[10]  = uNoOfBytes; // # of bytes to transfer
  
                length = 11;
                break;
            }
            // The 24-byte block follows the 9- or 11-byte header, then the end pair is appended so
            // that the shared checksum step below sees the same layout as the other telegrams.
            for(int i = 0; i < uNoOfBytes; i++)
            {
              m_TmpBuffer[length + i] = m_TmpBuffer2[i];
            }
            length += uNoOfBytes;
            m_TmpBuffer[length]      = 0x10;
            m_TmpBuffer[length + 1]  = 0x03;
            length += 2;
          }

          // Same framing as for reads: checksum over the full body, cut the end pair, stuff from
          // offset+2, then add 0x10 0x02, 0x10 0x03 and the checksum.
          byte uBcc = BccCalc(m_TmpBuffer, 0, length);
          length    -= 2; // do not count 0x10, 0x03

          // insert DLE
          length    = DleInsert(m_TmpBuffer, 0, length, buffer, offset + 2);

          // add 0x10 2 at begining and bcc, 0x10 3 at the end of telegram
          buffer[offset] = 0x10;
          buffer[offset + 1] = 0x02;

          buffer[offset + length + 2] = 0x10;
          buffer[offset + length + 3] = 0x03;
          buffer[offset + length + 4] = uBcc;

          length = length + 5;

				  mExpectedTns = mTns;
          mTns++;
          break;
        }
      }
      return length;
    }
    #endregion

    // ================================================
    #region IDataUpdatingDriver Members

    public void InitDriver(IDriverInitializationData init_data)
    {
      try
      {
        // Opens the channel at start-up; if it cannot be opened, the error is reported with a null
        // item and the driver stays uninitialised, and later updates try to open it again.
        m_ClientChannel.Open();
      }
      catch(ClientDataUpdateChannelException)
      {
        if (OnCommunicationError != null)
          OnCommunicationError (this, null);
        return;
      }
    }

    /// <summary>
    /// The Unique ID of the driver
    /// </summary>
    /// <value></value>
    public Guid  DriverGuid 
    { 
      get { return DriverGUID; }
    }

    public UpdaterItem [] GetRelatedItems(UpdaterItem item, ItemRelation relation)
    {
      ArrayList list = new ArrayList();
      
      LandisHWAddress address = item.CommVariable.CommunicationParameters as LandisHWAddress;
      
      switch(relation)
      {
        case ItemRelation.AllItemsBetweenID:
        {
          // na mieste comparovat load
          for(int i = 0; i < m_RegisteredItems.Count; i++)
          {
            UpdaterItem it = m_RegisteredItems[i];
            LandisHWAddress new_address = it.CommVariable.CommunicationParameters as LandisHWAddress;
          }
        }
          break;
        case ItemRelation.AllItemsFromID:
          break;
        case ItemRelation.AllItemsToID:
          break;
        case ItemRelation.AllItemsToIDInArea:
          break;
        default:
          break;
      }
      UpdaterItem [] items = new UpdaterItem[list.Count];
      list.CopyTo(items);
      return items;
    }

    public bool SupportsChannel(Guid channel_type_guid)
    {
      // Only one channel type identifier is accepted.
      return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
    }

    public void RegisterData(UpdaterItemsList items_list)
    {
      // Keeps a reference to the caller's list; no copy is made.
      m_RegisteredItems = items_list;
    }
    

    public void StopDriver()
    {
      // Safe to call before a channel is assigned.
      if(m_ClientChannel != null)
      {
        m_ClientChannel.Close();
      }
    }
    #endregion // IDataUpdatingDriver Members
    // ================================================

    #region IClientUpdatesDriver Members
    public void CreateCommunicationParameters(CommunicationVariable variable)
    {
      if(variable !=  null)
      {
        // Each variable gets a fresh default address object, which is filled in later, for example
        // by LoadCommunicationParametersFromXML; a null variable is ignored.
        variable.CommunicationParameters = new LandisHWAddress();
      }
    }

    public IDataUpdateChannel AssociatedChannel
    {
      get { return m_ClientChannel; }
      set 
      {
        // A null value also fails this test, so assigning null throws too.
        if(value  is IClientDataUpdateChannel == false)
        {
          throw new ArgumentException ("Landis driver: Channel must implment IClientDataUpdateChannel");
        }
        m_ClientChannel = value as IClientDataUpdateChannel;
      }
    }

    public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
    {
      // No special functions are provided; callers always get null back.
      out_params = null;
    }
    #endregion

    #region IDriver Members
    public string DriverDescription
    {
      get { return "Landis&Gyr";}
    }

    public IDriverParameters DriverParameters
    {
      get { return m_params; }
      // A value that is not a LandisDriverParameters becomes null here.
      set { m_params = value as LandisDriverParameters; }
    }

    public event CommunicationErrorDelegate OnCommunicationError;

    #endregion // IDriver members

    #region ICustomXMLSerializable Members

    public void LoadFromXML(XmlReader reader)
    {
      // Starts from fresh default parameters and an empty address-file list, then reads elements
      // until the closing DriverParams element. Empty elements are skipped and keep their
      // defaults.
      m_params = new LandisDriverParameters();
      if(m_params != null)
      {
        m_params.AdrFiles.Clear();
        while(Auxiliary.ReadAndMoveToContent(reader))
        {
          if(reader.NodeType == XmlNodeType.Element)
          {
            if(!reader.IsEmptyElement)
            {
              string txt;
              switch (reader.LocalName)
              {
                case "AdrFile" :
                // Both element names are accepted; SaveToXML writes "AdrFiles" once per file.
                case "AdrFiles":
                  txt	= reader.ReadString();
                  m_params.AdrFiles.Add(txt);
                  break;
                case "AdrEncoding":
                  m_params.AdrEncoding = reader.ReadString();
                  break;
                case "ControllerType":
                  try
                  {
                    // The regulator type is stored as its integer value; unparsable text falls
                    // back to RegulatorType.Rwp80_v1.
                    m_params.RegulatorType = (RegulatorType)XmlConvert.ToInt32(reader.ReadString());
                  }
                  catch
                  {
                    m_params.RegulatorType = RegulatorType.Rwp80_v1;
                  }
                  break;
                case "QuickUpdate":
                  try
                  {
                    // Unparsable text turns QuickUpdate off.
                    m_params.QuickUpdate	= XmlConvert.ToBoolean(reader.ReadString());
                  }
                  catch
                  {
                    m_params.QuickUpdate = false;
                  }
                  break;
              }
            }
          }
          if((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
          {
            break;
          }
        }
      }
    }

    public void SaveToXML(XmlWriter writer)
    {
      // Writing before any parameters exist saves the defaults instead of failing.
      if(m_params == null)
      {
        m_params = new LandisDriverParameters();
      }
      for(int i = 0; i < m_params.AdrFiles.Count; i++)
      {
        writer.WriteElementString("AdrFiles", (string)m_params.AdrFiles[i]);
      }
      writer.WriteElementString("AdrEncoding",    m_params.AdrEncoding);
      // Written as integer and xs:boolean text, the forms LoadFromXML parses back.
      writer.WriteElementString("ControllerType", XmlConvert.ToString((int)m_params.RegulatorType));
      writer.WriteElementString("QuickUpdate",    XmlConvert.ToString(m_params.QuickUpdate));
    }

    public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
    {
      // Each variable gets its own address object, loaded from its XML before being attached.
      LandisHWAddress address = new LandisHWAddress();
      address.LoadCommunicationParametersFromXML(comm_params_reader);
      variable.CommunicationParameters = address;
    }
    #endregion
  }
}
