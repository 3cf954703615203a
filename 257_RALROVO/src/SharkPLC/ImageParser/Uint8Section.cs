/*
 * Describes the unsigned 8-bit integer primitive (UID 1, 1 byte, name "uint8"). One image byte is
 * taken or written as is, without byte order. Decimal conversion is range-checked, and formatting
 * is inherited from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's UInt8 section.
    /// </summary>
    [DebuggerDisplay("uint8")]
    public class Uint8Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<Byte>
    {
        /// <summary>
        /// Sets the identity of the byte type, with a boxed Byte zero at offset 0 as default.
        /// </summary>
        public Uint8Section()
            : base()
        {
            UID = 1U;
            Size = 1;
            Name = "uint8";
            DefaultValue = Value.Create((Value[])null, this, (Byte)0, 0);
        }

        /// <summary>
        /// Only data[0] is read, and endianness is ignored because a single byte has no order.
        /// offset is recorded on the Value.
        /// </summary>
        public override void DecodeData(Endianness endianness, ReadOnlySpan<Byte> data, Int32 offset, out Value value)
            => value = Value.Create((Value[])null, this, data[0], offset);

        /// <summary>
        /// value.Data must be a boxed Byte. A boxed SByte or Int32 throws InvalidCastException on
        /// unboxing.
        /// </summary>
        public override void EncodeData(Endianness endianness, Span<Byte> data, Value value)
            => data[0] = (Byte)value.Data;

        bool INumericType.IsSigned => false;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(Byte);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside 0..255 returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Example: 255.9m truncates to 255 and passes. -0.5m truncates to zero and passes,
            // while 256m and -1m return false.
            if (truncated < Byte.MinValue || truncated > Byte.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (Byte)truncated;
            return true;
        }

        /// <summary>
        /// Every Byte fits a Decimal, so a boxed Byte always converts.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (Byte)typeValue;
            return true;
        }

        /// <summary>
        /// By-reference passing keeps the state a struct dispatcher changes during Dispatch.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Uint8Section
} // End namespace RALROVO.SharkPLC.ImageParser
