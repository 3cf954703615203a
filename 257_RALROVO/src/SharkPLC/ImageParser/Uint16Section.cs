/*
 * Describes the unsigned 16-bit integer primitive (UID 3, 2 bytes, name "uint16"). It reads and
 * writes boxed UInt16 values in image bytes using the caller's byte order. It converts to and from
 * Decimal with truncation and range checks. Formatting is inherited from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's UInt16 section.
    /// </summary>
    [DebuggerDisplay("uint16")]
    public class Uint16Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<UInt16>
    {
        /// <summary>
        /// Establishes the UID, size and name the parser matches. The default value is a boxed
        /// UInt16 zero at offset 0.
        /// </summary>
        public Uint16Section()
            : base()
        {
            UID = 3U;
            Size = 2;
            Name = "uint16";
            DefaultValue = Value.Create((Value[])null, this, (UInt16)0, 0);
        }

        /// <summary>
        /// Reads two bytes from the start of data. valueOffset is only stored on the Value.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> data, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadUInt16(kind, data), valueOffset);

        /// <summary>
        /// value.Data must be a boxed UInt16. A boxed Int16 or Int32 throws InvalidCastException on
        /// unboxing.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> data, Value value)
            => GenericBitConverter.WriteUInt16(kind, data, (UInt16)value.Data);

        bool INumericType.IsSigned => false;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(UInt16);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside 0..65535 returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Truncation happens before the range test. So -0.5m becomes zero and is accepted, and
            // 65535.9m becomes 65535. -1m or 65536m return false with typeValue null.
            if (truncated < UInt16.MinValue || truncated > UInt16.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (UInt16)truncated;
            return true;
        }

        /// <summary>
        /// Every UInt16 converts to Decimal exactly, so a boxed UInt16 always yields true.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (UInt16)typeValue;
            return true;
        }

        /// <summary>
        /// The dispatcher is passed by reference, so a struct dispatcher keeps changes made during
        /// Dispatch.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Uint16Section
} // End namespace RALROVO.SharkPLC.ImageParser
