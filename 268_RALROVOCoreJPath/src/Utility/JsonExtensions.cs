using System;
using System.Text.Json;

namespace RALROVO.Core.JPath.Utility
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Shared reader options. Trailing commas are accepted, comments are skipped, and nesting
        /// is capped at 64 levels.
        /// </summary>
        public static JsonReaderOptions DefaultOptions { get; } = new JsonReaderOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
            MaxDepth = 64
        };

        /// <summary>
        /// Returns whether a Utf8JsonReader has any data left to read.
        /// </summary>
        /// <param name="reader">Utf8 reader.</param>
        /// <returns>Returns true if there is open data left to read.</returns>
        public static bool ReadSafe(
            this ref Utf8JsonReader reader,
            bool skipOnError = false)
        {
            // Reader errors are turned into a false return, so callers treat malformed JSON the
            // same as running out of data.
            try
            {
                return reader.Read();
            }
            catch (Exception)
            {
                if (skipOnError)
                {
                    // With skipOnError, a failed read tries one skip and then one more read, with
                    // no further retries. The reader is a ref struct passed by ref, so the skip
                    // moves the caller's reader too.
                    reader.SkipSafe();
                    return reader.ReadSafe(false);
                }

                return false;
            }
        }

        /// <summary>
        /// Invokes the Skip method on a Json Reader but suppresses errors.
        /// </summary>
        /// <param name="reader">JsonReader to skip on.</param>
        public static void SkipSafe(this ref Utf8JsonReader reader)
        {
            try
            {
                // Skip can throw on incomplete or malformed input. Those errors are swallowed
                // here, and callers find out by checking TokenType afterwards.
                reader.Skip();
            }
            catch
            { }
        }     

        /// <summary>
        /// Attempts to read a Json Array's size as well as the index of an element located within the array.
        /// The element offset is provided as a parameter.
        /// </summary>
        /// <param name="document">Document used to search for information.</param>
        /// <param name="arrayOffset">Offset for the Json array itself. Must be an opening '['.</param>
        /// <param name="elementOffset">The offset of the element to find the index of.</param>
        /// <param name="elementIndex">Receives the index of the element found.</param>
        /// <param name="arraySize">Receives the size of the array.</param>
        /// <returns>Returns true if the size of the array and index of the element were able to be determined.</returns>
        public static bool TryGetJsonArrayIndicies(ReadOnlySpan<byte> document, int arrayOffset, int elementOffset, out int elementIndex, out int arraySize)
        {
            // The reader is sliced at the array, so TokenStartIndex is relative to arrayOffset.
            // elementOffset must therefore be given on that same relative basis.
            var reader = new Utf8JsonReader(document.Slice(arrayOffset), DefaultOptions);

            elementIndex = -1;
            arraySize = 0;

            if (!(reader.ReadSafe() && reader.TokenType == JsonTokenType.StartArray))
                return false;

            // Depth 0 is the array itself. The loop runs until its closing bracket, or until a
            // read fails, which still leaves whatever count has been reached so far.
            while (reader.ReadSafe() && !(reader.CurrentDepth == 0 && reader.TokenType == JsonTokenType.EndArray))
            {
                // Every element is skipped whole, so seeing a deeper token means the skip failed
                // to move past a nested value.
                if (reader.CurrentDepth > 1)
                    return false;

                bool canSkip;

                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        canSkip = true;
                        break;
                    case JsonTokenType.String:
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                    case JsonTokenType.Null:
                        canSkip = false;
                        break;
                    case JsonTokenType.Comment:
                        // Comments are not elements, so they neither advance the count nor take
                        // part in the offset check.
                        continue;
                    default:
                        return false;
                }

                // Elements are numbered from zero in document order. For example, a start matching
                // the third value gives elementIndex 2.
                if (reader.TokenStartIndex == elementOffset)
                    elementIndex = arraySize;

                arraySize++;

                if (canSkip)
                {
                    // Skip moves the reader to the matching end token of a nested object or array.
                    // Any other token type afterwards means the skip failed, so the whole result
                    // is rejected.
                    reader.SkipSafe();

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.EndObject:
                        case JsonTokenType.EndArray:
                            break;
                        default:
                            return false;
                    }
                }
            }

            // The size counts as known only when the requested element was also found. An element
            // offset that is missing fails the whole call.
            if (elementIndex == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Attempts to read a Json Array index of an element within that array, given the element offset.
        /// </summary>
        /// <param name="document">Document used to search for information.</param>
        /// <param name="arrayOffset">Offset for the Json array itself. Must be an opening '['.</param>
        /// <param name="elementOffset">The offset of the element to find the index of.</param>
        /// <param name="elementIndex">Receives the index of the element found.</param>
        /// <returns>Returns true if the index for the element was able to be determined.</returns>
        public static bool TryGetJsonArrayElementIndex(ReadOnlySpan<byte> document, int arrayOffset, int elementOffset, out int elementIndex)
        {
            var reader = new Utf8JsonReader(document.Slice(arrayOffset), DefaultOptions);

            elementIndex = -1;
            var arraySize = 0;

            if (!(reader.ReadSafe() && reader.TokenType == JsonTokenType.StartArray))
                return false;

            while (reader.ReadSafe() && !(reader.CurrentDepth == 0 && reader.TokenType == JsonTokenType.EndArray))
            {
                if (reader.CurrentDepth > 1)
                    return false;

                bool canSkip;

                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        canSkip = true;
                        break;
                    case JsonTokenType.String:
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                    case JsonTokenType.Null:
                        canSkip = false;
                        break;
                    case JsonTokenType.Comment:
                        continue;
                    default:
                        return false;
                }

                // Returns as soon as the element is reached, so unlike TryGetJsonArrayIndicies
                // this never walks the rest of the array.
                if (reader.TokenStartIndex == elementOffset)
                {
                    elementIndex = arraySize;
                    return true;
                }
                
                arraySize++;

                if (canSkip)
                {
                    reader.SkipSafe();

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.EndObject:
                        case JsonTokenType.EndArray:
                            break;
                        default:
                            return false;
                    }
                }

            }

            // Reaching the end of the array, or failing to read, without seeing elementOffset
            // means no index can be given.
            return false;
        }

        /// <summary>
        /// Attempts to read a Json Array's size.
        /// </summary>
        /// <param name="document">Document used to search for information.</param>
        /// <param name="arrayOffset">Offset for the Json array itself. Must be an opening '['.</param>
        /// <param name="arraySize">Receives the size of the array.</param>
        /// <returns>Returns true if the size of the array was able to be determined.</returns>
        public static bool TryGetJsonArraySize(this ReadOnlySpan<byte> document, int arrayOffset, out int arraySize)
        {
            var reader = new Utf8JsonReader(document.Slice(arrayOffset), DefaultOptions);

            arraySize = 0;

            if (!(reader.ReadSafe() && reader.TokenType == JsonTokenType.StartArray))
                return false;

            while (reader.ReadSafe() && !(reader.CurrentDepth == 0 && reader.TokenType == JsonTokenType.EndArray))
            {
                if (reader.CurrentDepth > 1)
                    return false;

                bool canSkip;

                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        canSkip = true;
                        break;
                    case JsonTokenType.String:
                    case JsonTokenType.Number:
                    case JsonTokenType.True:
                    case JsonTokenType.False:
                    case JsonTokenType.Null:
                        canSkip = false;
                        break;
                    case JsonTokenType.Comment:
                        continue;
                    default:
                        return false;
                }

                arraySize++;

                if (canSkip)
                {
                    reader.SkipSafe();

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.EndObject:
                        case JsonTokenType.EndArray:
                            break;
                        default:
                            return false;
                    }
                }
            }

            // This returns true even when reading stopped early on an error, so the size can then
            // fall short of the real element count.
            return true;
        }

        /// <summary>
        /// Finds a named attribute within a valid Json Object.
        /// </summary>
        /// <param name="document">Document to perform the search on.</param>
        /// <param name="objectOffset">Offset for the Json object that starts with an opening '{'.</param>
        /// <param name="name">Name to search for.</param>
        /// <param name="reader">Reader that will point to the contents of the attribute in which we want on success.</param>
        /// <returns>Returns true if the attribute was able to be found in the Json Object. (It matched the specified name).</returns>
        public static bool TryGetJsonAttribute(
            this ReadOnlySpan<byte> document,
            int objectOffset,
            ReadOnlySpan<byte> name,
            out Utf8JsonReader reader)
        {
            // On success the reader is left on the attribute's value. It works in offsets relative
            // to objectOffset, not to the full document.
            reader = new Utf8JsonReader(document.Slice(objectOffset), DefaultOptions);

            if (!(reader.ReadSafe() && reader.TokenType == JsonTokenType.StartObject))
                return false;

            while (reader.ReadSafe() && !(reader.CurrentDepth == 0 && reader.TokenType == JsonTokenType.EndObject))
            {
                // Tokens nested inside a value are passed over. Normally this cannot happen,
                // because nested values are skipped below.
                if (reader.CurrentDepth > 1)
                    continue;

                if (reader.TokenType != JsonTokenType.PropertyName)
                    return false;

                // The comparison runs on the property name before Read moves past it.
                // ValueTextEquals compares against the unescaped name.
                var isAttribute = reader.ValueTextEquals(name);

                // A plain Read is used here instead of ReadSafe, so a malformed value after a name
                // throws to the caller.
                if (!reader.Read())
                    return false;

                // Returns with the reader on the value token, which for an object or array is its
                // start token.
                if (isAttribute)
                    return true;

                bool canSkip;

                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                    case JsonTokenType.StartArray:
                        canSkip = true;
                        break;
                    default:
                        canSkip = false;
                        break;
                }

                if (canSkip)
                {
                    reader.SkipSafe();

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.EndObject:
                        case JsonTokenType.EndArray:
                            break;
                        default:
                            return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the index of an escaped string starting at the Current Index of a Json Reader.
        /// </summary>
        /// <param name="reader">Json Reader to search on.</param>
        /// <param name="document">Document the Json Reader is located in.</param>
        /// <param name="nameLength">Receives the full length of the string.</param>
        /// <returns>Returns the index of the string.</returns>
        public static int FindEscapedString(
            this Utf8JsonReader reader,
            ReadOnlySpan<byte> document,
            out int nameLength)
        {
            // ValueSpan holds raw bytes without the quotes. Its length is therefore the stored
            // length, including any escape sequences.
            nameLength = reader.ValueSpan.Length;

            // For an empty string there is no value byte to search for, so the token start, the
            // opening quote, is returned.
            if (nameLength == 0)
                return (int)reader.TokenStartIndex;

            // The scan moves forward from the token start until it finds the first value byte. For
            // a simple string, "ab" at index 10 gives 11.
            var index = (int)reader.TokenStartIndex;

            // Search for the first byte of the value, skipping the opening quote of the token
            while (reader.ValueSpan[0] != document[index])
                index++;

            return index;
        }
    }
}
