using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Class provides basic CRC16 computations for input buffers,
  /// according to specified polynomial.
  /// </summary>
  public class Crc16Helper
  {
    /// <summary>
    /// One entry for each possible leading byte, filled once by the factory before any computation.
    /// </summary>
    private UInt16[] m_CrcTable;

    /// <summary>
    /// Public factory for CRC helper; polynomial argument shall be provided here.
    /// </summary>
    /// <param name="polynomial"></param>
    public static Crc16Helper GetInstance(UInt16 polynomial)
    {
      // The constructor is implicit and private use goes through here so the table is always built
      // before use.
      var result = new Crc16Helper();
      result.CalculateTable(polynomial);
      return result;
    }
    void CalculateTable(UInt16 polynomial)
    {
      m_CrcTable = new UInt16[256];
      for (UInt16 i = 0; i < 256; i++)
      {
        // Each entry is the CRC register after shifting one byte through eight times from the top
        // bit, MSB-first.
        UInt16 value = (ushort)(i << 8);

        for (int j = 0; j < 8; j++)
        {
          if ((value & 0x8000) > 0)
          {
            value = (ushort)((value << 1) ^ polynomial);
          }
          else
          {
            value <<= 1;
          }
        }
        m_CrcTable[i] = value;
      }
    } // CalculateTable

    private UInt16 CrcCalc(UInt16 crc, byte b)
    {
      // Table-driven step: the high byte of the running CRC is combined with the input byte, and
      // the low byte is shifted up.
      return (UInt16)(m_CrcTable[((crc >> 8)) ^ b] ^ (UInt16)((crc) << 8));
    } // CrcCalc

    /// <summary>
    /// Calculates CRC on a buffer starting at <paramref name="startIndex"/>
    /// ending at <paramref name="stopIndexInclusive"/>.
    /// The result is written into the two positions following <paramref name="stopIndexInclusive"/>.
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="startIndex"></param>
    /// <param name="stopIndexInclusive"></param>
    public void CalcCrcAndWriteResultToTheBuffer(byte[] buffer, int startIndex, int stopIndexInclusive)
    {
      UInt16 crc = ComputeCrcOnBuffer(buffer, startIndex, stopIndexInclusive);
      // The CRC is written high byte first, so the buffer needs two free positions after
      // stopIndexInclusive.
      buffer[++stopIndexInclusive] = (byte)((crc & 0xFF00) >> 8);
      buffer[++stopIndexInclusive] = (byte)((crc & 0x00FF));
    } // CalcCrcAndWriteResultToTheBuffer

    private UInt16 ComputeCrcOnBuffer(byte[] buffer, int startIndex, int stopIndexInclusive)
    {
      // The register starts at zero with no final XOR; startIndex must be a valid index even for a
      // one-byte range.
      UInt16 calculatedCrc = CrcCalc(0, buffer[startIndex]);
      for (int i = startIndex + 1; i <= stopIndexInclusive; i++)
      {
        calculatedCrc = CrcCalc(calculatedCrc, buffer[i]);
      }
      return calculatedCrc;
    } // CalcCrcOnBuffer

    /// <summary>
    /// Computes CRC and returns result of comparison with the transmitted CRC.
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="startIndex"></param>
    /// <param name="stopIndexInclusive"></param>
    /// <param name="transmittedCrc"></param>
    public bool CrcCheck(byte[] buffer, int startIndex, int stopIndexInclusive, ushort transmittedCrc)
    {
      // The caller must assemble transmittedCrc in the same high-byte-first order that the write
      // method uses.
      return ComputeCrcOnBuffer(buffer, startIndex, stopIndexInclusive) == transmittedCrc;
    } // CrcCheck
  } // class Crc16Helper

} // namespace RALROVO.JalmeDor.RT2Com.Shared
