/*
 * Runs a JSON message through a set of path formulas and passes each matched scalar to adapter
 * targets. ReadContent and WriteContent store the formulas, followed by the token table the
 * formulas index into. Read streams the message with Utf8JsonReader, keeping one JNode per depth,
 * and builds a new JPathFormulaContext for each formula. Container starts and ends go to PushNode
 * and PopNode on every context, subtrees that no context wants are skipped, and scalars go to
 * Evaluate. Read succeeds only when the whole message was read, no target failed and every formula
 * reached its match limit.
 */
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.Buffers;
using System.IO;
using System.Text.Json;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    public class JPathProcessor : IMessageProcessor
    {

        /// <summary>
        /// Token table collected during WriteContent, including tokens registered while writing;
        /// until then FlatTokens falls back to RootTokens, which after ReadContent holds every
        /// token the stream carried.
        /// </summary>
        private JPathTokenBase[] m_FlatTokens;

        public JPathFormula[] Formulas;
        public JPathTokenBase[] RootTokens;



        public JPathTokenBase[] FlatTokens => m_FlatTokens ?? RootTokens;

        /// <summary>
        /// Always RequireCompleteJson, so Read scans the whole message and rejects unread trailing
        /// bytes.
        /// </summary>
        public EvaluationMode Mode => EvaluationMode.RequireCompleteJson;

        public override void ReadContent(Endianness endian, BinaryReader br)
        {
            var scont = new JPathSerializerContext();
            // Once any entry fails to read, the remaining entries keep their default value.
            bool golem = true;

            byte jfc = GenericBitConverter.ReadUInt8(endian, br);
            JPathFormula[] jcf = new JPathFormula[jfc];
            for (int i = 0; golem && i < jfc; i++)
                golem &= jcf[i].Read(endian, br);
            Formulas = jcf;

            byte tic = GenericBitConverter.ReadUInt8(endian, br);
            JPathTokenBase[] thc = new JPathTokenBase[tic];
            for (int i = 0; golem && i < tic; i++)
            {
                golem &= JPathTokenBase.TryReadToken(endian, br, scont, out thc[i]);
                // Each token is registered under its table index before the load callbacks run.
                if (golem)
                    scont.RegisterDeserializedToken(thc[i], (byte)i);
            }
            // Callbacks run only after the whole table is registered.
            scont.DispatchLoadCallbacks();
            RootTokens = thc;
        }
        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            var scont = new JPathSerializerContext();

            JPathFormula[] jpfs = Formulas;
            // Counts are single bytes, so at most 255 formulas are written.
            byte jpfc = (byte)Math.Min(255, jpfs.Length);
            GenericBitConverter.WriteUInt8(endian, jpfc, bw);
            for (int i = 0; i < jpfc; i++)
                jpfs[i].Write(endian, bw);

            JPathTokenBase[] thc = RootTokens;
            // Position of the token count byte, which is rewritten once the final count is known.
            int theeOffset = (int)bw.BaseStream.Position;
            byte tic = (byte)thc.Length;
            GenericBitConverter.WriteUInt8(endian, tic, bw);


            // Every root token is registered before any token is written.
            for (int i = 0; i < thc.Length; i++)
            {
                scont.RegisterTokenSerialization(thc[i], out _);

            }



            for (int i = 0; i < thc.Length; i++)
            {
                JPathTokenBase.WriteToken(endian, bw, thc[i], scont);
            }

            // Tokens the context holds at indices past the root ones are appended in index order;
            // e.g. 3 root tokens plus tokens at indices 3 and 4 give a final count of 5.
            int tokenCount = thc.Length;
            while (tokenCount < 255 && scont.TryGetToken((byte)tokenCount, out JPathTokenBase t))
            {
                JPathTokenBase.WriteToken(endian, bw, t, scont);
                tokenCount++;
            }



            m_FlatTokens = scont.GetTokens();

            // Patches the count byte, then returns to the end so later writes continue after the
            // token table.
            int curEnd = (int)bw.BaseStream.Position;
            bw.Seek(theeOffset, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt8(endian, (byte)tokenCount, bw);
            bw.Seek(curEnd, SeekOrigin.Begin);

        }
        public override int GetMaxContentSize<TAdapter>(TAdapter adapter = default)
        {
            return 0;
        }

        public override bool Read<TAdapter>(ReadOnlySpan<byte> message, out int bytesConsumed, TAdapter adapter = default)
        {
            bool writeError = default;
            Utf8JsonReader reader = new Utf8JsonReader(message, JsonExtensions.DefaultOptions);
            // One node per possible JSON depth; a scalar in the deepest container the reader allows sits at MaxDepth, hence the one more.
            Span<JNode> depthDict = new JNode[JsonExtensions.DefaultOptions.MaxDepth + 1];

            JPathFormula[] jpfs = Formulas;
            // Contexts are built on each call, so match progress never carries over between
            // messages.
            JPathFormulaContext[] jpfcs = new JPathFormulaContext[jpfs.Length];
            for (int i = 0; i < jpfs.Length; i++)
                jpfcs[i] = new JPathFormulaContext(jpfs[i], FlatTokens);

            depthDict[0].SetAsRoot();
            // All contexts share one state object; each call overwrites Depth, TokenMap and
            // RecursiveFlags before evaluating.
            MatcherState state = new MatcherState
            {
                Depth = 0,
                Document = message,
                Stack = depthDict,
                RecursiveFlags = 0,
                TokenMap = FlatTokens
            };
            int matchCount = 0;
            int solvedMatchCount = 0;
            // With RequireCompleteJson the loop runs to the end of input; otherwise it stops once
            // it has counted as many completions as there are formulas.
            int solveLength = Mode.HasFlag(EvaluationMode.RequireCompleteJson) ? int.MaxValue : jpfcs.Length;
            while (reader.ReadSafe() && solveLength > solvedMatchCount)
            {
                int depth = reader.CurrentDepth;

                int curItem;
                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:

                        depthDict[depth].ArrayCounter = reader.TokenType == JsonTokenType.StartArray ? 0 : -1;
                        depthDict[depth].StartIndex = (int)reader.TokenStartIndex;
                        if (JNode.IncrementArrayElement(depth, depthDict, out curItem))
                            depthDict[depth].SetAsArrayItem(curItem);

                        int matchCountLocal = 0;
                        // Bits 0 through depth, which PushNode uses to see whether a recursive
                        // token applies at or above this level.
                        long recursiveMask = JPathFormulaContext.CreateRecursiveMask(depth);
                        // Every context is pushed, not only up to the first hit, because each
                        // context tracks its own path.
                        for (int i = 0; i < jpfcs.Length; i++)
                        {
                            if (jpfcs[i].PushNode(state, depth, recursiveMask))
                                matchCountLocal++;
                        }
                        // No formula can match inside this container, so its subtree is skipped;
                        // Skip leaves the reader on the closing token, which the loop would
                        // otherwise never see, so the pop and reset happen here.
                        if (matchCountLocal <= 0)
                        {
                            reader.SkipSafe();

                            var tt = reader.TokenType;
                            if (tt == JsonTokenType.EndObject || tt == JsonTokenType.EndArray)
                            {
                                for (int i = 0; i < jpfcs.Length; i++)
                                    jpfcs[i].PopNode(state, depth);
                                depthDict[depth].Reset();
                            }
                        }
                        break;

                    case JsonTokenType.EndObject:
                    case JsonTokenType.EndArray:
                        for (int i = 0; i < jpfcs.Length; i++)
                            jpfcs[i].PopNode(state, depth);
                        depthDict[depth].Reset();
                        break;

                    case JsonTokenType.PropertyName:
                        // The escaped name's start and length in the message are stored on this
                        // depth's node.
                        depthDict[depth].StartIndex = (int)reader.TokenStartIndex;
                        depthDict[depth].SetAsProperty(reader.FindEscapedString(message, out var stringLen), stringLen);
                        break;

                    case JsonTokenType.String:
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                    case JsonTokenType.Null:

                        if (JNode.IncrementArrayElement(depth, depthDict, out curItem))
                            depthDict[depth].SetAsArrayItem(curItem);

                        for (int i = 0; i < jpfcs.Length; i++)
                        {
                            if (jpfcs[i].Evaluate(state, depth, out int matchId))
                            {
                                var value = GetValue(message, reader);
                                // Formula index in the high byte and match number in the low byte,
                                // e.g. formula 2's third match gives 0x0202.
                                ushort id = (ushort)((i << 8) | matchId);
                                // Index 0 fetches the first target, and lastId chains to further
                                // targets for the same id until it is 0; a missing target or a
                                // failed update marks the call as failed, but scanning continues.
                                if (adapter.TryGetTarget(id, 0, out var parser, out var output, out int lastId))
                                {
                                    do
                                    {
                                        writeError |= !parser.UpdateValue(value, output, out _);
                                    } while (lastId > 0 && adapter.TryGetTarget(id, lastId, out parser, out output, out lastId));
                                }
                                else
                                {
                                    writeError = true;
                                }
                                matchCount++;
                                // Counted each time a context at its limit matches; the final
                                // result recounts after the loop.
                                if (jpfcs[i].IsComplete)
                                    solvedMatchCount++;
                            }
                        }
                        break;
                }
            }
            bytesConsumed = (int)reader.BytesConsumed;

            if (Mode.HasFlag(EvaluationMode.RequireCompleteJson))
            {
                // Unread trailing bytes fail the whole call.
                if (bytesConsumed < message.Length)
                    return false;
            }


            if (writeError)
                return false;


            // Counts leading complete contexts, so the result is true only when all have reached
            // MaxMatch; e.g. with 3 formulas and the second short of its limit, the count stops at
            // 1.
            solvedMatchCount = 0;
            while (solvedMatchCount < jpfcs.Length && jpfcs[solvedMatchCount].IsComplete)
                solvedMatchCount++;

            return solvedMatchCount == jpfcs.Length;

        }
        /// <summary>
        /// Strings are sliced from the message at the location FindEscapedString reports; other
        /// scalars use ValueSpan.
        /// </summary>
        private static ReadOnlySpan<byte> GetValue(ReadOnlySpan<byte> message, Utf8JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    var strValue = message.Slice(reader.FindEscapedString(message, out int strlen), strlen);

                    return strValue;
                default:
                    return reader.ValueSpan;
            }
        }

        public override bool Write<TAdapter>(Span<byte> destination, out int bytesWritten, bool doLogicalOr, TAdapter adapter = default)
        {
            bytesWritten = default;
            return false;
        }

        [Flags]
        public enum EvaluationMode
        {
            None = 0,
            RequireCompleteJson = 1,
        }
    }
}
