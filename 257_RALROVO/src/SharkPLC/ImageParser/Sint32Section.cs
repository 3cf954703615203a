/*
 * Describes the signed 32-bit integer primitive (UID 6, 4 bytes, name "sint32"). It decodes and
 * encodes image bytes as boxed Int32 in the given byte order. It converts to and from Decimal with
 * truncation and range checks, and dispatches itself to generic visitors. Formatting is inherited
 * from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's SInt32 section.
    /// </summary>
    [DebuggerDisplay("sint32")]
    public class Sint32Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<Int32>
    {
        /// <summary>
        /// Sets the fixed UID, size and name the parser matches against. The default value is a
        /// boxed Int32 zero at offset 0.
        /// </summary>
        public Sint32Section()
            : base()
        {
            UID = 6U;
            Size = 4;
            Name = "sint32";
            DefaultValue = Value.Create((Value[])null, this, (Int32)0, 0);
        }

        /// <summary>
        /// Four bytes are read from the buffer start in the given byte order. valueOffset is kept
        /// only as metadata on the Value.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> buffer, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadInt32(kind, buffer), valueOffset);

        /// <summary>
        /// Requires a boxed Int32 in value.Data. Any other boxed numeric type throws
        /// InvalidCastException.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> buffer, Value value)
            => GenericBitConverter.WriteInt32(kind, buffer, (Int32)value.Data);

        bool INumericType.IsSigned => true;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(Int32);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside the Int32 range returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Example: -5.99m truncates to -5 and is accepted. 2147483648m exceeds Int32.MaxValue,
            // so it returns false with typeValue null.
            if (truncated < Int32.MinValue || truncated > Int32.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (Int32)truncated;
            return true;
        }

        /// <summary>
        /// Widening to Decimal is exact for every Int32, so the result is always true for a boxed
        /// Int32 input.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (Int32)typeValue;
            return true;
        }

        /// <summary>
        /// The ref parameter avoids copying a struct dispatcher and keeps any state it updates.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Sint32Section
} // End namespace RALROVO.SharkPLC.ImageParser
