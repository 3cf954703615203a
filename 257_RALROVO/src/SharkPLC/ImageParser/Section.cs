using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.ImageParser
{
  /// <summary>
  /// Represents one section of an IEC-61131-3 compiled image.
  /// </summary>
  public abstract class Section : ICloneable
  {
    /// <summary>
    /// The section kinds, read from bits 24 to 30 of a section descriptor. No part holds the
    /// numbers the linker gives them: they are numbered here in the order Image lists them.
    /// </summary>
    internal enum TypeType : uint
    {
      Dummy, SubrangeSection, DerivedTypeSection, StringSection, EnumSection, StructSection, FBSection,
      ArraySection, PointerSection, ReferenceSection, FuntionPrototypeSection, MethodPrototypeSection,
      ProgramPrototypeSection, InterfaceSection, VMTSection, Namespace, Constant, Variable, Function,
      Method, Program, SourceFileSection
    }

    private Image m_Image;
    /// <summary>
    /// This lookup gives the number of set bits in each 3-bit value from 0 to 7, so it is used to
    /// count the flag bits three at a time.
    /// </summary>
    private static readonly int[] m_OnesCountLookup = { 0, 1, 1, 2, 1, 2, 2, 3 };
    private byte[] m_ImageSection;
    /// <summary>
    /// ~0U marks a UID that has not been read yet, until FirstPass assigns one.
    /// </summary>
    private uint m_UID = ~0U;

    internal abstract void SecondPass();
    internal abstract void ThirdPass();

		/// <summary>
		/// Gets the <see cref="Image"/> this section belongs to.
		/// </summary>
		public Image Image
    {
      get => m_Image;
      protected set => m_Image = value;
    }

    public uint UID
    {
      get => m_UID;
      internal set => m_UID = value;
    }

    public int UidOffset => 0;
    internal int NameOffset => UidOffset + 4;
    /// <summary>
    /// The offsets of optional fields chain. Each one moves by 4 only when the field before it is
    /// present, so changing a flag test shifts every later offset.
    /// </summary>
    internal int NamespaceUidOffset => NameOffset + (IsNameOffsetPresent ? 4 : 0);
    /// <summary>
    /// -1 means the base section has no such field. Subclasses that set the matching Is...Present
    /// flag must override these offsets.
    /// </summary>
    internal virtual int MemsizeOffset => -1;
    internal virtual int TypeUidOffset => -1;
    internal virtual int MetadataOffset => -1;

    internal bool IsLengthPresent => (MagicToken & (1U << 31)) != 0;
    internal bool IsPadded => (MagicToken & 1) > 0;
    internal bool IsNameOffsetPresent => (MagicToken & (1U << 1)) != 0; // surely every section has a name but this fortunately changes with the future
    internal bool IsNamespaceUIDPresent => (MagicToken & (1U << 2)) != 0;
    internal virtual bool IsMemsizePresent => false;
    internal virtual bool IsTypeUidPresent => false;
    internal virtual bool IsMetadataPresent => false;

    public uint MagicToken { get; private set; }



		internal uint? NamespaceUid { get; set; }
		internal uint? ReferencedTypeUid { get; set; }
		internal int? Memsize { get; set; }
				

		/// <summary>
		/// Gets the offset of the section within the image. 
		/// This can be used to create a map of sections within the image.
		/// [<paramref name="Image"/>][<paramref name="SectionStart"/>]
		/// </summary>
		internal long SectionStart { get; private set; }

    /// <summary>
    /// Gets the endianness of this section.
    /// </summary>
    internal virtual Endianness Endianness => Image.GlobalHeader.Endianness;

    /// <summary>
    /// Gets or sets the extracted metadata of this section.
    /// </summary>
    internal byte[] ImageSection { get => m_ImageSection; set => m_ImageSection = value; }

    /// <summary>
    /// Gets the length of the section.
    /// </summary>
    protected internal int Length { get; protected set; }

    internal Section()
    {
    }

    internal void ParseHeader(Stream imageSource, byte[] header, Image image, ImageParserContext context)
    {
      // store the image reference
      Image = image;
      // store the start of the section (we rewind for eight bytes)
      SectionStart = imageSource.Position - 8;

      // use the global endianness data if it's already present (we are parsing the header now!), or read the header by hand as big-endian
      Endianness endianness;
      if (image.GlobalHeader != null)
      {
        endianness = Endianness;
        MagicToken = GenericBitConverter.ReadUInt32(Endianness, header);
      }
      else
      {
        // The global header is parsed before its endianness is known, so its magic token is read
        // big-endian. Its own Endianness is read after the token.
        MagicToken = BEBitConverter.ReadHiloUInt32(header, 0);
        endianness = ((GlobalHeader)this).Endianness;
      }

      // check the header's fields
      if (IsLengthPresent || this is GlobalHeader)
      {
        // This reuses the header buffer and overwrites its first 4 bytes with the length field.
        // The global header always carries a length.
        imageSource.Read(header, 0, 4);
        Length = GenericBitConverter.ReadInt32(endianness, header);
      }
      else
      {
        Length = 0; // Number of fields starts from zero
        // Only the low 20 flag bits count here. Each set bit stands for one dword field, so the
        // length is inferred from the bits when no explicit length field exists.
        var value = (int)MagicToken & 0xFFFFF;
        // travese in digital form and count 1
        while (value != 0)
        {
          // count number of 1 according to each 3bits group
          Length += m_OnesCountLookup[value & 0x7];
          // shift right 3 bits and repeat count
          value >>= 3;
        }
        // add uid field
        Length++;
        // Each field is one 4-byte dword, so the count is turned into bytes. Example: MagicToken
        // low bits 0b110 give two flag fields plus the UID, so 3 fields and 12 bytes.
        Length = Length << 2; // the length of fields
      }

    }



    internal virtual void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
    {
      ImageSection = imageSection;
    }

    internal uint GetUID() => GenericBitConverter.ReadUInt32(Endianness, ImageSection);

    internal uint GetNameOffset()
    {
      if (!IsNameOffsetPresent) return 0;
      return GenericBitConverter.ReadUInt32(Endianness, ImageSection, NameOffset);
    }

    internal uint GetNamespaceUID(ImageParserContext context)
    {
      if (!IsNamespaceUIDPresent) return context.NamespaceUid.GetValueOrDefault();
      return GenericBitConverter.ReadUInt32(Endianness, ImageSection, NamespaceUidOffset);
    }

    internal uint GetTypeUID(ImageParserContext context)
    {
      if (!IsTypeUidPresent) return context.ReferencedTypeUid.GetValueOrDefault();
      return GenericBitConverter.ReadUInt32(Endianness, ImageSection, TypeUidOffset);
    }

    internal Metadata GetMetadata(ImageParserContext context)
    {
      if (!IsMetadataPresent) return Metadata.None;
      return (Metadata)(GenericBitConverter.ReadUInt32(Endianness, ImageSection, MetadataOffset));
    }

    internal int GetMemsize(ImageParserContext context)
    {
      if (!IsMemsizePresent) return context.Memsize.GetValueOrDefault();
      return GenericBitConverter.ReadInt32(Endianness, ImageSection, MemsizeOffset);
    }

    internal int GetSint32OrDefault(bool present, int offset, int def = 0)
    {
      if (!present) return def;
      return GenericBitConverter.ReadInt32(Endianness, ImageSection, offset);
    }

    internal uint GetUint32OrDefault(bool present, int offset, uint def)
    {
      if (!present) return def;
      return GenericBitConverter.ReadUInt32(Endianness, ImageSection, offset);
    }

    internal static Flags ParseFlags(uint flags)
    {
      return (Flags)flags;
    }

    public virtual object Clone()
    {
      return MemberwiseClone();
    }
  }





  public class SourceFileSection : Section
  {
    internal int MD5Offset => NameOffset + (IsNameOffsetPresent ? 4 : 0);

    /// <summary>
    /// Gets the MD5hash of the source file.
    /// </summary>
    public byte[] MD5hash { get; private set; }

    /// <summary>
    /// Gets the name of the source file.
    /// </summary>
    public string Name { get; private set; }

    internal override void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
    {
      base.FirstPass(imageSection, image, context);
      UID = GetUID();
    }

    internal override void SecondPass()
    {
      Name = Image.GetNameForOffset(GetNameOffset());
      // The MD5 hash is a fixed 16 bytes read right after the name offset, or right after the UID
      // when there is no name offset.
      Array.Copy(ImageSection, MD5Offset, MD5hash = new byte[16], 0, 16);
    }

    internal override void ThirdPass()
    {
    }
  }



  /// <summary>
  /// Represents a STC section of the image which references another section.
  /// </summary>
  [DebuggerDisplay("STC, name = {Name}, type = {Type}, meta = {Metadata}, flag = {Flag}, init = {DefaultValue}")]
  public class StructSection : DataTypeSection, IStructTypeDefinition
  {
    internal bool IsNrFieldsPresent => (MagicToken & (1U << 6)) != 0;
    internal int NrFieldsOffset => MemsizeOffset + (IsMemsizePresent ? 4 : 0);
    /// <summary>
    /// Each field record is 20 bytes: name offset, type UID, offset, flags and metadata, 4 bytes
    /// each. The default value follows the last record. Example: 3 fields give NrFieldsOffset + 4 +
    /// 60.
    /// </summary>
    internal override int DefaultValueOffset => NrFieldsOffset + 4 + GetSint32OrDefault(IsNrFieldsPresent, NrFieldsOffset, 0) * 20;

    public IList<FieldDescriptor> Fields { get; private set; }

    /// <inherit />
    IEnumerable<FieldRecord> IStructTypeDefinition.Fields => Fields.Select(@field => @field.FieldRecord);

    internal override void SecondPass()
    {
      /*
       * UID:ASCIIZ|NAMESPACEUID|MEMSIZE|UID|NRFIELDS|FLDNAMEOFFS|FLDTYPE|FLDOFFS|FLDFLAGS|FLDMTDTA|..REPEAT..|[MTDTA:TAGS|MTDTA:ASCIIZ
       */

      base.SecondPass();

      // NRFIELDS is a dword containing the number of fields defined by this structure
      var fieldCount = GetSint32OrDefault(IsNrFieldsPresent, NrFieldsOffset, 0);
      // The field records start right after the NRFIELDS dword. The 4 is added even when that
      // dword is absent.
      var fieldOffset = NrFieldsOffset + 4;
      var tmp = new List<FieldDescriptor>(fieldCount);
      for (var i = 0; i < fieldCount; i++)
      {
        var name = Image.GetNameForOffset(GenericBitConverter.ReadUInt32(Endianness, ImageSection, fieldOffset));
        var type = (DataTypeSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(Endianness, ImageSection, fieldOffset + 4));
        var offset = GenericBitConverter.ReadInt32(Endianness, ImageSection, fieldOffset + 8);
        var flags = (Flags)(uint)GenericBitConverter.ReadInt32(Endianness, ImageSection, fieldOffset + 12);
        var metadata = (Metadata)(uint)GenericBitConverter.ReadInt32(Endianness, ImageSection, fieldOffset + 16);

        var fd = new FieldDescriptor(name, offset, type, flags, metadata);

        tmp.Add(fd);
        fieldOffset += 20;
      }

      Fields = tmp.AsReadOnly();
    }

    internal override void ThirdPass()
    {
      if (IsDefaultValuePresent)
      {
        ParseData(Endianness, ImageSection, DefaultValueOffset, out var v);
        DefaultValue = v;
      }
    }

    public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
    {
      var fields = Fields;
      var subValues = new Value[Fields.Count];

      for (var i = 0; i < fields.Count; i++)
      {
        var field = fields[i];
        // Each field decodes from its own byte offset inside the struct, and the absolute offset
        // is passed on for the sub-value.
        field.Type.DecodeData(kind, buffer.Slice(field.Offset), valueOffset + field.Offset, out subValues[i]);
      }

      value = Value.Create(subValues, this, (object)null, valueOffset);
    }

    public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
    {
      var fields = Fields;
      var subValues = value.SubData;

      for (int i = 0; i < fields.Count; i++)
      {
        var field = fields[i];
        var subValue = subValues[i];

        // Sub-values are matched to fields by index, so SubData must follow the order of Fields.
        subValue.Type.EncodeData(kind, buffer.Slice(field.Offset), subValue);
      }
    }

    public override string FormatData(Value val)
    {
      var sb = new System.Text.StringBuilder();
      FormatDataToBuffer(sb, val);
      return sb.ToString();
    }

    public override void FormatDataToBuffer(System.Text.StringBuilder buffer, Value value)
    {
      buffer.Append('(');
      for (var i = 0; i < Fields.Count; i++)
      {
        if (i != 0)
        {
          buffer.Append(',');
        }

        // Field names are written in lower case whatever their declared case.
        buffer.Append(Fields[i].Name.ToLowerInvariant());
        buffer.Append('=');
        Fields[i].Type.FormatDataToBuffer(buffer, value.SubData[i]);
      }
      buffer.Append(')');
    }
  }





  /// <summary>
  /// Represents a STR section of the image which references another section.
  /// </summary>
  [DebuggerDisplay("STR, name = {Name}, meta = {Metadata}, flag = {Flag}, init = {DefaultValue}")]
  public class StringSection : DataTypeSection
  {
    private DataTypeSection m_Type;
    private uint m_Count;

    /// <summary>
    /// This is a flag for a certain version of ST native code for Beremiz
    /// </summary>
    internal bool IsCountPresent => (MagicToken & (1U << 6)) != 0;

    internal int CountOffset => TypeUidOffset + (IsTypeUidPresent ? 4 : 0);
    /// <summary>
    /// The optional COUNT dword sits after the type UID. The default value follows it.
    /// </summary>
    internal override int DefaultValueOffset => CountOffset + (IsCountPresent ? 4 : 0);

    /// <summary>
    /// Gets the type of the character of the string.
    /// </summary>
    public DataTypeSection Type
    {
      get => m_Type;
			private set => m_Type = value;
		}

    /// <summary>
    /// Gets the length of the string.
    /// </summary>
    public uint Count
    {
      get => m_Count;
			private set => m_Count = value;
		}

		internal override void SecondPass()
    {
      /*
       * UID:ASCIIZ|NAMESPACEUID|MEMSIZE|FLDTYPE|[COUNT]|[VALUE::COUNT[]]
       */

      base.SecondPass();
      Count = GetUint32OrDefault(IsCountPresent, CountOffset, 0);
      Type = (DataTypeSection)Image.GetSectionForUID(ReferencedTypeUid.GetValueOrDefault());
    }

    internal override void ThirdPass()
    {
      if (IsDefaultValuePresent)
      {
        ParseData(Endianness, ImageSection, DefaultValueOffset, out var v);
        DefaultValue = v;
      }
    }

    private string FormatData(IReadOnlyList<Value> subdata)
    {
      var chars = new char[Count];
      var destinationLength = 0;

      for (var i = 0; i < Count; i++)
      {
        var value = subdata[i];
        if (value.Data is byte) chars[i] = (char)(byte)value.Data;
        else if (value.Data is sbyte) chars[i] = (char)(sbyte)value.Data;
        else if (value.Data is short) chars[i] = (char)(short)value.Data;
        else if (value.Data is ushort) chars[i] = (char)(ushort)value.Data;
        destinationLength = i + 1;

        // A NUL character ends the string early. Without one, all Count characters are kept.
        if (chars[i] == 0)
        {
          destinationLength = i;
          break;
        }
      }

      return new string(chars, 0, destinationLength);
    }

    public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
    {
      var length = (int)Count;
      var elementType = Type;
      var elementSize = elementType.Size;

      var subValues = new Value[length];

      var offset = 0;
      for (var i = 0; i < length; i++)
      {
        // Each character element is decoded at successive elementSize steps. All of them get the
        // string's own valueOffset.
        elementType.DecodeData(kind, buffer.Slice(offset), valueOffset, out subValues[i]);

        offset += elementSize;
      }

      value = Value.Create(subValues, this, (object)FormatData(subValues), valueOffset);
    }

    public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
    {
      var size = Count;
      var text = value.Data as string;

      // Each character is written as one byte at i when the character element is one byte wide,
      // otherwise as a 16-bit unit at i*2, and at most Count-2 characters are written.
      var n = (int)Math.Min(text.Length, size - 2);
      var elementSize = Type.Size;
      for (var i = 0; i < n; i++)
      {
        if (elementSize == 1) buffer[i] = (byte)text[i];
        else GenericBitConverter.WriteUInt16(kind, buffer.Slice(i * 2), text[i]);
      }
    }

    public override string FormatData(Value val)
    {
      if (val.Data is string s) return s;
      return FormatData(val.SubData);
    }

    public override void FormatDataToBuffer(System.Text.StringBuilder buffer, Value value)
    {
      buffer.Append(FormatData(value));
    }
  }





  /// <summary>
  /// Represents a SUB section of the image which references another section.
  /// </summary>
  [DebuggerDisplay("SUB, name = {Name}, type = {Type}, meta = {Metadata}, flag = {Flag}, init = {DefaultValue}")]
  public class SubrangeSection : DataTypeSection, IDerivedTypeDefinition<DataTypeSection>
  {
    private DataTypeSection m_Type;
    private Value m_LowBound;
    private Value m_HighBound;

    internal int LowBoundOffset => TypeUidOffset + (IsTypeUidPresent ? 4 : 0);
    /// <summary>
    /// Each bound takes a 4-byte slot when Size is at most 4, otherwise an 8-byte slot.
    /// </summary>
    internal int HighBoundOffset => LowBoundOffset + (Size <= 4 ? 4 : 8);

    public DataTypeSection Type
    {
      get => m_Type;
			private set => m_Type = value;
		}

    public Value LowBound
    {
      get => m_LowBound;
			private set => m_LowBound = value;
		}

    public Value HighBound
    {
      get => m_HighBound;
			private set => m_HighBound = value;
		}

		DataTypeSection IDerivedTypeDefinition<DataTypeSection>.BaseType => Type;
		ITypeDefinition IDerivedTypeDefinition.BaseType => Type;

		internal override void SecondPass()
    {
      /*
       * UID:ASCIIZ|NAMESPACEUID|MEMSIZE|UID|VALUE::MEMSIZE|VALUE::MEMSIZE|[DEFAULTVALUE]
       */

      base.SecondPass();
      Type = (DataTypeSection)Image.GetSectionForUID(ReferencedTypeUid.GetValueOrDefault());

      if (Endianness == Endianness.Little)
      {
        ParseData(Endianness, ImageSection, LowBoundOffset, out var tmp);
        LowBound = tmp;

        ParseData(Endianness, ImageSection, HighBoundOffset, out tmp);
        HighBound = tmp;
      }
      else
      {
        if (Size <= 4)
        {
          // On big-endian images a value narrower than its slot lies at the slot's end. The read
          // therefore starts at slot end minus the element size. Example: for a 2-byte type in a
          // 4-byte slot it starts 2 bytes in.
          ParseData(Endianness, ImageSection, LowBoundOffset + 4 - m_Type.Size, out var tmp);
          LowBound = tmp;

          ParseData(Endianness, ImageSection, HighBoundOffset + 4 - m_Type.Size, out tmp);
          HighBound = tmp;
        }
        else
        {
          ParseData(Endianness, ImageSection, LowBoundOffset + 8 - m_Type.Size, out var tmp);
          LowBound = tmp;

          ParseData(Endianness, ImageSection, HighBoundOffset + 8 - m_Type.Size, out tmp);
          HighBound = tmp;
        }
      }
    }

    internal override void ThirdPass()
    {
      if (IsDefaultValuePresent)
      {
        // The default value follows the high-bound slot.
        ParseData(Endianness, ImageSection, HighBoundOffset + (Size <= 4 ? 4 : 8), out var v);
        DefaultValue = v;
      }
    }

    public override string FormatData(Value val)
    {
      return Type.FormatData(val);
    }

    public override void FormatDataToBuffer(System.Text.StringBuilder buffer, Value value)
    {
      Type.FormatDataToBuffer(buffer, value);
    }

    public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
    {
      // A subrange is coded exactly like its base type, and the bounds are not checked here.
      Type.DecodeData(kind, buffer, valueOffset, out value);
    }

    public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
    {
      Type.EncodeData(kind, buffer, value);
    }
  }
}
