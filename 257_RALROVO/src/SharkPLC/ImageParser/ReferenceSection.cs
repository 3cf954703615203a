/*
 * Describes a pointer section whose value is an unsigned 64-bit number. SecondPass runs the base
 * pass and then resolves the referenced type from ReferencedTypeUid. ThirdPass parses a default
 * value only when one is present. Decoding, encoding and formatting always treat the data as a
 * ulong, whatever the referenced type is.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.ImageParser
{
  /// <summary>
  /// Represents a PTR section of the image which references another section.
  /// </summary>
  [DebuggerDisplay("PTR, type = {Type}, meta = {Metadata}, flag = {Flag}")]
  public class ReferenceSection : DataTypeSection
  {
    private DataTypeSection m_Type;

    public DataTypeSection Type
    {
      get => m_Type;
			private set => m_Type = value;
		}

    internal override void SecondPass()
    {
      base.SecondPass();
      // A missing type uid is looked up as 0.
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

    public override void DecodeData(Endianness kind, ReadOnlySpan<byte> data, int valueOffset, out Value value)
    {
      // Reads the first 8 bytes of data; valueOffset is only stored in the Value.
      value = Value.Create<ulong>(null, this,
        GenericBitConverter.ReadUInt64(kind, data),
        valueOffset);
    }

    public override void EncodeData(Endianness kind, Span<byte> data, Value value)
    {
      GenericBitConverter.WriteUInt64(kind, data, (ulong)value.Data);
    }

    public override string FormatData(Value val)
    {
      // Invariant culture keeps the digits independent of locale, so 4096 becomes "4096".
      return ((ulong)val.Data).ToString(CultureInfo.InvariantCulture);
    }

    public override void FormatDataToBuffer(StringBuilder buffer, Value value)
    {
      buffer.Append(FormatData(value));
    }
  }

}
