/*
 * Describes the unsigned 32-bit integer primitive (UID 5, 4 bytes, name "uint32"). It decodes and
 * encodes boxed UInt32 values in the requested byte order. It supports range-checked conversion to
 * and from Decimal for numeric code and dispatches itself to generic handlers. Text formatting
 * comes from the base class.
 */
using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ImageParser.TypeModel;

using System;
using System.Diagnostics;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's UInt32 section.
    /// </summary>
    [DebuggerDisplay("uint32")]
    public class Uint32Section
        : PrimitiveTypeSection, INumericType, IPrimitiveType<UInt32>
    {
        /// <summary>
        /// Sets the fixed identity of the type, and a boxed UInt32 zero at offset 0 as its default.
        /// </summary>
        public Uint32Section()
            : base()
        {
            UID = 5U;
            Size = 4;
            Name = "uint32";
            DefaultValue = Value.Create((Value[])null, this, (UInt32)0, 0);
        }

        /// <summary>
        /// Four bytes are read from the start of data. valueOffset only annotates the resulting
        /// Value.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<Byte> data, Int32 valueOffset, out Value value)
            => value = Value.Create((Value[])null, this,
                                    GenericBitConverter.ReadUInt32(kind, data), valueOffset);

        /// <summary>
        /// Unboxing requires a boxed UInt32 in value.Data. Any other numeric box throws
        /// InvalidCastException.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<Byte> data, Value value)
            => GenericBitConverter.WriteUInt32(kind, data, (UInt32)value.Data);

        bool INumericType.IsSigned => false;

        bool INumericType.IsInteger => true;

        #region IPrimitiveType implementation.

        Type IPrimitiveType.ClrType => typeof(UInt32);

        bool INumericType.TryFromDecimal(Decimal decimalValue, out Object typeValue)
        {
            // Fractions are truncated. A value outside the UInt32 range returns false.
            Decimal truncated = Decimal.Truncate(decimalValue);
            // Example: 4294967295.7m truncates to UInt32.MaxValue and passes. 4294967296m and -1m
            // fail, and -0.9m truncates to zero and passes.
            if (truncated < UInt32.MinValue || truncated > UInt32.MaxValue)
            {
                typeValue = null;
                return false;
            }
            typeValue = (UInt32)truncated;
            return true;
        }

        /// <summary>
        /// A UInt32 always fits a Decimal exactly, so this is true for any boxed UInt32.
        /// </summary>
        bool INumericType.TryToDecimal(Object typeValue, out Decimal decimalValue)
        {
            decimalValue = (UInt32)typeValue;
            return true;
        }

        /// <summary>
        /// Taking the dispatcher by reference keeps a struct dispatcher's changes visible to the
        /// caller.
        /// </summary>
        TResult IPrimitiveType.DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        void IPrimitiveType.DispatchTo<TDispatcher>(ref TDispatcher dispatcher)
            => dispatcher.Dispatch(this);

        #endregion
    } // End class Uint32Section
} // End namespace RALROVO.SharkPLC.ImageParser
