/*
 * Describes the signed 8-bit integer primitive (UID 2, 1 byte, name "sint8"). A single image byte
 * is reinterpreted as SByte on decode and written back on encode, with no byte order involved.
 * Decimal conversion is range-checked, and formatting comes from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's SInt8 section.
    /// </summary>
    [DebuggerDisplay("sint8")]
    public class Sint8Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<SByte>
    {
        /// <summary>
        /// Sets the identity of the 8-bit signed type. The default value is a boxed SByte zero at
        /// offset 0.
        /// </summary>
        public Sint8Section()
            : base()
        {
            UID = 2U;
            Size = 1;
            Name = "sint8";
            DefaultValue = Value.Create((Value[])null, this, (SByte)0, 0);
        }

        /// <summary>
        /// Only buffer[0] is read, and the byte order is ignored because one byte has none. The
        /// cast reinterprets the bits, so 0xFF decodes as -1.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> buffer, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, (SByte)buffer[0], valueOffset);

        /// <summary>
        /// The reverse reinterpretation: -1 is written as 0xFF. value.Data must be a boxed SByte,
        /// or unboxing throws.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> buffer, Value value)
            => buffer[0] = (Byte)(SByte)value.Data;

        bool INumericType.IsSigned => true;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(SByte);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside -128..127 returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Example: -128.9m truncates to -128 and is accepted, and 127.5m becomes 127. 200m is
            // out of range and returns false.
            if (truncated < SByte.MinValue || truncated > SByte.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (SByte)truncated;
            return true;
        }

        /// <summary>
        /// An SByte always fits a Decimal, so this succeeds for any boxed SByte.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (SByte)typeValue;
            return true;
        }

        /// <summary>
        /// By-reference dispatch keeps the state a struct dispatcher changes on itself.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Sint8Section
} // End namespace RALROVO.SharkPLC.ImageParser
