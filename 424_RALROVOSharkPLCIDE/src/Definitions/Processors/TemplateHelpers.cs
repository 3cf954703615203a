using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.JPath.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Utils;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    /// <summary>
    /// Helper methods for the template processors
    /// </summary>
    public static class TemplateHelpers
    {
        /// <summary>
        /// Create the document of message template, data points are replaced with the current names
        /// </summary>
        /// <param name="template">Template to decode</param>
        /// <param name="nameMap">Name map presented as <see cref="ItemReference"/></param>
        /// <param name="startMarker">Data point start marker</param>
        /// <param name="endMarker">Data point end marker</param>
        /// <param name="updatedMap">Updated name mapping</param>
        /// <returns>Created document</returns>
        public static TextDocument CreateDocument(ReadOnlyMemory<char> template, Dictionary<string, ItemReference> nameMap, 
            string startMarker, string endMarker, string escapedStartMarker, 
            out Dictionary<string, ItemReference> updatedMap)
        {
            // Maps old names to current names, only for items whose name changed.
            var renameMap = new Dictionary<string, string>();

            updatedMap = new Dictionary<string, ItemReference>();

            if (nameMap != null)
            {
                foreach (var kvp in nameMap)
                {
                    // Entries whose reference no longer resolves to an element are dropped from
                    // the updated map.
                    if (kvp.Value.Element is { } item)
                    {
                        var currentName = item.GetName();

                        if (kvp.Key != currentName)
                            renameMap.Add(kvp.Key, currentName);

                        // Two old names resolving to one item collapse into a single entry keyed
                        // by the current name.
                        updatedMap[currentName] = kvp.Value;
                    }
                }
            }

            // document name changes may occur after the item
            // have been renamed (e.g. solution export, copy/paste)
            var document = new TextDocument(new Rope<char>(template.Span));

            // Markers the tokenizer would reject leave the text as is, and updatedMap still holds
            // the resolved map.
            if (string.IsNullOrEmpty(startMarker) || string.IsNullOrEmpty(endMarker)
                || string.IsNullOrEmpty(escapedStartMarker) || !escapedStartMarker.StartsWith(startMarker))
                return document;

            try
            {
                // Grouping the replacements keeps them as one document change.
                document.BeginUpdate();

                // documentSpan holds the original text while the document is edited, so positions
                // are shifted by the running offset.
                UpdateDataPointNames(document, template.Span, startMarker, endMarker, escapedStartMarker, renameMap);
            }
            finally
            {
                document.EndUpdate();
            }

            // no points have been renamed
            if (renameMap.Count == 0)
                updatedMap = null;

            return document;
        }
        
        /// <summary>
        /// Update the data point names
        /// </summary>
        /// <param name="document">Document to modify</param>
        /// <param name="documentSpan">Document span</param>
        /// <param name="startMarker">Start marker string</param>
        /// <param name="endMarker">End marker string</param>
        /// <param name="escapedStartMarker">Escaped start marker string</param>
        /// <param name="updatedNames">Updated names</param>
        /// <returns><c>true</c> if data point names have been updated, <c>false</c> otherwise</returns>
        public static bool UpdateDataPointNames(TextDocument document, ReadOnlySpan<char> documentSpan, string startMarker, string endMarker, string escapedStartMarker, IDictionary<string, string> updatedNames)
        {
            var changed = false;
            var n = 0;
            var offset = 0;
            int pos;

            var startMarkerSpan = startMarker.AsSpan();
            var endMarkerSpan = endMarker.AsSpan();
            var escapedStartMarkerSpan = escapedStartMarker.AsSpan();

            if (startMarkerSpan.Length == 0 || endMarkerSpan.Length == 0 || !escapedStartMarkerSpan.StartsWith(startMarkerSpan))
                return false;

            while ((pos = documentSpan.Slice(n).IndexOf(startMarkerSpan)) != -1)
            {
                // An escaped marker is skipped whole so its text is never taken as a name.
                if (documentSpan.Slice(n + pos).StartsWith(escapedStartMarkerSpan))
                {
                    n += pos + escapedStartMarkerSpan.Length;
                }
                else
                {
                    var nameEnd = documentSpan.Slice(n + pos + startMarker.Length).IndexOf(endMarkerSpan);

                    // An unclosed marker ends the scan; nothing after it is renamed.
                    if (nameEnd == -1)
                        break;

                    string newName = null;
                    TextSegment dataPointSegment = null;
                    var dataPointNames = documentSpan.Slice(n + pos + startMarker.Length, nameEnd).ToString();

                    // this is a composite name
                    if (dataPointNames.IndexOf(SimpleTextTemplate.DataPointSeparator[0]) != -1)
                    {
                        var names = dataPointNames.Split(SimpleTextTemplate.DataPointSeparator[0]);
                        var renamed = new string[names.Length];
                        var update = false;

                        for (var i = 0; i < names.Length; i++)
                        {
                            // newName is reused here; it is overwritten below with the full token
                            // before use.
                            if (updatedNames.TryGetValue(names[i], out newName))
                            {
                                update = true;
                                renamed[i] = newName;
                            }
                            else
                                renamed[i] = names[i];
                        }

                        if (update)
                        {
                            dataPointSegment = new TextSegment
                            {
                                StartOffset = n + pos + offset,
                                Length = dataPointNames.Length + startMarker.Length + endMarker.Length
                            };

                            newName = startMarker + string.Join(SimpleTextTemplate.DataPointSeparator, renamed) + endMarker;
                        }
                    }
                    else if (updatedNames.TryGetValue(dataPointNames, out newName))
                    {
                        // A single name replaces only the text between the markers.
                        dataPointSegment = new TextSegment()
                        {
                            StartOffset = n + pos + offset + startMarker.Length,
                            Length = dataPointNames.Length
                        };
                    }

                    if (dataPointSegment != null)
                    {
                        document.Replace(dataPointSegment, newName);

                        // offset carries the length change into later segments, e.g. renaming "A"
                        // to "Abc" moves every later token by +2.
                        offset += newName.Length - dataPointSegment.Length;

                        changed = true;
                    }

                    // n advances in original text coordinates, past the end marker.
                    n += pos + startMarker.Length + nameEnd + endMarker.Length;
                }
            }

            return changed;
        }

        /// <summary>
        /// Check if the document is equal to the saved template
        /// </summary>
        /// <param name="document">Document to check</param>
        /// <param name="savedDocument">The saved template</param>
        /// <param name="buffer">When the return value is <c>false</c>, this parameters is set to the document content buffer</param>
        /// <param name="length">This parameters is set to the length of the document content</param>
        /// <returns><c>true</c> if the document is the same as saved template, <c>false</c> otherwise</returns>
        public static bool IsDocumentEqual(TextDocument document, ReadOnlySpan<char> savedDocument, out char[] buffer, out int length)
        {
            length = document.TextLength;
            // The rented buffer may be longer than length, so only the first length characters are
            // valid.
            buffer = ArrayPool<char>.Shared.Rent(length);

            var measureState = new TextDocumentPeekers.MeasureCopyState
            {
                TextBuffer = buffer,
                MaxCopyLength = length
            };

            document.PeekBuffers(TextDocumentPeekers.Copy, measureState);

            var template = buffer.AsSpan(0, length);

            // When equal, the buffer goes back to the pool and the out value is null; otherwise
            // the caller owns it.
            if (savedDocument.SequenceEqual(template))
            {
                ArrayPool<char>.Shared.Return(buffer);
                buffer = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Serialize the template
        /// </summary>
        /// <param name="template">Template to serialize</param>
        /// <returns>Base64 formated compressed template</returns>
        public static string SerializeTemplate(ReadOnlySpan<char> template)
        {
            var templateBuffer = ArrayPool<byte>.Shared.Rent(UTF8Helpers.GetUTF8ByteCount(template));
            byte[] deflateBuffer = null;

            try
            {
                var count = UTF8Helpers.GetUTF8Bytes(template, templateBuffer);

                // Sized for the worst case so the fixed-size MemoryStream cannot overflow.
                deflateBuffer = ArrayPool<byte>.Shared.Rent(GZipHelpers.GetMaxCompressedSize(count));

                using var stream = new MemoryStream(deflateBuffer, true);
                // leaveOpen is true so the memory stream stays readable after the deflate stream
                // is closed to flush its last block.
                using var deflateStream = new DeflateStream(stream, CompressionLevel.Optimal, true);

                deflateStream.Write(templateBuffer, 0, count);
                deflateStream.Close();

                // Only the bytes written, up to stream.Position, are encoded, not the whole rented
                // buffer.
                return Convert.ToBase64String(deflateBuffer, 0, (int)stream.Position);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(templateBuffer);

                if (deflateBuffer != null)
                    ArrayPool<byte>.Shared.Return(deflateBuffer);
            }
        }

        /// <summary>
        /// Deseraialize the template
        /// </summary>
        /// <param name="base64Template">Serialized template</param>
        /// <returns>Deserialized template as character array</returns>
        public static char[] DeserializeTemplate(string base64Template)
        {
            // An initial guess; the buffer doubles below whenever it fills.
            var decodedBuffer = ArrayPool<byte>.Shared.Rent(base64Template.Length * 2);
            var decodedLength = 0;

            try
            {
                using var stream = new MemoryStream(Convert.FromBase64String(base64Template));
                using var deflateStream = new DeflateStream(stream, CompressionMode.Decompress);

                while (true)
                {
                    var count = deflateStream.Read(decodedBuffer, decodedLength, decodedBuffer.Length - decodedLength);

                    decodedLength += count;

                    // A zero read marks the end of the compressed data.
                    if (count == 0)
                        break;

                    if (!deflateStream.CanRead)
                        break;

                    // A full buffer is swapped for one twice as large, keeping the bytes read so
                    // far.
                    if (decodedLength == decodedBuffer.Length)
                    {
                        var tempBuffer = ArrayPool<byte>.Shared.Rent(decodedBuffer.Length * 2);

                        decodedBuffer.CopyTo(tempBuffer, 0);
                        ArrayPool<byte>.Shared.Return(decodedBuffer);
                        decodedBuffer = tempBuffer;
                    }
                }

                // Decoding happens before the finally block returns the buffer to the pool.
                return System.Text.Encoding.UTF8.GetChars(decodedBuffer, 0, decodedLength);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(decodedBuffer);
            }
        }

        /// <summary>
        /// Remap the document name map
        /// </summary>
        /// <param name="map">Map where old names and new names are paired</param>
        /// <param name="originalMap">Original document name map</param>
        /// <returns>Remapped document name map</returns>
        public static Dictionary<string, ItemReference> RemapDataPoints(IDictionary<string, ItemReference> map, Dictionary<string, ItemReference> originalMap)
        {
            if (originalMap != null)
            {
                // check if any remapping needs to be done
                var remapNeeded = false;
                var newMap = new Dictionary<string, ItemReference>();

                foreach (var kvp in originalMap)
                {
                    // Only names present in both maps take the new reference; other entries are
                    // kept as they are.
                    if (map.TryGetValue(kvp.Key, out var item))
                    {
                        if (!Equals(item, kvp.Value))
                            remapNeeded = true;

                        newMap[kvp.Key] = item;
                    }
                    else
                        newMap[kvp.Key] = kvp.Value;
                }

                // The original instance is returned when nothing changed, so callers can compare
                // by reference.
                if (remapNeeded)
                    return newMap;
            }

            return originalMap;
        }
    }
}
