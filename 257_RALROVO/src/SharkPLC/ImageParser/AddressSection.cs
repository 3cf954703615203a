/*
 * Describes an unsigned 64-bit address primitive type. The constructor fixes its type id, its
 * 8-byte size, its name and a zero default value. DecodeData and EncodeData read and write that
 * value through GenericBitConverter in the endianness they are given. The INumericType members
 * convert it to and from decimal, and the two DispatchTo methods hand this instance to the
 * dispatcher's Dispatch.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.ImageParser
{
  /// <summary>
  /// Represents an ADR section of the image.
  /// </summary>
  [DebuggerDisplay("addr")]
  public class AddressSection : PrimitiveTypeSection, INumericType, IPrimitiveType<ulong>
  {
    public AddressSection()
    {
      UID = 0x0B;

      Size = 8;
      Name = "addr";
      // The default value is 0 with no sub-values, at offset 0.
      DefaultValue = Value.Create<ulong>(null, this, 0UL, 0);
    }
    
    public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
    {
      // Reads the first 8 bytes of buffer; valueOffset is only recorded in the Value.
      value = Value.Create<ulong>(null, this,
        GenericBitConverter.ReadUInt64(kind, buffer),
        valueOffset);
    }

    public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
    {
      // value.Data must hold a boxed ulong, or the unboxing cast throws.
      GenericBitConverter.WriteUInt64(kind, buffer, (ulong)value.Data);
    }

    bool INumericType.IsSigned => false;
    bool INumericType.IsInteger => true;

    Type IPrimitiveType.ClrType => typeof(ulong);

    bool INumericType.TryFromDecimal(decimal decimalValue, out object typeValue)
    {
      // Fractions are truncated. A value outside the ulong range returns false.
      var truncated = decimal.Truncate(decimalValue);
      // For example, 3.9 truncates to 3 and is accepted, and -0.5 truncates to zero, which is not
      // below 0, so it yields 0.
      if (truncated < 0 || truncated > ulong.MaxValue)
      {
        typeValue = null;
        return false;
      }
      var address = (ulong)truncated;
      typeValue = address;
      return true;
    }

    bool INumericType.TryToDecimal(object typeValue, out decimal decimalValue)
    {
      var address = (ulong)typeValue;
      // Every ulong fits in a decimal, so this conversion cannot fail.
      decimalValue = address;
      return true;
    }

    TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
    {
      return dispatcher.Dispatch(this);
    }

    void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
    {
      dispatcher.Dispatch(this);
    }
  }

}
