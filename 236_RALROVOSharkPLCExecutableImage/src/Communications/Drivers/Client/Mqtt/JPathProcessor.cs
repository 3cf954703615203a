/*
 * Stores a JPath message processor: a list of formulas, each a token map with recursion flags and
 * a match limit, followed by a list of tokens serialized through a shared JPathSerializerContext.
 * Reading fills both arrays in the order the writer produced them. On writing, the token count is
 * first written as a placeholder and patched after the tokens, because the context can supply
 * tokens beyond the given array.
 */
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt
{
    public struct JPathFormula
    {
        public byte[] TokenMap { get; set; }
        public long RecursiveFlags { get; set; }
        public byte MaxMatch { get; set; }

        /// <summary>
        /// The layout is a count byte, that many token-map bytes, RecursiveFlags as an MSB
        /// variable-length integer, then one MaxMatch byte. It returns true on every path.
        /// </summary>
        public bool Read(Endianness endian, BinaryReader br)
        {
            byte len = GenericBitConverter.ReadUInt8(endian, br);
            byte[] tokenMap = new byte[len];

            for (int i=0; i<len; i++)
            {
                tokenMap[i] = GenericBitConverter.ReadUInt8(endian, br);
            }
            TokenMap = tokenMap;

            RecursiveFlags = GenericBitConverter.ReadVarLength64IntMSB(endian, br);
            MaxMatch = GenericBitConverter.ReadUInt8(endian, br);
            return true;
        }

        public void Write(Endianness endian, BinaryWriter bw)
        {
            byte[] tokenMap = TokenMap;
            // At most 255 entries are counted and written, matching the one-byte count that Read
            // expects.
            byte len = (byte)Math.Min(byte.MaxValue, tokenMap.Length);

            GenericBitConverter.WriteUInt8(endian, len, bw);
            for (int i = 0; i < len; i++)
            {
                GenericBitConverter.WriteUInt8(endian, tokenMap[i], bw);
            }

            GenericBitConverter.WriteVarLength64IntMSB(endian, bw, RecursiveFlags);
            GenericBitConverter.WriteUInt8(endian, MaxMatch, bw);
        }
    }

    public class JPathProcessor : IMessageProcessor
    {
        public JPathFormula[] Formulas;
        public JPathTokenBase[] Tokens;

        public override void ReadContent(Endianness endian, BinaryReader br)
        {
            JPathSerializerContext ctx = new JPathSerializerContext();
            bool success = true;

            {
                byte formulaLen = GenericBitConverter.ReadUInt8(endian, br);
                JPathFormula[] formulas = new JPathFormula[formulaLen];

                // Reading stops at the first failed formula, and later entries keep their default
                // values.
                for (int i = 0; success && (i < formulaLen); i++)
                {
                    success &= formulas[i].Read(endian, br);
                }

                Formulas = formulas;
            }

            {
                byte tokenLen = GenericBitConverter.ReadUInt8(endian, br);
                JPathTokenBase[] tokens = new JPathTokenBase[tokenLen];

                // Each token read successfully is registered under its array index. The loop stops
                // at the first failure and leaves the remaining entries null.
                for (int i = 0; success && (i < tokenLen); i++)
                {
                    success &= JPathTokenBase.TryReadToken(endian, br, ctx, out tokens[i]);
                    if (success)
                        ctx.RegisterDeserializedToken(tokens[i], (byte)i);
                }
                // Callbacks are dispatched only after the loop, once every token that was read has
                // been registered with the context.
                ctx.DispatchLoadCallbacks();

                Tokens = tokens;
            }
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw)
        {
            JPathSerializerContext ctx = new JPathSerializerContext();

            {
                JPathFormula[] formulas = Formulas;
                // The count is capped at 255, and the loop below writes only that many formulas,
                // so the stored count and the data agree.
                byte formulaLen = (byte)Math.Min(byte.MaxValue, formulas.Length);

                GenericBitConverter.WriteUInt8(endian, formulaLen, bw);
                for (int i = 0; i < formulaLen; i++)
                {
                    formulas[i].Write(endian, bw);
                }
            }

            {
                JPathTokenBase[] tokens = Tokens;

                // The count's position is saved so it can be overwritten once the real number of
                // written tokens is known, which needs a seekable stream.
                int currentOffset = (int)bw.BaseStream.Position;
                byte tokenLen = (byte)tokens.Length;
                GenericBitConverter.WriteUInt8(endian, tokenLen, bw);

                int i;
                byte overflowReference = default;
                // Every token is registered with the context before any is written, so the writing
                // loop runs with the whole set already known to the context.
                for (i = 0; i < tokens.Length; ctx.RegisterTokenSerialization(tokens[i], ref overflowReference), i++) ;
                for (i = 0; i < tokens.Length; JPathTokenBase.WriteToken(endian, bw, tokens[i], ctx), i++) ;

                JPathTokenBase overflowToken = default;
                // Tokens the context holds at indices past the array are appended, up to index
                // 254. Example: with three tokens in the array and context tokens at 3 and 4 but
                // none at 5, i ends at 5.
                while ((i < byte.MaxValue) && ctx.TryGetToken((byte)i, out overflowToken))
                {
                    JPathTokenBase.WriteToken(endian, bw, overflowToken, ctx);
                    i++;
                }

                int endOffset = (int)bw.BaseStream.Position;
                bw.Seek(currentOffset, SeekOrigin.Begin);
                // The final count, array tokens plus appended ones, replaces the placeholder, and
                // the writer then returns to the end of the data.
                GenericBitConverter.WriteUInt8(endian, (byte)i, bw);
                bw.Seek(endOffset, SeekOrigin.Begin);
            }
        }
    }
}
