using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
  /// <summary>
  /// Serializer(de)serializer for obsolete data from older Modbus driver-style dummy storage.
  /// </summary>
  public static class DummyParametersMapping
  {
    /// <summary>
    /// The <see cref="Write"/> method serialize the parameters to the writer <see cref="BinaryWriter"/>.
    /// </summary>
    /// <param name="version">The version of the serialization</param>
    /// <param name="endianness">The endianness of the image</param>
    /// <param name="bw">The binary writer for to serialize the parameters</param>
    public static void Write(UInt64 version, Endianness endianness, BinaryWriter bw)
    {
      // A zero count is written, so a reader of this block finds no 16-bit or 64-bit entries to
      // skip.
      GenericBitConverter.WriteUInt32(endianness, (UInt32)0, bw);

      // Pads to a 2-byte boundary, matching the alignment the reader expects before the 16-bit
      // entries.
      while ((bw.BaseStream.Position % 2) != 0)
      {
        GenericBitConverter.WriteUInt8(endianness, (byte)0, bw);
      }

      // Pads further to an 8-byte boundary, matching the alignment before the 64-bit entries. With
      // a zero count both paddings follow each other directly.
      while ((bw.BaseStream.Position % 8) != 0)
      {
        GenericBitConverter.WriteUInt8(endianness, (byte)0, bw);
      }
    }

    /// <summary>
    /// The <see cref="Read"/> method reads the obsolete parameters from the reader <see cref="BinaryReader"/>.
    /// </summary>
    /// <param name="version">The version of the serialization</param>
    /// <param name="endianness">The endianness of the image</param>
    /// <param name="br">The binary reader for to deserialize the parameters</param>
    public static void Read(UInt64 version, Endianness endianness, BinaryReader br)
    {
      // Reads a count and allocates arrays of that size from image data; a large count gives large
      // arrays.
      UInt32 count = GenericBitConverter.ReadUInt32(endianness, br);
      UInt16[] variable16 = new UInt16[count];
      UInt64[] variable64 = new UInt64[count];

      // Skips padding to a 2-byte boundary, the same rule the writer uses.
      while ((br.BaseStream.Position % 2) != 0)
      {
        br.ReadByte();
      }

      for (UInt32 i = 0; i < count; ++i)
      {
        variable16[i] = GenericBitConverter.ReadUInt16(endianness, br);
      }

      // Skips padding to an 8-byte boundary before the 64-bit values.
      while ((br.BaseStream.Position % 8) != 0)
      {
        br.ReadByte();
      }

      // The values are read only to advance the stream; they are not kept.
      for (UInt32 i = 0; i < count; ++i)
      {
        variable64[i] = GenericBitConverter.ReadUInt64(endianness, br);
      }
    }
  }
}
