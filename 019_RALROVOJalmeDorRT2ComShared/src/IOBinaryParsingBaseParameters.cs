using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  [SerializationGuid("6640B477-FD12-4E53-894C-D872191FD91F")]
  public class IOBinaryParsingBaseParameters : IRalrovoSerializable
  {
    public VariableType Type { get; private set; }
    public byte BitOffset = 0;
    public UInt16 DataOffset = 0;
    /// <summary>
    /// One-based positions: entry i gives the byte in the field that holds the i-th most
    /// significant byte of the value.
    /// </summary>
    public byte[] BuiltInByteOrder = null;
    public IOBinaryParsingBaseParameters() { }

    public IOBinaryParsingBaseParameters(VariableType varType, byte bitOffset, UInt16 dataOffset, byte[] builtInByteOrder)
    {
      Type = varType;
      BitOffset = bitOffset;
      DataOffset = dataOffset;
      if (builtInByteOrder != null)
      {
        // Cloned so later changes to the caller's array do not alter this parser.
        BuiltInByteOrder = (byte[])builtInByteOrder.Clone(); // copy the order array
      }
      else
      {
        BuiltInByteOrder = null;
      }
    }
    public bool IsBitType()
    {
      return this.Type == VariableType.Bit ? true : false;
    }
    private int OrderAt(int itemByteIndex)
    {
      return (this.BuiltInByteOrder == null || this.BuiltInByteOrder.Length == 0) ? itemByteIndex + 1 : this.BuiltInByteOrder[itemByteIndex];
    }
    /// <summary>
    /// The value is assembled most significant first, so with order {2,1} and bytes 0x34,0x12 at
    /// offset the result is 0x1234.
    /// </summary>
    private bool ParseBufferIntegral(byte[] buff, int offset, int maxOffset, int count, Func<ulong, object> getValue, out object value) // works now for UInt64 only
    {
      value = null;

      // basic checks
      if ((buff == null) || (maxOffset < offset + count) || (offset < 0)
        || (this.BuiltInByteOrder != null && this.BuiltInByteOrder.Length != 0 && this.BuiltInByteOrder.Length < count)) return false;

      ulong tempValue = 0;
      // buffer is in the little-endian format
      for (int itemByteIndex = 0; itemByteIndex < count; itemByteIndex++)
      {
        tempValue <<= 8;
        // An order entry of 0 reads offset-1, which may be outside the field or the buffer.
        tempValue |= buff[offset + OrderAt(itemByteIndex) - 1]; // UInt8 value is read and tempValue is enriched by it
      } // endfor di
      value = getValue(tempValue);
      return true;
    }
    private bool ParseBufferFloat(byte[] buff, int offset, int maxOffset, int count, out object value)
    {
      if (BitConverter.IsLittleEndian == false)
        throw new NotImplementedException("Big Endian platform unuspported.");

      value = null;

      if ((buff == null) || (maxOffset < offset + count) || (offset < 0)
      || (this.BuiltInByteOrder != null && this.BuiltInByteOrder.Length != 0 && this.BuiltInByteOrder.Length < count)) return false;

      // make float endianness to reflect processor little endian architecture
      byte[] fb = new byte[count];
      for (int itemByteIndex = 0; itemByteIndex < count; itemByteIndex++)
      {
        // Bytes are stored reversed into fb because BitConverter expects least significant first
        // on a little-endian host.
        fb[count - itemByteIndex - 1] = buff[offset + OrderAt(itemByteIndex) - 1];
      }
      if (count == 4)
      {
        value = BitConverter.ToSingle(fb, 0);
      }
      else
      {
        value = BitConverter.ToDouble(fb, 0);
      }
      return true;
    }

    public bool TryGetValue(byte[] buffer, int offset, int maxOffset, out object value)
    {
      value = null;
      bool parsingResult = true;

      // basic check
      if (buffer == null) throw new ArgumentNullException("buffer");

      // self-check
      if (this.Type != VariableType.Bit && this.BitOffset != 0) throw new ArgumentOutOfRangeException("Bit offsets are supported only for Bit variables.");

      // From here offset points at this variable inside the buffer; the one-byte types check only
      // offset against maxOffset.
      offset += this.DataOffset; // does not throw exception even if out of bounds!

      // check again
      if (offset > maxOffset) return false;

      try
      {
        switch (this.Type)
        {
          case VariableType.Bit:
            // BitOffset above 7 never matches a byte, so such a bit always reads false.
            value = ((buffer[offset] & (1 << this.BitOffset)) > 0) ? true : false; // value is always boolean? true/false
            break;
          case VariableType.SInt8:
            value = (sbyte)buffer[offset]; // map sign to [-128  ... +127]
            break;
          case VariableType.UInt8:
            value = buffer[offset];
            break;
          case VariableType.SInt16:
            // The cast to Int16 keeps the low 16 bits, so 0xFFFE becomes -2.
            parsingResult = ParseBufferIntegral(buffer, offset, maxOffset, 2, (ulong x) => { return (Int16)x; }, out value);
            break;
          // Intentionally no more complicated approach => no performance impact, smart code
          case VariableType.UInt16:
            parsingResult = ParseBufferIntegral(buffer, offset, maxOffset, 2, (ulong x) => { return (UInt16)x; }, out value);
            break;
          case VariableType.SInt32:
            parsingResult = ParseBufferIntegral(buffer, offset, maxOffset, 4, (ulong x) => { return (Int32)x; }, out value);
            break;
          case VariableType.UInt32:
            parsingResult = ParseBufferIntegral(buffer, offset, maxOffset, 4, (ulong x) => { return (UInt32)x; }, out value);
            break;
          case VariableType.Float32:
            parsingResult = ParseBufferFloat(buffer, offset, maxOffset, 4, out value);
            break;
          case VariableType.Float64:
            parsingResult = ParseBufferFloat(buffer, offset, maxOffset, 8, out value);
            break;
          default:
            return false;
        }
      }
      catch
      {
        // Index errors from bad offsets or byte orders end here as a false result instead of an
        // exception.
        parsingResult = false;
        value = null;
      }
      return parsingResult;
    }

    /// <summary>
    /// Per instance staging buffer, so one instance must not place values from two threads at once.
    /// </summary>
    private readonly byte[] m_TmpBuffer = new byte[8]; // used for samall data patches while reading PLC

    private static void RotateBytes(byte[] destination, int destOffset, byte[] source, int srcOffset, int len)
    {
      // On a little-endian host the bytes from BitConverter are reversed to make the result
      // big-endian; on big-endian they are already in that order.
      if (BitConverter.IsLittleEndian == false) // rotation of variables smaller than 16 bits need to be always (e.g. uint16, byte etc.), only floats rotated in some circumstances
      {
        for (int i = 0; i < len; i++)
          destination[destOffset + i] = source[srcOffset + i];
      }
      else
      {
        for (int i = 1; i <= len; i++)
          destination[destOffset + i - 1] = source[srcOffset + len - i];
      }
    }

    /// <summary>
    /// All setters write big-endian and return the offset just past the written bytes, for example
    /// offset 4 plus a UInt32 returns 8.
    /// </summary>
    public static int SetUint16ToBuffer(byte[] buffer, int offset, UInt16 value) { buffer[offset] = (byte)(value >> 8); buffer[offset + 1] = (byte)(value & 0xFF); return offset + 2; } // TestEnv method
    public static int SetUint32ToBuffer(byte[] buffer, int offset, UInt32 value) { buffer[offset] = (byte)(value >> 24); buffer[offset + 1] = (byte)((value >> 16) & 0xFF); buffer[offset + 2] = (byte)((value >> 8) & 0xFF); buffer[offset + 3] = (byte)(value & 0xFF); return offset + 4; }
    public static int SetSint16ToBuffer(byte[] buffer, int offset, int value) { buffer[offset] = (byte)(value >> 8); buffer[offset + 1] = (byte)(value & 0xFF); return offset + 2; } // TestEnv method
    public static int SetSint32ToBuffer(byte[] buffer, int offset, int value) { buffer[offset] = (byte)(value >> 24); buffer[offset + 1] = (byte)((value >> 16) & 0xFF); buffer[offset + 2] = (byte)((value >> 8) & 0xFF); buffer[offset + 3] = (byte)(value & 0xFF); return offset + 4; }
    public static int SetFloat32ToBuffer(byte[] buffer, int offset, float value) { byte[] tmp = BitConverter.GetBytes(value); RotateBytes(buffer, offset, tmp, 0, 4); return offset + 4; }
    public static int SetDoubleToBuffer(byte[] buffer, int offset, double value) { byte[] tmp = BitConverter.GetBytes(value); RotateBytes(buffer, offset, tmp, 0, 8); return offset + 8; } // TestEnv method

    public bool PlaceValueToBuffer(byte[] buffer, ref int offset, object value)
    {
      // basic check
      if (buffer == null) throw new ArgumentNullException("buffer");

      // self-check
      if (this.Type != VariableType.Bit && this.BitOffset != 0) throw new ArgumentOutOfRangeException("Bit offsets are supported only for Bit variables.");

      offset += this.DataOffset; // does not throw exception even if out of bounds!

      int sizeLen;
      switch (this.Type)
      {
        case VariableType.Bit:
          // The current byte is read first so other bits in it are kept when the single bit is set
          // or cleared.
          this.m_TmpBuffer[0] = buffer[offset];
          if (Convert.ToBoolean(value) == true)
          {
            this.m_TmpBuffer[0] |= (byte)(1 << this.BitOffset);
          }
          else
          {
            this.m_TmpBuffer[0] &= (byte)(~(1 << this.BitOffset));
          }
          sizeLen = 1;
          break;
        case VariableType.UInt8:
        case VariableType.SInt8:
          // Out-of-range values make Convert throw an OverflowException, which is not caught here.
          this.m_TmpBuffer[0] = (this.Type == VariableType.SInt8) ? (byte)Convert.ToSByte(value) : Convert.ToByte(value);
          sizeLen = 1;
          break;
        case VariableType.UInt16:
          SetUint16ToBuffer(m_TmpBuffer, 0, Convert.ToUInt16(value));
          sizeLen = 2;
          break;
        case VariableType.SInt16:
          SetSint16ToBuffer(m_TmpBuffer, 0, Convert.ToInt16(value));
          sizeLen = 2;
          break;
        case VariableType.UInt32:
          SetUint32ToBuffer(m_TmpBuffer, 0, Convert.ToUInt32(value));
          sizeLen = 4;
          break;
        case VariableType.SInt32:
          SetSint32ToBuffer(m_TmpBuffer, 0, Convert.ToInt32(value));
          sizeLen = 4;
          break;
        case VariableType.Float32:
          SetFloat32ToBuffer(m_TmpBuffer, 0, Convert.ToSingle(value));
          sizeLen = 4;
          break;
        case VariableType.Float64:
          SetDoubleToBuffer(m_TmpBuffer, 0, Convert.ToDouble(value));
          sizeLen = 8;
          break;
        default: return false;
      }
      // at this point, the data shall be in the staging buffer and parsed into the XYZ primitive format
      // in next steps, data shall be copied into target buffer respeciting the order
      if (this.BuiltInByteOrder == null || this.BuiltInByteOrder.Length == 0 || sizeLen == 1)
      {// byte blocks are, just copy, no permutation done
        for (int iCount = 0; iCount < sizeLen; iCount++)
        {
          buffer[offset + iCount] = this.m_TmpBuffer[iCount];
        }
      }
      else // more than one byte available
      {
        if (this.BuiltInByteOrder.Length >= sizeLen)
        {
          // Test if offsets for target byes are not out of bounds
          int limitOffset = offset + sizeLen;
          for (int iCount = 0; iCount < sizeLen; iCount++)
          {
            // Every target must lie within this variable's own bytes; an entry of 0 or above
            // sizeLen rejects the write before anything is changed.
            if ((offset + this.BuiltInByteOrder[iCount] - 1) >= limitOffset) return false;
          }

          // Copy data
          for (int iCount = 0; iCount < sizeLen; iCount++)
          {
            // Staged byte i goes to position BuiltInByteOrder[i], the inverse of the read mapping,
            // so a placed value reads back the same.
            buffer[offset + this.BuiltInByteOrder[iCount] - 1] = this.m_TmpBuffer[iCount];
          }

        }
        else
        {
          return false;
        }
      }
      // if we are here, place the data
      offset += sizeLen;
      return true;
    }

    #region RALROVO SERIALIZATION

    /// <summary>
    /// Read variable from the persistency
    /// </summary>
    /// <param name="reader"></param>
    public void ReadFrom(IReader reader)
    {
      this.Type = reader.ReadValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "t", VariableType.Bit);
      this.BitOffset = reader.ReadValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "bo", (byte)0);
      this.DataOffset = reader.ReadValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "do", (ushort)0);

      // now check alignment string
      uint byteOrder = reader.ReadValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "ord", 12345678u); // default
      var byteList = new List<byte>(8); // reserve 8 bytes for result

      // if 8765 is set in the file, the 8 would be decomposed as the last, that is byte 1! 12345678 ---> 87654321 is read from ord field
      while (byteOrder > 0)
      {
        // Digits come out least significant first, so 4321 yields 1,2,3,4 before the reverse; a
        // zero digit would be lost or end the loop.
        byteList.Add((byte)(byteOrder % 10));
        byteOrder /= 10;
      }
      byteList.Reverse(); // as the last one was the highest
      this.BuiltInByteOrder = byteList.ToArray(); // store into field
    }

    /// <summary>
    /// Write variable into the persistency
    /// </summary>
    /// <param name="writer"></param>
    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "t", this.Type, VariableType.Bit);
      writer.WriteValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "bo", this.BitOffset, (byte)0);
      writer.WriteValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "do", (int)this.DataOffset, 0);

      if (this.BuiltInByteOrder != null)
      {
        // The reverse of ReadFrom: {8,7,6,5,4,3,2,1} becomes 87654321; entries above 9 would
        // corrupt neighbouring digits.
        uint byteOrder = 0;
        for (int i = 0; i < this.BuiltInByteOrder.Length; i++)
        {
          byteOrder *= 10;
          byteOrder += this.BuiltInByteOrder[i];
        }
        writer.WriteValueAsAttribute(Extensions.Rt2ComsXmlNamespace, "ord", byteOrder, 12345678u);
      }
    }
    #endregion

    #region CONSTANT VALUES
    /// <summary>
    /// The numeric values are what the "t" attribute stores, so reordering members changes stored
    /// files.
    /// </summary>
    public enum VariableType
    {
      Bit,
      UInt8,
      SInt8,
      UInt16,
      SInt16,
      UInt32,
      SInt32,
      Float32,
      Float64
    }
    #endregion

    #region IESG SERIALIZABLE
    /// <summary>
    /// Default names used during serialization/deserialization process.
    /// </summary>
    public string DefaultName { get { return "iobp"; } }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
    }
    #endregion
  } // IOBinaryParsingBaseParameters

} // namespace
