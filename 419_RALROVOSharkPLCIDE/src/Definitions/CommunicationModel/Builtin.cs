/*
 * Defines the built-in primitive runtime types that turn the raw bytes of a memory image into
 * boxed values inside ImageParser.Value and back, plus an enum type that puts named states over a
 * numeric base type. Each numeric type decodes from a byte span in the requested byte order,
 * through GenericBitConverter or by reading the single byte directly, and encodes the value back
 * the same way. It can also format the value as text. TryFromDecimal and TryToDecimal convert
 * between decimal and the boxed CLR value, and EnumType uses its base type's TryToDecimal to match
 * a value against its state table. Values live boxed in Value.Data, so every getter unboxes with
 * an exact cast and throws InvalidCastException when the boxed type differs.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Runtime.CompilerServices;
    using Core.Platforms;
    using Compiler.Utilities;
    using ImageParser.TypeModel;

    /// <summary>
    /// Wraps a numeric base type and delegates to it for size, default value, byte encoding, CLR
    /// type and dispatch. It changes only the type recorded on decoded values and how they are
    /// formatted, so an enum value is stored exactly like its base number.
    /// </summary>
    public class EnumType : RuntimeType, IEnumType
    {
        private readonly INumericType m_BaseType;
        /// <summary>
        /// Pairs of (numeric value, state name) in declaration order. Lookup scans this array
        /// linearly and the first match wins, so when two names share a value the earlier name is
        /// always the one shown.
        /// </summary>
        private readonly (decimal, string)[] m_States;

        public INumericType UnderlyingType => this.m_BaseType;
        /// <summary>
        /// Explicit interface member returning the base type's CLR type, because Data holds the
        /// base type's boxed value and never a separate enum object.
        /// </summary>
        Type IPrimitiveType.ClrType => this.m_BaseType.ClrType;

        public EnumType(IIdentifier name, INumericType baseType, IEnumerable<(decimal, string)> states)
            : base(name) {
            this.m_BaseType = baseType;
            // ToArray evaluates the incoming sequence once and keeps its own array, so a lazy or
            // later-modified source has no effect after construction.
            this.m_States = states.ToArray();
        }

        public override int Size => this.m_BaseType.Size;
        public override ImageParser.Value DefaultValue => this.m_BaseType.DefaultValue;

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value)
        {
            // The base type reads the bytes first. The Value is then rebuilt with this enum as its
            // type, carrying over SubData, Data and Offset, so later formatting dispatches here
            // and performs the state-name lookup.
            this.m_BaseType.DecodeData(kind, buffer, valueOffset, out value);
            value = ImageParser.Value.Create(value.SubData, this, value.Data, value.Offset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            // No enum handling is needed here, because Data already holds the base type's boxed
            // number.
            this.m_BaseType.EncodeData(kind, buffer, value);
        }

        public override string FormatData(ImageParser.Value value) {
            // A matching state gives its name; otherwise the base type formats the raw number. For
            // example, with states {(1,"On"),(2,"Off")}, a value of 2 formats as "Off" and a value
            // of 3 formats as "3".
            if (TryGetState(value.Data, out var state)) {
                return state;
            }

            return this.m_BaseType.FormatData(value);
        }

        /// <summary>
        /// Converts the boxed value to decimal through the base type, then compares it against
        /// every stored state. It returns false with a null name when there is no match or the
        /// conversion reports failure. With the numeric types in this file, a Data object of the
        /// wrong boxed type throws from the cast inside TryToDecimal rather than returning false.
        /// </summary>
        public bool TryGetState(object value, out string state) {
            var states = m_States.AsSpan();

            if(m_BaseType.TryToDecimal(value, out var decodedValue)) {
                for(var i = 0; i < states.Length; i++) {
                    // Decimal equality compares numeric value and ignores scale, so a state stored
                    // as 1.0m matches a decoded 1.
                    if(states[i].Item1 == decodedValue) {
                        state = states[i].Item2;
                        return true;
                    }
                }
            }

            state = null;
            return false;
        }

        /// <summary>
        /// Same lookup as FormatData, but appends to a shared builder instead of allocating a
        /// string.
        /// </summary>
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) {
            if(TryGetState(value.Data, out var state)) {
                buffer.Append(state);
                return;
            }

            this.m_BaseType.FormatDataToBuffer(buffer, value);
        }

        /// <summary>
        /// The projection is lazy, so each enumeration creates fresh EnumState objects in
        /// declaration order.
        /// </summary>
        public IEnumerable<EnumState> GetStateDescriptions() =>
            this.m_States.Select(state => new EnumState(state.Item1, state.Item2));

        /// <summary>
        /// Dispatch is forwarded to the base type, so a dispatcher sees the underlying numeric type
        /// and never the enum itself.
        /// </summary>
        public TResult DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher<TResult> => this.m_BaseType.DispatchTo<TDispatcher, TResult>(ref dispatcher);
        public void DispatchTo<TDispatcher>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher => this.m_BaseType.DispatchTo(ref dispatcher);
    }

    /// <summary>
    /// Signed one-byte integer.
    /// </summary>
    public class Int8Type : NumericType<sbyte>
    {
        public override int Size => 1;
        public override bool IsInteger => true;
        public override bool IsSigned => true;

        public Int8Type(IIdentifier name, sbyte defaultValue = default(sbyte))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // A single byte has no byte order, so kind is ignored. The buffer must already start
            // at the value, because buffer[0] is read and valueOffset is only recorded in the
            // Value. The unchecked cast reinterprets bits, so 0xFF decodes to -1.
            value = ImageParser.Value.Create<sbyte>(null, this, unchecked((sbyte)buffer[0]), valueOffset);
        }


        /// <summary>
        /// The reverse reinterpretation, so -1 is written as 0xFF.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) => buffer[0] = unchecked((byte)ValueGetter(value));

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        /// <summary>
        /// Unboxing cast: Data must hold a boxed sbyte exactly. A boxed int, for example, throws
        /// InvalidCastException instead of being converted.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static sbyte ValueGetter(ImageParser.Value value) => (sbyte)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Decimal-to-integer conversion truncates toward zero and throws OverflowException
            // outside the target range. For example, 127.9 gives 127 and 200 throws, so this
            // method never returns false and failure surfaces as an exception.
            var value = checked((sbyte)decimalValue);
            typeValue = value;
            return true;
        }

        /// <summary>
        /// Every sbyte fits in decimal exactly, so this always succeeds.
        /// </summary>
        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (sbyte)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// Signed two-byte integer.
    /// </summary>
    public class Int16Type : NumericType<short>
    {
        public override int Size => 2;
        public override bool IsInteger => true;
        public override bool IsSigned => true;

        public Int16Type(IIdentifier name, short defaultValue = default(short))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // The whole buffer is passed without valueOffset, so the span must begin at the value.
            // The byte order comes from kind.
            value = ImageParser.Value.Create<short>(null, this, GenericBitConverter.ReadInt16(kind, buffer), valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteInt16(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static short ValueGetter(ImageParser.Value value) => (short)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // For example, 40000 exceeds the short range and throws OverflowException.
            var value = checked((short)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (short)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// Signed four-byte integer.
    /// </summary>
    public class Int32Type : NumericType<int>
    {
        public override int Size => 4;
        public override bool IsInteger => true;
        public override bool IsSigned => true;

        public Int32Type(IIdentifier name, int defaultValue = default(int))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // As with the other multi-byte types, the span must start at the value, and
            // valueOffset is only stored in the Value.
            value = ImageParser.Value.Create<int>(null, this,  GenericBitConverter.ReadInt32(kind, buffer), valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteInt32(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static int ValueGetter(ImageParser.Value value) => (int)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // The fraction is dropped toward zero, so -2.5 becomes -2.
            var value = checked((int)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (int)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// Signed eight-byte integer.
    /// </summary>
    public class Int64Type : NumericType<long>
    {
        public override int Size => 8;
        public override bool IsInteger => true;
        public override bool IsSigned => true;

        public Int64Type(IIdentifier name, long defaultValue = default(long))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            value = ImageParser.Value.Create<long>(null, this,  GenericBitConverter.ReadInt64(kind, buffer), valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteInt64(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static long ValueGetter(ImageParser.Value value) => (long)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Decimal can exceed the long range, and such values throw OverflowException instead
            // of wrapping.
            var value = checked((long)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (long)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// Unsigned one-byte integer.
    /// </summary>
    public class UInt8Type : NumericType<byte>
    {
        public override int Size => 1;
        public override bool IsInteger => true;
        public override bool IsSigned => false;

        public UInt8Type(IIdentifier name, byte defaultValue = default(byte))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // The byte is used as is, with no reinterpretation, so 0xFF decodes to 255.
            value = ImageParser.Value.Create<byte>(null, this,  buffer[0], valueOffset);
        }

        /// <summary>
        /// Unboxes Data directly with the same exact cast as ValueGetter, so a non-byte Data throws
        /// InvalidCastException.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) => buffer[0] = ((byte)value.Data);

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static byte ValueGetter(ImageParser.Value value) => (byte)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Truncation happens before the range check, so -0.5 becomes 0, while -1 or 256 throws
            // OverflowException.
            var value = checked((byte)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (byte)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// One-byte boolean treated as an integer of 0 or 1 when converting to and from decimal.
    /// </summary>
    public class BoolType : NumericType<bool>
    {
        public override int Size => 1;
        public override bool IsInteger => true;
        public override bool IsSigned => false;

        public BoolType(IIdentifier name, bool defaultValue = default(bool))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // Any nonzero byte decodes as true, so 0x01 and 0xFF are both true.
            value = ImageParser.Value.Create<bool>(null, this, buffer[0] > 0, valueOffset);
        }

        /// <summary>
        /// True is written as 0xFF, so a byte read as 0x01 becomes 0xFF after a decode-encode round
        /// trip.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) => buffer[0] = (ValueGetter(value) ? (byte)0xFF : (byte)0);

        /// <summary>
        /// Formats through bool.ToString, giving "True" or "False".
        /// </summary>
        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool ValueGetter(ImageParser.Value value) => (bool)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Values of one or more are true. For example, 0.5 and -3 give false, while 1 and 2.7
            // give true. Unlike the integer types, this never throws.
            var value = decimalValue >= Decimal.One;
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (bool)typeValue;

            // Round-trips with TryFromDecimal: true gives 1, which gives true.
            decimalValue = value ? 1 : 0;
            return true;
        }
    }

    /// <summary>
    /// Unsigned two-byte integer.
    /// </summary>
    public class UInt16Type : NumericType<ushort>
    {
        public override int Size => 2;
        public override bool IsInteger => true;
        public override bool IsSigned => false;

        public UInt16Type(IIdentifier name, ushort defaultValue = default(ushort))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // The span must start at the value, and kind selects the byte order.
            value = ImageParser.Value.Create<ushort>(null, this,  GenericBitConverter.ReadUInt16(kind, buffer), valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteUInt16(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ushort ValueGetter(ImageParser.Value value) => (ushort)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // The range is 0..65535, so 65536 or -1 throws OverflowException.
            var value = checked((ushort)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (ushort)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// Unsigned four-byte integer.
    /// </summary>
    public class UInt32Type : NumericType<uint>
    {
        public override int Size => 4;
        public override bool IsInteger => true;
        public override bool IsSigned => false;

        public UInt32Type(IIdentifier name, uint defaultValue = default(uint))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            value = ImageParser.Value.Create<uint>(null, this,  GenericBitConverter.ReadUInt32(kind, buffer), valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteUInt32(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static uint ValueGetter(ImageParser.Value value) => (uint)value.Data;

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Negative numbers below -1 and values above uint.MaxValue throw OverflowException,
            // but -0.9 truncates to 0.
            var value = checked((uint)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (uint)typeValue;

            decimalValue = value;
            return true;
        }
    }

    /// <summary>
    /// Unsigned eight-byte integer.
    /// </summary>
    public class UInt64Type : NumericType<ulong> {
        public override int Size => 8;
        public override bool IsInteger => true;
        public override bool IsSigned => false;

        public UInt64Type(IIdentifier name, ulong defaultValue = default(ulong))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            value = ImageParser.Value.Create<ulong>(null, this,  GenericBitConverter.ReadUInt64(kind, buffer), valueOffset);
        }


        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteUInt64(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Decimal's range reaches well beyond ulong.MaxValue, and values past it throw
            // OverflowException.
            var value = checked((ulong)decimalValue);
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            // Every ulong fits in decimal exactly.
            var value = (ulong)typeValue;

            decimalValue = value;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ulong ValueGetter(ImageParser.Value value) => (ulong)value.Data;
    }

    /// <summary>
    /// Four-byte floating point. It is reported as signed and not integer.
    /// </summary>
    public class Float32Type : NumericType<float>
    {
        public override int Size => 4;
        public override bool IsInteger => false;
        public override bool IsSigned => true;

        public Float32Type(IIdentifier name, float defaultValue = default(float))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // The span must start at the value, and kind selects the byte order.
            value = ImageParser.Value.Create<float>(null, this,  GenericBitConverter.ReadFloat32(kind, buffer), valueOffset);
        }


        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteFloat32(kind, buffer, ValueGetter(value));
        }

        /// <summary>
        /// Parameterless ToString uses the current culture, so the decimal separator depends on the
        /// machine's settings.
        /// </summary>
        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Decimal-to-float conversion rounds to the nearest representable float and never
            // throws, so precision beyond about seven digits is lost.
            var value = (float)decimalValue;
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (float)typeValue;

            // Convert.ToDecimal rounds a float to at most seven significant digits and throws
            // OverflowException for NaN, infinity or magnitudes beyond decimal's range. For
            // example, 0.1f gives 0.1m rather than its exact binary expansion, which matters when
            // an enum built on this type matches states.
            decimalValue = Convert.ToDecimal(value);
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static float ValueGetter(ImageParser.Value value) => (float)value.Data;
    }

    /// <summary>
    /// Eight-byte floating point. It is reported as signed and not integer.
    /// </summary>
    public class Float64Type : NumericType<double>
    {
        public override int Size => 8;
        public override bool IsInteger => false;
        public override bool IsSigned => true;

        public Float64Type(IIdentifier name, double defaultValue = default(double))
            : base(name, defaultValue) {
        }


        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out ImageParser.Value value) {
            // The span must start at the value, and kind selects the byte order.
            value = ImageParser.Value.Create<double>(null, this,  GenericBitConverter.ReadFloat64(kind, buffer), valueOffset);
        }


        public override void EncodeData(Endianness kind, Span<byte> buffer, ImageParser.Value value) {
            GenericBitConverter.WriteFloat64(kind, buffer, ValueGetter(value));
        }

        public override string FormatData(ImageParser.Value value) => ValueGetter(value).ToString();
        public override void FormatDataToBuffer(StringBuilder buffer, ImageParser.Value value) => buffer.Append(ValueGetter(value));

        public override bool TryFromDecimal(decimal decimalValue, out object typeValue) {
            // Rounds to the nearest double and never throws.
            var value = (double)decimalValue;
            typeValue = value;
            return true;
        }

        public override bool TryToDecimal(object typeValue, out decimal decimalValue) {
            var value = (double)typeValue;

            // A double converts to at most fifteen significant digits. NaN, infinity and
            // out-of-range magnitudes throw OverflowException, so this never returns false.
            decimalValue = Convert.ToDecimal(value);
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static double ValueGetter(ImageParser.Value value) => (double)value.Data;
    }
}
