/*
 * Serializes the format-string parser used for the date, time and date-time kinds. The format is a
 * sequence of nodes, each a literal text blob, a single character or a numeric field. It is stored
 * as a fixed header, then a map section of node types and text, then a parameter section of
 * per-node field settings. Both section sizes are written ahead of the sections so a reader knows
 * where each one ends. Reading rebuilds the node array from the map, fills numeric settings from
 * the parameter section in node order, and then jumps to the end of the parameter section.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
    public class FormatStringParser : IGenericParser
    {
        /// <summary>
        /// Each node is one step of the format: Type picks the kind, Blob holds the literal text of
        /// Blob nodes, and the remaining fields are settings for Integer, Hex and DigitChars nodes.
        /// </summary>
        [DebuggerDisplay("{Preview}")]
        public struct FormatStringNode
        {
            public enum NodeType : byte
            {
                None = 0,
                Integer = 1,
                Hex = 2,
                DigitChars = 3,
                Blob = 127,
                SingleCharFlag = 128
            }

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
                        case NodeType.Blob: return Blob;
                        default:
                            // Any other type is shown as a character whose code is the type byte
                            // with the SingleCharFlag bit cleared.
                            return ((char)((byte)Type & ~(byte)(NodeType.SingleCharFlag))).ToString();
                    }
                }
            }

            public NodeType Type;
            public string Blob;

            public byte MinLength;

            public bool PadSpaces;
            public bool ForceSign;

            public bool UpperCase;
            public uint ByteOrder;
            public HexadecimalParser.HexPrefix HexPrefix;
        }

        /// <summary>
        /// Set once by the constructor, so one class can report Date, Time or DateTime as its Type.
        /// </summary>
        private ParserType m_Type;

        public MappingType OutType;
        public FormatStringNode[] FormatString;

        public byte PartCount;
        public uint PartOrder;

        public FormatStringParser(ParserType type)
        {
            m_Type = type;
        }

        public override ParserType Type => m_Type;

        protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            OutType = (MappingType)GenericBitConverter.ReadUInt8(kind, br);
            PartCount = GenericBitConverter.ReadUInt8(kind, br);
            PartOrder = GenericBitConverter.ReadUInt32(kind, br);

            // The map size and blob-size fields are read MSB, matching the writer below.
            int mapByteSize = GenericBitConverter.ReadVarLength32IntMSB(kind, br);
            int blobSize = GenericBitConverter.ReadVarLength32IntMSB(kind, br);
            // Map nodes are read until the position reaches this offset, so the map's byte size,
            // not a node count, ends the loop.
            long endOfMap = (br.BaseStream.Position + mapByteSize);

            List<FormatStringNode> formatStrings = new List<FormatStringNode>();
            while (br.BaseStream.Position < endOfMap)
            {
                string blob = null;
                FormatStringNode.NodeType type = (FormatStringNode.NodeType)GenericBitConverter.ReadUInt8(kind, br);

                if (type == FormatStringNode.NodeType.Blob)
                {
                    // Each blob chunk read becomes its own node, so text the writer split into
                    // several chunks comes back as several consecutive Blob nodes.
                    byte blobLength = GenericBitConverter.ReadUInt8(kind, br);
                    byte[] blobData = GenericBitConverter.ReadBytes(br, blobLength);
                    blob = Encoding.UTF8.GetString(blobData);
                }

                formatStrings.Add(new FormatStringNode() { Type = type, Blob = blob });
            }

            FormatString = formatStrings.ToArray();

            // The parameter section is read in node order, with the same byte count per type that
            // the writer uses. Nodes of other types have no parameters.
            for (int i = 0; i < FormatString.Length; i++)
            {
                switch (FormatString[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        FormatString[i].MinLength = GenericBitConverter.ReadUInt8(kind, br);
                        // The flags byte is consumed here but not kept, so PadSpaces and ForceSign
                        // stay false after reading.
                        GenericBitConverter.ReadUInt8(kind, br);
                        break;
                    case FormatStringNode.NodeType.Hex:
                        FormatString[i].MinLength = GenericBitConverter.ReadUInt8(kind, br);
                        GenericBitConverter.ReadUInt8(kind, br);
                        FormatString[i].ByteOrder = GenericBitConverter.ReadUInt32(kind, br);
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        FormatString[i].MinLength = GenericBitConverter.ReadUInt8(kind, br);
                        break;
                }
            }
            // The position is set from the declared sizes, so the next reader starts right after
            // the parameter section no matter what the loop above consumed.
            br.BaseStream.Position = endOfMap + blobSize;
        }

        protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            GenericBitConverter.WriteUInt8(kind, (byte)OutType, bw);
            GenericBitConverter.WriteUInt8(kind, PartCount, bw);
            GenericBitConverter.WriteUInt32(kind, PartOrder, bw);

            // The first pass sizes both sections before anything is written, because their sizes
            // come before them in the stream.
            int mapByteSize = 0, blobSize = 0;
            var formatArray = FormatString ?? new FormatStringNode[0];
            List<byte[]> encodedBlobs = new List<byte[]>();
            for (int i = 0; i < formatArray.Length; i++)
            {
                switch (formatArray[i].Type)
                {
                    case FormatStringNode.NodeType.Blob:
                        {
                            byte[] encodedText = Encoding.UTF8.GetBytes(formatArray[i].Blob);
                            encodedBlobs.Add(encodedText);

                            // Blob text is split into chunks of at most 255 bytes, each costing a
                            // type byte and a length byte. Example: 300 bytes gives 300/255 = 1,
                            // rounded up to 2 chunks, so the map grows by 2*2 + 300 = 304.
                            int chunkCount = encodedText.Length / 0xff;
                            if ((chunkCount * 0xff) < encodedText.Length) chunkCount++;

                            mapByteSize += (2 * chunkCount);
                            mapByteSize += (encodedText.Length);
                        }
                        break;
                    // Integer parameters take 2 bytes (MinLength and flags), Hex takes 6
                    // (MinLength, flags and a 4-byte ByteOrder) and DigitChars takes 1. These
                    // sizes must match the final write loop.
                    case FormatStringNode.NodeType.Integer:
                        mapByteSize++;
                        blobSize += 2;
                        break;
                    case FormatStringNode.NodeType.Hex:
                        mapByteSize++;
                        blobSize += 6;
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        mapByteSize++;
                        blobSize++;
                        break;
                    // Single characters and any other types take one map byte and no parameters.
                    default:
                        mapByteSize++;
                        break;
                }
            }
            // The encoded blobs are taken in the same order by the map loop, so each blob is
            // encoded only once.
            int encodedTextIndex = 0;

            GenericBitConverter.WriteVarLength32IntMSB(kind, bw, mapByteSize);
            GenericBitConverter.WriteVarLength32IntMSB(kind, bw, blobSize);

            long targetOffset = (bw.BaseStream.Position + mapByteSize);
            for (int i = 0; i < formatArray.Length; i++)
            {
                if (formatArray[i].Type == FormatStringNode.NodeType.Blob)
                {
                    byte[] encodedText = encodedBlobs[encodedTextIndex++];
                    for (int j = 0; j < encodedText.Length;)
                    {
                        // The last chunk takes whatever remains, so 300 bytes are written as
                        // chunks of 255 and 45.
                        byte len = (byte)Math.Min(0xff, (encodedText.Length - j));

                        GenericBitConverter.WriteUInt8(kind, (byte)FormatStringNode.NodeType.Blob, bw);
                        GenericBitConverter.WriteUInt8(kind, len, bw);
                        GenericBitConverter.WriteBytes(encodedText.AsMemory(j, len), bw);

                        j += len;
                    }
                }
                else
                {
                    GenericBitConverter.WriteUInt8(kind, (byte)formatArray[i].Type, bw);
                }
            }

            targetOffset += blobSize;
            for (int i = 0; i < formatArray.Length; i++)
            {
                switch (formatArray[i].Type)
                {
                    case FormatStringNode.NodeType.Integer:
                        GenericBitConverter.WriteUInt8(kind, formatArray[i].MinLength, bw);
                        // Integer flags use the same bit layout as FloatParser.
                        GenericBitConverter.WriteUInt8(kind, FloatParser.CreateFlags(formatArray[i].PadSpaces, formatArray[i].ForceSign), bw);
                        break;
                    case FormatStringNode.NodeType.Hex:
                        GenericBitConverter.WriteUInt8(kind, formatArray[i].MinLength, bw);
                        GenericBitConverter.WriteUInt8(kind, HexadecimalParser.CreateFlags(formatArray[i].PadSpaces, formatArray[i].UpperCase, formatArray[i].HexPrefix), bw);
                        GenericBitConverter.WriteUInt32(kind, formatArray[i].ByteOrder, bw);
                        break;
                    case FormatStringNode.NodeType.DigitChars:
                        GenericBitConverter.WriteUInt8(kind, formatArray[i].MinLength, bw);
                        break;
                }
            }
        }
    }
}
