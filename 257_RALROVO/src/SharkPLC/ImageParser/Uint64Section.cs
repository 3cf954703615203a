/*
 * Describes the unsigned 64-bit integer primitive (UID 7, 8 bytes, name "uint64"). Values are
 * moved between image bytes and boxed UInt64 in the caller's byte order. They are also converted
 * to and from Decimal with truncation and range checks. The class dispatches itself to generic
 * dispatchers and inherits its formatting.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's UInt64 section.
    /// </summary>
    [DebuggerDisplay("uint64")]
    public class Uint64Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<UInt64>
    {
        /// <summary>
        /// Sets UID, size and name, and a boxed UInt64 zero default at offset 0 with no child
        /// values.
        /// </summary>
        public Uint64Section()
            : base()
        {
            UID = 7U;
            Size = 8;
            Name = "uint64";
            DefaultValue = Value.Create((Value[])null, this, (UInt64)0, 0);
        }

        /// <summary>
        /// Decodes eight bytes from the start of data. valueOffset is carried on the Value only.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> data, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadUInt64(kind, data), valueOffset);

        /// <summary>
        /// value.Data must be a boxed UInt64. A boxed Int64 with the same value still fails to
        /// unbox.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> data, Value value)
            => GenericBitConverter.WriteUInt64(kind, data, (UInt64)value.Data);

        bool INumericType.IsSigned => false;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(UInt64);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside the UInt64 range returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Example: 18446744073709551615m is UInt64.MaxValue and passes, while one more fails.
            // A negative fraction such as -0.2m truncates to zero and is accepted.
            if (truncated < UInt64.MinValue || truncated > UInt64.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (UInt64)truncated;
            return true;
        }

        /// <summary>
        /// The largest UInt64 is far below Decimal's maximum of about 7.9e28, so the conversion is
        /// exact and always true.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (UInt64)typeValue;
            return true;
        }

        /// <summary>
        /// The dispatcher is passed by reference, so a struct dispatcher is neither copied nor
        /// loses its updates.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Uint64Section
} // End namespace RALROVO.SharkPLC.ImageParser
