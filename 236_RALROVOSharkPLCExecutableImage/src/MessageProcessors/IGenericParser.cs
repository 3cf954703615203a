/*
 * Defines the base for value parsers and the static helpers they share, both to store a parser and
 * to move numbers between raw variable bytes described by a MappingType and an intermediate form.
 * A parser is stored as a one-byte type tag followed by its own content, and Read turns the tag
 * back into a fresh instance that then loads that content. Numbers pass through one of two
 * intermediate forms: a sign flag with an unsigned 64-bit magnitude, or a double. Conversion into
 * a narrower integer type clamps to that type's range instead of wrapping. Multi-byte variable
 * values are read and written in the host's byte order.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    /// <summary>
    /// Base of every parser kind; the concrete kind is reported by Type, which is also the tag that
    /// the static Write stores ahead of the content.
    /// </summary>
    public abstract class IGenericParser
    {
        /// <summary>
        /// Host byte order, taken from BitConverter.IsLittleEndian; every variable read and write
        /// below uses it, so raw variable buffers are handled in the machine's own order rather
        /// than a fixed one.
        /// </summary>
        public static readonly Endianness NativeEndian = BitConverter.IsLittleEndian ? Endianness.Little : Endianness.Big;

        public abstract ParserType Type { get; }

        public abstract bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output,
            out int bytesWritten);
        public abstract bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten);

        public abstract bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten,
            bool doLogicalOr);

        public abstract int EstimateMaxWriteSize();

        /// <summary>
        /// Store and load the fields that follow the type tag; the static Write and Read call them,
        /// and whatever comes next in the stream is read as soon as ReadContent returns, so both
        /// must handle the same bytes in the same order.
        /// </summary>
        protected abstract void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo);
        protected abstract void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo);

        public static void Write(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo, IGenericParser parser)
        {
            // A null parser is written as the None tag with no content, the same bytes NoneParser
            // produces, so Read later yields NoneParser.Instance rather than null.
            var type = parser is null ? ParserType.None : parser.Type;

            GenericBitConverter.WriteUInt8(kind, (byte)type, bw);
            // None carries no content; stopping here keeps the stream in step with Read, whose
            // NoneParser reads nothing further.
            if (type is ParserType.None) return;

            parser.WriteContent(kind, bw, partInfo);
        }

        public static IGenericParser Read(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // The byte order is passed along, but a single byte reads the same either way.
            var typeByte = GenericBitConverter.ReadUInt8(kind, br);
            var type = (ParserType)typeByte;

            // Each case creates a new, empty parser that ReadContent fills below; Date, Time and
            // DateTime share one class that receives the tag, and any unrecognised tag byte falls
            // back to the shared NoneParser, which reads no further bytes.
            IGenericParser parser = type switch
            {
                ParserType.Integer => new IntegerParser(),
                ParserType.FloatingPoint => new FloatParser(),
                ParserType.Hexadecimal => new HexadecimalParser(),
                ParserType.Date or ParserType.Time or ParserType.DateTime => new FormatStringParser(type),
                ParserType.Raw => new RawParser(),
                ParserType.Mapping => new StateMappingParser(),
                ParserType.Length => new LengthParser(),
                ParserType.LocalBlob => new BlobParser(),
                ParserType.None => NoneParser.Instance,
                _ => NoneParser.Instance
            };

            parser?.ReadContent(kind, br, partInfo);

            return parser;
        }

        /// <summary>
        /// ShortString handles its own encoding; these wrappers give parsers one way to store and
        /// load text fields.
        /// </summary>
        protected static void WriteShortText(Endianness kind, ShortString text, BinaryWriter bw) =>
            text.WriteContent(kind, bw);

        protected static ShortString ReadShortText(Endianness kind, BinaryReader br)
        {
            ShortString ret = new();

            ret.ReadContent(kind, br);

            return ret;
        }

        /// <summary>
        /// Matches the stored prefix against the start of data by its UTF-8 bytes; the match rule,
        /// including escape handling, and the value of bytesConsumed come from
        /// UTF8Helpers.ConsumePrefixEscaped.
        /// </summary>
        protected static bool ConsumePrefix(ShortString prefix, ReadOnlySpan<byte> data, out int bytesConsumed)
        {
            var prefixSpan = prefix.GetUTF8Span();

            return UTF8Helpers.ConsumePrefixEscaped(data, prefixSpan, out bytesConsumed);
        }

        /// <summary>
        /// Splits any supported numeric value into a sign flag and an unsigned 64-bit magnitude,
        /// the form that WriteValueFromSU64 and CastAndClampSU64 take. Each branch reinterprets
        /// value with Unsafe.As only after typeof has confirmed the exact type, so the
        /// reinterpretation matches the real layout. For example, short -300 gives isNegative true
        /// and uValue 300, and uint 300 gives false and 300. Any other type throws
        /// NotSupportedException.
        /// </summary>
        public static void ToSU64<TValue>(TValue value, out bool isNegative, out ulong uValue)
            where TValue : unmanaged, IComparable, IComparable<TValue>, IConvertible, IEquatable<TValue>,
            IFormattable
        {
            isNegative = false;
            uValue = 0;

            if (typeof(TValue) == typeof(byte))
                uValue = Unsafe.As<TValue, byte>(ref value);
            else if (typeof(TValue) == typeof(ushort))
                uValue = Unsafe.As<TValue, ushort>(ref value);
            else if (typeof(TValue) == typeof(uint))
                uValue = Unsafe.As<TValue, uint>(ref value);
            else if (typeof(TValue) == typeof(ulong))
                uValue = Unsafe.As<TValue, ulong>(ref value);
            else if (typeof(TValue) == typeof(sbyte))
            {
                var ival = Unsafe.As<TValue, sbyte>(ref value);
                if (ival < 0)
                {
                    isNegative = true;
                    // Negating an sbyte promotes it to int, so even -128 becomes 128 without
                    // overflow; the short branch works the same way.
                    uValue = (ulong)-ival;
                }
                else uValue = (ulong)ival;
            }
            else if (typeof(TValue) == typeof(short))
            {
                var ival = Unsafe.As<TValue, short>(ref value);
                if (ival < 0)
                {
                    isNegative = true;
                    uValue = (ulong)-ival;
                }
                else uValue = (ulong)ival;
            }
            else if (typeof(TValue) == typeof(int))
            {
                var ival = Unsafe.As<TValue, int>(ref value);
                if (ival < 0)
                {
                    isNegative = true;
                    // Widened to long before negating because int.MinValue has no positive int
                    // counterpart: -2147483648 becomes 2147483648.
                    uValue = (ulong)-(long)ival;
                }
                else uValue = (ulong)ival;
            }
            else if (typeof(TValue) == typeof(long))
            {
                var ival = Unsafe.As<TValue, long>(ref value);
                if (ival < 0)
                {
                    isNegative = true;
                    uValue = (ulong)-ival;
                }
                else uValue = (ulong)ival;
            }
            else if (typeof(TValue) == typeof(float))
            {
                // Floating-point values lose their fraction: the sign is removed first and the
                // magnitude is then truncated toward zero, so -2.7f yields isNegative true and
                // uValue 2, and -0.5f yields isNegative true with uValue 0.
                var fval = Unsafe.As<TValue, float>(ref value);
                if (fval < 0)
                {
                    isNegative = true;
                    fval = -fval;
                }

                uValue = (ulong)fval;
            }
            else if (typeof(TValue) == typeof(double))
            {
                var dval = Unsafe.As<TValue, double>(ref value);
                if (dval < 0)
                {
                    isNegative = true;
                    dval = -dval;
                }

                uValue = (ulong)dval;
            }
            else ThrowUnsupportedType<TValue>();
        }

        /// <summary>
        /// Rebuilds a TOut from a sign flag and a magnitude, clamping to TOut's range. Signed
        /// targets saturate at their minimum or maximum, unsigned targets return 0 for any negative
        /// input, and float and double only apply the sign. For example, (300, negative) to short
        /// gives -300, (40000, negative) to short gives -32768, and (300, positive) to byte gives
        /// 255.
        /// </summary>
        public static TOut CastAndClampSU64<TOut>(ulong value, bool isNegative)
            where TOut : unmanaged, IComparable, IComparable<TOut>, IConvertible, IEquatable<TOut>, IFormattable
        {
            if (typeof(TOut) == typeof(sbyte))
            {
                sbyte val;
                if (isNegative)
                {
                    // The cast result is kept only when the magnitude fits; any magnitude above
                    // 128 is replaced by -128, and 128 itself converts exactly to -128.
                    val = (sbyte)-(long)value;
                    if (value == ulong.MaxValue || value > 128) val = -128;
                }
                else
                {
                    val = (sbyte)value;
                    if (value > 127) val = 127;
                }

                return Unsafe.As<sbyte, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(short))
            {
                short val;
                if (isNegative)
                {
                    val = (short)-(long)value;
                    if (value == ulong.MaxValue || value > 32768) val = -32768;
                }
                else
                {
                    val = (short)value;
                    if (value > 32767) val = 32767;
                }

                return Unsafe.As<short, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(int))
            {
                int val;
                if (isNegative)
                {
                    val = (int)-(long)value;
                    if (value == ulong.MaxValue || value > 2147483648) val = int.MinValue;
                }
                else
                {
                    val = (int)value;
                    if (value > 2147483647) val = int.MaxValue;
                }

                return Unsafe.As<int, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(long))
            {
                long val;
                if (isNegative)
                {
                    val = -(long)value;
                    if (value == ulong.MaxValue || value > 9223372036854775808) val = long.MinValue;
                }
                else
                {
                    val = (long)value;
                    if (value > 9223372036854775807) val = long.MaxValue;
                }

                return Unsafe.As<long, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(byte))
            {
                // Unsigned targets cannot hold a negative value, so any negative input returns 0,
                // even -1.
                if (isNegative) return default;
                var val = (byte)value;
                if (value > 255) val = 255;
                return Unsafe.As<byte, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(ushort))
            {
                if (isNegative) return default;
                var val = (ushort)value;
                if (value > 65535) val = 65535;
                return Unsafe.As<ushort, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(uint))
            {
                if (isNegative) return default;
                var val = (uint)value;
                if (value > 4294967295) val = uint.MaxValue;
                return Unsafe.As<uint, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(ulong))
            {
                if (isNegative) return default;
                // No clamp is needed because the magnitude is already a ulong.
                return Unsafe.As<ulong, TOut>(ref value);
            }

            if (typeof(TOut) == typeof(float))
            {
                // Float and double are not clamped; a large magnitude only loses precision, and
                // the sign is applied after the conversion.
                var val = isNegative ? -(float)value : (float)value;
                return Unsafe.As<float, TOut>(ref val);
            }
            else if (typeof(TOut) == typeof(double))
            {
                var val = isNegative ? -(double)value : value;
                return Unsafe.As<double, TOut>(ref val);
            }
            else
            {
                ThrowUnsupportedType<TOut>();
                return default;
            }
        }

        /// <summary>
        /// Converts a double to TOut, clamping to the range of integer targets. Each branch first
        /// does a plain cast and then overwrites it with the range limit when value lies outside,
        /// so only in-range results come from the cast, which truncates toward zero. For example,
        /// 300.9 to byte gives 255, -5.5 to sbyte gives -5, and -1 to uint gives 0.
        /// </summary>
        public static TOut CastAndClampF64<TOut>(double value)
            where TOut : unmanaged, IComparable, IComparable<TOut>, IConvertible, IEquatable<TOut>, IFormattable
        {
            if (typeof(TOut) == typeof(sbyte))
            {
                sbyte val = (sbyte)value;
                if (value > 127) val = 127;
                if (value < -128) val = -128;
                return Unsafe.As<sbyte, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(short))
            {
                short val = (short)value;
                if (value > 32767) val = 32767;
                if (value < -32768) val = -32768;
                return Unsafe.As<short, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(int))
            {
                int val = (int)value;
                if (value > 2147483647) val = int.MaxValue;
                if (value < -2147483648) val = int.MinValue;
                return Unsafe.As<int, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(long))
            {
                long val = (long)value;
                if (value > 9223372036854775807) val = long.MaxValue;
                if (value < -9223372036854775808) val = long.MinValue;
                return Unsafe.As<long, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(byte))
            {
                byte val = (byte)value;
                if (value < 0) val = 0;
                if (value > 255) val = 255;
                return Unsafe.As<byte, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(ushort))
            {
                var val = (ushort)value;
                if (value < 0) val = 0;
                if (value > 65535) val = 65535;
                return Unsafe.As<ushort, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(uint))
            {
                var val = (uint)value;
                if (value < 0) val = 0;
                if (value > 4294967295) val = uint.MaxValue;
                return Unsafe.As<uint, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(ulong))
            {
                var val = (ulong)value;
                if (value < 0) val = 0;
                if (value > 18446744073709551615) val = ulong.MaxValue;
                return Unsafe.As<ulong, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(float))
            {
                // Narrowing to float is not clamped; it follows the normal double-to-float
                // conversion.
                var val = (float)value;
                return Unsafe.As<float, TOut>(ref val);
            }

            if (typeof(TOut) == typeof(double))
            {
                return Unsafe.As<double, TOut>(ref value);
            }

            ThrowUnsupportedType<TOut>();
            return default;
        }

        private static void ThrowUnsupportedMappingType(MappingType mappingType) =>
            throw new NotSupportedException($"Unsupported mapping type: {mappingType}");

        private static void ThrowUnsupportedType<T>() => throw new NotSupportedException($"Unsupported type: {typeof(T)}");

        /// <summary>
        /// Storage size in bytes of each mapping type: one for the 8-bit types and Bool, two for
        /// the 16-bit types, four for the 32-bit types and Real, and eight for the 64-bit types,
        /// Lreal and every date and time type. Any other value throws NotSupportedException; the
        /// helpers below call this first, so an unknown type fails here before any buffer access.
        /// </summary>
        public static int GetByteSize(MappingType type)
        {
            switch (type)
            {
                case MappingType.Sint:
                case MappingType.Usint:
                case MappingType.Bool:
                case MappingType.Byte:
                    return 1;
                case MappingType.Int:
                case MappingType.Uint:
                case MappingType.Word:
                    return 2;
                case MappingType.Dint:
                case MappingType.Udint:
                case MappingType.Dword:
                case MappingType.Real:
                    return 4;
                case MappingType.Lint:
                case MappingType.Ulint:
                case MappingType.Lword:
                case MappingType.Lreal:
                case MappingType.Time:
                case MappingType.Date:
                case MappingType.Tod:
                case MappingType.DT:
                case MappingType.LTime:
                case MappingType.LDate:
                case MappingType.LTod:
                case MappingType.LDT:
                    return 8;
                default:
                    ThrowUnsupportedMappingType(type);
                    // ThrowUnsupportedMappingType always throws; this return exists only because a
                    // call to a void method does not end the case.
                    return 0;
            }
        }

        /// <summary>
        /// Writes value into destination as outType in host byte order, using CastAndClampF64 to
        /// saturate integer targets. It returns false when destination is shorter than the type's
        /// size or when outType has no case here. bytesWritten is set to the size before either
        /// check, so it is non-zero even on a false return; the date and time types have a size but
        /// no case, so they return false with bytesWritten 8.
        /// </summary>
        public static bool WriteValueFromF64(MappingType outType, double value, Span<byte> destination,
            out int bytesWritten)
        {
            bytesWritten = GetByteSize(outType);
            if (destination.Length < bytesWritten) return false;
            switch (outType)
            {
                case MappingType.Bool:
                    // Bool is 1 only for a strictly positive value; zero and negatives write 0, so
                    // -3.0 writes 0.
                    destination[0] = (byte)(value > 0 ? 1 : 0);
                    break;
                case MappingType.Sint:
                    // The saturated sbyte is stored by its two's-complement bit pattern, so -1 is
                    // written as 0xFF.
                    destination[0] = (byte)CastAndClampF64<sbyte>(value);
                    break;
                case MappingType.Usint:
                case MappingType.Byte:
                    destination[0] = CastAndClampF64<byte>(value);
                    break;
                case MappingType.Int:
                    GenericBitConverter.WriteInt16(NativeEndian, destination, CastAndClampF64<short>(value));
                    break;
                case MappingType.Uint:
                case MappingType.Word:
                    GenericBitConverter.WriteUInt16(NativeEndian, destination, CastAndClampF64<ushort>(value));
                    break;
                case MappingType.Dint:
                    GenericBitConverter.WriteInt32(NativeEndian, destination, CastAndClampF64<int>(value));
                    break;
                case MappingType.Udint:
                case MappingType.Dword:
                    GenericBitConverter.WriteUInt32(NativeEndian, destination, CastAndClampF64<uint>(value));
                    break;
                case MappingType.Lint:
                    GenericBitConverter.WriteInt64(NativeEndian, destination, CastAndClampF64<long>(value));
                    break;
                case MappingType.Ulint:
                case MappingType.Lword:
                    GenericBitConverter.WriteUInt64(NativeEndian, destination, CastAndClampF64<ulong>(value));
                    break;
                case MappingType.Real:
                    GenericBitConverter.WriteFloat32(NativeEndian, destination, CastAndClampF64<float>(value));
                    break;
                case MappingType.Lreal:
                    GenericBitConverter.WriteFloat64(NativeEndian, destination, CastAndClampF64<double>(value));
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same as WriteValueFromF64 but taking the sign-and-magnitude form, with CastAndClampSU64
        /// doing the saturation. Unlike the double version, the date and time types are accepted
        /// here and stored as unsigned 64-bit, so a negative input for them writes 0.
        /// </summary>
        public static bool WriteValueFromSU64(MappingType outType, bool isNegative, ulong value,
            Span<byte> destination, out int bytesWritten)
        {
            bytesWritten = GetByteSize(outType);
            if (destination.Length < bytesWritten) return false;

            switch (outType)
            {
                case MappingType.Bool:
                    // Bool is 1 for any non-zero magnitude regardless of sign, so -3 writes 1,
                    // unlike WriteValueFromF64, which writes 0 for it.
                    destination[0] = (byte)(value != 0 ? 1 : 0);
                    break;
                case MappingType.Sint:
                    destination[0] = (byte)CastAndClampSU64<sbyte>(value, isNegative);
                    break;
                case MappingType.Usint:
                case MappingType.Byte:
                    destination[0] = CastAndClampSU64<byte>(value, isNegative);
                    break;
                case MappingType.Int:
                    GenericBitConverter.WriteInt16(NativeEndian, destination,
                        CastAndClampSU64<short>(value, isNegative));
                    break;
                case MappingType.Uint:
                case MappingType.Word:
                    GenericBitConverter.WriteUInt16(NativeEndian, destination,
                        CastAndClampSU64<ushort>(value, isNegative));
                    break;
                case MappingType.Dint:
                    GenericBitConverter.WriteInt32(NativeEndian, destination,
                        CastAndClampSU64<int>(value, isNegative));
                    break;
                case MappingType.Udint:
                case MappingType.Dword:
                    GenericBitConverter.WriteUInt32(NativeEndian, destination,
                        CastAndClampSU64<uint>(value, isNegative));
                    break;
                case MappingType.Lint:
                    GenericBitConverter.WriteInt64(NativeEndian, destination,
                        CastAndClampSU64<long>(value, isNegative));
                    break;
                case MappingType.Ulint:
                case MappingType.Lword:
                case MappingType.Time:
                case MappingType.Date:
                case MappingType.Tod:
                case MappingType.DT:
                case MappingType.LTime:
                case MappingType.LDate:
                case MappingType.LTod:
                case MappingType.LDT:
                    GenericBitConverter.WriteUInt64(NativeEndian, destination,
                        CastAndClampSU64<ulong>(value, isNegative));
                    break;
                case MappingType.Real:
                    GenericBitConverter.WriteFloat32(NativeEndian, destination,
                        CastAndClampSU64<float>(value, isNegative));
                    break;
                case MappingType.Lreal:
                    GenericBitConverter.WriteFloat64(NativeEndian, destination,
                        CastAndClampSU64<double>(value, isNegative));
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a variable of type outType from the start of variable in host byte order and
        /// converts it to sign-and-magnitude through ToSU64. It returns false, with both outputs
        /// zero, when the span is shorter than the type's size; unknown types throw in GetByteSize.
        /// Date and time types are read as unsigned 64-bit, and Real and Lreal lose their fraction,
        /// so a stored -2.7 comes back as negative with magnitude 2.
        /// </summary>
        public static bool ReadValueAsSU64(MappingType outType, out bool isNegative, out ulong outValue,
            ReadOnlySpan<byte> variable)
        {
            outValue = 0;
            isNegative = false;

            if (GetByteSize(outType) > variable.Length) return false;

            switch (outType)
            {
                case MappingType.Bool:
                    // Any non-zero byte counts as true and becomes magnitude 1.
                    ToSU64<byte>((byte)(variable[0] > 0 ? 1 : 0), out isNegative, out outValue);
                    break;
                case MappingType.Sint:
                    // Reinterpreting the byte as sbyte restores the sign, so 0xFF reads as -1.
                    ToSU64<sbyte>((sbyte)variable[0], out isNegative, out outValue);
                    break;
                case MappingType.Usint:
                case MappingType.Byte:
                    ToSU64(variable[0], out isNegative, out outValue);
                    break;
                case MappingType.Int:
                    ToSU64(GenericBitConverter.ReadInt16(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Uint:
                case MappingType.Word:
                    ToSU64(GenericBitConverter.ReadUInt16(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Dint:
                    ToSU64(GenericBitConverter.ReadInt32(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Udint:
                case MappingType.Dword:
                    ToSU64(GenericBitConverter.ReadUInt32(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Lint:
                    ToSU64(GenericBitConverter.ReadInt64(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Ulint:
                case MappingType.Lword:
                case MappingType.Time:
                case MappingType.Date:
                case MappingType.Tod:
                case MappingType.DT:
                case MappingType.LTime:
                case MappingType.LDate:
                case MappingType.LTod:
                case MappingType.LDT:
                    ToSU64(GenericBitConverter.ReadUInt64(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Real:
                    ToSU64(GenericBitConverter.ReadFloat32(NativeEndian, variable), out isNegative, out outValue);
                    break;
                case MappingType.Lreal:
                    ToSU64(GenericBitConverter.ReadFloat64(NativeEndian, variable), out isNegative, out outValue);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a variable as a double, keeping the fractions of Real and Lreal. It returns false
        /// for a span shorter than the type's size and also for the date and time types, which have
        /// a size but no case here. Lint and Ulint values beyond 2^53 lose precision in the double.
        /// </summary>
        public static bool ReadValueAsF64(MappingType outType, out double outValue, ReadOnlySpan<byte> variable)
        {
            outValue = 0;

            if (GetByteSize(outType) > variable.Length) return false;

            switch (outType)
            {
                case MappingType.Bool:
                    outValue = (byte)(variable[0] > 0 ? 1 : 0);
                    break;
                case MappingType.Sint:
                    outValue = (sbyte)variable[0];
                    break;
                case MappingType.Usint:
                case MappingType.Byte:
                    outValue = variable[0];
                    break;
                case MappingType.Int:
                    outValue = GenericBitConverter.ReadInt16(NativeEndian, variable);
                    break;
                case MappingType.Uint:
                case MappingType.Word:
                    outValue = GenericBitConverter.ReadUInt16(NativeEndian, variable);
                    break;
                case MappingType.Dint:
                    outValue = GenericBitConverter.ReadInt32(NativeEndian, variable);
                    break;
                case MappingType.Udint:
                case MappingType.Dword:
                    outValue = GenericBitConverter.ReadUInt32(NativeEndian, variable);
                    break;
                case MappingType.Lint:
                    outValue = GenericBitConverter.ReadInt64(NativeEndian, variable);
                    break;
                case MappingType.Ulint:
                case MappingType.Lword:
                    outValue = GenericBitConverter.ReadUInt64(NativeEndian, variable);
                    break;
                case MappingType.Real:
                    outValue = GenericBitConverter.ReadFloat32(NativeEndian, variable);
                    break;
                case MappingType.Lreal:
                    outValue = GenericBitConverter.ReadFloat64(NativeEndian, variable);
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
