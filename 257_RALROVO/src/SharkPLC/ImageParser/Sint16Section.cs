/*
 * Describes the signed 16-bit integer primitive (UID 4, 2 bytes, name "sint16"). Values are read
 * from and written to image bytes in the caller's byte order as boxed Int16. They can also be
 * converted to and from Decimal with range checking. Text formatting comes from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's SInt16 section.
    /// </summary>
    [DebuggerDisplay("sint16")]
    public class Sint16Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<Int16>
    {
        /// <summary>
        /// Sets the identity used to match this section. The default value is a boxed Int16 zero at
        /// offset 0 without child values.
        /// </summary>
        public Sint16Section()
            : base()
        {
            UID = 4U;
            Size = 2;
            Name = "sint16";
            DefaultValue = Value.Create((Value[])null, this, (Int16)0, 0);
        }

        /// <summary>
        /// Reads two bytes from the start of the buffer. valueOffset is stored on the Value only.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> buffer, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadInt16(kind, buffer), valueOffset);

        /// <summary>
        /// value.Data must be a boxed Int16. A boxed Int32 holding the same number still throws
        /// InvalidCastException on unboxing.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> buffer, Value value)
            => GenericBitConverter.WriteInt16(kind, buffer, (Int16)value.Data);

        bool INumericType.IsSigned => true;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(Int16);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside -32768..32767 returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // For example, 123.9m becomes 123, and -32768.7m truncates to -32768 and is accepted.
            // 32768m fails and leaves typeValue null.
            if (truncated < Int16.MinValue || truncated > Int16.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (Int16)truncated;
            return true;
        }

        /// <summary>
        /// Every Int16 fits a Decimal exactly, so this returns true whenever typeValue is a boxed
        /// Int16.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (Int16)typeValue;
            return true;
        }

        /// <summary>
        /// Passes the dispatcher by reference, so a struct dispatcher's own changes survive the
        /// call.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Sint16Section
} // End namespace RALROVO.SharkPLC.ImageParser
