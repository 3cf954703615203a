/*
 * Describes the signed 64-bit integer primitive (UID 8, 8 bytes, name "sint64"). Values travel
 * between image bytes and boxed Int64 in the caller's byte order, and between Int64 and Decimal
 * with truncation and range checks. The dispatch methods expose this concrete section to generic
 * dispatchers, and formatting comes from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's SInt64 section.
    /// </summary>
    [DebuggerDisplay("sint64")]
    public class Sint64Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<Int64>
    {
        /// <summary>
        /// Sets the fixed identity and a boxed Int64 zero default at offset 0 with no child values.
        /// </summary>
        public Sint64Section()
            : base()
        {
            UID = 8U;
            Size = 8;
            Name = "sint64";
            DefaultValue = Value.Create((Value[])null, this, (Int64)0, 0);
        }

        /// <summary>
        /// Eight bytes are decoded from the start of the buffer. valueOffset is recorded on the
        /// Value rather than used as an index.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> buffer, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadInt64(kind, buffer), valueOffset);

        /// <summary>
        /// value.Data has to be a boxed Int64. Unboxing a boxed Int32 or UInt64 throws
        /// InvalidCastException.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> buffer, Value value)
            => GenericBitConverter.WriteInt64(kind, buffer, (Int64)value.Data);

        bool INumericType.IsSigned => true;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(Int64);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside the Int64 range returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Decimal can hold values well beyond Int64, so the check is needed. For example,
            // 9223372036854775808m fails, while 9223372036854775807.5m truncates to Int64.MaxValue
            // and is accepted.
            if (truncated < Int64.MinValue || truncated > Int64.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (Int64)truncated;
            return true;
        }

        /// <summary>
        /// Every Int64 fits within Decimal's 28-digit precision, so this conversion is exact and
        /// always true for a boxed Int64.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (Int64)typeValue;
            return true;
        }

        /// <summary>
        /// The dispatcher is taken by reference, so a struct dispatcher is not copied and its
        /// updates persist.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Sint64Section
} // End namespace RALROVO.SharkPLC.ImageParser
