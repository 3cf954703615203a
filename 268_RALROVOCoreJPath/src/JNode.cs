/*
 * Describes one step of a path through a UTF-8 JSON document as a mutable struct: the root, a
 * property whose name is a byte range in that document, or an array item by index. Callers keep
 * these in a span used as a stack, where IncrementArrayElement numbers array items through the
 * parent frame's counter and GetDebugPath joins every frame's name into a path like $.a[0].
 * Property names are read back from the document bytes, so the same document must be passed to the
 * name methods.
 */
using System;
using System.Buffers;
using System.Text;
using RALROVO.Core.JPath.Utility;
// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace RALROVO.Core.JPath
{
    [System.Diagnostics.DebuggerDisplay("{Type} - {NameIndex} (len {NameLength})")]
    public struct JNode
    {
        public int StartIndex;
        public NameType Type;
        public int NameIndex;
        public int NameLength;
        /// <summary>
        /// After Reset this is -1, meaning the frame is not counting array items; any value above
        /// -1 is the index its next child will receive.
        /// </summary>
        public int ArrayCounter;

        // ----------------------
        // Construction
        // ----------------------

        public void SetAsRoot()
        {
            this.Type = NameType.Root;
            this.NameIndex = this.NameLength = 0;
        }

        public void SetAsProperty(int nameStart, int nameLength)
        {
            this.Type = NameType.Property;
            this.NameIndex = nameStart;
            this.NameLength = nameLength;
        }

        public void SetAsArrayItem(int arrayIndex)
        {
            this.Type = NameType.ArrayItem;
            // For array items NameIndex holds the item index, not a document offset; GetName
            // formats it as [n].
            this.NameIndex = arrayIndex;
            this.NameLength = 0;
        }

        // ----------------------
        // Gets
        // ----------------------

        public ReadOnlySpan<byte> GetPropertyName(ReadOnlySpan<byte> document)
        {
            return document.Slice(NameIndex, NameLength);
        }

        public string GetPropertyNameString(ReadOnlySpan<byte> document)
        {
            ReadOnlySpan<byte> name = GetPropertyName(document);
            if (name.IsEmpty)
            {
                return String.Empty;
            }

            int charCount = Encoding.UTF8.GetCharCount(name);
            char[] tempBuffer = null;
            // The buffer holds two extra chars before and after the name for the [' and ']
            // wrapper: a 10-char name needs 14 and fits on the stack, a 200-char name rents at
            // least 204 from the pool.
            Span<char> chars = charCount + 4 <= 128 
                ? stackalloc char[128]
                : (tempBuffer = ArrayPool<char>.Shared.Rent(charCount + 4));     // room for the brackets and quotes

            try
            {
                // Decoding at offset 2 leaves room to add the wrapper in front without moving the
                // text.
                var unescapedName = chars.Slice(2, charCount);

                Encoding.UTF8.GetChars(name, unescapedName);
                // A name with a space or a double quote is wrapped, so my key becomes ['my key'].
                if (unescapedName.IndexOf(' ') >= 0 || unescapedName.IndexOf('"') >= 0)
                {
                    unescapedName = chars.Slice(0, unescapedName.Length + 4);

                    unescapedName[0] = '[';
                    unescapedName[1] = '\'';
                    unescapedName[unescapedName.Length - 2] = '\'';
                    unescapedName[unescapedName.Length - 1] = ']';
                }
                // ToString copies the chars into a new string before the finally block returns the
                // rented buffer.
                return unescapedName.ToString();
            }
            finally
            {
                if (tempBuffer != null)
                {
                    ArrayPool<char>.Shared.Return(tempBuffer);
                }
            }
        }

        // ----------------------
        // Methods
        // ----------------------

        public void Reset()
        {
            Type = NameType.None;
            StartIndex = NameIndex = NameLength = 0;
            ArrayCounter = -1;
        }

        public string GetName(ReadOnlySpan<byte> document, out bool dotSeparated)
        {
            // Only property names report dot separation, so GetDebugPath writes '.' before them
            // but not before $ or [n].
            dotSeparated = false;
            switch (Type)
            {
                case NameType.Root: return "$";
                case NameType.ArrayItem: return $"[{NameIndex}]";
                case NameType.Property:
                    dotSeparated = true;
                    return GetPropertyNameString(document);
                default: return "[NONE]";
            }
        }

        /// <summary>
        /// depth is the number of frames in use, so the parent array is stack[depth - 1]; with its
        /// counter at 2 this yields 2 and leaves 3, while depth 0 or a counter of -1 yields false
        /// and -1.
        /// </summary>
        public static bool IncrementArrayElement(int depth, Span<JNode> stack, out int arrayIndex)
        {
            if (depth > 0)
            {
                int index = stack[depth - 1].ArrayCounter;
                if (index > -1)
                {
                    // The span indexer returns a reference, so this increments the stored frame
                    // rather than a copy.
                    stack[depth - 1].ArrayCounter++;
                    arrayIndex = index;
                    return true;
                }
            }
            arrayIndex = -1;
            return false;
        }

        public static string GetDebugPath(ReadOnlySpan<JNode> stack, ReadOnlySpan<byte> document)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < stack.Length; i++)
            {
                var element = stack[i];
                string name = element.GetName(document, out bool dotSep);
                if (dotSep) sb.Append('.');
                sb.Append(name);
            }
            return sb.ToString();
        }
    }
}
