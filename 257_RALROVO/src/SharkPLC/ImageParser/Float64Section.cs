/*
 * Describes the 64-bit IEEE floating-point primitive (UID 10, 8 bytes, name "float64"). It
 * converts between image bytes in a chosen byte order and boxed Double values, and formats them as
 * round-trip text. It also converts to and from Decimal for numeric code, and exposes itself to
 * generic dispatchers.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;
using System.Globalization;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's Float64 section.
    /// </summary>
    [DebuggerDisplay("float64")]
    public class Float64Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<Double>
    {
        /// <summary>
        /// Fixes the identity used to find this section: UID 10, size 8 and the name. The default
        /// is a boxed 0.0 at offset 0 with no child values.
        /// </summary>
        public Float64Section()
            : base()
        {
            UID = 10U;
            Size = 8;
            Name = "float64";
            DefaultValue = Value.Create((Value[])null, this, (Double)0, 0);
        }

        /// <summary>
        /// Decodes eight bytes from the start of data. valueOffset is only stored on the resulting
        /// Value.
        /// </summary>
        public override void DecodeData(Endianness endianness, ReadOnlySpan<Byte> data, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadFloat64(endianness, data), valueOffset);

        /// <summary>
        /// Unboxing requires value.Data to be a boxed Double. A boxed Single or integer throws
        /// InvalidCastException here.
        /// </summary>
        public override void EncodeData(Endianness endianness, Span<Byte> data, Value value)
            => GenericBitConverter.WriteFloat64(endianness, data, (Double)value.Data);

        /// <summary>
        /// Round-trip "r" formatting with the invariant culture means the text reparses to the
        /// identical Double on any machine locale.
        /// </summary>
        public override String FormatData(Value val)
            => ((Double)val.Data).ToString("r", CultureInfo.InvariantCulture);

        bool INumericType.IsSigned => true;

        bool INumericType.IsInteger => false;

        Type IPrimitiveType.ClrType => typeof(Double);

        /// <summary>
        /// This always succeeds because every Decimal lies within Double's range. Digits beyond a
        /// Double's precision are rounded away, so a 28-digit Decimal keeps only about 15 to 17
        /// significant digits.
        /// </summary>
        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            typeValue = (Double)decimalValue;
            return true;
        }

        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            // NaN, infinities and values beyond decimal's roughly 7.9e28 range throw
            // OverflowException, which is reported as a false result.
            try
            {
                decimalValue = Convert.ToDecimal((Double)typeValue);
                return true;
            }
            catch (OverflowException)
            {
                decimalValue = 0m;
                return false;
            }
        }

        #region IPrimitiveType implementation.

        /// <summary>
        /// Hands this section to the dispatcher by reference. A struct dispatcher is therefore not
        /// copied, and its state changes persist.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Float64Section
} // End namespace RALROVO.SharkPLC.ImageParser
