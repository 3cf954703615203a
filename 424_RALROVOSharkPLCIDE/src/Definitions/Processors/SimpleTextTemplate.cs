using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Utils;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    /// <summary>
    /// Simple text template used to configure a text message that might include process field values and system variables.
    /// </summary>
    /// <remarks>
    /// Template items are:
    ///     - plain text and special constants
    ///     - field values are listed between start marker and end marker, e.g.: {MyField}
    ///     - values of multiple fields are listed between start marker and end marker separated by '|', e.g.: {$VarValue|ValueByte}
    ///       in case each field has a valid value, followed by value of the leftmost field is returned, otherwise the next field into the right side is
    ///       evaluated and followed by it value is returned
    ///     - escaping of start marker is accomplished via using double start marker, e.g.: {{ - the text untill next end marker '}' is interpreted as plain text 
    /// </remarks>
    [SerializationGuid("8826527C-55BA-49D9-98C5-4DC89C47E1E0")]
    public class SimpleTextTemplate : IProcessorTemplate, IRalrovoSerializable, ICloneable
    {
        #region internal structures

        /// <summary>
        /// Document parser
        /// </summary>
        public ref struct Parser
        {
            /// <summary>
            /// Token kind
            /// </summary>
            public enum Kind
            {
                None,
                /// <summary>
                /// Normal text
                /// </summary>
                Blob,
                /// <summary>
                /// Escaped data point names
                /// </summary>
                EscapedDataPoints,
                /// <summary>
                /// Invalid token
                /// </summary>
                Invalid
            }

            #region private fields
            ReadOnlySpan<char> m_StartMarker;
            ReadOnlySpan<char> m_EndMarker;
            ReadOnlySpan<char> m_EscapedStartMarker;
            ReadOnlySpan<char> m_Template;
            int m_Offset;
            #endregion

            #region public properties
            /// <summary>
            /// Gets the kind of template token
            /// </summary>
            public Kind TokenKind { get; private set; }

            /// <summary>
            /// Gets current token
            /// </summary>
            public ReadOnlySpan<char> Current { get; private set; }

            /// <summary>
            /// Gets the character position of current token within template
            /// </summary>
            public int Offset => m_Offset;

            /// <summary>
            /// Gets value indicating if current token is escaped
            /// </summary>
            public bool IsEscaped { get; private set; }
            #endregion

            #region construction
            /// <summary>
            /// Initialize token parser
            /// </summary>
            /// <param name="template">Template ro parse</param>
            Parser(ReadOnlySpan<char> template, ReadOnlySpan<char> startMarker, ReadOnlySpan<char> endMarker, ReadOnlySpan<char> escapedStartMarker)
            {
                m_StartMarker = startMarker;
                m_EndMarker = endMarker;
                m_EscapedStartMarker = escapedStartMarker;
                m_Template = template;
                m_Offset = 0;
                Current = ReadOnlySpan<char>.Empty;
                TokenKind = Kind.None;
                IsEscaped = false;
            }
            #endregion

            #region public methods
            /// <summary>
            /// Gets data points used in current token
            /// </summary>
            /// <returns></returns>
            public string[] GetDataPointNames()
            {
                // Current spans the whole token including both markers, so trimming one start and
                // one end marker leaves only the names; for "{A|B}" with one-character markers
                // this gives "A|B".
                var dataPointsSpan = Current.Slice(m_StartMarker.Length, Current.Length - m_StartMarker.Length - m_EndMarker.Length);

                // Empty entries are dropped, so "{A||B}" yields two names and "{}" yields none.
                return dataPointsSpan.ToString().Split(new[] { DataPointSeparator }, StringSplitOptions.RemoveEmptyEntries);
            }

            /// <summary>
            /// Gets current token as UTF-8 blob
            /// </summary>
            /// <returns></returns>
            /// <remarks>
            /// In case current token is escaped, each escaped start marker is replaced with the start marker
            /// </remarks>
            public ReadOnlyMemory<byte> GetCleanBlob()
            {
                // An unescaped token is encoded as is; only escaped blobs need their escaped start
                // markers collapsed.
                if (!IsEscaped)
                    return UTF8Helpers.GetUTF8Bytes(Current);

                var n = 0;
                var pos = 0;
                var escapedStartMarkerSpan = m_EscapedStartMarker;
                // The replacement is written in UTF-8 bytes, so the start marker is encoded once
                // here rather than per match.
                var startMarkerAsUtf8Span = (ReadOnlySpan<byte>)UTF8Helpers.GetUTF8Bytes(m_StartMarker);
                byte[] buffer = null;

                try
                {
                    int index;

                    // An empty escaped marker would match at every position and never advance, so
                    // it ends the loop at once.
                    while (escapedStartMarkerSpan.Length > 0 && Current.Length > n &&
                        (index = Current.Slice(n).IndexOf(escapedStartMarkerSpan)) >= 0)
                    {
                        if (buffer == null)
                            buffer = ArrayPool<byte>.Shared.Rent(UTF8Helpers.GetUTF8ByteCount(Current));

                        pos += UTF8Helpers.GetUTF8Bytes(Current.Slice(n, index), buffer.AsSpan(pos));

                        startMarkerAsUtf8Span.CopyTo(buffer.AsSpan(pos));
                        pos += startMarkerAsUtf8Span.Length;
                        // Scanning resumes after the escaped marker, so "{{{{" with "{{" as the
                        // escaped marker becomes "{{" and not "{".
                        n += index + escapedStartMarkerSpan.Length;
                    }

                    if (Current.Length > n)
                    {
                        if (buffer == null)
                            return UTF8Helpers.GetUTF8Bytes(Current);

                        pos += UTF8Helpers.GetUTF8Bytes(Current.Slice(n), buffer.AsSpan(pos));
                    }

                    // The result is copied out because the rented buffer goes back to the pool in
                    // the finally block and may be larger than pos.
                    return buffer.AsSpan(0, pos).ToArray();
                }
                finally
                {
                    if (buffer != null)
                        ArrayPool<byte>.Shared.Return(buffer);
                }
            }
            
            /// <summary>
            /// Move to the nex token
            /// </summary>
            /// <returns><c>true</c> the new token is next, <c>false</c> otherwise</returns>
            public bool ReadNextToken()
            {
                var offset = 0;
                // The next token starts right after the current one; before the first call Current
                // is empty and Offset is 0.
                var position = m_Offset + Current.Length;

                if (position >= m_Template.Length)
                    return false;

                var startMarkerSpan = m_StartMarker;
                var endMarkerSpan = m_EndMarker;
                var escapedStartMarkerSpan = m_EscapedStartMarker;

                m_Offset += Current.Length;
                Current = ReadOnlySpan<char>.Empty;
                IsEscaped = false;

                // Without usable markers the rest of the template is one plain text token.
                if (startMarkerSpan.Length == 0 ||
                    endMarkerSpan.Length == 0 ||
                    !escapedStartMarkerSpan.StartsWith(startMarkerSpan))
                {
                    Current = m_Template.Slice(position + offset);
                    TokenKind = Kind.Blob;

                    return true;
                }

                while (true)
                {
                    // offset counts characters already absorbed into this blob by skipped escaped
                    // markers, so the search resumes after them.
                    var template = m_Template.Slice(position + offset);
                    var startPos = template.IndexOf(startMarkerSpan);

                    if (startPos < 0)
                    {
                        TokenKind = Kind.Blob;
                        Current = m_Template.Slice(position, offset + template.Length);

                        return true;
                    }

                    // Only a start marker that is not the start of an escaped marker opens a data
                    // point token.
                    if (!template.Slice(startPos).StartsWith(escapedStartMarkerSpan))
                    {
                        // Text before the marker is returned first as its own blob; the marker is
                        // parsed on the next call.
                        if (startPos > 0)
                        {
                            TokenKind = Kind.Blob;
                            Current = m_Template.Slice(position, offset + startPos);

                            return true;
                        }

                        var pos1 = template.Slice(startMarkerSpan.Length).IndexOf(endMarkerSpan);
                        var pos2 = template.Slice(startMarkerSpan.Length).IndexOf('\n');

                        // A newline before the end marker ends the token as Invalid at that
                        // newline, so one unclosed marker does not swallow the following lines.
                        if (pos2 >= 0 && (pos1 < 0 || pos1 > pos2))
                        {
                            TokenKind = Kind.Invalid;
                            Current = template.Slice(0, pos2 + startMarkerSpan.Length);
                        }
                        else if (pos1 < 0)
                        {
                            // No end marker anywhere makes the rest of the template one Invalid
                            // token.
                            TokenKind = Kind.Invalid;
                            Current = template;
                        }
                        else
                        {
                            TokenKind = Kind.EscapedDataPoints;
                            Current = template.Slice(0, pos1 + startMarkerSpan.Length + endMarkerSpan.Length);
                        }

                        return true;
                    }

                    // TrimStart removes every repeated start marker at this point, so a run such
                    // as "{{{" is taken into the blob whole.
                    offset += template.Length - template.Slice(startPos).TrimStart(startMarkerSpan).Length;
                    // The blob now holds an escaped marker, so GetCleanBlob must collapse it.
                    IsEscaped = true;
                }
            }

            /// <summary>
            /// Gets the current token line number and starting column within line
            /// </summary>
            /// <param name="line">Line number</param>
            /// <param name="column">Line column</param>
            public void GetLinePosition(out int line, out int column)
            {
                // Line is 1-based and column is the count of characters between the last newline
                // and the token start, so it is 0-based.
                var span = m_Template.Slice(0, Offset);
                var lineNumber = 1;
                var endOfLine = span.IndexOf('\n');

                while (endOfLine >= 0)
                {
                    span = span.Slice(endOfLine + 1);
                    ++lineNumber;
                    endOfLine = span.IndexOf('\n');
                }

                line = lineNumber;
                column = span.Length;
            }
            #endregion

            /// <summary>
            /// Create the token parser for a given template
            /// </summary>
            /// <param name="template">Template</param>
            /// <param name="parser">Parser</param>
            public static bool TryCreateParser(ReadOnlySpan<char> template, ReadOnlySpan<char> startMarker, ReadOnlySpan<char> endMarker, ReadOnlySpan<char> escapedStartMarker, out Parser parser)
            {
                // On failure the out value is a default parser with empty template and markers.
                parser = new Parser();

                if (startMarker.Length == 0 || endMarker.Length == 0)
                    return false;

                // The escaped marker must begin with the start marker; the tokenizer relies on
                // this when it tests a found start marker for escaping.
                if (!escapedStartMarker.StartsWith(startMarker))
                    return false;

                parser = new Parser(template, startMarker, endMarker, escapedStartMarker);

                return true;
            }
        }
        #endregion

        #region private fields

        string m_StartMarker;
        string m_EndMarker;
        string m_EscapedStartMarker;
        ReadOnlyMemory<char> m_Template;
        /// <summary>
        /// Maps each data point name as written in the template to the item it refers to, so
        /// renamed items can be found again.
        /// </summary>
        Dictionary<string, ItemReference> m_DataPointNames;
        #endregion

        /// <summary>
        /// Data point separator
        /// </summary>
        public const string DataPointSeparator = "|";

        /// <summary>
        /// Default formatter start marker
        /// </summary>
        public const string DefaultStartMarker = "{";

        /// <summary>
        /// Default formatter end marker
        /// </summary>
        public const string DefaultEndMarker = "}";

        #region public properties
        /// <summary>
        /// Gets formatter template
        /// </summary>
        public ReadOnlyMemory<char> Template => m_Template;

        /// <summary>
        /// Gets formatter start marker
        /// </summary>
        public string StartMarker => m_StartMarker;

        /// <summary>
        /// Gets formatter end marker
        /// </summary>
        public string EndMarker => m_EndMarker;

        /// <summary>
        /// Gets the escaped start marker
        /// </summary>
        /// <remarks>
        /// In case this value is <c>null</c>, the doubled start marker is used as the escaped start marker
        /// </remarks>
        public string EscapedStartMarker => m_EscapedStartMarker ?? m_StartMarker + m_StartMarker;

        /// <inheritdoc/>
        public IDictionary<string, ItemReference> DataPointNames => m_DataPointNames;

        /// <summary>
        /// Exposes the same dictionary read-only; no copy is made.
        /// </summary>
        IReadOnlyDictionary<string, ItemReference> IProcessorTemplate.NameMap => m_DataPointNames;
        #endregion

        #region construction
        /// <summary>
        /// Initialize empty template instance
        /// </summary>
        public SimpleTextTemplate()
        {
            // The escaped marker stays null, so EscapedStartMarker falls back to the doubled start
            // marker.
            m_StartMarker = DefaultStartMarker;
            m_EndMarker = DefaultEndMarker;
        }

        /// <summary>
        /// Initialize template instance
        /// </summary>
        /// <param name="dataPointNames">Data point names</param>
        /// <param name="template">Template</param>
        public SimpleTextTemplate(string startMarker, string endMarker, string escapedStartMarker, IDictionary<string, ItemReference> dataPointNames, ReadOnlyMemory<char> template, bool reuseTemplate = true)
        {
            m_StartMarker = startMarker;
            m_EndMarker = endMarker;
            m_EscapedStartMarker = escapedStartMarker;
            // The map is copied so later changes by the caller do not reach this template.
            m_DataPointNames = new Dictionary<string, ItemReference>(dataPointNames);
            // With reuseTemplate the caller's memory is shared, so its buffer must not change
            // afterwards.
            m_Template = reuseTemplate ? template : template.ToArray();
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Create formatter in order to save its state
        /// </summary>
        /// <param name="document">Formatter document</param>
        /// <param name="group">Formatter group</param>
        /// <param name="currentDataPointNames">Data point names</param>
        /// <param name="startMarker">Start marker</param>
        /// <param name="endMarker">End marker</param>
        /// <returns>Saved formatter</returns>
        /// <remarks>
        /// This is called when the formatter is saved so that we update the persisted state
        /// </remarks>
        internal IProcessorTemplate CreateSave(TextDocument document, Item group, (string, ItemReference)[] currentDataPointNames, string startMarker, string endMarker)
        {
            // Duplicate names keep the last reference, since the indexer overwrites.
            var dataPointNames = new Dictionary<string, ItemReference>();

            for (var i = 0; i < currentDataPointNames.Length; i++)
            {
                var (name, reference) = currentDataPointNames[i];

                dataPointNames[name] = reference;
            }

            // A custom escaped start marker is kept only while the start marker it begins with stays.
            var escapedStartMarker = startMarker == m_StartMarker ? m_EscapedStartMarker : null;

            // On a text change the pooled buffer from IsDocumentEqual becomes the new template
            // storage and is never returned to the pool.
            if (!TemplateHelpers.IsDocumentEqual(document, m_Template.Span, out var buffer, out var length))
                return new SimpleTextTemplate { m_StartMarker = startMarker, m_EndMarker = endMarker, m_EscapedStartMarker = escapedStartMarker, m_Template = buffer.AsMemory(0, length), m_DataPointNames = dataPointNames };

            // Returning this only when text, markers and names all match lets the caller detect a
            // real change by reference.
            if (startMarker != m_StartMarker || endMarker != m_EndMarker || m_DataPointNames == null ||
                !m_DataPointNames.SetEquals(dataPointNames))
            {
                // The new instance shares the unchanged template memory with this one.
                return new SimpleTextTemplate { m_StartMarker = startMarker, m_EndMarker = endMarker, m_EscapedStartMarker = escapedStartMarker, m_Template = m_Template, m_DataPointNames = dataPointNames };
            }

            return this;
        }

        /// <summary>
        /// Try create the formatter document
        /// </summary>
        /// <param name="document">Formatter document</param>
        /// <returns>The value indicating whenever new document has been created</returns>
        /// <remarks>
        /// The document is created when formatter is applied within the runtime or within the IDE 
        /// </remarks>
        bool IProcessorTemplate.TryGetDocument(out TextDocument document)
        {
            // The updated name map is ignored here; this instance is left unchanged.
            document = TemplateHelpers.CreateDocument(m_Template, m_DataPointNames, StartMarker, EndMarker, EscapedStartMarker, out var updatedMap);

            return true;
        }

        /// <summary>
        /// Refresh document and renamed data point names
        /// </summary>
        /// <param name="document">Formatter document</param>
        /// <remarks>
        /// Before creating the document we template the resolved item (and this happens in the runtime)
        /// we need to ensure that name map is still valid and is updated with potentially renamed items.
        /// </remarks>
        void IProcessorTemplate.RefreshDocumentAndMappings(out TextDocument document)
        {
            // The document already holds the new names, so its text becomes the stored template
            // together with the new map.
            document = TemplateHelpers.CreateDocument(m_Template, m_DataPointNames, StartMarker, EndMarker, EscapedStartMarker, out var updatedMap);

            // A null map means no name changed, so the stored template and map are kept.
            if (updatedMap != null)
            {
                m_Template = document.Text.AsMemory();
                m_DataPointNames = updatedMap;
            }
        }

        /// <summary>
        /// Rename the data points in the internal table 
        /// </summary>
        /// <param name="map">Map containing old and the new value</param>
        /// <remarks>
        /// Some of the data points can be remapped while being moved between the solutions, here we update the internal table
        /// </remarks>
        void IProcessorTemplate.RemapDataPoints(IDictionary<string, ItemReference> map)
        {
            m_DataPointNames = TemplateHelpers.RemapDataPoints(map, m_DataPointNames);
        }
        #endregion
        #region IRalrovoSerializable

        /// <summary>
        /// Element name used when this object is serialized.
        /// </summary>
        string IRalrovoSerializable.DefaultName => "textFormatter";

        System.Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <inheritdoc />
        public void ReadFrom(IReader reader)
        {
            m_StartMarker = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "startMarker", DefaultStartMarker);
            m_EndMarker = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "endMarker", DefaultEndMarker);

            // The template is stored as Base64 of raw deflated UTF-8, see
            // TemplateHelpers.SerializeTemplate.
            var deflatedTemplate = reader.ReadValueAsElement<string>("http://dev.vendor.example/shark-ide-2", "template", null);

            if (!string.IsNullOrEmpty(deflatedTemplate))
            {
                m_Template = TemplateHelpers.DeserializeTemplate(deflatedTemplate) ?? ReadOnlyMemory<char>.Empty;
            }
            else
                m_Template = ReadOnlyMemory<char>.Empty;

            var nameMappings = reader.ReadObject<PersistentHashtable>("http://dev.vendor.example/shark-ide-2", "nameMappings");

            var dataPointNames = new Dictionary<string, ItemReference>();

            if (nameMappings != null)
            {
                dataPointNames = new Dictionary<string, ItemReference>();

                foreach (var kvp in nameMappings)
                {
                    // Entries whose value is not an ItemReference are skipped.
                    if (kvp.Value is ItemReference reference)
                        dataPointNames.Add(kvp.Key, reference);
                }
            }

            m_DataPointNames = dataPointNames;
        }

        /// <inheritdoc />
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "startMarker", m_StartMarker);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "endMarker", m_EndMarker);

            // An empty template writes no element, and reading a missing element yields an empty
            // template.
            if (!m_Template.IsEmpty)
            {
                var deflatedTemplate = TemplateHelpers.SerializeTemplate(m_Template.Span);

                writer.WriteValueAsElement("http://dev.vendor.example/shark-ide-2", "template", deflatedTemplate);
            }

            if (m_DataPointNames != null)
            {
                var nameMappings = new PersistentHashtable();

                foreach (var kvp in m_DataPointNames)
                    nameMappings.Add(kvp.Key, kvp.Value);

                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "nameMappings", nameMappings);
            }
        }

        object ICloneable.Clone()
        {
            // Shallow copy: the clone shares the template memory and the name dictionary with this
            // instance.
            return MemberwiseClone();
        }
        #endregion
        #region object overrides

        /// <inheritdoc />
		public override string ToString()
        {
            return GT._("Text formatter");
        }
        #endregion
    }
}
