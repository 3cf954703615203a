/*
 * Converts text to and from a date, time or duration value, driven by a format made of nodes:
 * integer or hex fields, one run of fraction digits, literal strings and single literal
 * characters. ReadContent and WriteContent store the format as a table of node codes followed by a
 * table of per-node parameters, and both tables must be walked in the same node order.
 * ConsumeValue matches the nodes against input, gathers up to six integers and one fraction,
 * places them into date and time fields through PartOrder, and folds them into a tick or
 * nanosecond count for OutType. WriteToOutput splits such a count back into fields and prints them
 * through the same nodes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Platforms;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers
{
    public class FormatStringParser : IGenericParser
    {
        [DebuggerDisplay("{Preview}")]
        public struct FormatStringNode
        {
            /// <summary>
            /// Codes 1 to 3 and 0x7F name field kinds and literal strings; any code with bit 0x80
            /// set is a single literal character held in the low seven bits, so 0x80 | ':' matches
            /// or prints one colon.
            /// </summary>
            public enum NodeType : byte
            {
                None = 0,
                Integer = 0x01,
                Hex = 0x02,
                DigitChars = 0x03,
                Blob = 0x7F,
                SingleCharFlag = 0x80
            }
            public NodeType Type;
            public ShortString Blob;
            public byte MinLength;
            public bool PadSpaces;
            public bool ForceSign;
            public bool UpperCase;
            /// <summary>
            /// Filled and written only for Hex nodes, and passed on to the hex printer together
            /// with HexPrefix and UpperCase.
            /// </summary>
            public UInt32 ByteOrder;
            public HexadecimalParser.HexPrefix HexPrefix;

            /// <summary>
            /// Text shown in the debugger for a node, written in a printf-like form so that a node
            /// array reads like the format it encodes.
            /// </summary>
            private string Preview
            {
                get
                {
                    switch (Type)
                    {
                        case NodeType.None: return "\0";
                        case NodeType.Hex: return "%x";
                        case NodeType.Integer: return "%d";
                        case NodeType.DigitChars: return "%9[0-9]";
                        case NodeType.Blob: return Blob.StringValue;
                        // Covers the single-character codes by masking off the 0x80 flag bit and
                        // showing the character that is left.
                        default: return $"{(char)( (byte)Type & 127)}";
                    }
                }
            }
        }

        ParserType m_Type;
        public MappingType OutType;
        public FormatStringNode[] FormatString;

        public byte PartCount;
        /// <summary>
        /// Expanded by RawParser.GetPartOrder into one byte per date or time component; each byte
        /// is the index of the parsed integer that fills that component, and an index of 6 or more
        /// makes the component fall back to its default.
        /// </summary>
        public UInt32 PartOrder;

        public override ParserType Type => m_Type;

        /// <summary>
        /// Durations in 100-nanosecond ticks, the unit used by the types that are not L-types; for
        /// example 86,400 seconds × 10,000,000 gives TicksPerDay.
        /// </summary>
        public const long TicksPerDay = 864000000000;
        public const long TicksPerHour = 36000000000;
        public const long TicksPerMinute = 600000000;
        public const long TicksPerSeconds = 10_000_000;
        public const long TicksPerMilisecs = 10_000;
        public const long TicksPerMikrosecs = 10;


        /// <summary>
        /// Nanosecond units, used when OutType is LDate, LDT, LTime or LTod.
        /// </summary>
        public const long NanoSecondsPerTick = 100;
        public const long NanoSecondsPerDay = 86400000000000;
        public const long NanoSecondsPerHour = 3600000000000;
        public const long NanoSecondsPerMinute = 60000000000;
        public const long NanoSecondsPerSecond = 1000000000;
        public const long NanoSecondsPerMillisec = 1000000;
        public const long NanoSecondsPerMicrosec = 1000;

        /// <summary>
        /// Equals AbsoluteDays(1970, 1, 1): 365 × 1969 + 1969/4 − 1969/100 + 1969/400 = 718,685 +
        /// 492 − 19 + 4 = 719,162. L-date values subtract it so that they count from 1970 instead
        /// of from year 1.
        /// </summary>
        public const int DaysFromADTo1970 = 719162;

        public const long tmp = 73100000000L;

        public FormatStringParser(ParserType type)
        {
            m_Type = type;
        }

        /// <summary>
        /// Layout: OutType byte, PartCount byte, PartOrder as UInt32, then the variable-length
        /// sizes of the node-code section and of the parameter section. After that come the node
        /// codes, and then the parameters in node order.
        /// </summary>
        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            OutType = (MappingType)GenericBitConverter.ReadUInt8(kind, br);
            PartCount = GenericBitConverter.ReadUInt8(kind, br);
            PartOrder = GenericBitConverter.ReadUInt32(kind, br);
            var nameLength = GenericBitConverter.ReadVarLength32IntMSB(kind, br);
            var dataLength = GenericBitConverter.ReadVarLength32IntMSB(kind, br);
            var stringDataEnds = br.BaseStream.Position + nameLength;
            var FormatStringList = new List<FormatStringNode>();
            // Reads node codes until the byte count of the code section is used up. Every node is
            // one code byte, except Blob nodes, which carry a length byte and string content after
            // the code.
            while(br.BaseStream.Position < stringDataEnds)
            {
                ShortString tmpStr = new ShortString();
                var Type = (FormatStringNode.NodeType)GenericBitConverter.ReadUInt8(kind, br);
                if (Type == FormatStringNode.NodeType.Blob)
                {
                    var BlobLen = GenericBitConverter.ReadUInt8(kind, br);
                    tmpStr.ReadContent(kind, br);
                }
                FormatStringList.Add(new FormatStringNode()
                {
                    Type = Type,
                    Blob = tmpStr
                });
            }
            // The second pass reads parameters only for Integer, Hex and DigitChars nodes, which
            // is the same order and the same byte sizes WriteContent uses: 2, 6 and 1 bytes.
            FormatString = FormatStringList.ToArray();
            stringDataEnds += dataLength;
            for (int i = 0; i < FormatString.Length; ++i)
            {
                switch(FormatString[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        FormatString[i].MinLength = GenericBitConverter.ReadUInt8(kind, br);
                        FloatParser.ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out bool paddSpaces, out bool forceSign);
                        FormatString[i].PadSpaces = paddSpaces;
                        FormatString[i].ForceSign = forceSign;
                        break;
                    case FormatStringNode.NodeType.Hex:
                        FormatString[i].MinLength = GenericBitConverter.ReadUInt8(kind, br);
                        HexadecimalParser.ParseFlags(GenericBitConverter.ReadUInt8(kind, br), out bool paddingSpaces, out bool upperCase, out HexadecimalParser.HexPrefix prefix);
                        FormatString[i].PadSpaces = paddingSpaces;
                        FormatString[i].UpperCase = upperCase;
                        FormatString[i].HexPrefix = prefix;
                        FormatString[i].ByteOrder = GenericBitConverter.ReadUInt32(kind, br);
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        FormatString[i].MinLength = GenericBitConverter.ReadUInt8(kind, br);
                        break;
                }
            }
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte)OutType, bw);
            GenericBitConverter.WriteUInt8(kind, PartCount, bw);
            GenericBitConverter.WriteUInt32(kind, PartOrder, bw);

            // A null FormatString is written as an empty format. Both section sizes are computed
            // first, because they precede the sections in the stream.
            var nameStrings = FormatString ?? Array.Empty<FormatStringNode>();
            int nameLength = 0;
            int dataLength = 0;
            for(int i = 0; i < nameStrings.Length; ++i)
            {
                switch (nameStrings[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        nameLength += 1;
                        dataLength += 2;
                        break;
                    case FormatStringNode.NodeType.Hex:
                        nameLength += 1;
                        dataLength += 6;
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        nameLength += 1;
                        dataLength += 1;
                        break;
                    // Long blobs are split into chunks of at most 255 bytes, and each chunk costs
                    // a code byte plus a length byte. For a 300-byte blob, segVar is 300/255 = 1,
                    // raised to 2 because 255 < 300, so the blob adds 2 × 2 + 300 = 304 bytes.
                    case FormatStringNode.NodeType.Blob:
                        int len = nameStrings[i].Blob.ByteLength;
                        var segVar = len / 255;
                        if ((segVar * 255) < len)
                            ++segVar;
                        nameLength += 2 * segVar;
                        nameLength += len;
                        break;
                    default:
                        nameLength += 1;
                        break;
                }
            }
            GenericBitConverter.WriteVarLength32IntMSB(kind, bw, nameLength);
            GenericBitConverter.WriteVarLength32IntMSB(kind, bw, dataLength);
            var dataAt = bw.BaseStream.Position + nameLength;
            
            for(int i= 0; i < nameStrings.Length; ++i)
            {
                if(nameStrings[i].Type == FormatStringNode.NodeType.Blob)
                {
                    ReadOnlyMemory<byte> blobMemory = nameStrings[i].Blob.GetUTF8Memory();
                    int offset = 0;
                    // Emits each chunk as its own Blob code with its length. The subLen values sum
                    // to exactly the blob length, which keeps the code section equal to
                    // nameLength.
                    while(offset < blobMemory.Length)
                    {
                        byte subLen = (byte)Math.Min(255, blobMemory.Length - offset);
                        GenericBitConverter.WriteUInt8(kind, (byte)FormatStringNode.NodeType.Blob, bw);
                        GenericBitConverter.WriteUInt8(kind, subLen, bw);
                        GenericBitConverter.WriteBytes(blobMemory.Slice(offset, (int)subLen), bw);
                        offset += subLen;
                    }
                }
                else
                {
                    GenericBitConverter.WriteUInt8(kind, (byte)nameStrings[i].Type, bw);
                }
            }
            dataAt += dataLength;

            // Parameter bytes, written in node order and with the per-node sizes counted into
            // dataLength above.
            for(int i = 0; i < nameStrings.Length; ++i)
            {
                switch (nameStrings[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        GenericBitConverter.WriteUInt8(kind, nameStrings[i].MinLength, bw);
                        GenericBitConverter.WriteUInt8(kind, FloatParser.CreateFlags(nameStrings[i].PadSpaces, nameStrings[i].ForceSign), bw);
                        break;
                    case FormatStringNode.NodeType.Hex:
                        GenericBitConverter.WriteUInt8(kind, nameStrings[i].MinLength, bw);
                        GenericBitConverter.WriteUInt8(kind, HexadecimalParser.CreateFlags(nameStrings[i].PadSpaces, nameStrings[i].UpperCase, nameStrings[i].HexPrefix), bw);
                        GenericBitConverter.WriteUInt32(kind, nameStrings[i].ByteOrder, bw);
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        GenericBitConverter.WriteUInt8(kind, nameStrings[i].MinLength, bw);
                        break;
                }
            }
        }

        /// <summary>
        /// Matches every node in sequence against data, starting at offset 0, and fails on the
        /// first mismatch. Bytes after the last node are left unconsumed. The gathered parts are
        /// turned into a count for OutType and written to output.
        /// </summary>
        public override bool ConsumeValue(ReadOnlySpan<byte> data, out int bytesConsumed, Span<byte> output, out int bytesWritten)
        {
            
            Span<byte> partOrder = stackalloc byte[8];
            RawParser.GetPartOrder(partOrder, PartOrder);
            bytesConsumed = 0;
            bytesWritten = 0;
            // Integer and Hex nodes fill these slots in order of appearance. A seventh numeric
            // node makes the parse fail.
            Span<int> intParts = stackalloc int[6];
            int partIndex = 0;
            bool metFirstDigitSequence = false;
            ReadOnlySpan<byte> fractionRecord = ReadOnlySpan<byte>.Empty;
            var nameParts = FormatString ?? Array.Empty<FormatStringNode>();
            for (int i = 0; i < nameParts.Length; ++i)
            {
                switch (nameParts[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                    case FormatStringNode.NodeType.Hex:
                        NumericParser.SkipWhitespace(data, ref bytesConsumed);
                        // An optional "0x" or "0X" is skipped, but only when at least one byte
                        // follows it; OR-ing with 32 folds 'X' to 'x'.
                        if (nameParts[i].Type == FormatStringNode.NodeType.Hex 
                            && data.Length > bytesConsumed + 2
                            && data[bytesConsumed] == '0' 
                            && (data[bytesConsumed + 1] | 32) == 'x')
                        {
                            bytesConsumed += 2;
                        }
                        // Parses decimal, or hex with format 'X', as a long and accepts it only if
                        // it fits in an int. For example "  0x1F" leaves 31 in the next slot and
                        // consumes six bytes.
                        if(Utf8Parser.TryParse(data.Slice(bytesConsumed),
                            out long number, out int usedChars,
                            nameParts[i].Type == FormatStringNode.NodeType.Hex ? 'X': 'G')
                            && number >= Int32.MinValue && number <= Int32.MaxValue)
                        {
                            if (partIndex >= intParts.Length)
                                return false;
                            intParts[partIndex++] = (int)number;
                            bytesConsumed += usedChars;
                            break;
                        }
                        return false;
                    // Takes the longest run of ASCII digits as the fraction record. An empty run
                    // or a second DigitChars node fails the parse.
                    case FormatStringNode.NodeType.DigitChars:
                        int endIndex = bytesConsumed;
                        while(endIndex < data.Length && '0' <= data[endIndex] && data[endIndex] <= '9')
                        {
                            ++endIndex;
                        }
                        if (endIndex == bytesConsumed || metFirstDigitSequence)
                            return false;
                        fractionRecord = data.Slice(bytesConsumed, endIndex - bytesConsumed);
                        metFirstDigitSequence = true;
                        bytesConsumed = endIndex;
                        break;
                    // A literal string must match byte for byte as UTF-8, with no whitespace
                    // skipped before it.
                    case FormatStringNode.NodeType.Blob:
                        var blob = nameParts[i].Blob.GetUTF8Span();
                        if (data.Length < bytesConsumed + blob.Length)
                            return false;
                        if (!data.Slice(bytesConsumed, blob.Length).SequenceEqual(blob))
                            return false;
                        bytesConsumed += blob.Length;
                        break;
                    // Codes without the 0x80 flag, such as None, fail here. Otherwise the next
                    // byte must equal the low seven bits of the code.
                    default:
                        if ((nameParts[i].Type & FormatStringNode.NodeType.SingleCharFlag) != FormatStringNode.NodeType.SingleCharFlag)
                            return false;
                        byte targetChar = (byte)((byte)nameParts[i].Type & 0x7F);
                        if (data.Length <= bytesConsumed
                            || data[bytesConsumed] != targetChar)
                            return false;
                        ++bytesConsumed;
                        break;
                }
            }
            // L-types produce nanoseconds, and for dates they count from 1970; the other types
            // produce ticks counted from year 1.
            bool isLongType = false;
            switch(OutType)
            {
                case MappingType.LDate:
                case MappingType.LDT:
                case MappingType.LTime:
                case MappingType.LTod:
                    isLongType = true;
                    break;
            }
            long outValue;
            switch (Type)
            {
                case ParserType.DateTime:
                    // Date fields missing from the format default to 1 and time fields default to
                    // 0, so a format with only hours and minutes still yields a valid day
                    // 0001-01-01.
                    int year = PartOrDefault(intParts, partOrder[0], 1);
                    int month = PartOrDefault(intParts, partOrder[1], 1);
                    int day = PartOrDefault(intParts, partOrder[2], 1);
                    int hours = PartOrDefault(intParts, partOrder[3], 0);
                    int minutes = PartOrDefault(intParts, partOrder[4], 0);
                    int seconds = PartOrDefault(intParts, partOrder[5], 0);
                    int fraction = ParseFraction(fractionRecord, isLongType);


                    // For example 1970-01-02 gives 719,163 days, minus 719,162, which is day 1 of
                    // an L-date.
                    int allDays = AbsoluteDays(year, month, day);
                    if (isLongType)
                        allDays -= DaysFromADTo1970;
                    outValue = ComposeTimeSpan(allDays, hours, minutes, seconds, 0);
                    // Multiplying ticks by 100 gives nanoseconds. The fraction is added after
                    // scaling because ParseFraction already returns nanoseconds for L-types.
                    if (isLongType)
                        outValue *= NanoSecondsPerTick;
                    outValue += fraction;

                    break;
                case ParserType.Date:
                    int year2 =PartOrDefault(intParts, partOrder[0], 1);
                    int month2 = PartOrDefault(intParts, partOrder[1], 1);
                    int day2 = PartOrDefault(intParts, partOrder[2], 1);
                    int allDays2 = AbsoluteDays(year2, month2, day2);
                    if (isLongType)
                        allDays2 -= DaysFromADTo1970;
                    long date = ComposeTimeSpan(allDays2, 0, 0, 0, 0);
                    if (isLongType)
                        date *= NanoSecondsPerTick;
                    outValue = date;
                    break;
                // Here the components are days, hours, minutes and seconds taken directly, with no
                // calendar and no epoch shift.
                case ParserType.Time:
                    int fractionTime = ParseFraction(fractionRecord, isLongType);
                    int days2 = PartOrDefault(intParts, partOrder[0], 0);
                    int hours2 = PartOrDefault(intParts, partOrder[1], 0);
                    int minutes2 = PartOrDefault(intParts, partOrder[2], 0);
                    int seconds2 = PartOrDefault(intParts, partOrder[3], 0);
                    long duration = ComposeTimeSpan(days2, hours2, minutes2, seconds2, 0);
                    if (isLongType)
                        duration *= NanoSecondsPerTick;
                    duration += fractionTime;
                    outValue = duration;
                    break;
                default:
                    return false;
            }
            // Date outputs drop any time of day, and the count is then written in the
            // sign-and-magnitude form used by WriteValueFromSU64.
            outValue = TrimToType(outValue, OutType);
            IGenericParser.ToSU64(outValue, out bool sign, out ulong u64);
            return IGenericParser.WriteValueFromSU64(OutType, sign, u64, output, out bytesWritten);
        }

        /// <summary>
        /// Division truncates toward zero, so a value of 1.5 days in ticks becomes exactly
        /// TicksPerDay.
        /// </summary>
        private long TrimToType(long value, MappingType type)
        {
            switch(type)
            {
                case MappingType.Date:
                    return (value / TicksPerDay) * TicksPerDay;
                case MappingType.LDate:
                    return (value / NanoSecondsPerDay) * NanoSecondsPerDay;
                default:
                    return value;
            }
        }
        
        /// <summary>
        /// Counts days from 0001-01-01 in the Gregorian calendar: whole earlier years with leap-day
        /// corrections, plus whole earlier months, plus day − 1. Months above 12 are clamped. Any
        /// month above 1 calls DateTime.DaysInMonth, which throws for years outside 1 to 9999.
        /// </summary>
        private static int AbsoluteDays(int year, int month, int day)
        {
            var days = 0;
            if (month > 12)
                month = 12;
            for (var index = 1; index < month; index++) { 
                days += DateTime.DaysInMonth(year, index);
            }
            return (day - 1) + days + 365 * (year - 1) + (year - 1) / 4 - (year - 1) / 100 + (year - 1) / 400;
        }

        /// <summary>
        /// Returns ticks: (seconds × 1000 + milliseconds) × 10,000, plus days × TicksPerDay. For
        /// example 1 day and 1 hour gives 36,000,000,000 + 864,000,000,000 ticks.
        /// </summary>
        private static long ComposeTimeSpan(int days, int hours, int minutes, int seconds, int milisecs)
        {
            long seconds1 = (long)hours * 3600 + minutes * 60 + seconds;
            long timeSum = ((seconds1 * NanoSecondsPerMicrosec + milisecs) * TicksPerMilisecs);
            bool overflow = false;
            long daysComponent = days < 0 ? 0 : days * TicksPerDay;
            if(daysComponent < 0)
            {
                long prev = timeSum;
                timeSum += daysComponent;
                overflow = prev > timeSum;
            }
            else
            {
                timeSum += daysComponent;
                overflow = timeSum < 0;
            }

            // Negative days add nothing in the first step and are added here instead, which gives
            // a negative total.
            if(days < 0)
            {
                long extraDays = days * TicksPerDay;
                if(extraDays <= 0)
                {
                    timeSum += extraDays;
                    overflow = timeSum > 0;
                }
                else
                {
                    long prev = timeSum;
                    timeSum += extraDays;
                    overflow = timeSum > prev;
                }
            }
            return timeSum;
        }


        /// <summary>
        /// With totals false, the day count comes first and each smaller unit is the remainder of
        /// the next larger unit, for example ticks = TicksPerDay + 90 minutes gives Day 1, Hour 1,
        /// Minute 30. With totals true, every field is the whole span in that unit.
        /// </summary>
        private void DecomposeTimeSpan(long ticks, bool totals, ref DateTimeStruct dtStruct)
        {
            if (totals)
            {
                dtStruct.Day = (int)(ticks / TicksPerDay);
                dtStruct.Hour = (int)(ticks / TicksPerHour);
                dtStruct.Minute = (int)(ticks / TicksPerMinute);
                dtStruct.Seconds = (int)(ticks / TicksPerSeconds);
                dtStruct.Millisecs = (int)(ticks / TicksPerMilisecs);
            }
            else
            {
                dtStruct.Day = (int)(ticks / TicksPerDay);
                // Maps Day 0 to 1 and Day 6 to 7, so the range is 1 to 7.
                dtStruct.DayOfWeek = (sbyte)((dtStruct.Day + 1) % 7);
                if (dtStruct.DayOfWeek == 0)
                    dtStruct.DayOfWeek = 7;

                dtStruct.Hour = (int)((ticks % TicksPerDay) / TicksPerHour);
                dtStruct.Minute = (int)((ticks % TicksPerHour) / TicksPerMinute);
                dtStruct.Seconds = (int)((ticks % TicksPerMinute) / TicksPerSeconds);
                dtStruct.Millisecs = (int)((ticks % TicksPerSeconds) / TicksPerMilisecs);
            }
        }



        /// <summary>
        /// Returns the parsed integer that the part-order byte points to, or the default when the
        /// index is past the six slots.
        /// </summary>
        private static int PartOrDefault(ReadOnlySpan<int> intParts, byte partIndex, int defaultValue)
        {
            if (partIndex < intParts.Length)
                return intParts[partIndex];
            return defaultValue;
        }
        /// <summary>
        /// Reads the digits as a decimal fraction of a second: the first digit is worth 0.1 s,
        /// counted in ticks, or in nanoseconds for L-types. Later digits are worth a tenth of the
        /// previous one, and digits beyond 7 or 9 are ignored. For example "25" gives 2 × 1,000,000
        /// + 5 × 100,000 = 2,500,000 ticks.
        /// </summary>
        private static int ParseFraction(ReadOnlySpan<byte> charsSpan, bool isLongType)
        {
            int value = 0;
            for (int mult = (int)(isLongType ? 100_000_000 : NanoSecondsPerMillisec), i = 0; i < charsSpan.Length && mult > 0; mult /= 10, i++)
                value += (charsSpan[i] - '0') * mult;
            return value;
        }

        /// <summary>
        /// Unlike HexadecimalParser.UpdateValue, bytes left after the last node do not cause a
        /// failure.
        /// </summary>
        public override bool UpdateValue(ReadOnlySpan<byte> data, Span<byte> output, out int bytesWritten)
        {
            return ConsumeValue(data, out int _, output, out bytesWritten);
        }

        /// <summary>
        /// Reverses ConsumeValue: it splits the value into calendar and clock fields, orders them
        /// into the integer slots through PartOrder, and prints every node in sequence into output.
        /// </summary>
        public override bool WriteToOutput(ReadOnlySpan<byte> value, Span<byte> output, out int bytesWritten, bool doLogicalOr)
        {
            Span<byte> partOrder = stackalloc byte[8];
            RawParser.GetPartOrder(partOrder, PartOrder);
            bytesWritten = 0;
            Span<int> intParts = stackalloc int[6];
            int partIndex = 0;
            Span<byte> fractionChars = stackalloc byte[10];
            if (!IGenericParser.ReadValueAsSU64(OutType, out bool sign, out ulong ul64, value))
                return false;
            int fractionLength;
            int fraction;
            // L-types keep a 9-digit nanosecond fraction and are converted to ticks. The other
            // types keep a 7-digit tick fraction.
            switch (OutType)
            {
                case MappingType.LDate:
                case MappingType.LDT:
                case MappingType.LTime:
                case MappingType.LTod:
                    fractionLength = 9;
                    fraction = (int)(ul64 % 1_000_000_000);
                    ul64 /= NanoSecondsPerTick;
                    if (OutType == MappingType.LDate || OutType == MappingType.LDT)
                    {
                        // Equals DaysFromADTo1970 × TicksPerDay, which moves an L-date from its
                        // 1970 base back onto the year-1 tick base.
                        ul64 += 621355968000000000UL;
                    }
                    break;
                default:
                    fractionLength = 7;
                    fraction = (int)(ul64 % 10_000_000);
                    break;
            }
            var decomposed = new DateTimeStruct();
            DecomposeTimeSpan((long)ul64, false, ref decomposed);
            // Date types clear the clock fields. Date and DT types replace the day count with the
            // calendar year, month and day of month. Other types keep the raw day count and set
            // year and month to 0.
            switch(OutType)
            {
                case MappingType.Date:
                case MappingType.LDate:
                    decomposed.Hour = 0;
                    decomposed.Minute = 0;
                    decomposed.Seconds = 0;
                    DateFromTicks((long)ul64, out decomposed.Year, out decomposed.Month, out decomposed.Day);
                    break;
                case MappingType.DT:
                case MappingType.LDT:
                    DateFromTicks((long)ul64, out decomposed.Year, out decomposed.Month, out decomposed.Day);
                    break;
                default:
                    decomposed.Year = 0;
                    decomposed.Month = 0;
                    break;
            }
            switch (Type)
            {
                case ParserType.DateTime:
                    WritePart(intParts, partOrder[0], decomposed.Year);
                    WritePart(intParts, partOrder[1], decomposed.Month);
                    WritePart(intParts, partOrder[2], decomposed.Day);
                    WritePart(intParts, partOrder[3], decomposed.Hour);
                    WritePart(intParts, partOrder[4], decomposed.Minute);
                    WritePart(intParts, partOrder[5], decomposed.Seconds);
                    PrintFraction(fractionChars, fraction, fractionLength);
                    break;
                case ParserType.Date:
                    WritePart(intParts, partOrder[0], decomposed.Year);
                    WritePart(intParts, partOrder[1], decomposed.Month);
                    WritePart(intParts, partOrder[2], decomposed.Day);
                    break;
                case ParserType.Time:
                    // A unit with no slot in the format is carried into the next smaller unit, so
                    // 1 day and 2 hours in a format without a day field prints 26 hours.
                    WritePartOrOverflow(intParts, partOrder[0], decomposed.Day, ref decomposed.Hour, 24);
                    WritePartOrOverflow(intParts, partOrder[1], decomposed.Hour, ref decomposed.Minute, 60);
                    WritePartOrOverflow(intParts, partOrder[2], decomposed.Minute, ref decomposed.Seconds, 60);
                    WritePartOrOverflow(intParts, partOrder[3], decomposed.Seconds, ref fraction, 1000);
                    PrintFraction(fractionChars, fraction, fractionLength);
                    break;
            }

            // Numeric nodes take the slots in order of appearance, so the node order has to agree
            // with the indices from PartOrder.
            var nameParts = FormatString ?? Array.Empty<FormatStringNode>();
            for(int i = 0; i < nameParts.Length; ++i)
            {
                switch (nameParts[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        if (partIndex >= intParts.Length)
                            return false;
                        IGenericParser.ToSU64(intParts[partIndex++], out sign, out ul64);
                        if (!NumericParser.TryPrintInteger(output.Slice(bytesWritten), 
                            out int usedOutputBytes, sign, ul64, nameParts[i].ForceSign, nameParts[i].PadSpaces, nameParts[i].MinLength))
                            return false;
                        bytesWritten += usedOutputBytes;
                        break;
                    case FormatStringNode.NodeType.Hex:
                        if (partIndex >= intParts.Length)
                            return false;
                        IGenericParser.ToSU64(intParts[partIndex++], out sign, out ul64);
                        if (!NumericParser.TryPrintHexadecimal(output.Slice(bytesWritten),
                            out usedOutputBytes, sign, ul64, nameParts[i].ByteOrder, nameParts[i].HexPrefix, nameParts[i].UpperCase, nameParts[i].PadSpaces, nameParts[i].MinLength))
                            return false;
                        bytesWritten += usedOutputBytes;
                        break;
                    // Prints exactly MinLength digits, truncating or padding with '0'. For example
                    // MinLength 3 with the fraction "2500000" prints "250".
                    case FormatStringNode.NodeType.DigitChars:
                        int fractionBytes = nameParts[i].MinLength;
                        if (output.Length < bytesWritten + fractionBytes)
                            return false;
                        int copyLength = Math.Min(fractionBytes, fractionLength);
                        var sourceSpan = fractionChars.Slice(0, copyLength);
                        sourceSpan.CopyTo(output.Slice(bytesWritten));
                        if(copyLength < fractionBytes)
                        {
                            sourceSpan = output.Slice(bytesWritten + copyLength, fractionBytes - copyLength);
                            sourceSpan.Fill((byte)'0');
                        }
                        bytesWritten += fractionBytes;
                        break;
                    case FormatStringNode.NodeType.Blob:
                        var blob = nameParts[i].Blob.GetUTF8Span();
                        if (output.Length < bytesWritten + blob.Length)
                            return false;
                        blob.CopyTo(output.Slice(bytesWritten));
                        bytesWritten += blob.Length;
                        break;
                    // Single-character nodes write the low seven bits of their code.
                    default:
                        if (output.Length < bytesWritten
                            || (nameParts[i].Type & FormatStringNode.NodeType.SingleCharFlag) != FormatStringNode.NodeType.SingleCharFlag)
                            return false;
                        byte targetChar = (byte)((byte)nameParts[i].Type & 0x7F);
                        output[bytesWritten++] = targetChar;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the fraction as fractionLength digits with leading zeros. The divider starts at
        /// 10^(fractionLength − 1), so 2,500,000 with length 7 prints "2500000". The digits buffer
        /// is cleared to '0' first.
        /// </summary>
        private void PrintFraction(Span<byte> digits, int fraction, int fractionLength)
        {
            int divider = 1;
            for (int i = 1; i < fractionLength; ++i)
            {
                divider *= 10;
            }
            digits.Fill((byte)'0');
            for(int i= 0; i < digits.Length && fractionLength-- > 0; ++i)
            {
                int m = Math.DivRem(fraction, divider, out fraction);
                digits[i] = (byte)(0x30 + m);
                divider /= 10;
            }
        }


        private void WritePart(Span<int> intParts, byte index, int value)
        {
            if (index < intParts.Length)
                intParts[index] = value;
        }
        /// <summary>
        /// Stores value in its slot, or, when the index has no slot, adds value × ratio to the next
        /// smaller field.
        /// </summary>
        private void WritePartOrOverflow(Span<int> intParts, byte index, int value, ref int overflowValue, int ratio)
        {
            if (index < intParts.Length)
                intParts[index] = value;
            else
                overflowValue += ratio * value;
        }

        /// <summary>
        /// Turns a tick count from year 1 into a Gregorian date by removing whole 400-year (146,097
        /// days), 100-year (36,524), 4-year (1,461) and 1-year (365) cycles. Then it walks months
        /// using a leap or non-leap reference year. Zero ticks gives year 1, month 1, day 1.
        /// </summary>
        public static void DateFromTicks(long ticks, out int year, out sbyte month, out int day)
        {
            int remainingDays = (int)(ticks / TicksPerDay);
            int periods400 = Math.DivRem(remainingDays, 146097, out remainingDays);
            int periods100 = Math.DivRem(remainingDays, 36524, out remainingDays);
            // A quotient of 4 happens only on the final day of a cycle, which belongs to the last
            // period rather than to a new one.
            if (periods100 == 4)
            {
                periods100 = 3;
                remainingDays += 36524;
            }
            int periods4 = Math.DivRem(remainingDays, 1461, out remainingDays);
            int years = Math.DivRem(remainingDays, 365, out remainingDays);
            if (years == 4)
            {
                years = 3;
                remainingDays += 365;
            }
            year = periods400 * 400 + periods100 * 100 + periods4 * 4 + years + 1;
            month = 1;
            // Year 4 serves as a leap reference and year 1 as a non-leap one. The fourth year of a
            // 4-year block is leap, unless it is a century year (periods4 == 24) that is not the
            // 400-year one.
            int target = years != 3 ? 1 : (periods100 == 3 || periods4 != 24 ? 4 : 1);
            int daysInMonth;
            while (remainingDays >= (daysInMonth = DateTime.DaysInMonth(target, (int)month)))
            {
                remainingDays -= daysInMonth;
                ++month;
            }
            day = remainingDays + 1;
        }

        /// <summary>
        /// Sums an upper bound per node. Fraction nodes always print MinLength bytes and single
        /// characters print 1 byte.
        /// </summary>
        public override int EstimateMaxWriteSize()
        {
            var nameParts = FormatString ?? Array.Empty<FormatStringNode>();
            int maxSize = 0;
            for(int i = 0; i < nameParts.Length; ++i)
            {
                switch (nameParts[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        maxSize += NumericParser.EstimateMaxIntPrintSize(nameParts[i].MinLength);
                        break;
                    case FormatStringNode.NodeType.Hex:
                        maxSize += NumericParser.EstimateMaxHexPrintSize(nameParts[i].HexPrefix, nameParts[i].MinLength);
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        maxSize += nameParts[i].MinLength;
                        break;
                    case FormatStringNode.NodeType.Blob:
                        maxSize += nameParts[i].Blob.ByteLength;
                        break;
                    default:
                        ++maxSize;
                        break;
                }
            }
            return maxSize;
        }

        /// <summary>
        /// Scratch fields filled by DecomposeTimeSpan and DateFromTicks. Declared as a ref struct,
        /// so it can only live on the stack.
        /// </summary>
        public ref struct DateTimeStruct
        {
            public int Year;
            public sbyte Month;
            public int Day;
            public sbyte DayOfWeek;
            public int Hour;
            public int Minute;
            public int Seconds;
            public int Millisecs;
        }
    }
}
