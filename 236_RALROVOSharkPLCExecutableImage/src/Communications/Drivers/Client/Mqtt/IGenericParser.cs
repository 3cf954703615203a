/*
 * Writes an optional value parser into a binary image and rebuilds it. One type byte always comes
 * first, and only when that byte is not None does the concrete parser add or consume its own
 * fields through WriteContent or ReadContent. Read turns the type byte into a fresh instance
 * before calling ReadContent, so each subclass must read exactly what its WriteContent wrote.
 * Short strings shared by subclasses use a one-byte length prefix.
 */
using System;
using System.IO;
using System.Text;

using RALROVO.Core.Platforms;

using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public abstract class IGenericParser
    {
        public abstract ParserType Type { get; }

        protected abstract void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo);
        protected abstract void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo);

        internal static void Write(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo, IGenericParser parser)
        {
            // A null parser is written as the None type byte alone, and Read returns null for it.
            ParserType type = parser?.Type ?? ParserType.None;

            GenericBitConverter.WriteUInt8(kind, (byte)type, bw);
            if (type != ParserType.None)
            {
                parser.WriteContent(kind, bw, partInfo);
            }
        }

        internal static IGenericParser Read(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            ParserType type = (ParserType)GenericBitConverter.ReadUInt8(kind, br);
            IGenericParser result;

            // The date, time and date-time kinds all share FormatStringParser. It keeps the type
            // it was built with, so Type reports the same byte on the next write.
            switch (type)
            {
                case ParserType.Integer: result = new IntegerParser(); break;
                case ParserType.FloatingPoint: result = new FloatParser(); break;
                case ParserType.Hexadecimal: result = new HexadecimalParser(); break;
                case ParserType.Date: result = new FormatStringParser(type); break;
                case ParserType.Time: result = new FormatStringParser(type); break;
                case ParserType.DateTime: result = new FormatStringParser(type); break;
                case ParserType.Raw: result = new RawParser(); break;
                case ParserType.Mapping: result = new StateMappingParser(); break;
                case ParserType.Length: result = new LengthParser(); break;
                // An unknown type byte yields null after only that byte is consumed, and any
                // content behind it stays unread.
                case ParserType.None:
                default: 
                    result = null; break;
            }

            if (result != null)
            {
                result.ReadContent(kind, br, partInfo);
            }

            return result;
        }

        protected static void WriteShortText(Endianness kind, string text, BinaryWriter bw)
        {
            byte[] temp = Encoding.UTF8.GetBytes(text ?? string.Empty);
            // Only the first 255 encoded bytes are kept, and the cut is made on bytes, not
            // characters.
            byte tempLen = (byte)Math.Min(255, temp.Length);

            GenericBitConverter.WriteUInt8(kind, tempLen, bw);
            if (tempLen > 0)
            {
                GenericBitConverter.WriteBytes(temp.AsMemory(0, tempLen), bw);
            }
        }

        protected static string ReadShortText(Endianness kind, BinaryReader br)
        {
            byte len = GenericBitConverter.ReadUInt8(kind, br);
            // Null and empty text are both written with a zero length, and both read back as null
            // rather than as an empty string.
            return (len > 0) ? Encoding.UTF8.GetString(GenericBitConverter.ReadBytes(br, len)) : null;
        }
    }
}
