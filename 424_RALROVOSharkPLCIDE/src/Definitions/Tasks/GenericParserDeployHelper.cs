/*
 * Builds the executable image's message processors and per-data-point value parsers from a group's
 * templates and a data point's generic-parser settings, and reports most problems through an
 * adapter instead of stopping. TryDeployProcessorTemplate sends a group's template either to the
 * text-template path or to the JSON path. The JSON path splits again: read groups get JPath
 * formulas, and write groups get templated blob segments. TryDeployGenericParser builds one data
 * point's parser, using the format-string compiler for date and time kinds and the raw parser for
 * binary kinds. The adapter struct receives every diagnostic and hands out the ushort mapping ids
 * that tie data points to segments or JSON matches.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt.Collections;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Holds no state of its own. Every method works only on its arguments, the adapter and the two
    /// constants below.
    /// </summary>
    public static class GenericParserDeployHelper
    {
        /// <summary>
        /// GetFormatStringCharState gives this state id to 'f' in Time and DateTime strings. Such a
        /// run becomes a DigitChars node, not a numbered field. The id must stay outside the 0..7
        /// slots that field states index, which is why AppendFormatStringPart checks for it first.
        /// </summary>
        private const byte StringState = 100;

        /// <summary>
        /// Inclusive upper bound of the elementary kinds that GetMappingType converts by number.
        /// Larger kinds yield NotAvailable.
        /// </summary>
        private const int LastElementaryKind = 22;

        /// <summary>
        /// Reads the prefix and suffix texts and, when AutomatedSpaces is set, separates them from
        /// the value by one space. For example, prefix "T=" becomes "T= " and suffix "mm" becomes "
        /// mm".
        /// </summary>
        public static void GetPrefixAndSuffix(GenericParserParameters parameters, out ShortString prefix, out ShortString suffix)
        {
            var suffixString = GenericParserParameters.SuffixProperty.Get(parameters);
            var prefixString = GenericParserParameters.PrefixProperty.Get(parameters);

            if (GenericParserParameters.AutomatedSpacesProperty.Get(parameters))
            {
                // A prefix that is null, empty or only whitespace is left as it is. The suffix
                // test below skips only null or empty.
                if (!string.IsNullOrWhiteSpace(prefixString))
                {
                    prefixString += " ";
                }

                if (!string.IsNullOrEmpty(suffixString))
                {
                    suffixString = " " + suffixString;
                }
            }

            prefix = new ShortString(prefixString);
            suffix = new ShortString(suffixString);
        }

        #region Simple Parser

        /// <summary>
        /// Only an elementary base type maps to a value. Anything that is not a Type, or whose base
        /// type is not elementary, yields NotAvailable.
        /// </summary>
        public static MappingType GetMappingType(LibraryElement type)
        {
            if (BackendHelpers.GetTypeBaseType(type as RALROVO.SharkPLC.Compiler.STLib.Type) is ElementaryType eType)
            {
                // Elementary kinds and mapping types share their numbering.
                var kind = (int)eType.Type;
                // Kinds outside 0..LastElementaryKind have no matching mapping type and fall back
                // to NotAvailable.
                if (kind >= 0 && kind <= LastElementaryKind)
                {
                    return (MappingType)kind;
                }
            }

            return MappingType.NotAvailable;
        }

        #endregion

        #region Format String parser

        /// <summary>
        /// Maps one format character to a field state for the given parser kind. Every character
        /// that is not a field letter, including letters of another kind, returns byte.MaxValue and
        /// is kept as literal text.
        /// </summary>
        private static byte GetFormatStringCharState(ParserType type, char ch)
        {
            switch (type)
            {
                case ParserType.Date:
                    switch (ch)
                    {
                        case 'y':
                            return 0;
                        case 'M':
                            return 1;
                        case 'd':
                            return 2;
                    }
                    break;
                // In Time, 'd' is the first field and uppercase 'M' is not a field, so an 'M' in a
                // Time string stays literal.
                case ParserType.Time:
                    switch (ch)
                    {
                        case 'd':
                            return 0;
                        case 'h':
                            return 1;
                        case 'm':
                            return 2;
                        case 's':
                            return 3;

                        case 'f':
                            return 100;
                    }
                    break;
                case ParserType.DateTime:
                    switch (ch)
                    {
                        case 'y':
                            return 0;
                        case 'M':
                            return 1;
                        case 'd':
                            return 2;
                        case 'h':
                            return 3;
                        case 'm':
                            return 4;
                        case 's':
                            return 5;

                        // Date has no 'f' entry, so in a Date string an 'f' is literal text.
                        case 'f':
                            return 100;
                    }
                    break;
            }

            // byte.MaxValue marks literal text. The caller copies such runs into the text buffer
            // and never uses this value to index a field slot.
            return byte.MaxValue;
        }

        /// <summary>
        /// Compiles a format string into a node list by walking it in runs of equal state. Each
        /// change of state flushes the finished run through AppendFormatStringPart. The prefix and
        /// suffix are folded into the surrounding text nodes. For example, Date "yyyy-MM" yields a
        /// prefix text node (if any), Integer(min 4), text "-", Integer(min 2), a suffix text node
        /// (if any), and PartCount 2. It returns false for an empty string or one with no field
        /// letter.
        /// </summary>
        public static bool TryParseFormatString(ParserType type, string formatString, string prefix, string suffix, MappingType mappingType, out FormatStringParser parser)
        {
            parser = null;

            if (string.IsNullOrEmpty(formatString))
            {
                return false;
            }

            byte desiredParamCount;
            var sb = new StringBuilder();
            var nodeList = new List<FormatStringParser.FormatStringNode>();
            // One slot per field state (at most six are used, by DateTime). Each slot holds the
            // order in which that field first appears, or -1. The eight slots fill the 32-bit
            // PartOrder at one nibble each.
            Span<int> paramIdxList = stackalloc int[8];
            paramIdxList.Fill(-1);
            int paramCtr = 0;
            bool hasString = false;

            // Starts as the literal state, so the first character always causes a flush. A
            // zero-length flush appends nothing.
            var stateId = byte.MaxValue;
            // Holds the length of the current run, not its position. i - stateStart gives the
            // index where the run began.
            var stateStart = 0;

            {
                // The prefix goes into the text buffer first, so it merges with any literal text
                // before the first field into one text node.
                sb.Append(prefix);

                for (int i = 0; i < formatString.Length; i++)
                {
                    var nextState = GetFormatStringCharState(type, formatString[i]);
                    if (stateId != nextState)
                    {
                        // Passes the run's start index and then its length, which arrive in the
                        // parameters named stateStart and stateLength.
                        AppendFormatStringPart(nodeList, sb, formatString, paramIdxList, ref paramCtr, stateId, ref hasString, i - stateStart, stateStart);
                        stateId = nextState;
                        // The character at i opens the new run, so the run length restarts at 1.
                        stateStart = 1;
                    }
                    else
                    {
                        stateStart++;
                    }
                }
                // Flushes the last run. The loop never closes it, because no later character
                // changes the state.
                AppendFormatStringPart(nodeList, sb, formatString, paramIdxList, ref paramCtr, stateId, ref hasString, formatString.Length - stateStart, stateStart);

                // The suffix joins any trailing literal text, and the following AppendTextNode
                // emits it. Without that final flush, the trailing text would never reach
                // nodeList.
                sb.Append(suffix);
                AppendTextNode(nodeList, sb);

                desiredParamCount = (byte)paramCtr;
            }

            uint nodeOrder = 0;
            for (var i = 0; i < paramIdxList.Length; i++)
            {
                // Puts slot i into bits 4i..4i+3, with 0xf for an unused slot. For "yyyy-MM" the
                // slots are 0, 1 and then -1, so PartOrder is 0xFFFFFF10.
                nodeOrder |= (uint)((paramIdxList[i] == -1 ? 0xf : paramIdxList[i]) << i * 4);
            }

            parser = new FormatStringParser(type)
            {
                OutType = mappingType,
                FormatString = nodeList.ToArray(),
                PartCount = desiredParamCount,
                PartOrder = nodeOrder,
            };
            // All nibbles 0xf means no field letter was found, for example a Time string of only
            // 'f' or only literals. The result is then false even though parser has already been
            // built.
            return nodeOrder != uint.MaxValue;
        }

        /// <summary>
        /// Handles one finished run. The first 'f' run becomes a DigitChars node, and the first run
        /// of each field state becomes an Integer node; both flush pending text first. Every other
        /// run is copied into the text buffer as literal characters, including repeats of a field
        /// already seen. So Date "yy-yy" gives one field followed by the text "-yy".
        /// </summary>
        private static void AppendFormatStringPart(List<FormatStringParser.FormatStringNode> nodeBuffer, StringBuilder blobBuffer, string formatString, Span<int> paramIndexes, ref int paramCounter, byte stateId, ref bool hadStringState, int stateStart, int stateLength)
        {
            if (stateId == StringState)
            {
                if (!hadStringState)
                {
                    AppendTextNode(nodeBuffer, blobBuffer);
                    hadStringState = true;
                    // MinLength is the run length capped at 255, so "ffff" gives 4.
                    nodeBuffer.Add(new FormatStringParser.FormatStringNode { Type = FormatStringParser.FormatStringNode.NodeType.DigitChars, MinLength = (byte)Math.Min(0xff, stateLength) });
                    return;
                }
            }
            else if (stateId < byte.MaxValue && paramIndexes[stateId] == -1)
            {
                // Fields are numbered by first appearance, not by state id. For DateTime
                // "dd.MM.yyyy", d (state 2) gets 0, M (state 1) gets 1 and y (state 0) gets 2, so
                // PartOrder becomes 0xFFFFF012.
                paramIndexes[stateId] = paramCounter++;
                AppendTextNode(nodeBuffer, blobBuffer);
                nodeBuffer.Add(new FormatStringParser.FormatStringNode { Type = FormatStringParser.FormatStringNode.NodeType.Integer, MinLength = (byte)Math.Min(0xff, stateLength) });
                return;
            }

            // Here stateStart is the start index and stateLength the run length, matching the
            // caller's argument order.
            blobBuffer.Append(formatString, stateStart, stateLength);
        }


        /// <summary>
        /// Turns the pending text into nodes and empties the buffer; an empty buffer adds nothing.
        /// Text longer than four characters, or holding any character above 0x7f, becomes one Blob
        /// node. Shorter ASCII text becomes one node per character, whose Type is 0x80 | code. For
        /// example, "-" (0x2D) gives 0xAD.
        /// </summary>
        private static void AppendTextNode(List<FormatStringParser.FormatStringNode> nodeBuffer, StringBuilder blobBuffer)
        {
            if (blobBuffer.Length > 0)
            {
                int i = 0;
                bool isUTF8 = blobBuffer.Length > 4;
                if (!isUTF8)
                {
                    while (i < blobBuffer.Length && !isUTF8)
                    {
                        // The scan stops at the first character above 0x7f.
                        isUTF8 = blobBuffer[i++] > 0x7f;
                    }
                }

                if (isUTF8)
                {
                    nodeBuffer.Add(new FormatStringParser.FormatStringNode
                    {
                        Blob = new ShortString(blobBuffer.ToString()),
                        Type = FormatStringParser.FormatStringNode.NodeType.Blob
                    });
                }
                else
                {
                    i = 0;
                    while (i < blobBuffer.Length)
                    {
                        nodeBuffer.Add(new FormatStringParser.FormatStringNode
                        {
                            Type = (FormatStringParser.FormatStringNode.NodeType)(0x80 | blobBuffer[i] & 0x7f)
                        });

                        ++i;
                    }
                }

                // Clearing lets the buffer collect the next stretch of text. Without it, text
                // already emitted would be emitted again at the next flush.
                blobBuffer.Clear();
            }
        }

        #endregion

        #region Pattern parser

        /// <summary>
        /// The deploy methods report diagnostics through this interface and get mapping ids from
        /// it. Callers treat a false result from TryMapDataPoint as the data point already being
        /// mapped. After GetCreateMapping, they advance their own counter only when isNew is true,
        /// so isNew tells them that the offered default id was used. RegisterLocalBlob turns a blob
        /// name into the int key of a BlobParser.
        /// </summary>
        public interface IGenericParserDeployAdapter
        {
            void EmitDataPointError(Item dataPoint, string message);
            void EmitDataPointWarning(Item dataPoint, string message);
            void EmitGroupError(Item group, string message);
            void EmitGroupWarning(Item group, string message);

            bool TryMapDataPoint(Item dataPoint, ushort resultIdentifier);
            ushort GetCreateMapping(Item dataPoint, ushort defaultIdentifier, out bool isNew);
            int RegisterLocalBlob(string identifier);

            bool IsFormatterSupported(ParserType parserType);
        }

        #region formatting

        /// <summary>
        /// Splits a text template into segments, each holding a piece of literal text and the
        /// mapping id of the value that follows it. Returns false only when the template cannot be
        /// read at all. Invalid tokens and unknown names are reported, but the method still returns
        /// true with the segments it built.
        /// </summary>
        public static bool TryDeploySimpleText<TAdapter>(Item group, SimpleTextTemplate textFormatter, out TemplatedBlobProcessor templatedBlobProcessor, TAdapter adapter = default) where TAdapter : struct, IGenericParserDeployAdapter
        {
            SimpleTextTemplate.Parser parser;
            // The start marker written twice is passed as the fourth argument.
            if (!SimpleTextTemplate.Parser.TryCreateParser(
                textFormatter.Template.Span,
                textFormatter.StartMarker.AsSpan(),
                textFormatter.EndMarker.AsSpan(),
                (string.Empty + textFormatter.StartMarker + textFormatter.StartMarker).AsSpan(),
                out parser))
            {
                adapter.EmitGroupError(group,
                    SH.Format(GT._("Failed to read template."))
                    );
                templatedBlobProcessor = null;
                return false;
            }

            // With no name table, every data-point reference in the template is reported as
            // unknown.
            var dataPointNames = textFormatter.DataPointNames ?? new Dictionary<string, ItemReference>();
            // Id 0 is left for segments with no value, such as the trailing text added after the
            // loop.
            ushort mapCounter = 0x1;

            var groupType = DataPointProperties.GroupTypeProperty.Get(group);
            var segmentList = new List<TemplatedBlobProcessor.Segment>();
            ReadOnlyMemory<byte> bufferedBlob = ReadOnlyMemory<byte>.Empty;
            while (parser.ReadNextToken())
            {
                switch (parser.TokenKind)
                {
                    case SimpleTextTemplate.Parser.Kind.Blob:
                        // The text waits here until a data-point token, or the end of the
                        // template, attaches it to a segment.
                        bufferedBlob = parser.GetCleanBlob();
                        break;

                    case SimpleTextTemplate.Parser.Kind.EscapedDataPoints:
                        var dataReferences = parser.GetDataPointNames();
                        ushort mapping = 0;
                        // In a read group, all names in one token share one new id, and the
                        // segment carries the text before the token. The id is used up even if
                        // none of the names resolves.
                        if (dataReferences.Length > 0 && groupType == GroupTypeEnum.ReadOnly)
                        {
                            mapping = mapCounter++;
                            segmentList.Add(new TemplatedBlobProcessor.Segment(bufferedBlob, mapping));
                            bufferedBlob = ReadOnlyMemory<byte>.Empty;
                        }

                        for (int i = 0; i < dataReferences.Length; i++)
                        {
                            // A name counts only if it resolves to an Item whose Group property
                            // equals this group's name. Anything else falls through to the
                            // unknown-DataPoint error.
                            if (dataPointNames.TryGetValue(dataReferences[i], out var itemRef) &&
                                (itemRef?.Element) is Item dataPointItem &&
                                DataPointProperties.GroupProperty.Get(dataPointItem) == group.GetName())
                            {
                                switch (groupType)
                                {
                                    case GroupTypeEnum.ReadOnly:
                                        if (!adapter.TryMapDataPoint(dataPointItem, mapping))
                                        {
                                            adapter.EmitDataPointError(dataPointItem,
                                                GT._("DataPoint is mapped more than once"));
                                        }

                                        break;
                                    case GroupTypeEnum.WriteOnly:
                                        // In a write group, each data point gets its own id. A
                                        // data point referenced again returns its existing id, and
                                        // mapCounter moves only when a new id was created.
                                        mapping = adapter.GetCreateMapping(dataPointItem, mapCounter, out var isNew);
                                        if (isNew)
                                        {
                                            mapCounter++;
                                        }

                                        // The first data point of a token takes the pending text,
                                        // and later ones in the same token get empty segments. The
                                        // values are therefore written in template order.
                                        segmentList.Add(new TemplatedBlobProcessor.Segment(bufferedBlob, mapping));
                                        bufferedBlob = ReadOnlyMemory<byte>.Empty;
                                        break;
                                }

                                continue;
                            }

                            adapter.EmitGroupError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), dataReferences[i]));
                        }

                        break;

                    case SimpleTextTemplate.Parser.Kind.Invalid:
                        // A bad token is reported with its position, and reading goes on with the
                        // next token.
                        parser.GetLinePosition(out var line, out var column);
                        adapter.EmitGroupError(group,
                            SH.Format(GT._("Failed to read template (Line: {0}, Column: {1})"), line, column)
                        );
                        break;

                    // Any other token kind stops deployment with an exception rather than a
                    // diagnostic.
                    default: throw new NotImplementedException(parser.TokenKind.ToString());
                }
            }
            // Text after the last token becomes a final segment with id 0.
            if (!bufferedBlob.IsEmpty)
            {
                segmentList.Add(new TemplatedBlobProcessor.Segment(bufferedBlob, 0));
            }

            templatedBlobProcessor = new TemplatedBlobProcessor
            {
                Segments = segmentList.ToArray()
            };

            return true;
        }

        /// <summary>
        /// Deploys a JSON template. Write groups get a TemplatedBlobProcessor, read groups get a
        /// JPathProcessor, and any other group type throws. For a read group, each matched data
        /// point's id combines the pattern's index (high byte) with its match id (low byte). One
        /// formula is then built per pattern, in index order.
        /// </summary>
        public static bool DeploySimpleJpath<TAdapter>(Item group, SimpleJPathTemplate pattern, out IMessageProcessor processor, TAdapter adapter = default) where TAdapter : struct, IGenericParserDeployAdapter
        {
            var type = DataPointProperties.GroupTypeProperty.Get(group);
            if (type == GroupTypeEnum.WriteOnly)
            {
                var r = DeploySimpleJpath_WriteGroup(group, pattern, out var templatedBlobProcessor, adapter);
                processor = templatedBlobProcessor;
                return r;
            }
            if (type != GroupTypeEnum.ReadOnly)
            {
                throw new NotImplementedException(type.ToString());
            }
            var jProcessor = new JPathProcessor();
            // Maps each pattern text to its index, given in order of first appearance, and to the
            // largest MatchId seen for it.
            var patterns = new Dictionary<string, (int mItem1, int mItem2)>();

            var templateText = pattern.Template;
            var dataPointNames = pattern.DataPointNames;
            var keyPatternList = new List<(string pattern, JPathTokenBase[] path, BitStack64 recursiveFlags)>();
            JPathTokenBase[] keyPath = default;
            BitStack64 recursiveFlags = default;

            // Key patterns that fail to parse are reported and left out. The others go to
            // CreatePatterns with their parsed paths.
            foreach (var kPattern in pattern.Keys)
            {
                if (!JPathFactory.TryParse(kPattern.AsSpan(), out keyPath, out recursiveFlags))
                {
                    adapter.EmitGroupError(group, SH.Format(GT._("Cannot parse key pattern '{0}'"), kPattern));
                    continue;
                }
                keyPatternList.Add((kPattern, keyPath, recursiveFlags));
            }

            // The pool may hand back a larger array, so only the first count bytes written below
            // are passed on.
            var ba = ArrayPool<byte>.Shared.Rent(templateText.Span.GetUTF8ByteCount());
            try
            {
                SimpleJPathTemplate.SimpleJPathDataPointMapping[] dataPointMappingList;

                var count = templateText.Span.GetUTF8Bytes(ba.AsSpan());
                string[] unknownDataPoints;
                SimpleJPathTemplate.KeyToken[] keyList;
                dataPointMappingList = SimpleJPathTemplate.CreatePatterns(ba.AsSpan(0, count), dataPointNames.Keys, keyPatternList, new HashSet<string>(), out keyList,
                    out unknownDataPoints, out var reader);
                foreach (var dataPointName in unknownDataPoints)
                {
                    adapter.EmitGroupError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), dataPointName));
                }

                JsonException jsonException = null;
                try
                {
                    // Reading through the template surfaces JSON syntax errors as a JsonException.
                    // They are reported, and the mappings already collected are still deployed.
                    reader.Read();
                }
                catch (JsonException jse)
                {
                    jsonException = jse;
                }

                if (jsonException != null)
                {
                    if (jsonException.LineNumber.HasValue)
                    {
                        // JsonException.LineNumber is zero-based, so one is added for the message.
                        adapter.EmitGroupError(group, SH.Format(GT._("Failed to read JSON (line: {0})"), jsonException.LineNumber.Value + 1));
                    }
                    else
                    {
                        adapter.EmitGroupError(group, GT._("Failed to read JSON Template"));
                    }
                }

                // Used only to detect a data point that appears in more than one mapping.
                var dpToMappingDict = new Dictionary<Item, SimpleJPathTemplate.SimpleJPathDataPointMapping>();
                foreach (var m in dataPointMappingList)
                {
                    if (!dataPointNames.TryGetValue(m.DataPointName, out var itemRef))
                    {
                        adapter.EmitGroupError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), m.DataPointName));
                        continue;
                    }

                    if ((itemRef?.Element) is Item dataPointItem)
                    {
                        // A mapping with Counter 0 is skipped without a message.
                        if (m.Counter == 0)
                        {
                            continue;
                        }

                        // A data point is accepted once, and only from a mapping whose Counter is
                        // 1. A second mapping for it, or a Counter above 1, is reported as mapped
                        // more than once.
                        if (!dpToMappingDict.ContainsKey(dataPointItem) && m.Counter == 1)
                        {
                            dpToMappingDict[dataPointItem] = m;
                            // A new pattern takes the next index. A known one only raises its
                            // stored largest MatchId.
                            if (!patterns.TryGetValue(m.Pattern, out var idx))
                            {
                                idx.mItem1 = patterns.Count;
                                idx.mItem2 = m.MatchId;
                                patterns[m.Pattern] = idx;
                            }
                            else if (idx.mItem2 < m.MatchId)
                            {
                                idx.mItem2 = m.MatchId;
                                patterns[m.Pattern] = idx;
                            }

                            // For example, pattern index 2 and MatchId 3 give 0x0203. Values above
                            // 255 are cut to their low byte and are reported just below or after
                            // the loop.
                            var mapping = unchecked((ushort)((idx.mItem1 << 8 & 0xff00) | (m.MatchId & 0xff)));
                            if (!adapter.TryMapDataPoint(dataPointItem, mapping))
                            {
                                adapter.EmitDataPointError(dataPointItem,
                                    GT._("DataPoint is mapped more than once"));
                            }

                            // This check runs after the id has already been registered, so the
                            // truncated id is still in place when the error is emitted.
                            if (m.MatchId > 0xff)
                            {
                                adapter.EmitDataPointError(dataPointItem,
                                    GT._("Match Id of DataPoint cannot exceed 255"));
                            }
                            continue;
                        }

                        adapter.EmitDataPointError(dataPointItem,
                            GT._("DataPoint is mapped more than once"));
                        continue;
                    }

                    adapter.EmitGroupError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), m.DataPointName));
                }

                // At this count, the index in the high byte of the ids has wrapped for the later
                // patterns.
                if (patterns.Count > 0xff)
                {
                    adapter.EmitGroupError(group, SH.Format(GT._("Group contains more than 255 unique patterns")));
                }

                var jPathFormulaList = new List<JPathFormula>();
                var tokenMapDict = new Dictionary<JPathTokenBase, int>();

                // Formulas are built in pattern-index order, so formula i matches the high byte i
                // of the data-point ids.
                foreach (var kvp in patterns.OrderBy(kvp => kvp.Value.mItem1))
                {
                    if (!JPathFactory.TryParse(kvp.Key.AsSpan(), out keyPath, out recursiveFlags))
                    {
                        adapter.EmitGroupError(group, SH.Format(GT._("Cannot parse pattern '{0}'"), kvp.Key));
                    }

                    // Tokens are shared across all patterns: one the dictionary treats as equal to
                    // an earlier token reuses its index. TokenMap lists, for each step of the
                    // path, the index it was given when first seen.
                    var tokenMap = new byte[keyPath.Length];
                    for (var i = 0; i < keyPath.Length; i++)
                    {
                        if (!tokenMapDict.TryGetValue(keyPath[i], out var tk))
                        {
                            tk = tokenMapDict.Count;
                            tokenMapDict[keyPath[i]] = tk;
                        }
                        tokenMap[i] = unchecked((byte)tk);
                    }

                    // MaxMatch is the largest MatchId plus one, so match ids 0..2 give 3.
                    jPathFormulaList.Add(new JPathFormula
                    {
                        MaxMatch = unchecked((byte)(kvp.Value.mItem2 + 1)),
                        RecursiveFlags = recursiveFlags.Value,
                        TokenMap = tokenMap
                    });
                }

                jProcessor.RootTokens = tokenMapDict.Keys.ToArray();
                jProcessor.Formulas = jPathFormulaList.ToArray();

                processor = jProcessor;

                return true;

            }
            finally
            {
                // Runs on every exit from the try block, including exceptions from CreatePatterns,
                // so the rented array always goes back to the pool.
                ArrayPool<byte>.Shared.Return(ba);
            }
        }
        #endregion

        #region writing

        /// <summary>
        /// Builds the write-side processor for a JSON template. CreatePatterns_WriteTemplate cuts
        /// the UTF-8 template into segments. Each segment that names data points is tied to their
        /// ids, and each one that does not is kept as plain output with id 0. JSON errors are
        /// reported, but the method still returns true.
        /// </summary>
        private static bool DeploySimpleJpath_WriteGroup<TAdapter>(Item group, SimpleJPathTemplate pattern, out TemplatedBlobProcessor templatedBlobProcessor, TAdapter adapter = default) where TAdapter : struct, IGenericParserDeployAdapter
        {
            var templateText = pattern.Template;
            var dataPointNames = pattern.DataPointNames;
            var keyPatternList = new List<(string pattern, JPathTokenBase[] path, BitStack64 recursiveFlags)>();
            JPathTokenBase[] keyPath = default;
            BitStack64 recursiveFlags = default;

            var jsonStrings = pattern.Strings;

            // String patterns that fail to parse are reported and skipped.
            foreach (var sPattern in jsonStrings)
            {
                if (!JPathFactory.TryParse(sPattern.AsSpan(), out keyPath, out recursiveFlags))
                {
                    adapter.EmitGroupError(group, SH.Format(GT._("Cannot parse string pattern '{0}'"), sPattern));
                    continue;
                }
                keyPatternList.Add((sPattern, keyPath, recursiveFlags));
            }

            ushort mapCounter = 1;

            var segmentList = new List<TemplatedBlobProcessor.Segment>();
            var writeSegments = SimpleJPathTemplate.CreatePatterns_WriteTemplate(templateText.Span.GetUTF8Bytes().AsMemory(), jsonStrings, out var reader);
            foreach (var segment in writeSegments)
            {
                var dataPointReferences = segment.DataPointNames;
                if (dataPointReferences != null && dataPointReferences.Length > 0)
                {
                    var mem = segment.Segment;
                    {
                        ushort mapping;
                        for (var i = 0; i < dataPointReferences.Length; i++)
                        {
                            if (dataPointNames.TryGetValue(dataPointReferences[i], out var itemRef) &&
                                (itemRef?.Element) is Item dataPointItem &&
                                DataPointProperties.GroupProperty.Get(dataPointItem) == group.GetName())
                            {
                                // The offered default id is always one above the counter. With
                                // mapCounter starting at 1, the first new id offered is 2.
                                mapping = adapter.GetCreateMapping(dataPointItem, (ushort)(mapCounter + 1), out var isNew);
                                if (isNew)
                                {
                                    mapCounter++;
                                }

                                // The first data point of a segment takes its bytes. Later data
                                // points in the same segment get empty segments.
                                segmentList.Add(new TemplatedBlobProcessor.Segment(mem, mapping));
                                mem = ReadOnlyMemory<byte>.Empty;
                                continue;
                            }

                            adapter.EmitGroupError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), dataPointReferences[i]));
                        }
                    }
                }
                else
                {
                    // A segment with no data point is emitted as it is, with id 0.
                    segmentList.Add(new TemplatedBlobProcessor.Segment(segment.Segment, 0));
                }
            }

            JsonException jsonException = null;
            try
            {
                // The reader is checked only after the segments are built, so JSON errors are
                // reported but do not stop deployment.
                reader.Read();
            }
            catch (JsonException jse)
            {
                jsonException = jse;
            }

            if (jsonException != null)
            {
                if (jsonException.LineNumber.HasValue)
                {
                    adapter.EmitGroupError(group, SH.Format(GT._("Failed to read JSON (line: {0})"), jsonException.LineNumber.Value + 1));
                }
                else
                {
                    adapter.EmitGroupError(group, GT._("Failed to read JSON Template"));
                }
            }

            templatedBlobProcessor = new TemplatedBlobProcessor
            {
                Segments = segmentList.ToArray()
            };
            return true;
        }

        #endregion

        /// <summary>
        /// Selects the deploy path by the template's runtime type. Casting to object lets the
        /// switch match the class types behind the interface. An unrecognised or null template is
        /// reported and yields false with a null processor.
        /// </summary>
        public static bool TryDeployProcessorTemplate<TAdapter>(Item group, IProcessorTemplate template, out IMessageProcessor messageProcessor, TAdapter adapter = default) where TAdapter : struct, IGenericParserDeployAdapter
        {
            switch ((object)template)
            {
                case SimpleJPathTemplate jpath:
                    return DeploySimpleJpath(group, jpath, out messageProcessor, adapter);
                case SimpleTextTemplate textTemplate:
                    var r = TryDeploySimpleText(group, textTemplate, out var tmpProcessor, adapter);
                    messageProcessor = tmpProcessor;
                    return r;
                default:
                    break;
            }

            // For a null template the name chain yields null, and "<null>" is shown instead.
            adapter.EmitGroupError(group, SH.Format(GT._("Unsupported type of template: '{0}'"), template?.GetType()?.Name ?? "<null>"));
            messageProcessor = null;
            return false;
        }

        /// <summary>
        /// Written from its caller (320's text-parser deploy) and the MQTT deploy (315), which makes its data
        /// points' parsers from the same settings: the parser of one data point from its generic-parser parameters.
        /// A kind the image reads (MessageProcessors' IGenericParser.Read) gets its parser, whatever the transport: the
        /// text parser's reader (290) hands the value its extractor found to the parser's UpdateValue. Of the other
        /// kinds, the fixed-width unsigned integers an adapter supports are the image's raw parser over that many bytes
        /// in that byte order; every other kind is reported, unsupported by the adapter or with no parser in the image.
        /// </summary>
        public static bool TryDeployGenericParser<TAdapter>(Item dataPoint, GroupTypeEnum groupType, GenericParserParameters parameters, MappingType outType, out IGenericParser parser, TAdapter adapter = default) where TAdapter : struct, IGenericParserDeployAdapter
        {
            parser = null;
            // Null parameters give None, which matches no case below and goes on to the adapter's
            // IsFormatterSupported check. Every case of this switch is therefore reached only with
            // non-null parameters.
            var formatter = parameters == null ? ParserType.None : GenericParserParameters.FormatterTypeProperty.Get(parameters);
            ShortString prefix = default, suffix = default;
            if (parameters != null)
                GetPrefixAndSuffix(parameters, out prefix, out suffix);
            switch (formatter)
            {
                case ParserType.Integer:
                    parser = new IntegerParser
                    {
                        OutType = outType, Prefix = prefix, Suffix = suffix,
                        PadSpaces = GenericParserParameters.PadSpacesProperty.Get(parameters),
                        ForceSign = GenericParserParameters.ForceSignProperty.Get(parameters),
                        MinLength = GenericParserParameters.MinLengthProperty.Get(parameters),
                    };
                    return true;
                case ParserType.FloatingPoint:
                    parser = new FloatParser
                    {
                        OutType = outType, Prefix = prefix, Suffix = suffix,
                        PadSpaces = GenericParserParameters.PadSpacesProperty.Get(parameters),
                        ForceSign = GenericParserParameters.ForceSignProperty.Get(parameters),
                        MinLength = GenericParserParameters.MinLengthProperty.Get(parameters),
                        WritePrecision = GenericParserParameters.DecimalPlacesProperty.Get(parameters),
                    };
                    return true;
                case ParserType.Hexadecimal:
                    // the byte order of the value's own bytes (eight for a string or unknown type), as the MQTT deploy packs it
                    if (!TryPackByteOrder(dataPoint, GenericParserParameters.ByteOrderProperty.Get(parameters), outType < MappingType.String ? IGenericParser.GetByteSize(outType) : 8, out var hexByteOrder, adapter))
                        return false;
                    parser = new HexadecimalParser
                    {
                        OutType = outType, Prefix = prefix, Suffix = suffix, ByteOrder = hexByteOrder,
                        PadSpaces = GenericParserParameters.PadSpacesProperty.Get(parameters),
                        UpperCase = GenericParserParameters.UpperCaseProperty.Get(parameters),
                        MinLength = GenericParserParameters.MinLengthProperty.Get(parameters),
                        PrefixMode = GenericParserParameters.HexPrefixProperty.Get(parameters),
                    };
                    return true;
                case ParserType.Mapping:
                    // Mapping parsers get the prefix and suffix already spaced by
                    // GetPrefixAndSuffix.
                    return TryCreateStateMappingParser(dataPoint, groupType, parameters, outType, prefix, suffix, out parser, adapter);
                case ParserType.Date:
                case ParserType.Time:
                case ParserType.DateTime:
                    // Fails for an empty format string and for one without any field letter, such
                    // as a Time string of only "ff".
                    if (!TryParseFormatString(formatter, GenericParserParameters.FormatStringProperty.Get(parameters), prefix.StringValue, suffix.StringValue, outType, out var formatStringParser))
                    {
                        adapter.EmitDataPointError(dataPoint, GT._("Empty or invalid format string"));
                        return false;
                    }
                    parser = formatStringParser;
                    return true;
                case ParserType.Length:
                    // Length is refused for write groups only, so every other group type is
                    // accepted here.
                    if (groupType == GroupTypeEnum.WriteOnly)
                    {
                        adapter.EmitDataPointError(dataPoint, GT._("Length is supported only in Read groups"));
                        return false;
                    }
                    parser = new LengthParser { OutType = outType, LengthType = GenericParserParameters.MeasureTypeProperty.Get(parameters) };
                    return true;
                case ParserType.Raw:
                    // Unlike the fixed-width kinds below, Raw takes its byte count, byte order and
                    // offsets from the parameters, and its type details from the data point.
                    return TryCreateRawParser(dataPoint, GenericParserParameters.ByteCountProperty.Get(parameters), GenericParserParameters.ByteOrderProperty.Get(parameters),
                        GenericParserParameters.DataOffsetProperty.Get(parameters), GenericParserParameters.BitOffsetProperty.Get(parameters), true, out parser, adapter);
                case ParserType.LocalBlob:
                    var blobIdentifier = GenericParserParameters.BlobIdentifierProperty.Get(parameters);
                    if (string.IsNullOrEmpty(blobIdentifier))
                    {
                        adapter.EmitDataPointError(dataPoint, SH.Format(GT._("Missing {0}"), GenericParserParameters.BlobIdentifierProperty.GetMetadataDisplayName()));
                        return false;
                    }
                    parser = new BlobParser
                    {
                        OutType = outType,
                        Key = adapter.RegisterLocalBlob(blobIdentifier),
                        MaxLength = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, GenericParserParameters.MaxLengthProperty.Get(parameters))),
                    };
                    return true;
            }

            // Only kinds without a case above reach here. The adapter decides first whether the
            // kind is allowed at all.
            if (!adapter.IsFormatterSupported(formatter))
            {
                adapter.EmitDataPointError(dataPoint, SH.Format(GT._("Formatter '{0}' is not supported here"), formatter));
                return false;
            }

            // the fixed-width unsigned integers: the raw parser over their bytes, the most significant first (big) or
            // last (little); a byte order as the data points store it (1-based target positions, 0 keeps the order)
            switch (formatter)
            {
                case ParserType.BigUInt16: return TryCreateRawParser(dataPoint, 2, 0, 0, 0, false, out parser, adapter);
                case ParserType.BigUInt32: return TryCreateRawParser(dataPoint, 4, 0, 0, 0, false, out parser, adapter);
                case ParserType.BigUInt64: return TryCreateRawParser(dataPoint, 8, 0, 0, 0, false, out parser, adapter);
                // Each little-endian order lists the positions in descending digits, one digit per
                // byte: 21 for two bytes, 4321 for four, 87654321 for eight.
                case ParserType.LittleUInt16: return TryCreateRawParser(dataPoint, 2, 21, 0, 0, false, out parser, adapter);
                case ParserType.LittleUInt32: return TryCreateRawParser(dataPoint, 4, 4321, 0, 0, false, out parser, adapter);
                case ParserType.LittleUInt64: return TryCreateRawParser(dataPoint, 8, 87654321, 0, 0, false, out parser, adapter);
            }

            // Reached by supported kinds for which this method has no parser.
            adapter.EmitDataPointError(dataPoint, SH.Format(GT._("Formatter '{0}' has no parser in the image"), formatter));
            return false;
        }

        /// <summary>
        /// Converts a stored byte order for byteCount bytes through RealTimeChannelDeployHelper.
        /// Any result other than Success is reported as an invalid byte order, and the method
        /// returns false.
        /// </summary>
        private static bool TryPackByteOrder<TAdapter>(Item dataPoint, int byteOrder, int byteCount, out uint packedOrder, TAdapter adapter) where TAdapter : struct, IGenericParserDeployAdapter
        {
            if (RealTimeChannelDeployHelper.TryTransformU32ByteOrder(byteOrder, byteCount, out packedOrder) == RealTimeChannelDeployHelper.ByteOrderParserResult.Success)
                return true;
            adapter.EmitDataPointError(dataPoint, GT._("Invalid byte order"));
            return false;
        }

        /// <summary>
        /// The raw parser over byteCount bytes of the value in byteOrder: for the raw kind with the data point's
        /// communication value type, array length and signedness (its type), as the MQTT deploy makes it; for the
        /// fixed-width kinds one unsigned value.
        /// </summary>
        private static bool TryCreateRawParser<TAdapter>(Item dataPoint, int byteCount, int byteOrder, ushort dataOffset, byte bitOffset, bool raw, out IGenericParser parser, TAdapter adapter) where TAdapter : struct, IGenericParserDeployAdapter
        {
            // On a failed byte order, parser stays null and the error has already been emitted.
            parser = null;
            if (!TryPackByteOrder(dataPoint, byteOrder, byteCount, out var packedOrder, adapter))
                return false;

            // Signedness comes only from an elementary data-point type. A fixed-width kind, or a
            // type that is not elementary, is treated as unsigned.
            var type = raw ? DataPointProperties.TypeProperty.Get(dataPoint)?.Element as ElementaryType : null;
            parser = new RawParser
            {
                BaseParameters = new ExecutableImage.IOBinaryParsingBaseParameters(
                    raw ? DataPointProperties.CommValueTypeProperty.Get(dataPoint) : ExecutableImage.IOBinaryParsingBaseParameters.VariableType.BuiltIn,
                    dataOffset, bitOffset, (ushort)byteCount, raw ? DataPointProperties.ArrayTypeLength.Get(dataPoint) : 0,
                    type != null && BackendHelpers.IsTypeSigned(type)),
                ByteOrder = packedOrder,
            };
            return true;
        }

        /// <summary>
        /// The state mappings as the MQTT deploy writes them: the unknown-state entry first (in a read group with no
        /// text, its value kept; else its text, value 0), then the others in their order.
        /// </summary>
        private static bool TryCreateStateMappingParser<TAdapter>(Item dataPoint, GroupTypeEnum groupType, GenericParserParameters parameters, MappingType outType, ShortString prefix, ShortString suffix, out IGenericParser parser, TAdapter adapter) where TAdapter : struct, IGenericParserDeployAdapter
        {
            // Fails with a message when the mapping list is null or empty.
            parser = null;
            var mappings = GenericParserParameters.StateMappingsProperty.Get(parameters);
            if (mappings == null || mappings.Count == 0)
            {
                adapter.EmitDataPointError(dataPoint, SH.Format(GT._("Missing {0}"), GenericParserParameters.StateMappingsProperty.GetMetadataDisplayName()));
                return false;
            }

            // Only the first unknown-value entry is moved to the front. Entries are compared by
            // reference, so any further unknown-value entries stay in place as ordinary mappings.
            var unknown = mappings.FirstOrDefault(m => m.IsUnknownValue);
            var ordered = (unknown == null ? mappings : new[] { unknown }.Concat(mappings.Where(m => m != unknown))).ToArray();
            var read = groupType == GroupTypeEnum.ReadOnly;
            // For mappings A=1, Unknown "?"=9, B=2 in a read group, Keys are "", "A", "B" and
            // Values are 9, 1, 2. In a write group, Keys are "?", "A", "B" and Values are 0, 1, 2.
            parser = new StateMappingParser
            {
                HasUnknownState = unknown != null,
                Keys = ordered.Select(m => new ShortString(m == unknown && read ? string.Empty : m.Text)).ToArray(),
                Values = ordered.Select(m => m == unknown && !read ? 0 : (int)m.Value).ToArray(),
                Prefix = prefix,
                Suffix = suffix,
                OutType = outType,
            };
            return true;
        }

        #endregion
    }
}
