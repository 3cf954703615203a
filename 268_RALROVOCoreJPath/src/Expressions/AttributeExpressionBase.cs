/*
 * Defines the shared shape of single-attribute filter checks and the tagged binary format that
 * stores them. Each check carries a one-byte attribute id, matches against the caller's current
 * JSON token, and reads and writes its own fields. TryReadExpression and WriteExpression wrap
 * those fields with a one-byte type tag so the concrete class can be rebuilt on read.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions
{
    public abstract class AttributeExpressionBase
    {
        /// <summary>
        /// These numeric values are the stored tags (BooleanCompare 1 through StringCompare 5), so
        /// reordering or inserting members changes the format. None (0) is never written and fails
        /// on read.
        /// </summary>
        public enum AttributeExpressionType : byte
        {
            None,
            BooleanCompare,
            Exists,
            NullCompare,
            NumberCompare,
            StringCompare,
        }

        /// <summary>
        /// This is a one-byte id, not a name. GetDebugString receives the name separately, and
        /// ToString falls back to "attr" followed by this id.
        /// </summary>
        public byte AttributeId;

        public abstract string GetDebugString(ReadOnlyMemory<byte> attributeName);

        public abstract bool Match(bool exists, Utf8JsonReader reader);

        public abstract bool ReadContent(Endianness endian, BinaryReader br);
        public abstract void WriteContent(Endianness endian, BinaryWriter bw);

        public static bool TryReadExpression(Endianness endian, BinaryReader br, out AttributeExpressionBase expression)
        {
            // The tag byte is consumed first, and the chosen class's ReadContent reads the payload
            // that follows.
            var type = (AttributeExpressionType)GenericBitConverter.ReadUInt8(endian, br);
            switch (type)
            {
                case AttributeExpressionType.BooleanCompare:
                    expression = new AttributeBooleanCompareExpression();
                    break;
                case AttributeExpressionType.Exists:
                    expression = new AttributeExistsExpression();
                    break;
                case AttributeExpressionType.NullCompare:
                    expression = new AttributeNullCompareExpression();
                    break;
                case AttributeExpressionType.NumberCompare:
                    expression = new AttributeNumberCompareExpression();
                    break;
                case AttributeExpressionType.StringCompare:
                    expression = new AttributeStringCompareExpression();
                    break;
                default:
                    // An unknown tag, None included, yields a null expression and false with no
                    // further reads, leaving the stream just past the tag.
                    expression = default;
                    return false;
            }
            return expression.ReadContent(endian, br);
        }

        public static void WriteExpression(Endianness endian, BinaryWriter bw, AttributeExpressionBase expression)
        {
            // Each class must map to the tag TryReadExpression expects. Any other subclass throws
            // before anything is written.
            var type =
                expression is AttributeBooleanCompareExpression ? AttributeExpressionType.BooleanCompare :
                expression is AttributeExistsExpression ? AttributeExpressionType.Exists :
                expression is AttributeNullCompareExpression ? AttributeExpressionType.NullCompare :
                expression is AttributeNumberCompareExpression ? AttributeExpressionType.NumberCompare :
                expression is AttributeStringCompareExpression ? AttributeExpressionType.StringCompare :
                throw new Exception();
            GenericBitConverter.WriteUInt8(endian, (byte)type, bw);
            expression.WriteContent(endian, bw);
        }
    }
}
