using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
  /// <summary>
  /// <para>
  ///   Modbus device description.
  /// </para>
  /// </summary>
  /// <remarks>
  /// Device address is byte for multidrops serial, 0 for TCP and 255(0xFF) otherwise.
  /// </remarks>
  public class ModbusDeviceDescription
  {
    #region Properties

    /// <summary>
    /// <para>
    ///   The <see cref="DeviceAddress" /> property gets or sets the modbus device address.
    /// </para>
    /// </summary>
    public byte DeviceAddress { get; set; }

    /// <summary>
    /// The <see cref="Extension"/> property gets an extension of the Modbus device description.
    /// </summary>
    public IImageDeviceExtension Extension { get; set; }

    /// <summary>
    /// The <see cref="Initialization"/> property gets a list with the initialization value.
    /// </summary>
    public List<ModbusDeviceInitItem> Initialization
    {
      get
      {
        return m_Initialization;
      }
    }

    /// <summary> 
    /// The <see cref="TurnAroundTimeout"/> property gets or sets a modbus turn around timeout. 
    /// </summary>
    public TimeSpan TurnAroundTimeout 
    { 
      get
      {
        return m_TurnAroundTimeout;
      }
        
      set
      {
        m_TurnAroundTimeout = value;
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// <para>
    ///   The <see cref="Write(UInt64,Endianness,BinaryWriter)" /> method writes this instance to the writer <see cref="BinaryWriter" />.
    /// </para>
    /// </summary>
    /// <param name="version"> The version of the serialization </param>
    /// <param name="endianness"> The endianness of the image </param>
    /// <param name="bw"> The binary writer for to serialize the parameters </param>
    public void Write(UInt64 version, Endianness endianness, BinaryWriter bw)
    {
      // From version 6, a zero word and the obsolete parameter block precede the device address.
      // Read expects the same order.
      if (version >= 6)
      {
        GenericBitConverter.WriteUInt32(endianness, 0, bw);
        DummyParametersMapping.Write(version, endianness, bw);
      }

      GenericBitConverter.WriteUInt8(endianness, DeviceAddress, bw);

      if (version >= 6)
      {
        // The turn-around timeout is stored as whole milliseconds, so with the 70 ms default the
        // value written is 70.
        GenericBitConverter.WriteUInt32(endianness, (UInt32)m_TurnAroundTimeout.TotalMilliseconds, bw);

        if (version >= 7)
        {
          // The count is 16 bits, so a list of more than 65535 items is truncated in the count
          // while every item is still written.
          GenericBitConverter.WriteUInt16(endianness, (UInt16)m_Initialization.Count, bw);
          for (int i = 0; i < m_Initialization.Count; ++i)
          {
            m_Initialization[i].Write(version, endianness, bw);
          }
        }
      }

      // Without an extension a single zero byte is written in its place.
      if (Extension != null)
      {
        Extension.Write(endianness, bw);
      }
      else
      {
        GenericBitConverter.WriteUInt8(endianness, (byte)0, bw);
      }
    }

    /// <summary>
    /// <para>
    ///   The <see cref="Read(UInt64,Endianness,BinaryReader)" /> method reads from the writer <see cref="BinaryReader" />.
    /// </para>
    /// </summary>
    /// <param name="br"> The binary reader. </param>
    /// <param name="endianness"> The required endianness. </param>
    /// <param name="version"> Version of SharkxLoader </param>
    public void Read(UInt64 version, Endianness endianness, BinaryReader br)
    {
      if (version >= 6)
      {
        // This word matches the zero written by Write and is discarded.
        GenericBitConverter.ReadUInt32(endianness, br);
        DummyParametersMapping.Read(version, endianness, br);
      }

      // Clearing here means items already in the list are not kept when reading.
      m_Initialization.Clear();

      DeviceAddress = GenericBitConverter.ReadUInt8(endianness, br);

      if (version >= 6)
      {
        // Replaces the default timeout only for version 6 and later. Older images keep 70 ms.
        m_TurnAroundTimeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(endianness, br));

        if (version >= 7)
        {
          // The 16-bit count is widened to 32 bits so that it can drive the loop below.
          UInt32 count = GenericBitConverter.ReadUInt16(endianness, br);

          for (uint j = 0; j < count; ++j)
          {
            ModbusDeviceInitItem item = new ModbusDeviceInitItem();
            item.Read(version, endianness, br);
            m_Initialization.Add(item);
          }
        }
      }
    }
    #endregion

    #region Private Mambers

    /// <summary>
    /// A list with the initialization value
    /// </summary>
    private List<ModbusDeviceInitItem> m_Initialization = new List<ModbusDeviceInitItem>();

    /// <summary>
    /// Modbus turn around timeout in milliseconds. The default is 70 miliseconds.
    /// </summary>
    private TimeSpan m_TurnAroundTimeout = TimeSpan.FromMilliseconds(70);
    #endregion
  }
}
