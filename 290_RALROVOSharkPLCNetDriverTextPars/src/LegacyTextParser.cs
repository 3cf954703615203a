/*
 * Converts PLC variable values between UTF-8 text and their binary form for the text-parser
 * network driver. The abstract LegacyTextParser decodes incoming UTF-8 bytes to chars in
 * UpdateValue and hands them to a per-type ParseFromChars. Private nested subclasses each supply
 * parsing, printing back to UTF-8 through WriteToOutput, and a worst-case output size through
 * EstimateMaxWriteSize. CreateFromVariableAddress picks the subclass for a variable address.
 * TryProcessEvaluatorValue skips the byte stage: it parses text straight into a field of a
 * ValueWithSerializationInfo, and it passes the GenericParser variable type to the address's own
 * parser through ProcessGenericParser.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using RALROVO.SharkPLC.NetDriver.Shared;
using System;
using System.Buffers;
using System.Text;

#nullable enable

namespace RALROVO.SharkPLC.NetDriver.TextParser;

/// <summary>
/// Common base for the text converters. Subclasses override only ParseFromChars, WriteToOutput and
/// EstimateMaxWriteSize, because every other parser member is sealed here.
/// </summary>
public abstract class LegacyTextParser : IGenericParser
{
    /// <summary>
    /// Parses the decoded text and writes the binary value into output. It returns false, with
    /// bytesWritten set to 0, when the text is not a valid value for the type.
    /// </summary>
    protected abstract bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten);

    /// <summary>
    /// Every subclass reports itself as a converter, which turns one whole value at a time rather
    /// than scanning a byte stream.
    /// </summary>
    public sealed override ParserType Type => ParserType.Converter;

    /// <summary>
    /// These parsers never consume from a stream. The method always reports zero bytes consumed and
    /// zero written, and returns false, so only UpdateValue performs a conversion.
    /// </summary>
    public sealed override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output, out int bytesWritten)
    {
        bytesConsumed = 0;
        bytesWritten = 0;
        return false;
    }

    /// <summary>
    /// Decodes the whole UTF-8 payload to chars and delegates to ParseFromChars. GetCharCount gives
    /// the exact decoded length, which is used only to choose the buffer.
    /// </summary>
    public sealed override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
    {
        var maxSize = Encoding.UTF8.GetCharCount(data);
        
        char[]? pooledArr = null;
        // Payloads that decode to 128 chars or fewer use a fixed 128-char stack buffer. Larger
        // ones rent from the shared pool. For example, a 200-byte ASCII payload decodes to 200
        // chars and needs a rented array. The pool may return a longer array, which is why the
        // result is later sliced to charsRead.
        var span = maxSize > 128
            ? pooledArr = ArrayPool<char>.Shared.Rent(maxSize)
            : stackalloc char[128];
        
        try
        {
            // Encoding.UTF8 replaces invalid byte sequences with U+FFFD rather than throwing, so
            // malformed input reaches ParseFromChars and normally fails there as unparsable text.
            var charsRead = Encoding.UTF8.GetChars(data, span);
            // Only the chars actually decoded are passed on. Any spare capacity in the stack or
            // rented buffer is excluded.
            var charValue = span[..charsRead];
            
            return ParseFromChars(charValue, output, out bytesWritten);
        }
        finally
        {
            // Runs even if ParseFromChars throws, so a rented array always goes back to the pool.
            // The stack buffer needs no cleanup.
            if (pooledArr is not null)
            {
                ArrayPool<char>.Shared.Return(pooledArr);
            }
        }
    }

    /// <summary>
    /// These converters have no binary image representation, so reading their content from an image
    /// stream always throws.
    /// </summary>
    protected sealed override void ReadContent(Endianness kind, System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Writing the content to an image stream is likewise unsupported and always throws.
    /// </summary>
    protected sealed override void WriteContent(Endianness kind, System.IO.BinaryWriter bw, ImagePartSimpleInfo partInfo)
    {
        throw new NotSupportedException();
    }
    
    /// <summary>
    /// Maps the address's variable type to a parser. Fixed types return shared singleton instances,
    /// since those parsers hold no state. Mappings gets a new instance per address because it
    /// carries that address's mapping table. Any other type, GenericParser included, yields null.
    /// </summary>
    public static LegacyTextParser? CreateFromVariableAddress(TextParserVariableAddress variableAddress)
    {
        switch (variableAddress.Type)
        {
            case TextParserVariableType.Boolean:
                return BooleanParser.Instance;
            case TextParserVariableType.Uint8:
                return Uint8Parser.Instance;
            case TextParserVariableType.Uint16:
                return Uint16Parser.Instance;
            case TextParserVariableType.Uint32:
                return Uint32Parser.Instance;
            case TextParserVariableType.Uint64:
                return Uint64Parser.Instance;
            case TextParserVariableType.Int8:
                return Int8Parser.Instance;
            case TextParserVariableType.Int16:
                return Int16Parser.Instance;
            case TextParserVariableType.Int32:
                return Int32Parser.Instance;
            case TextParserVariableType.Int64:
                return Int64Parser.Instance;
            case TextParserVariableType.Float32:
                return Float32Parser.Instance;
            case TextParserVariableType.Float64:
                return Float64Parser.Instance;
            case TextParserVariableType.Length:
                return LengthParser.Instance;
            case TextParserVariableType.Mappings:
                return new MappingsParser(variableAddress);
        }
        
        return null;
    }

    /// <summary>
    /// Parses parserValue according to the address type and stores the result in the matching field
    /// of serializationInfo. It returns false and leaves the field untouched when parsing fails or
    /// the type is not handled.
    /// </summary>
    public static bool TryProcessEvaluatorValue(TextParserVariableAddress address, ValueWithSerializationInfo serializationInfo, ReadOnlySpan<char> parserValue)
    {
        switch (address.Type)
        {
            case TextParserVariableType.Boolean:
                if (!BooleanParser.TryParse(parserValue, out var boolValue))
                    return false;

                serializationInfo.BoolValue = boolValue;
                return true;
            case TextParserVariableType.Uint8:
                if (!Uint8Parser.TryParse(parserValue, out var uint8Value))
                    return false;

                serializationInfo.ByteValue = uint8Value;
                return true;
            case TextParserVariableType.Uint16:
                if (!Uint16Parser.TryParse(parserValue, out var uint16Value))
                    return false;

                serializationInfo.UInt16Value = uint16Value;
                return true;
            case TextParserVariableType.Uint32:
                if (!Uint32Parser.TryParse(parserValue, out var uint32Value))
                    return false;

                serializationInfo.UInt32Value = uint32Value;
                return true;
            case TextParserVariableType.Uint64:
                if (!Uint64Parser.TryParse(parserValue, out var uint64Value))
                    return false;

                serializationInfo.UInt64Value = uint64Value;
                return true;
            case TextParserVariableType.Int8:
                if (!Int8Parser.TryParse(parserValue, out var int8Value))
                    return false;

                serializationInfo.ByteValue = unchecked((byte)int8Value);
                return true;
            case TextParserVariableType.Int16:
                if (!Int16Parser.TryParse(parserValue, out var int16Value))
                    return false;

                // For example, "-1" becomes 0xFFFF, which is 65535 in UInt16Value.
                serializationInfo.UInt16Value = unchecked((ushort)int16Value);
                return true;
            case TextParserVariableType.Int32:
                if (!Int32Parser.TryParse(parserValue, out var int32Value))
                    return false;

                // Same two's-complement reinterpretation at 32 bits: "-1" is stored as 4294967295.
                serializationInfo.UInt32Value = unchecked((uint)int32Value);
                return true;
            case TextParserVariableType.Int64:
                if (!Int64Parser.TryParse(parserValue, out var int64Value))
                    return false;

                // Same reinterpretation at 64 bits, so negative values land in the upper half of
                // the ulong range.
                serializationInfo.UInt64Value = unchecked((ulong)int64Value);
                return true;
            case TextParserVariableType.Float32:
                if (!Float32Parser.TryParse(parserValue, out var float32Value))
                    return false;

                serializationInfo.RealValue = float32Value;
                return true;
            case TextParserVariableType.Float64:
                if (!Float64Parser.TryParse(parserValue, out var float64Value))
                    return false;

                serializationInfo.LRealValue = float64Value;
                return true;
            case TextParserVariableType.Length:
                // The length case cannot fail. Any text, including an empty span, gives a count,
                // so the method always returns true here.
                serializationInfo.UInt16Value = LengthParser.Parse(parserValue);
                return true;
            case TextParserVariableType.Mappings:
                // The mapping lookup needs the address itself, because the text-to-number table
                // and the fallback value live on it.
                if (!MappingsParser.TryParse(address, parserValue, out var uint16ValueX))
                    return false;

                serializationInfo.UInt16Value = uint16ValueX;
                return true;
            

            case TextParserVariableType.GenericParser:
                // Generic-parser addresses do not parse here. The text is re-encoded to UTF-8 and
                // given to the parser held by the address.
                return ProcessGenericParser(address, serializationInfo, parserValue);
        }
        
        return false;
    }
    
    
    /// <summary>
    /// Encodes the text back to UTF-8 and runs the address's own parser on it. That parser writes
    /// straight into serializationInfo's value span. It returns false when the address has no
    /// parser or the parser rejects the bytes.
    /// </summary>
    private static bool ProcessGenericParser(TextParserVariableAddress address, ValueWithSerializationInfo serializationInfo, ReadOnlySpan<char> parserValue)
    {
        // GetByteCount gives the exact encoded size and is used only to choose the buffer.
        var maxSize = Encoding.UTF8.GetByteCount(parserValue);
        
        byte[]? pooledArr = null;
        // Up to 256 encoded bytes fit in a stack buffer. Longer text rents from the shared byte
        // pool, whose array may be larger than requested.
        var span = maxSize > 256
            ? pooledArr = ArrayPool<byte>.Shared.Rent(maxSize)
            : stackalloc byte[256];

        try
        {
            var bytesWritten = Encoding.UTF8.GetBytes(parserValue, span);
            var resultValue = span[..bytesWritten];

            // The pattern both null-checks and captures the parser. The count of bytes written by
            // the delegated parser is discarded, because success alone decides the result.
            if (address.Parser is not { } delegatedParser ||
                !delegatedParser.UpdateValue(resultValue, serializationInfo.GetValueSpan(), out _))
            {
                return false;
            }
        }
        finally
        {
            // The rented array is returned even on the early false return or an exception, since
            // that return sits inside the try.
            if (pooledArr is not null)
            {
                ArrayPool<byte>.Shared.Return(pooledArr);
            }
        }
        
        return true;
    }

    #region Boolean
    
    /// <summary>
    /// Converts between "true"/"false" text and a Boolean mapping value.
    /// </summary>
    private class BooleanParser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace allowed. Anything else fails here.
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            // The Boolean is passed on as an unsigned 1 or 0 with the signed flag cleared.
            return WriteValueFromSU64(MappingType.Boolean, false, value ? 1ul : 0ul, output, out bytesWritten);
        }

        #endregion

        #region Converter
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out bool result)
        {
            // ToString allocates a string on each call so that the string overload of TryParse can
            // be used.
            return bool.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        /// <summary>
        /// UTF-8 literals give allocation-free views of the output text.
        /// </summary>
        private static ReadOnlySpan<byte> TrueBytes => "true"u8;
        private static ReadOnlySpan<byte> FalseBytes => "false"u8;
        
        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            // Set first so that every failure path reports nothing written.
            bytesWritten = 0;
            
            if (!ReadValueAsSU64(MappingType.Boolean, out _, out var u64Value, value))
            {
                return false;
            }

            // Any nonzero stored value prints as true. For example, 2 gives "true" and only 0
            // gives "false".
            var strValue = u64Value > 0 ? TrueBytes : FalseBytes;

            // TryCopyTo fails when output is shorter than the text. For example, a 4-byte output
            // holds "true" but not "false", and nothing is written in that case.
            if (strValue.TryCopyTo(output))
            {
                bytesWritten = strValue.Length;
                return true;
            }

            return false;
        }

        #endregion
        
        #region Estimator
        
        /// <summary>
        /// The longer of the two literals sets the worst case: "false", at 5 bytes.
        /// </summary>
        public sealed override int EstimateMaxWriteSize()
        {
            return Math.Max(TrueBytes.Length, FalseBytes.Length);
        }
        
        #endregion

        public static readonly BooleanParser Instance = new BooleanParser();
    }

    #endregion
    
    #region Uint8

    /// <summary>
    /// Converts decimal text to and from an unsigned 8-bit value.
    /// </summary>
    private class Uint8Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            // A byte widens to the unsigned 64-bit carrier with the signed flag false.
            return WriteValueFromSU64(MappingType.UInt8, false, value, output, out bytesWritten);
        }

        #endregion

        #region Converter
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out byte result)
        {
            // byte.TryParse uses the current culture. Values outside 0 to 255, such as "256" or
            // "-1", fail rather than wrap.
            return byte.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            // Reads the stored value as a signed flag plus a 64-bit magnitude, which
            // TryPrintInteger turns into decimal text.
            if (!ReadValueAsSU64(MappingType.UInt8, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion

        #region Estimator

        public sealed override int EstimateMaxWriteSize()
        {
            // The largest value gives the longest text: 255 is three digits.
            return UTF8Helpers.GetNumberLength(byte.MaxValue);
        }

        #endregion

        public static readonly Uint8Parser Instance = new Uint8Parser();
    }

    #endregion


    #region Uint16

    /// <summary>
    /// Converts decimal text to and from an unsigned 16-bit value.
    /// </summary>
    private class Uint16Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }
            
            return WriteValueFromSU64(MappingType.UInt16, false, value, output, out bytesWritten);
        }

        #endregion

        #region Converter
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out ushort result)
        {
            // Text outside 0 to 65535 fails rather than wrapping.
            return ushort.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.UInt16, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            // 65535 is the longest unsigned 16-bit text, at five digits.
            return UTF8Helpers.GetNumberLength(ushort.MaxValue);
        }

        #endregion

        public static readonly Uint16Parser Instance = new Uint16Parser();
    }

    #endregion
    
    #region Uint32

    /// <summary>
    /// Converts decimal text to and from an unsigned 32-bit value.
    /// </summary>
    private class Uint32Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            return WriteValueFromSU64(MappingType.UInt32, false, value, output, out bytesWritten);
        }

        #endregion

        #region Converter
                
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out uint result)
        {
            // Text outside the uint range fails.
            return uint.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.UInt32, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            return UTF8Helpers.GetNumberLength(uint.MaxValue);
        }

        #endregion

        public static readonly Uint32Parser Instance = new Uint32Parser();
    }
    
    #endregion
    
    #region Uint64

    /// <summary>
    /// Converts decimal text to and from an unsigned 64-bit value, the full width of the carrier.
    /// </summary>
    private class Uint64Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            return WriteValueFromSU64(MappingType.UInt64, false, value, output, out bytesWritten);
        }

        #endregion

        #region Converter
                        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out ulong result)
        {
            // Text above 18446744073709551615 or below zero fails.
            return ulong.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.UInt64, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            return UTF8Helpers.GetNumberLength(ulong.MaxValue);
        }
        
        #endregion

        public static readonly Uint64Parser Instance = new Uint64Parser();
    }
    
    #endregion
    
    #region Int8

    /// <summary>
    /// Converts decimal text to and from a signed 8-bit value.
    /// </summary>
    private class Int8Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            // ToSU64 splits the signed value into the signed flag and 64-bit value pair that
            // WriteValueFromSU64 takes.
            ToSU64(value, out var signed, out var unsigned);

            return WriteValueFromSU64(MappingType.Int8, signed, unsigned, output, out bytesWritten);
        }

        #endregion

        #region Converter
                                
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out sbyte result)
        {
            // Only -128 to 127 parse. Out-of-range text fails rather than wrapping.
            return sbyte.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.Int8, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            // MinValue is passed because the negative extreme has the longest decimal text: -128
            // is four characters against three for 127.
            return UTF8Helpers.GetNumberLength(sbyte.MinValue);
        }
        
        #endregion

        public static readonly Int8Parser Instance = new Int8Parser();
    }

    #endregion
    
    #region Int16

    /// <summary>
    /// Converts decimal text to and from a signed 16-bit value, using the same split into signed
    /// flag and 64-bit value as the other signed types.
    /// </summary>
    private class Int16Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            ToSU64(value, out var signed, out var unsigned);

            return WriteValueFromSU64(MappingType.Int16, signed, unsigned, output, out bytesWritten);
        }

        #endregion

        #region Converter
                                
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out short result)
        {
            return short.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.Int16, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            // -32768 has six characters and 32767 has five, so MinValue sets the worst case.
            return UTF8Helpers.GetNumberLength(short.MinValue);
        }
        
        #endregion

        public static readonly Int16Parser Instance = new Int16Parser();
    }
    
    #endregion
    
    #region Int32

    /// <summary>
    /// Converts decimal text to and from a signed 32-bit value.
    /// </summary>
    private class Int32Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            ToSU64(value, out var signed, out var unsigned);

            return WriteValueFromSU64(MappingType.Int32, signed, unsigned, output, out bytesWritten);
        }

        #endregion

        #region Converter
                                
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out int result)
        {
            return int.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.Int32, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            // -2147483648 is the longest 32-bit signed text, at eleven characters.
            return UTF8Helpers.GetNumberLength(int.MinValue);
        }
        
        #endregion

        public static readonly Int32Parser Instance = new Int32Parser();
    }
    
    #endregion
    
    #region Int64

    /// <summary>
    /// Converts decimal text to and from a signed 64-bit value.
    /// </summary>
    private class Int64Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            ToSU64(value, out var signed, out var unsigned);

            return WriteValueFromSU64(MappingType.Int64, signed, unsigned, output, out bytesWritten);
        }

        #endregion

        #region Converter
                                
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out long result)
        {
            return long.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsSU64(MappingType.Int64, out var signed, out var unsigned, value))
            {
                return false;
            }

            return NumericParser.TryPrintInteger(output, ref bytesWritten, signed, unsigned);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            // -9223372036854775808 is the longest 64-bit signed text, at twenty characters.
            return UTF8Helpers.GetNumberLength(long.MinValue);
        }
        
        #endregion

        public static readonly Int64Parser Instance = new Int64Parser();
    }
    
    #endregion
    
    #region Float32

    /// <summary>
    /// Converts text to and from a single-precision value. Values travel through the
    /// double-precision helpers.
    /// </summary>
    private class Float32Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            // The float widens exactly to double before being written as a Float32 mapping value.
            return WriteValueFromF64(MappingType.Float32, value, output, out bytesWritten);
        }

        #endregion

        #region Converter
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out float result)
        {
            // float.TryParse uses the current culture's decimal separator, so "1.5" and "1,5"
            // parse differently depending on the host's culture settings.
            return float.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            // The stored single-precision value is read back as a double before printing.
            if (!ReadValueAsF64(MappingType.Float32, out var result, value))
            {
                return false;
            }

            return NumericParser.TryPrintFloat(output, ref bytesWritten, result, false, false);
        }
        
        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            // Both floating-point printers share the same size estimate arguments.
            return NumericParser.EstimateMaxFloatPrintSize(0, 3);
        }
        
        #endregion

        public static readonly Float32Parser Instance = new Float32Parser();
    }

    #endregion
    
    #region Float64

    /// <summary>
    /// Converts text to and from a double-precision value.
    /// </summary>
    private class Float64Parser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            // Calls double.TryParse directly. This is equivalent to the TryParse helper below.
            if (!double.TryParse(charValue.ToString(), out var value))
            {
                bytesWritten = 0;
                return false;
            }

            return WriteValueFromF64(MappingType.Float64, value, output, out bytesWritten);
        }

        #endregion

        #region Converter

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(ReadOnlySpan<char> value, out double result)
        {
            return double.TryParse(value.ToString(), out result);
        }
        
        #endregion

        #region Printer 

        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            if (!ReadValueAsF64(MappingType.Float64, out var result, value))
            {
                return false;
            }

            return NumericParser.TryPrintFloat(output, ref bytesWritten, result, false, false);
        }

        #endregion
        
        #region Estimator
        
        public sealed override int EstimateMaxWriteSize()
        {
            return NumericParser.EstimateMaxFloatPrintSize(0, 3);
        }
        
        #endregion

        public static readonly Float64Parser Instance = new Float64Parser();
    }
    
    #endregion
    
    #region Text length

    /// <summary>
    /// Reports the length of the received text instead of its content.
    /// </summary>
    private class LengthParser : LegacyTextParser
    {
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            // Any text succeeds. The count is written with the Int16 mapping type.
            ToSU64(Parse(charValue), out var signed, out var unsigned);

            return WriteValueFromSU64(MappingType.Int16, signed, unsigned, output, out bytesWritten);
        }

        #endregion

        #region Converter
                                        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static ushort Parse(ReadOnlySpan<char> value)
        {
            // The count is of decoded UTF-16 chars, not bytes. For example, "é" is two UTF-8 bytes
            // but counts as 1. Counts above 65535 wrap: 70000 chars gives 4464.
            return unchecked((ushort)value.Length);
        }

        #endregion
        
        #region Printer 
        /// <summary>
        /// A length cannot be turned back into text, so printing always fails with nothing written.
        /// </summary>
        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;
            return false;
        }
        #endregion

        #region Estimator
        
        /// <summary>
        /// Nothing is ever printed, so no output space is needed.
        /// </summary>
        public sealed override int EstimateMaxWriteSize()
        {
            return 0;
        }
        
        #endregion
        
        public static readonly LengthParser Instance = new LengthParser();
    }

    #endregion
    
    #region Mappings

    /// <summary>
    /// Translates text states to numbers through the owning address's StateMappings table and back
    /// again.
    /// </summary>
    private class MappingsParser : LegacyTextParser
    {
        /// <summary>
        /// The address whose StateMappings, UnknownValueMappingPresent and UnknownValueMapping
        /// drive every conversion this instance makes.
        /// </summary>
        private readonly TextParserVariableAddress m_Owner;

        public MappingsParser(TextParserVariableAddress owner)
        {
            m_Owner = owner;
        }
        
        #region Parser

        protected sealed override bool ParseFromChars(ReadOnlySpan<char> charValue, Span<byte> output, out int bytesWritten)
        {
            if (!TryParse(m_Owner, charValue, out var value))
            {
                bytesWritten = 0;
                return false;
            }

            // Mapped values are written as unsigned 16-bit values.
            return WriteValueFromSU64(MappingType.UInt16, false, value, output, out bytesWritten);
        }

        #endregion

        #region Converter
        
        /// <summary>
        /// Looks up the text in the address's mappings. When there is no match, it falls back to
        /// UnknownValueMapping if the address enables it, otherwise it fails. A null address fails
        /// with value 0.
        /// </summary>
        public static bool TryParse(TextParserVariableAddress address, ReadOnlySpan<char> parserValue, out ushort value)
        {
            value = 0;
            
            if (address == null)
                return false;

            // TryGetMappingValue sets value to 0 on a miss, so the fallback is the only way a miss
            // can yield a nonzero result.
            if (!TryGetMappingValue(address.StateMappings, parserValue, out value))
            {
                if (address.UnknownValueMappingPresent)
                {
                    value = address.UnknownValueMapping;
                }
                else
                {
                    return false;
                }
            }
            
            return true;
        }
        
        
        /// <summary>
        /// Binary search over stateMappings. It requires the array to be sorted first by Text
        /// length and then by ordinal text. For example, "on" comes before "off" because it is
        /// shorter. A null array, an empty array or a miss returns false with value 0.
        /// </summary>
        protected static bool TryGetMappingValue(TextParserStateMapping[]? stateMappings, ReadOnlySpan<char> parserValue, out ushort value)
        {
            if (stateMappings != null)
            {
                var left = 0; 
                var right = stateMappings.Length - 1;

                while (left <= right)
                {
                    // left and right stay within array bounds, so their sum cannot overflow for
                    // any real array size.
                    var index = (left + right) / 2;

                    // Length is compared first. Only texts of equal length go on to a character
                    // comparison, which is what makes the length-first sort order required.
                    var cmpLen = parserValue.Length.CompareTo(stateMappings[index].Text.AsSpan().Length);

                    if (cmpLen == 0)
                    {
                        // The comparison is ordinal and case-sensitive, so "ON" does not match
                        // "on". When duplicate texts exist, whichever entry the search reaches
                        // first is returned.
                        cmpLen = parserValue.CompareTo(stateMappings[index].Text.AsSpan(), StringComparison.Ordinal);

                        if (cmpLen == 0)
                        {
                            value = stateMappings[index].Value;
                            return true;
                        }
                    }
                
                    // A shorter or ordinally smaller probe text moves the search left. Anything
                    // larger moves it right.
                    if (cmpLen < 0)
                    {
                        right = index - 1;
                    }
                    else
                    {
                        left = index + 1;
                    }
                }
            }

            value = 0;
            return false;
        }
        #endregion

        #region Printer 
        /// <summary>
        /// Prints the text of the first mapping, in array order, whose Value equals the stored
        /// number. It fails when nothing matches, when there are no mappings, or when output is too
        /// small.
        /// </summary>
        public sealed override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            bytesWritten = 0;

            // Only the unsigned magnitude is used. The ushort mapping values are compared against
            // it widened to 64 bits.
            if (!ReadValueAsSU64(MappingType.UInt16, out _, out var u64Value, value))
            {
                return false;
            }

            if (m_Owner.StateMappings is { } mappings)
            {
                for (var i = 0; i < mappings.Length; i++)
                {
                    if (mappings[i].Value == u64Value)
                    {
                        var text = mappings[i].Text;
                        
                        // The exact UTF-8 size is checked up front, so a too-small buffer returns
                        // false with nothing written instead of throwing from GetBytes.
                        if (output.Length < Encoding.UTF8.GetByteCount(text))
                        {
                            return false;
                        }

                        bytesWritten = Encoding.UTF8.GetBytes(text.AsSpan(), output);
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
        
        #region Estimator
        
        /// <summary>
        /// The worst case is the longest mapping text in UTF-8 bytes, not chars. With no mappings,
        /// the estimate is 0.
        /// </summary>
        public sealed override int EstimateMaxWriteSize()
        {
            var maxStringValue = 0;
            
            if (m_Owner.StateMappings is { } mappings)
            {
                for (var i = 0; i < mappings.Length; i++)
                {
                    var byteCount = Encoding.UTF8.GetByteCount(mappings[i].Text);
                    
                    if (byteCount > maxStringValue)
                    {
                        maxStringValue = byteCount;
                    }
                }
            }

            return maxStringValue;
        }

        #endregion
    }
    #endregion
}
