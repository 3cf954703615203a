/*
 * Exchanges ASCII telegrams with addressed stations over an IClientDataUpdateChannel, in an N2Open
 * variant and an N2External variant that adds a CRC. UpdateItem builds a read request in the
 * shared write buffer and sends it. It then collects the answer byte by byte into the shared read
 * buffer until CR, and ParseAnswerAndUpdate decodes it into the item's current value. WriteItem
 * sends the item's setpoint the same way through BuildWriteTelegram. Every telegram is '>', two
 * hex station digits, a command character, address and data as hex or decimal digits, an optional
 * four-digit CRC, a two-digit byte sum and CR. AssociatedChannel must be set before InitDriver
 * opens the channel, and per-station flags record whether the N2Open start sequence still has to
 * be sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;


using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JC
{
  
  /// <summary>
  /// Works synchronously throughout; because the buffers and m_readen are shared by every exchange,
  /// only one exchange may be in progress at a time.
  /// </summary>
  public class JCUpdateDriver : IClientUpdatesDriver
  {
      /// <summary>
      /// No asynchronous operation is ever started by this driver, so there is nothing to cancel.
      /// </summary>
      public void CancelAllAsyncOperations() { }
      public bool SupportsAsync => false;
      /// <summary>
      /// Runs the blocking UpdateItem on the caller's thread and only then returns an already
      /// completed task.
      /// </summary>
      public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
      /// <summary>
      /// Also blocking; the task carries WriteItem's result, which is false when an exception was
      /// reported.
      /// </summary>
      public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
      public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new JCDriverParameters();
      public string DefaultName => "jCUpdateDriver";
      /// <summary>
      /// Both persistence methods go through the legacy XML helper, so the stored form is the
      /// ReadTimeout and ByteTimeout elements handled by LoadFromXML and SaveToXML.
      /// </summary>
      public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
      public System.Guid TypeId => DriverGUID;
      public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

    /// <summary>
    /// Size of the per-station flag array; StationAddress indexes it directly, so station numbers
    /// must stay below 256.
    /// </summary>
    private const int NUM_OF_STATIONS = 256;

    public static readonly Guid DriverGUID = new Guid("BFD1B727-AFA1-487d-A899-24AA758C4EC6");

    /// <summary>
    /// Set through AssociatedChannel; every open, clear, read and write goes through it.
    /// </summary>
    IClientDataUpdateChannel m_client_channel;
    /// <summary>
    /// Set by RegisterData and scanned only by GetRelatedItems.
    /// </summary>
    UpdaterItemsList m_registered_items;


    /// <summary>
    /// Reused by every telegram: BuildReadTelegram and BuildWriteTelegram fill m_write_buffer from
    /// index 0, and UpdateItem and WriteItem collect answers into m_read_buffer.
    /// </summary>
    byte[] m_write_buffer;
    byte[] m_read_buffer;
    /// <summary>
    /// Number of answer bytes collected by the last UpdateItem or WriteItem; ParseAnswerAndUpdate
    /// reads exactly this many.
    /// </summary>
    int m_readen;
    /// <summary>
    /// Timeout for the first answer byte in UpdateItem; the field below is the timeout for each
    /// later byte. InitDriver replaces both defaults with the millisecond values from the driver
    /// parameters.
    /// </summary>
    TimeSpan m_readtimeout = TimeSpan.FromMilliseconds(200);
    TimeSpan m_bytetimeout = TimeSpan.FromMilliseconds(600); // Loloc dla bajtów
    JCDriverParameters m_DriverParameters;

    /// <summary>
    /// Cleared for all stations by InitDriver, set true after any successfully parsed answer, and
    /// set false after a failed parse on N2Open, which makes UpdateItem resend the start sequence.
    /// </summary>
    bool[] m_N2OpenInitialized = new bool[NUM_OF_STATIONS]; // tablica, ktora zawiera informacje o tym czy nastapila inicjalizacja konkretnego drivera

    public JCUpdateDriver()
    {
      // 512 bytes is well above the longest telegram, a schedule write of about 116 characters,
      // and the 256-byte cap on answers.
      m_read_buffer = new byte[512];
      m_write_buffer = new byte[512];
    }

    /// <summary>
    /// Converts one hex digit by its low nibble: characters whose high nibble is 3 ('0'–'9') give
    /// the nibble itself, any other gives nibble plus 9, so 'A' (0x41) and 'a' (0x61) both give 10
    /// and 'F' gives 15. No character is rejected.
    /// </summary>
    private static byte FromHexa(char cHex)
    {
      if((cHex & 0xf0) == 0x30) return (byte)(cHex & (char)0x0f);
      return (byte)((cHex & (char)0x0f)+9);
    }

    /// <summary>
    /// Two hex digits, most significant first: 'A','3' gives 10*16+3 = 163.
    /// </summary>
    private static byte HexToInt(char c1, char c2)
    {
      return (byte)((FromHexa(c1) * 16) + FromHexa(c2));
    }

    /// <summary>
    /// Two decimal digits read as packed BCD: '2','7' gives 2*10+7 = 27.
    /// </summary>
    private static byte BcdToInt(char c1, char c2)
    {
      return (byte)((FromHexa(c1) * 10) + FromHexa(c2));
    }

    /// <summary>
    /// Decodes the hex pairs at Buffer[1..2], [3..4] and so on up to index Length, skipping the
    /// '&gt;' at index 0, and runs a double running sum with end-around carry over them. The high
    /// byte of the result is 255 minus the folded total of both sums, and the low byte is the sum
    /// of sums; callers print it as four hex digits, high byte first.
    /// </summary>
    private static int CrcCalc(byte[] Buffer, int Length)
    {
      byte[] Blk = new byte[256];
      int[] Sum = new int[256];
      int[] SumA = new int[256];
      int i;
      for(i=0; i<255; i++)
      {
        Blk[i] = 0;
        Sum[i] = 0;
        SumA[i] = 0;
      }

      // Delta walks the odd indices: with Length 6 it takes the pairs at 1, 3 and 5, giving three
      // bytes in Blk[1..3]. Blk[0] stays 0 as the starting value of both sums.
      int Delta = 1;
      int Inx = 0;
      while(Delta <= Length)
      {
        Blk[Inx + 1] = (byte)(HexToInt((char)Buffer[Delta], (char)Buffer[Delta + 1]) & 0xff);
        Delta += 2;
        Inx++;
      }

      // Example with bytes 0x01, 0x02: Sum becomes 1 then 3, and SumA becomes 1 then 4. A total
      // above 255 is folded by dropping bit 8 and adding 1, so 0x130 becomes 0x31.
      for(i=1; i<=Inx; i++)
      {
        Sum[i] = Sum[i - 1] + Blk[i];
        if(Sum[i] > 255)
          Sum[i] = (Sum[i] & 0xff) + 1;
        SumA[i] = SumA[i - 1] + Sum[i];
        if(SumA[i] > 255)
          SumA[i] = (SumA[i] & 0xff) + 1;
      }
      // The for loop leaves i one past Inx; stepping back points at the sums of the last byte.
      i--;
      // Continuing the example: 3 + 4 = 7 and 255 - 7 = 248, so the function returns 4 + 256*248 =
      // 0xF804.
      Sum[i] = Sum[i] + SumA[i];
      if(Sum[i] > 255)
        Sum[i] = (Sum[i] & 0xff) + 1;
      Sum[i] = (255 - (Sum[i])) & 0xff;

      return (SumA[i] & 0xff) + (256 * (Sum[i] & 0xff));
    }

    // zamiana z formatu JCT do double
    private static double JctToFloat(int iJctValue)
    {
      // The 16-bit value holds a 4-bit exponent in bits 15–12, a sign in bit 11 and an 11-bit
      // fraction in bits 10–0. Bit 10 is worth 0.5, bit 9 is worth 0.25 and so on, and the result
      // is the signed fraction times 2 to the exponent. Example: 0x1400 has e = 1 and fraction
      // 0.5, giving 1.0.
      byte e = (byte)(((iJctValue & 0xf000) >> 12) & 0x0f);
      byte sign = (byte)(((iJctValue & 0x0800) >> 11) & (char)0x01);
      int m = (iJctValue & 0x7ff);
      double result = 0;
      double delta = 0.5;
      for(byte i = 0; i < 11; i++)
      {
        // Shifting left by i brings bit 10 - i into bit 10, so each pass tests the next lower
        // fraction bit.
        if(((m<<i) & 0x400) > 0) result += delta;
        delta = delta / 2.0;
      }
      if(sign == 1) result = (0 - result);
      for(int i = 0; i < e; i++)
        result = result * 2.0;
      return result;
    }

    // zamiana z double do formatu JCT
    private static int FloatToJct(double dValue)
    {
      // Inverse of JctToFloat. It halves the magnitude until it is below 1, counting the halvings
      // as the exponent, then takes 11 fraction bits greedily from 0.5 down to 2^-11, so any
      // smaller remainder is dropped rather than rounded. Example: 1.0 halves once to 0.5, giving
      // e = 1 and fraction bit 10, so the result is 0x1400.
      int e = 0;
      int sign = 0;
      if(dValue < 0.0)
      {
        sign = 1;
        dValue = 0 - dValue;
      }
      while(dValue >= 1.0)
      {
        dValue = dValue / 2.0;
        e++;
      }
      double delta = 0.5;
      double min = 0.00048828125;
      int m = 0;
      // There are eleven passes; the shift is skipped on the last one so the first bit taken ends
      // up in bit 10.
      while(delta >= min)
      {
        if(dValue >= delta)
        {
          m++;
          dValue -= delta;
        }
        if(delta > min)
          m = m << 1;
        delta = delta / 2.0;
      }
      // Only four exponent bits fit, so the mask keeps e modulo 16.
      e = (e << 12) & 0xF000;
      sign = (sign << 11) & 0x0800;
      m = m & 0x07ff;
      return e + sign + m;
    }

    /// <summary>
    /// Writes a read request for the item into m_write_buffer and returns its length; the item's
    /// CommunicationParameters must be a JCHWAddress. shift counts characters beyond the shortest
    /// layout, where the address ends at index 6, and the positions of the CRC, checksum and CR are
    /// all computed from it.
    /// </summary>
    private int BuildReadTelegram(UpdaterItem item)
    {
      JCHWAddress hw_addr = item.CommVariable.CommunicationParameters as JCHWAddress;
      string addr;
      // Station number as two uppercase hex digits at indices 1–2, right after '>'.
      addr = String.Format("{0:X2}", hw_addr.StationAddress);
      m_write_buffer[0] = (byte)'>';
      m_write_buffer[1] = (byte)addr[0];
      m_write_buffer[2] = (byte)addr[1];
      int shift = 0;
      if(hw_addr.Protocol == ProtocolKind.N2Exernal)
      {
        
        // On N2External the command and address layout depends on the item type: plain value,
        // clock or schedule.
        if(item.CommVariable.UnderlyingType != typeof(TPGValue))
        {
          if(item.CommVariable.UnderlyingType != typeof(DateTime))
          {
            m_write_buffer[3] = (byte)'8'; // telegram odczytu
            int dlug = hw_addr.BaseAddress + hw_addr.Offset; // pozycja pierwszego bita/bajtu w dlugim formacie
            // Addresses below 0x400 use three characters, one digit for bits 8–9 and two hex
            // digits for the low byte, so 0x1A3 gives "1A3".
            if(dlug < 0x400)
            {
              int whi = (dlug & 0x700) >> 8; // najstarszy bajt adresu w starych rejestrach
              int wlo = dlug & 0xff; // mlodszy blajt adresu w starych rejestrach
              addr = String.Format("{0:X2}", wlo);
              m_write_buffer[4] = (byte)(whi + (byte)'0');
              m_write_buffer[5] = (byte)addr[0];
              m_write_buffer[6] = (byte)addr[1];
            }
            else // dla adresu dluzszego niz 0x400 trzeba zastosowac format dlugi
            {
              // Long form is '4', then the low byte, then the high byte, so 0x0512 gives "41205",
              // two characters longer than the short form.
              addr = String.Format("{0:X4}", dlug);
              m_write_buffer[4] = (byte)'4';
              m_write_buffer[5] = (byte)addr[2];
              m_write_buffer[6] = (byte)addr[3];
              m_write_buffer[7] = (byte)addr[0];
              m_write_buffer[8] = (byte)addr[1];
              shift = 2; // wszystkie pola w telegramie do wyliczenia sumy kontrolnej beda przesuniete o 2 bajty
            }
          }
          else // dla czasu
          {
            // Clock read is command '9' followed by a fixed seven-character block, filling indices
            // 3–10.
            m_write_buffer[3] = (byte)'9';
            m_write_buffer[4] = (byte)'8';
            m_write_buffer[5] = (byte)'0';
            m_write_buffer[6] = (byte)'1';
            m_write_buffer[7] = (byte)'0';
            m_write_buffer[8] = (byte)'0';
            m_write_buffer[9] = (byte)'0';
            m_write_buffer[10] = (byte)'7';
            shift = 4;
          }
        }
        else // dla harmonogramu
        {
          m_write_buffer[3] = (byte)'9'; // telegram harmonogramu czas
          m_write_buffer[4] = (byte)'8'; // telegram harmonogramu czas
          m_write_buffer[5] = (byte)'1'; // telegram harmonogramu czas
          m_write_buffer[6] = (byte)'0'; // telegram harmonogramu czas
          m_write_buffer[7] = (byte)'0'; // telegram harmonogramu czas
          m_write_buffer[8] = (byte)'5'; // telegram harmonogramu czas
          m_write_buffer[9] = (byte)'1'; // telegram harmonogramu czas
          m_write_buffer[10] = (byte)'7'; // telegram harmonogramu czas
          // Schedule read appends Offset - 1 as two hex digits, so Offset 1 sends "00".
          string ofs = (hw_addr.Offset - 1).ToString("X2");
          m_write_buffer[11] = (byte)ofs[0];
          m_write_buffer[12] = (byte)ofs[1];
          shift = 6;
        }
      }
      else
      {
        m_write_buffer[3] = (byte)'1'; // telegram odczytu N2OPEN
        // N2Open sends three hex digits of BaseAddress and two of Offset at indices 4–8, hence
        // shift 2.
        addr = String.Format("{0:X3}", hw_addr.BaseAddress);
        m_write_buffer[4] = (byte)addr[0];
        m_write_buffer[5] = (byte)addr[1];
        m_write_buffer[6] = (byte)addr[2];
        addr = String.Format("{0:X2}", hw_addr.Offset);
        m_write_buffer[7] = (byte)addr[0];
        m_write_buffer[8] = (byte)addr[1];        
        shift += 2;
      }

      // obliczenia crc
      if(hw_addr.Protocol == ProtocolKind.N2Exernal)
      {
        // Only N2External carries the CRC: CrcCalc covers the pairs from index 1 to 6 + shift, and
        // its four hex digits follow at 7 + shift.
        addr = String.Format("{0:X4}", CrcCalc(m_write_buffer, 6 + shift));
        m_write_buffer[7 + shift] = (byte)addr[0];
        m_write_buffer[8 + shift] = (byte)addr[1];
        m_write_buffer[9 + shift] = (byte)addr[2];
        m_write_buffer[10 + shift] = (byte)addr[3];
        shift += 4;
      }

      // Checksum is the byte sum, modulo 256, of the characters from index 1 through the last one
      // written, so '>' is excluded and a CRC is included; two hex digits and CR end the telegram.
      // Example: an N2Open read has shift 2, so the checksum sits at 9–10, CR at 11, and the
      // length is 12.
      byte sum = 0;
      for(int i = 1; i <= 6 + shift; i++)
        sum += m_write_buffer[i];
      addr = String.Format("{0:X2}", (sum & 0xff));
      m_write_buffer[7 + shift] = (byte)addr[0];
      m_write_buffer[8 + shift] = (byte)addr[1];
      m_write_buffer[9 + shift] = (byte)'\r';
      return 10 + shift;
    }

    /// <summary>
    /// Returns false, which the caller treats as a communication error, when the answer is too
    /// short, does not start with 'A', fails a checksum or has a type not handled below. Clock
    /// answers return true once a value was set.
    /// </summary>
    private bool ParseAnswerAndUpdate(UpdaterItem item)
    {
      bool ret = false;
      JCHWAddress hw_addr = item.CommVariable.CommunicationParameters as JCHWAddress;

      string answer = "";

      for(int i=0; i<m_readen; i++)
        answer += (char)m_read_buffer[i];


      
      // The answer is taken to end with two checksum digits and one terminator byte, so the
      // checksum sits at m_readen-3 and m_readen-2 and the byte sum covers indices 1 to
      // m_readen-4. The terminator itself is not checked.
      if(m_readen >= 6 && m_read_buffer[0] == (byte)'A')
      {
        // sprawdzenie crc
        
        int start_crc = m_readen;
        byte sum = 0;
        for(int i=1; i<start_crc-3; i++)
          sum += m_read_buffer[i];
        byte expected_crc = HexToInt((char)m_read_buffer[start_crc-3], (char)m_read_buffer[start_crc-2]);
        if(expected_crc == sum)
        {



          // For N2Open the byte sum alone validates the answer; on N2External this flag is
          // overwritten with the CRC result.
          bool n2open = hw_addr.Protocol == ProtocolKind.N2Open;

          if(hw_addr.Protocol == ProtocolKind.N2Exernal)
          {
            // The four CRC digits precede the checksum at m_readen-7 to m_readen-4, high byte
            // first as BuildReadTelegram prints them; the CRC covers the pairs from index 1 to
            // m_readen-8.
            int calc_crc = CrcCalc(m_read_buffer, m_readen - 8);
            int read_crc = HexToInt((char)m_read_buffer[start_crc - 7], (char)m_read_buffer[start_crc - 6]) * 256 + HexToInt((char)m_read_buffer[start_crc - 5], (char)m_read_buffer[start_crc - 4]);
            n2open = read_crc == calc_crc;
          }


          if(n2open)
          {


            // dla wartosci logicznych i calkowitych
            if(item.CommVariable.UnderlyingType == typeof(Int64) || item.CommVariable.UnderlyingType == typeof(bool))
            {
              Int64 l = 0;
              // Data starts at index 1, low byte first: with ValueLength 2 the answer "A3412…"
              // gives 0x34 + 0x12*256 = 0x1234. Any other ValueLength leaves l at 0, which is
              // still stored as a good value.
              switch(hw_addr.ValueLength)
              {
                case 1:
                  l = HexToInt((char)m_read_buffer[1], (char)m_read_buffer[2]);
                  break;
                case 2:
                  l = HexToInt((char)m_read_buffer[3], (char)m_read_buffer[4]) * 256 + HexToInt((char)m_read_buffer[1], (char)m_read_buffer[2]);
                  break;
                case 4:
                  l = HexToInt((char)m_read_buffer[7], (char)m_read_buffer[8]) * 256 * 256 * 256 + HexToInt((char)m_read_buffer[5], (char)m_read_buffer[6]) * 256 * 256 + HexToInt((char)m_read_buffer[3], (char)m_read_buffer[4]) * 256 + HexToInt((char)m_read_buffer[1], (char)m_read_buffer[2]);
                  break;
              }

              m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: " + l.ToString()));
              // A bool is true for any nonzero raw value.
              if(item.CommVariable.UnderlyingType == typeof(Int64))
                item.CommVariable.SetInt64Value(ValueSelection.Current, l, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
              else
                item.CommVariable.SetBoolValue(ValueSelection.Current, l != 0, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
              ret = true;
            }
            // dla wartosci rzeczywistych (nie ma porow)
            if(item.CommVariable.UnderlyingType == typeof(double))
            {
              double d = 0;
              // N2External carries a 16-bit JCT value, low byte first, at indices 1–4. N2Open
              // carries a 32-bit IEEE single as eight hex digits, most significant first, at
              // indices 3–10, skipping indices 1–2.
              if(hw_addr.Protocol == ProtocolKind.N2Exernal)
              {
                int intval = HexToInt((char)m_read_buffer[3], (char)m_read_buffer[4]) * 256 + HexToInt((char)m_read_buffer[1], (char)m_read_buffer[2]);
                d = JctToFloat(intval);
              }
              else
              {
                int intval = ((HexToInt((char)m_read_buffer[3], (char)m_read_buffer[4]) << 24) |
                              (HexToInt((char)m_read_buffer[5], (char)m_read_buffer[6]) << 16) |
                              (HexToInt((char)m_read_buffer[7], (char)m_read_buffer[8]) << 8) |
                              HexToInt((char)m_read_buffer[9], (char)m_read_buffer[10]));

                // GetBytes and ToSingle use the same byte order, so this reinterprets the 32 bits
                // as a float on any platform.
                d = BitConverter.ToSingle(BitConverter.GetBytes(intval), 0);
              }

              m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: " + d.ToString()));
              item.CommVariable.SetDoubleValue(ValueSelection.Current, d, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
              ret = true;
            }
            // dla zegara
            if(item.CommVariable.UnderlyingType == typeof(DateTime))
            {
              // od pozycji 0 telegramu - 4 bajty daty + 8 czasu ASCII od MSB do LSB
              try
              {
                // Digits are read as decimal: century and year at 1–4, month at 5–6, day at 7–8,
                // hour at 11–12, minute at 13–14 and second at 15–16. Indices 9–10 are skipped;
                // that is where BuildWriteTelegram puts the day of week.
                DateTime dt = new DateTime(BcdToInt((char)m_read_buffer[1], (char)m_read_buffer[2]) * 100 + 
                                           BcdToInt((char)m_read_buffer[3], (char)m_read_buffer[4]),
                                           BcdToInt((char)m_read_buffer[5], (char)m_read_buffer[6]), 
                                           BcdToInt((char)m_read_buffer[7], (char)m_read_buffer[8]),
                                           BcdToInt((char)m_read_buffer[11], (char)m_read_buffer[12]), 
                                           BcdToInt((char)m_read_buffer[13], (char)m_read_buffer[14]), 
                                           BcdToInt((char)m_read_buffer[15], (char)m_read_buffer[16]));
                item.CommVariable.SetValue(ValueSelection.Current, dt, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
              }
              catch
              {
                // Digits that do not form a valid date make the constructor throw; the local
                // current time is then stored, still marked good, and the method returns true.
                item.CommVariable.SetValue(ValueSelection.Current, DateTime.Now, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
              }
              ret = true;
            }
            // dla harmonogramu
            if(item.CommVariable.UnderlyingType == typeof(TPGValue))
            {
              // nie obsługujemy specjalnych dni (08 01050110)
              List<TPGItem> itms = new List<TPGItem>();

              // nie obsługujemy miesięcznego harmonogramu
              for(int week = 0; week < 8; week++) // 8 tygodni w harmonogramie
              {
                // Eight windows of 12 characters start at index 1. Each holds start minute and
                // hour, then end minute and hour, as decimal pairs, followed by a hex day mask at
                // +8 and +9; the last two characters are not read. For example, "00083016" means
                // 08:00–16:30.
                int offset = 12 * week + 1; // adres danego tygodnia
                TimeSpan start = new TimeSpan(BcdToInt((char)m_read_buffer[offset + 2], (char)m_read_buffer[offset + 3]), BcdToInt((char)m_read_buffer[offset], (char)m_read_buffer[offset + 1]), 0);
                TimeSpan end = new TimeSpan(BcdToInt((char)m_read_buffer[offset + 6], (char)m_read_buffer[offset + 7]), BcdToInt((char)m_read_buffer[offset + 4], (char)m_read_buffer[offset + 5]), 0);
                byte days = HexToInt((char)m_read_buffer[offset + 8], (char)m_read_buffer[offset + 9]);
                for(int i = 0; i < 7; i++)
                {
                  // Bit i of the mask places the window on day i of the week. Each such day adds
                  // an on item with value 1 at the start time and an off item with value 0 at the
                  // end time, both shifted by i days, so a mask of 0x06 yields items for days 1
                  // and 2.
                  if((days & (1 << i)) != 0) // 1 oznacza dzien, ustawione bity oznaczaja dni w oknie
                  {
                    itms.Add(new TPGItem(start + TimeSpan.FromDays(i), start + TimeSpan.FromDays(i), true, 1L, 1.0, "1", 1));
                    itms.Add(new TPGItem(end + TimeSpan.FromDays(i), end + TimeSpan.FromDays(i), false, 0L, 0.0, "0", 0));
                  }
                }
              }

              TPGValue descr = TPGValue.CreateWellDefined(itms.ToArray()); 
              
              // Only a TPGCommunicationVariable receives the schedule; for other variables nothing
              // is stored, but the method still returns true.
              TPGCommunicationVariable tpgVar = item.CommVariable as TPGCommunicationVariable;
              if(tpgVar != null)
                tpgVar.SetTPGValue(ValueSelection.Current, descr, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);

              ret = true;
            }

          } // własciwy N2OPEN
        }

      }

      return ret;
    }

    /// <summary>
    /// Uses the same layout as BuildReadTelegram but with write commands: 'C' for values, 'D' for
    /// clock and schedule, and '2' for N2Open. The setpoint data follows at 7 + shift, then the
    /// optional CRC, the checksum and CR, and the method returns the total length.
    /// </summary>
    private int BuildWriteTelegram(JCHWAddress jc_addr, UpdaterItem item)
    {
      string addr = String.Format("{0:X2}", jc_addr.StationAddress);
      m_write_buffer[0] = (byte)'>';
      m_write_buffer[1] = (byte)addr[0];
      m_write_buffer[2] = (byte)addr[1];
      int dlug = jc_addr.BaseAddress + jc_addr.Offset; // pozycja pierwszego bita/bajtu w dlugim formacie
      int shift = 0;
      RuntimeValueAttributes rva;
      if(jc_addr.Protocol == ProtocolKind.N2Exernal)
      {
        if(item.CommVariable.UnderlyingType != typeof(TPGValue))
        {
          if(item.CommVariable.UnderlyingType != typeof(DateTime))
          {
            m_write_buffer[3] = (byte)'C'; // telegram zapisu
            if(dlug < 0x400)
            {
              int whi = (dlug & 0x700) >> 8;
              int wlo = dlug & 0xff;
              addr = String.Format("{0:X2}", wlo);
              m_write_buffer[4] = (byte)(whi + (byte)'0');
              m_write_buffer[5] = (byte)addr[0];
              m_write_buffer[6] = (byte)addr[1];
            }
            else
            {
              addr = String.Format("{0:X4}", dlug);
              m_write_buffer[4] = (byte)'4';
              m_write_buffer[5] = (byte)addr[2];
              m_write_buffer[6] = (byte)addr[3];
              m_write_buffer[7] = (byte)addr[0];
              m_write_buffer[8] = (byte)addr[1];
              shift = 2;
            }
          }
          else // dla czasu
          {
            m_write_buffer[3] = (byte)'D';
            m_write_buffer[4] = (byte)'8';
            m_write_buffer[5] = (byte)'0';
            m_write_buffer[6] = (byte)'1';
            m_write_buffer[7] = (byte)'0';
            m_write_buffer[8] = (byte)'0';
            m_write_buffer[9] = (byte)'0';
            m_write_buffer[10] = (byte)'7';
            shift = 4;
          }
        }
        else // dla harmonogramu
        {
          m_write_buffer[3] = (byte)'D';
          m_write_buffer[4] = (byte)'8';
          m_write_buffer[5] = (byte)'1';
          m_write_buffer[6] = (byte)'0';
          m_write_buffer[7] = (byte)'0';
          m_write_buffer[8] = (byte)'5';
          m_write_buffer[9] = (byte)'1';
          m_write_buffer[10] = (byte)'7';
          string ofs = (jc_addr.Offset - 1).ToString("X2");
          m_write_buffer[11] = (byte)ofs[0];
          m_write_buffer[12] = (byte)ofs[1];
          shift = 6;
        }
      }
      else
      {
        // N2Open writes only the three BaseAddress digits, so shift stays 0 and data starts at
        // index 7; Offset is not sent.
        m_write_buffer[3] = (byte)'2'; // telegram zapisu N2OPEN
        addr = String.Format("{0:X3}", jc_addr.BaseAddress);
        m_write_buffer[4] = (byte)addr[0];
        m_write_buffer[5] = (byte)addr[1];
        m_write_buffer[6] = (byte)addr[2];
      }

      // dla wartosci rzeczywistych
      if(item.CommVariable.UnderlyingType == typeof(double))
      {
        // Writes always take the setpoint, while reads store the current value.
        double d = item.CommVariable.GetDouble(ValueSelection.Setpoint, out rva, ValueTransformation.Transformed);
        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: " + d.ToString()));
        if(jc_addr.Protocol == ProtocolKind.N2Exernal)
        {
          int jct = FloatToJct(d);
          // The JCT value goes low byte first, so 1.0 = 0x1400 is sent as "0014".
          addr = String.Format("{0:X4}", jct & 0xffff);
          m_write_buffer[7 + shift] = (byte)addr[2];
          m_write_buffer[8 + shift] = (byte)addr[3];
          m_write_buffer[9 + shift] = (byte)addr[0];
          m_write_buffer[10 + shift] = (byte)addr[1];
          shift += 4;
        }
        else
        {
          // The float's bit pattern is sent most significant digit first, the order
          // ParseAnswerAndUpdate reads, and the cast to float drops double precision. Example: 1.0
          // is 0x3F800000 and is sent as "3F800000".
          int intval = BitConverter.ToInt32(BitConverter.GetBytes((float)d), 0);
          addr = String.Format("{0:X8}", intval & 0xffffffffL);
          for(int i = 0; i < 8; i++)
            m_write_buffer[7 + shift + i] = (byte)addr[i];
          shift += 8;
        }
      }

      // dla wartosci logicznych i calkowitych
      if(item.CommVariable.UnderlyingType == typeof(Int64) || item.CommVariable.UnderlyingType == typeof(bool))
      {
        Int64 l = 0;
        if(item.CommVariable.UnderlyingType == typeof(Int64))
          l = item.CommVariable.GetInt64(ValueSelection.Setpoint, out rva, ValueTransformation.Transformed);
        else
          l = item.CommVariable.GetBool(ValueSelection.Setpoint, out rva, ValueTransformation.Transformed) ? 1 : 0;

        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: " + l.ToString()));
        // Uses the same low-byte-first order as reading: ValueLength 2 with value 0x1234 writes
        // "3412", and ValueLength 4 writes four pairs from the low byte up. The masks keep only
        // the low bytes of larger values, and any other length adds no data.
        switch(jc_addr.ValueLength)
        {
          case 1:
            addr = String.Format("{0:X2}", l & 0xffL);
            m_write_buffer[7 + shift] = (byte)addr[0];
            m_write_buffer[8 + shift] = (byte)addr[1];
            shift += 2;
            break;
          case 2:
            addr = String.Format("{0:X4}", l & 0xffffL);
            m_write_buffer[7 + shift] = (byte)addr[2];
            m_write_buffer[8 + shift] = (byte)addr[3];
            m_write_buffer[9 + shift] = (byte)addr[0];
            m_write_buffer[10 + shift] = (byte)addr[1];
            shift += 4;
            break;
          case 4:
            addr = String.Format("{0:X8}", l & 0xffffffffL);
            m_write_buffer[7 + shift] = (byte)addr[6];
            m_write_buffer[8 + shift] = (byte)addr[7];
            m_write_buffer[9 + shift] = (byte)addr[4];
            m_write_buffer[10 + shift] = (byte)addr[5];
            m_write_buffer[11 + shift] = (byte)addr[2];
            m_write_buffer[12 + shift] = (byte)addr[3];
            m_write_buffer[13 + shift] = (byte)addr[0];
            m_write_buffer[14 + shift] = (byte)addr[1];
            shift += 8;
            break;
        }
      }

      // dla zegara
      if(item.CommVariable.UnderlyingType == typeof(DateTime))
      {
        DateTime dt = (DateTime)item.CommVariable.GetValue(ValueSelection.Setpoint, out rva, ValueTransformation.Transformed);
        // Writes fourteen decimal digits: four-digit year, then month, day, day of week (Sunday is
        // 00), hour, minute and second.
        string time = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}", dt.Year, dt.Month, dt.Day, (int)dt.DayOfWeek, dt.Hour, dt.Minute, dt.Second);
        System.Text.Encoding.ASCII.GetBytes(time).CopyTo(m_write_buffer, 7 + shift);
        shift += time.Length;
      }

      // dla harmonogramu
      if(item.CommVariable.UnderlyingType == typeof(TPGValue))
      {
        // PrepareTpgData writes up to 96 characters at 7 + shift and returns how many, which moves
        // the CRC and checksum behind the schedule.
        shift += PrepareTpgData(item.CommVariable, m_write_buffer, 7 + shift);
      }

      // obliczenia crc
      if(jc_addr.Protocol == ProtocolKind.N2Exernal)
      {
        // CRC and checksum are computed exactly as in BuildReadTelegram, over everything written
        // so far.
        addr = String.Format("{0:X4}", CrcCalc(m_write_buffer, 6 + shift));
        m_write_buffer[7 + shift] = (byte)addr[0];
        m_write_buffer[8 + shift] = (byte)addr[1];
        m_write_buffer[9 + shift] = (byte)addr[2];
        m_write_buffer[10 + shift] = (byte)addr[3];
        shift += 4;
      }

      // Example: an N2Open Int64 write with ValueLength 2, BaseAddress 0x01A and value 0x1234 puts
      // "201A3412" at indices 3–10. That makes shift 4, so the checksum goes at 11–12, CR at 13,
      // and the length is 14.
      byte sum = 0;
      for(int i = 1; i < 7 + shift; i++)
        sum += m_write_buffer[i];
      addr = String.Format("{0:X2}", sum);
      m_write_buffer[7 + shift] = (byte)addr[0];
      m_write_buffer[8 + shift] = (byte)addr[1];
      m_write_buffer[9 + shift] = (byte)'\r';
      return 10 + shift;
    }

    private struct TpgTempStruct
    {
      public TimeSpan start;
      public TimeSpan end;
      public byte days;
    }

     /// <summary>
     /// Converts the setpoint schedule into at most eight 12-character windows, in the layout
     /// ParseAnswerAndUpdate reads, writes them as ASCII at buffer[offset] and returns their
     /// length. Items are handled in pairs: an on item followed by the item that ends it. The list
     /// is first reshaped so that no pair crosses midnight or the end of the week.
     /// </summary>
     static public int PrepareTpgData(CommunicationVariable commVar, byte[] buffer, int offset)
    {
      ICommunicationParameters icp = commVar.CommunicationParameters;
      RuntimeValueAttributes rva;
      TPGValue timeProgram = (TPGValue)commVar.GetValue(ValueSelection.Setpoint, out rva, ValueTransformation.Transformed);
      timeProgram.GetItemsCopy();

      List<TPGItem> itms = new List<TPGItem>();

      itms.AddRange(timeProgram.GetItemsCopy());

      // A single on item gets a partner at day 6 23:59 so it lasts to the end of the week; a
      // single off item means nothing is scheduled, so the list is emptied.
      if(itms.Count == 1)
      {
        if(itms[0].Int64Value != 0)
        {
          itms.Add(new TPGItem(new TimeSpan(6, 23, 59, 0), new TimeSpan(6, 23, 59, 0), false, 1L, 1.0, "1", 1));
        }
        else
        {
          itms.Clear();
        }
      }

      // A list that starts off and ends on has a window wrapping past the end of the week. Adding
      // an on item at day 0 00:00 and a closing item at day 6 23:59 splits it into a start-of-week
      // window and an end-of-week window.
      if(itms.Count > 0 && itms[0].Int64Value == 0 && itms[itms.Count - 1].Int64Value == 1)
      {
        itms.Insert(0, new TPGItem(new TimeSpan(0, 0, 0, 0), new TimeSpan(0, 0, 0, 0), true, 1L, 1.0, "1", 1));
        itms.Add(new TPGItem(new TimeSpan(6, 23, 59, 0), new TimeSpan(6, 23, 59, 0), false, 0L, 0.0, "", 0));
      }

      // A window whose end falls on a later day is cut at midnight: an off item at 23:59 of the
      // start day and an on item at 00:00 of the next day are inserted after it. Since that insert
      // changes itms[i + 1], the inner loop ends after one pass, and the outer loop later reaches
      // the new midnight item and cuts again if needed. Example: on at day 1 22:00 and off at day
      // 2 02:00 become day 1 22:00–23:59 and day 2 00:00–02:00.
      for(int i = 0; i < itms.Count - 1; i++)
      {
        if(itms[i].Start.Days != itms[i + 1].Start.Days && itms[i].Int64Value == 1)
        {
          for(int j = (int)itms[i].Start.Days; j <= itms[i + 1].Start.Days; j++)
          {
            itms.Insert(i + 1, new TPGItem(new TimeSpan(j, 23, 59, 0), new TimeSpan(j, 0, 0, 0), false, 0L, 0.0, "", 0));
            itms.Insert(i + 2, new TPGItem(new TimeSpan(j + 1, 0, 0, 0), new TimeSpan(j + 1, 0, 0, 0), true, 1L, 1.0, "1", 1));
          }
        }
      }

      // czyszczenie komorek bufora na bity
      for(int i = offset; i < offset + 96; i++)
      {
        buffer[i] = 0;
      }

      string ret = "";

      for(int i = 0; i < itms.Count && ret.Length < 96; i += 2) // ret.Length < 96 to tylko na wszelki wypadek, w przypadku, gdy 
      {
        // Window text is start minute, start hour, end minute and end hour as two-digit decimals,
        // so 08:00–16:30 gives "00083016". The day mask holds only the start day's bit, followed
        // by "00".
        string window = String.Format("{0:D2}{1:D2}{2:D2}{3:D2}", itms[i].Start.Minutes, itms[i].Start.Hours, itms[i + 1].Start.Minutes, itms[i + 1].Start.Hours);
        string days = String.Format("{0:X2}00", 1 << (int)itms[i].Start.Days);
        
        // A window already present at a multiple of 12 gets the new day's bit ORed into its mask,
        // so 08:00–16:30 on day 1 and then day 2 turns "0200" into "0600". When IndexOf returns
        // -1, -1 % 12 is -1 in C#, so the window is appended instead.
        int j = ret.IndexOf(window);

        if(j % (12) == 0)
        {
          string tmp = String.Format("{0:X2}", HexToInt(ret[j + 8], ret[j + 9]) | (1 << (int)itms[i].Start.Days));
          ret = ret.Remove(j + 8, 2).Insert(j + 8, tmp);
        }
        else
        {
          ret += window + days;
        }
      }

      // ASCII encoding of a string of hex and decimal digits, so each character becomes one byte.
      System.Text.Encoding.ASCII.GetBytes(ret).CopyTo(buffer, offset);

      return ret.Length;
    }

    /// <summary>
    /// Performs one blocking read exchange for the item and stores the decoded value. It raises
    /// OnCommunicationError on a timeout or on an answer that does not parse.
    /// </summary>
    public void UpdateItem(UpdaterItem item_to_update)
    {

      bool tpgtype = item_to_update.CommVariable.UnderlyingType == typeof(TPGValue);

      JCHWAddress hw_addr = item_to_update.CommVariable.CommunicationParameters as JCHWAddress;

      m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update item: '" + item_to_update.CommVariable.Name + "', SN=" + hw_addr.StationAddress + ", B=" + hw_addr.BaseAddress + ", O=" + hw_addr.Offset + ", L=" + hw_addr.ValueLength + ", TPG = " + tpgtype.ToString()));


      // The start sequence is sent before the first read on an N2Open station and again after a
      // failed parse. Its answer is not parsed; it is discarded by waiting 100 ms and clearing the
      // input.
      if(hw_addr.Protocol == ProtocolKind.N2Open && !m_N2OpenInitialized[hw_addr.StationAddress]) // inicjalizacja N2OPEN raz na nazwe stacji
      {
        string addr = String.Format("{0:X2}", hw_addr.StationAddress);
        m_write_buffer[0] = (byte)'>';
        m_write_buffer[1] = (byte)addr[0];
        m_write_buffer[2] = (byte)addr[1];
        m_write_buffer[3] = (byte)'F';
        m_write_buffer[4] = (byte)'A';
        m_write_buffer[5] = (byte)'E';
        m_write_buffer[6] = (byte)'\r';
        m_client_channel.ClearInput();
        m_client_channel.Write(m_write_buffer, 0, 7);
        System.Threading.Thread.Sleep(100);
        m_client_channel.ClearInput();
      }
      int tele_length = BuildReadTelegram(item_to_update);
      if(tele_length > 0)
      {
        // Input is cleared before sending so that stale bytes from an earlier exchange are not
        // taken as the answer.
        m_client_channel.ClearInput();
        m_client_channel.Write(m_write_buffer, 0, tele_length);
        // The first byte waits up to m_readtimeout; getting zero bytes here is reported as a
        // timeout.
        m_readen = m_client_channel.ReadBlock(m_read_buffer, 0, 1, m_readtimeout);

        if(m_readen > 0)
        {
          int single_readen = 1;
          // Later bytes are read one at a time with m_bytetimeout, so the exchange stops right
          // after CR instead of waiting for a full block.
          while(m_readen < 256 && single_readen != 0 && (m_read_buffer[m_readen - 1] != (byte)'\r'))
          {

            // czytamy do napotkania znaku \r lub maxymalnie 256 znakow lub jeżeli readen = 0 - znaczy że już nie czytamy
            single_readen = m_client_channel.ReadBlock(m_read_buffer, m_readen, 1, m_bytetimeout); // loloc dla każdego bajtu
            m_readen += single_readen;
          }
          // without parsing correct answer, establish communication error
          if(!ParseAnswerAndUpdate(item_to_update))
          {
            if(hw_addr.Protocol == ProtocolKind.N2Open)
            {
              m_N2OpenInitialized[hw_addr.StationAddress] = false; // w przypadku błędu trzeba wykonać na nowo inicjalizację n2open
            }
            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError: '" + item_to_update.CommVariable.Name + "'"));
            onCommunicationError(this, item_to_update);
          }
          else
          {
            // This flag is set for every protocol, but only N2Open reads it.
            m_N2OpenInitialized[hw_addr.StationAddress] = true; // udana komunikacja - koniec inicjalizacji
          }
        }
        else
        {
          m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("CommError - Timeout: '" + item_to_update.CommVariable.Name + "'"));
          onCommunicationError(this, item_to_update);
        }

      }



    }

    /// <summary>
    /// The answer is read until CR so it does not remain in the input, but it is not parsed. The
    /// method returns false when an exception was reported.
    /// </summary>
    public bool WriteItem(UpdaterItem item_to_write)
    {
      bool tpgtype = item_to_write.CommVariable.UnderlyingType == typeof(TPGValue);

      JCHWAddress hw_addr = item_to_write.CommVariable.CommunicationParameters as JCHWAddress;

      m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write item: '" + item_to_write.CommVariable.Name + "', SN=" + hw_addr.StationAddress + ", B=" + hw_addr.BaseAddress + ", O=" + hw_addr.Offset + ", L=" + hw_addr.ValueLength + ", TPG = " + tpgtype.ToString()));

      try
      {
        int write_length = BuildWriteTelegram(hw_addr, item_to_write);
        if(write_length >0)
        {
          m_client_channel.ClearInput(); 
          m_client_channel.Write(m_write_buffer, 0, write_length);
          // Unlike UpdateItem, the timeouts here are fixed at 600 ms for the first byte and 50 ms
          // for the rest, rather than taken from the driver parameters.
          m_readen = m_client_channel.ReadBlock(m_read_buffer, 0, 1, TimeSpan.FromMilliseconds(600));
          if(m_readen > 0)
          {
            // Like UpdateItem this loop ends at CR, at 256 characters or on an empty read.
            int single_readen = 1;
            while(m_readen < 256 && single_readen != 0 && m_read_buffer[m_readen - 1] != (byte)'\r')
            {
              // w przypadku zapytania z zapisem odpowiedź na MULTIPOINCIE musi zostać przeczytana cała - zaobserwowano to na przykładzie temperatury nastawy
              single_readen = m_client_channel.ReadBlock(m_read_buffer, m_readen, 1, TimeSpan.FromMilliseconds(50)); 
              m_readen += single_readen;
            }
          }
        }
      }
      catch(Exception e)
      {
        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write item: '" + item_to_write.CommVariable.Name + "', Exc=" + e.Message));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Resets the per-station N2Open flags, applies the timeouts from the parameters in
    /// milliseconds and opens the channel, so AssociatedChannel must be set first. A
    /// ClientDataUpdateChannelException from Open is reported as a global error with a null item
    /// instead of being thrown.
    /// </summary>
    public void InitDriver(IDriverInitializationData init_data)
    {
      if(m_DriverParameters == null)
        m_DriverParameters = new JCDriverParameters();

      for(int i = 0; i < NUM_OF_STATIONS; i++)
      {
        // inicjacja = nie było
        m_N2OpenInitialized[i] = false;
      }

      if(m_DriverParameters != null)
      {
        m_readtimeout = TimeSpan.FromMilliseconds(m_DriverParameters.ReadTimeout);
        m_bytetimeout = TimeSpan.FromMilliseconds(m_DriverParameters.ByteTimeout);
      }

      try
      {
        m_client_channel.Open();
      }
      catch(ClientDataUpdateChannelException)
      {
        if(onCommunicationError != null)
          onCommunicationError(this, null); // no item impacted, global communication error
        return;
      }

    }

    public Guid DriverGuid
    {
      get
      {
        return DriverGUID;
      }
    }

    /// <summary>
    /// No branch adds anything to rel_items, so every relation yields an empty array.
    /// </summary>
    public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
    {
      ArrayList rel_items = new ArrayList();

      JCHWAddress hw_addr = item.CommVariable.CommunicationParameters as JCHWAddress;

      switch(relation)
      {
        case ItemRelation.LogicalParentOf:
          for(int i = 0; i < m_registered_items.Count; i++)
          {
            UpdaterItem wsk = m_registered_items[i];
            JCHWAddress add_hw_addr = wsk.CommVariable.CommunicationParameters as JCHWAddress;
            if(add_hw_addr != null)
            {
              byte tmp1;
              byte tmp2;
              tmp1 = (byte)hw_addr.StationAddress;
              tmp2 = (byte)add_hw_addr.StationAddress;
            }
          }
          break;
      }


      UpdaterItem[] itms = new UpdaterItem[rel_items.Count];
      rel_items.CopyTo(itms);
      return itms;
    }

    public bool SupportsChannel(Guid channel_type_guid)
    {
      // Accepts exactly one channel type GUID.
      return channel_type_guid == new System.Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
    }

    /// <summary>
    /// Keeps the list for GetRelatedItems.
    /// </summary>
    public void RegisterData(UpdaterItemsList items_list)
    {
      this.m_registered_items = items_list;
    }

    public void StopDriver()
    {
      // Closes only when a channel was assigned; the per-station flags keep their values until the
      // next InitDriver.
      if(m_client_channel != null)
        m_client_channel.Close();
    }

    /// <summary>
    /// Add and remove are synchronized on the driver instance, so subscribing from several threads
    /// does not lose handlers.
    /// </summary>
    private CommunicationErrorDelegate onCommunicationError;
    public event CommunicationErrorDelegate OnCommunicationError
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.onCommunicationError += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.onCommunicationError -= value;
      }
    }

    /// <summary>
    /// Attaches a default JCHWAddress; a null variable is ignored.
    /// </summary>
    public void CreateCommunicationParameters(CommunicationVariable variable)
    {
      if(variable != null)
      {
        variable.CommunicationParameters = new JCHWAddress();
      }
    }

    /// <summary>
    /// Missing parameters are first replaced by defaults; both timeouts are written in milliseconds
    /// under the element names LoadFromXML reads.
    /// </summary>
    public void SaveToXML(XmlWriter writer)
    {
      if(m_DriverParameters == null)
        m_DriverParameters = new JCDriverParameters();

      writer.WriteElementString("ReadTimeout", XmlConvert.ToString(m_DriverParameters.ReadTimeout));
      writer.WriteElementString("ByteTimeout", XmlConvert.ToString(m_DriverParameters.ByteTimeout));
    }

    public IDataUpdateChannel AssociatedChannel
    {
      get
      {
        return m_client_channel;
      }
      set
      {
        // A null channel, or any channel not implementing IClientDataUpdateChannel, is rejected,
        // since reads, writes and ClearInput need the client interface.
        if((value as IClientDataUpdateChannel) is IClientDataUpdateChannel == false)
          throw new ArgumentException("Johnson Control driver: Channel must implment IClientDataUpdateChannel");

        m_client_channel = value as IClientDataUpdateChannel;
      }
    }

    /// <summary>
    /// No special functions are handled; the out value is always null.
    /// </summary>
    public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
    {
      out_params = null;
    }

    public string DriverDescription
    {
      get
      {
        return "Johnson Control modules";
      }
    }

    public IDriverParameters DriverParameters
    {
      get
      {
        return m_DriverParameters;
      }
      set
      {
        // The cast throws for any other parameter type; null is stored as is, and InitDriver and
        // SaveToXML later replace it with defaults.
        m_DriverParameters = (JCDriverParameters)value;
      }
    }

    /// <summary>
    /// Starts from fresh defaults, so an element that is absent or fails to parse keeps its default
    /// value. Reading stops at the closing DriverParams element or when
    /// Auxiliary.ReadAndMoveToContent returns false.
    /// </summary>
    public void LoadFromXML(XmlReader reader)
    {
      m_DriverParameters = new JCDriverParameters();

      while(Auxiliary.ReadAndMoveToContent(reader) == true)
      {
        // Empty elements are skipped because they carry no text to convert.
        if(reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          switch(reader.LocalName)
          {
            case "ReadTimeout":
              try
              {
                m_DriverParameters.ReadTimeout = XmlConvert.ToInt32(reader.ReadString());
              }
              catch { }
              break;
            case "ByteTimeout":
              try
              {
                m_DriverParameters.ByteTimeout = XmlConvert.ToInt32(reader.ReadString());
              }
              catch { }
              break;
          }
        }

        if(reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
          return;

      } // while...
    }

    public void LoadCommunicationParametersFromXML(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable variable, XmlReader comm_params_reader)
    {
      // Each variable gets its own new JCHWAddress, filled from the variable's XML before it is
      // attached.
      JCHWAddress comm_params = new JCHWAddress();
      comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
      variable.CommunicationParameters = comm_params;
    }
  }
  
  
}
