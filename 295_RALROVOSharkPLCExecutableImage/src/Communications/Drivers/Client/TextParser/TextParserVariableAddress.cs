/*
 * Stores the binary layout of one text-parser variable. After the base net-variable fields comes a
 * type byte, then either a generic parser for GenericParser variables, or an evaluator index, a
 * subindex and an ordered list of text-to-value state mappings with an optional fallback value.
 * The mapping count and the fallback flag share one byte, which caps the list at 127 entries. Read
 * rejects lists not ordered as CompareStateText orders them, while Write does not sort, so
 * StateMappings must already be ordered before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Nt;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

public class TextParserVariableAddress : IntegrationNetVariableAddress
{
    /// <summary>
    /// The limit is 127 because the count shares its byte with the high-bit
    /// UnknownValueMappingFlag.
    /// </summary>
    public const byte MaxStateMappingCount = 127;
    const byte UnknownValueMappingFlag = 128;
    const byte StateMappingCountMask = 127;

    /// <summary>
    /// Serialized only when Type is GenericParser; in that case Index, SubIndex and the mappings
    /// are neither written nor read.
    /// </summary>
    public IGenericParser Parser { get; set; }
    public byte Index { get; set; }
    public byte SubIndex { get; set; }
    public TextParserVariableType Type { get; set; }
    public TextParserStateMapping[] StateMappings { get; set; }
    public bool UnknownValueMappingPresent { get; set; }
    public UInt16 UnknownValueMapping { get; set; }

    public TextParserVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, StTargetType targetType)
        : base(group, variableAndOffset, userMappedVariables, targetType, 0, 0)
    {
    }

    public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
    {
        base.Write(bw, uidMapper, partInfo); //NETVAR_WR_VAR_NAME_UID

        var endianness = Image.Endianness;

        GenericBitConverter.WriteUInt8(endianness, (byte)Type, bw); //TEXT_PARSER_VAR_TYPE

        if (Type == TextParserVariableType.GenericParser)
        {
            IGenericParser.Write(endianness, bw, partInfo, Parser);
        }
        else
        {
            GenericBitConverter.WriteUInt8(endianness, Index, bw); //TEXT_PARSER_VAR_REGEX_IDX
            GenericBitConverter.WriteUInt8(endianness, SubIndex, bw); //TEXT_PARSER_VAR_SUBIDX

            TextParserStateMapping[] mappings = StateMappings ?? new TextParserStateMapping[0];
            // More than 127 mappings would spill into the flag bit, so Write throws instead.
            if (mappings.Length > MaxStateMappingCount)
            {
                throw new InvalidDataException(string.Format("Cannot register more mappings than {0}", (byte)MaxStateMappingCount));
            }

            // Example: three mappings with an unknown-value mapping present give 3 | 128 = 0x83.
            var mappingCount = (byte)(mappings.Length | (UnknownValueMappingPresent ? UnknownValueMappingFlag : 0));

            GenericBitConverter.WriteUInt8(endianness, mappingCount, bw); //TEXT_PARSER_VAR_STATEMAPPING_CNT
            for (int i = 0; i < mappings.Length; ++i)
            {
                GenericBitConverter.WriteTerminatedString(endianness, mappings[i].Text, false, bw); //VAR_DEFAULT_VALUE

                GenericBitConverter.WriteUInt16(endianness, mappings[i].Value, bw); //TEXT_PARSER_VAR_MAP_VALUE
            }


            //Encode as unknown value
            if ((mappingCount & UnknownValueMappingFlag) == UnknownValueMappingFlag)
            {
                // Written only when the flag bit is set, after all mappings, which is the order
                // Read expects.
                GenericBitConverter.WriteUInt16(endianness, UnknownValueMapping, bw);
            }
        }
    }

    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        base.Read(br, partInfo); //NETVAR_WR_VAR_NAME_UID

        var endianness = Image.Endianness;

        Type = (TextParserVariableType)GenericBitConverter.ReadUInt8(endianness, br); //TEXT_PARSER_VAR_TYPE

        if (Type == TextParserVariableType.GenericParser)
        {
            Parser = IGenericParser.Read(endianness, br, partInfo);
        }
        else
        {
            Index = GenericBitConverter.ReadUInt8(endianness, br); //TEXT_PARSER_VAR_REGEX_IDX
            SubIndex = GenericBitConverter.ReadUInt8(endianness, br); //TEXT_PARSER_VAR_SUBIDX
            var mappingCountBinary = GenericBitConverter.ReadUInt8(endianness, br); //TEXT_PARSER_VAR_STATEMAPPING_CNT

            // The low seven bits hold the count; the high bit is tested separately on the raw byte
            // to decide whether a fallback value follows.
            var mappingCount = (byte)(mappingCountBinary & StateMappingCountMask);
            if (mappingCount > 0)
            {
                TextParserStateMapping[] mappings = new TextParserStateMapping[mappingCount];
                string previous = null;
                for (int i = 0; i < mappingCount; ++i)
                {
                    mappings[i] = new TextParserStateMapping
                    {
                        Text = GenericBitConverter.ReadTerminatedString(endianness, false, br), //VAR_DEFAULT_VALUE
                        Value = GenericBitConverter.ReadUInt16(endianness, br), //TEXT_PARSER_VAR_MAP_VALUE
                    };
                    // Texts must strictly increase by length, then by string.CompareTo when
                    // lengths are equal. For example, "ON" then "OFF" passes (2 < 3), while "OFF"
                    // then "ON", or a repeated text, throws.
                    if (previous == null || previous.Length < mappings[i].Text.Length || (previous.Length == mappings[i].Text.Length && (previous.CompareTo(mappings[i].Text) < 0)))
                    {
                        previous = mappings[i].Text;
                    }
                    else
                    {
                        throw new InvalidDataException("StateMappings have to be ordered");
                    }
                }

                StateMappings = mappings;
            }
            else
            {
                StateMappings = new TextParserStateMapping[0];
            }

            if ((mappingCountBinary & UnknownValueMappingFlag) == UnknownValueMappingFlag)
            {
                UnknownValueMapping = GenericBitConverter.ReadUInt16(endianness, br);
                UnknownValueMappingPresent = true;
            }
            else
            {
                UnknownValueMapping = 0;
                UnknownValueMappingPresent = false;
            }
        }
    }

    /// <summary>
    /// With a default value, up to 127 mappings pass; without one, only up to 126. For example, a
    /// count of 127 is valid only when hasDefaultValue is true.
    /// </summary>
    public static bool IsValidMappingCount(int count, bool hasDefaultValue)
    {
        return hasDefaultValue ? count <= MaxStateMappingCount : count < MaxStateMappingCount;
    }

    /// <summary>
    /// Orders by length first, then by string.CompareTo, which compares using the current culture;
    /// this is the same order Read enforces.
    /// </summary>
    public static int CompareStateText(string a, string b)
    {
        var cmpLength = a.Length.CompareTo(b.Length);
        return cmpLength == 0 ? a.CompareTo(b) : cmpLength;
    }
}
