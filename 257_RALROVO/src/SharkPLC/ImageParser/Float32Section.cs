/*
 * Describes the 32-bit IEEE floating-point primitive (UID 9, 4 bytes, name "float32"). It moves
 * values between raw image bytes in the caller's byte order and boxed Single values, and formats
 * them. Numeric code can pass values in and out through Decimal, and the dispatch methods hand
 * this concrete section to a caller-supplied dispatcher.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;
using System.Globalization;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's Float32 section.
    /// </summary>
    [DebuggerDisplay("float32")]
    public class Float32Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<Single>
    {
        /// <summary>
        /// Sets the fixed identity the parser looks up. The default value is a boxed zero with no
        /// child values and offset 0.
        /// </summary>
        public Float32Section()
            : base()
        {
            UID = 9U;
            Size = 4;
            Name = "float32";
            DefaultValue = Value.Create((Value[])null, this, (Single)0, 0);
        }

        /// <summary>
        /// Reads four bytes from the start of the buffer in the given byte order. valueOffset is
        /// only recorded on the Value and is not used to index the buffer.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> buffer, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadFloat32(kind, buffer), valueOffset);

        /// <summary>
        /// value.Data must hold a boxed Single. Unboxing any other type, even a Double, throws
        /// InvalidCastException.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> buffer, Value value)
            => GenericBitConverter.WriteFloat32(kind, buffer, (Single)value.Data);

        /// <summary>
        /// The "r" round-trip format gives text that parses back to the same Single. The invariant
        /// culture keeps '.' as the decimal separator.
        /// </summary>
        public override String FormatData(Value val)
            => ((Single)val.Data).ToString("r", CultureInfo.InvariantCulture);

        bool INumericType.IsSigned => true;

        bool INumericType.IsInteger => false;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(Single);

        /// <summary>
        /// This never fails. The cast rounds to the nearest Single, so 0.1m is stored as about
        /// 0.100000001.
        /// </summary>
        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            typeValue = (Single)decimalValue;
            return true;
        }

        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            // NaN, infinities and magnitudes beyond decimal's range return false.
            try
            {
                decimalValue = Convert.ToDecimal((Single)typeValue);
                return true;
            }
            catch (OverflowException)
            {
                decimalValue = default;
                return false;
            }
        }

        /// <summary>
        /// The dispatcher is passed by reference, so changes a struct dispatcher makes to itself
        /// inside Dispatch stay visible to the caller.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Float32Section
} // End namespace RALROVO.SharkPLC.ImageParser
