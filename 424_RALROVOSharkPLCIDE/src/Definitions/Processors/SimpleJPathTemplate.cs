/*
 * Holds a JSON template whose quoted string values such as "{a|b}" name data points, together with
 * a name-to-ItemReference map and two lists of key and string patterns, and persists all four
 * through IWriter and IReader. CreateSave turns an edited TextDocument plus the current mappings
 * into a template, building a new instance only when something differs. The static CreatePatterns
 * walks the UTF-8 template with a Utf8JsonReader, keeping one JNode per depth in a stack. For each
 * placeholder it builds a JPath-style pattern and a per-name mapping, and for plain values under
 * arrays it offers key highlights. CreatePatterns_WriteTemplate walks the same way but cuts the
 * template into literal byte segments, each paired with the names that follow it.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using ICSharpCode.AvalonEdit.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
  /// <summary>
  /// GetTypeGuid reads this GUID back for IRalrovoSerializable.TypeId.
  /// </summary>
  [SerializationGuid("3FA69652-6BA4-456D-A682-19BAA16298D8")]
  public class SimpleJPathTemplate : IProcessorTemplate, IRalrovoSerializable, ICloneable
  {
    public const string StartMarker = "\"{";
    public const string EndMarker = "}\"";
    public const string EscapedStartMarker = "\"{{";

    /// <summary>
    /// Every element written by WriteTo and read by ReadFrom is qualified with this namespace, so
    /// both must keep using the same value.
    /// </summary>
    private const string SerializationNamespace = "http://dev.plcvendor.example/shark-ide-2";

    /// <summary>
    /// Template text as chars. It is empty after ReadFrom finds no template, and WriteTo then omits
    /// the element.
    /// </summary>
    private ReadOnlyMemory<char> m_Template;

    /// <summary>
    /// Maps each data point name used in the template to its item. The constructor makes it empty,
    /// and ReadFrom never leaves it null.
    /// </summary>
    private Dictionary<string, ItemReference> m_DataPointNames;

    /// <summary>
    /// Null on a default-constructed instance; ReadFrom always sets an array or list, empty if
    /// nothing was stored.
    /// </summary>
    private IReadOnlyList<string> m_Keys;

    private IReadOnlyList<string> m_Strings;

    public ReadOnlyMemory<char> Template => m_Template;

    public IDictionary<string, ItemReference> DataPointNames => m_DataPointNames;

    public IReadOnlyList<string> Keys => m_Keys;

    public IReadOnlyList<string> Strings => m_Strings;

    public SimpleJPathTemplate()
    {
      m_DataPointNames = new();
    }

    /// <summary>
    /// If a name appears twice in currentDataPointNames, the later reference wins in the map. The
    /// result is this same instance when document, keys, names and strings all match, a copy
    /// sharing the template when only the mappings differ, and a new template built from the
    /// serialized text otherwise.
    /// </summary>
    public IProcessorTemplate CreateSave(TextDocument document, Item group,
      (string name, ItemReference reference)[] currentDataPointNames, string[] keys, string[] strings)
    {
      var nameMap = new Dictionary<string, ItemReference>();
      for (var i = 0; i < currentDataPointNames.Length; i++)
      {
        (var name, var itemReference) = currentDataPointNames[i];
        nameMap[name] = itemReference;
      }

      if (!TemplateHelpers.IsDocumentEqual(document, m_Template.Span, out var serialized, out var length))
      {
        // Only the first length chars of serialized hold the template, so the memory is cut to
        // that length.
        var template = serialized.AsMemory(0, length);
        return new SimpleJPathTemplate { m_Template = template, m_DataPointNames = nameMap, m_Keys = keys, m_Strings = strings };
      }

      // The document hasn't changed...

      if (!keys.SequenceEqual(Keys ?? Array.Empty<string>()) ||
          !m_DataPointNames.SetEquals(nameMap) ||
          !strings.SequenceEqual(Strings ?? Array.Empty<string>()))
      {
        return new SimpleJPathTemplate { m_Template = m_Template, m_DataPointNames = nameMap, m_Keys = keys, m_Strings = strings };
      }

      return this;
    }

    #region IProcessorTemplate Members

    /// <summary>
    /// Exposes the live dictionary, not a copy, so a later RefreshDocumentAndMappings or
    /// RemapDataPoints is seen through the property only after it reassigns the field.
    /// </summary>
    IReadOnlyDictionary<string, ItemReference> IProcessorTemplate.NameMap
    {
      get { return m_DataPointNames; }
    }

    /// <summary>
    /// The map that CreateDocument produces is discarded here, so this instance is left unchanged
    /// and the method always reports success.
    /// </summary>
    bool IProcessorTemplate.TryGetDocument(out TextDocument document)
    {
      document = TemplateHelpers.CreateDocument(m_Template, m_DataPointNames, StartMarker, EndMarker, EscapedStartMarker,
        out _);
      return true;
    }

    /// <summary>
    /// Unlike TryGetDocument, this mutates the instance in place: when CreateDocument returns a
    /// map, the template becomes the generated document's text and the map replaces the name
    /// mappings.
    /// </summary>
    void IProcessorTemplate.RefreshDocumentAndMappings(out TextDocument document)
    {
      document = TemplateHelpers.CreateDocument(m_Template, m_DataPointNames, StartMarker, EndMarker, EscapedStartMarker,
          out var map);
      if (map != null)
      {
        m_Template = document.Text.AsMemory();
        m_DataPointNames = map;
      }
    }

    void IProcessorTemplate.RemapDataPoints(IDictionary<string, ItemReference> map)
    {
      m_DataPointNames = TemplateHelpers.RemapDataPoints(map, m_DataPointNames);
    }

    #endregion

    #region IRalrovoSerializable Members

    string IRalrovoSerializable.DefaultName => "simplejpath";

    Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

    /// <summary>
    /// Each part is written only when present, so a default instance with null keys and strings
    /// writes neither list.
    /// </summary>
    public void WriteTo(IWriter writer)
    {
      if (!m_Template.IsEmpty)
      {
        string serialized = TemplateHelpers.SerializeTemplate(m_Template.Span);
        writer.WriteValueAsElement(SerializationNamespace, "template", serialized);
      }

      if (m_DataPointNames != null)
      {
        // The dictionary is copied into a PersistentHashtable because that is the object type
        // ReadFrom reads back under "nameMappings".
        var hashtable = new PersistentHashtable();
        foreach (var pair in m_DataPointNames)
        {
          hashtable.Add(pair.Key, pair.Value);
        }

        writer.WriteObject(SerializationNamespace, "nameMappings", hashtable);
      }

      if (m_Keys != null)
      {
        writer.WriteListOfValues(SerializationNamespace, "keys", "k", m_Keys);
      }

      if (m_Strings != null)
      {
        writer.WriteListOfValues(SerializationNamespace, "strings", "s", m_Strings);
      }
    }

    /// <summary>
    /// Restores the four fields written by WriteTo; any element that is missing yields an empty
    /// value, not null.
    /// </summary>
    public void ReadFrom(IReader reader)
    {
      string serialized = reader.ReadValueAsElement<string>(SerializationNamespace, "template", null);
      if (!string.IsNullOrEmpty(serialized))
      {
        // A template that cannot be deserialized falls back to empty text rather than null.
        m_Template = TemplateHelpers.DeserializeTemplate(serialized) ?? ReadOnlyMemory<char>.Empty;
      }
      else
      {
        m_Template = ReadOnlyMemory<char>.Empty;
      }

      var hashtable = reader.ReadObject<PersistentHashtable>(SerializationNamespace, "nameMappings");
      var newMap = new Dictionary<string, ItemReference>();
      if (hashtable != null)
      {
        newMap = new Dictionary<string, ItemReference>();
        foreach (var pair in hashtable)
        {
          // Entries whose value is not an ItemReference are skipped, so the map may hold fewer
          // names than were stored.
          if (pair.Value is ItemReference reference)
          {
            newMap.Add(pair.Key, reference);
          }
        }
      }
      m_DataPointNames = newMap;

      var keys = reader.ReadListOfValues<string>(SerializationNamespace, "keys", "k");
      // A list that already implements IReadOnlyList is kept as is; otherwise it is copied to an
      // array, and a null or empty result becomes the shared empty array.
      m_Keys = keys as IReadOnlyList<string> ?? (keys != null && keys.Count > 0 ? keys.ToArray() : Array.Empty<string>());
      var strings = reader.ReadListOfValues<string>(SerializationNamespace, "strings", "s");
      m_Strings = strings as IReadOnlyList<string> ?? (strings != null && strings.Count > 0
                    ? strings.ToArray()
                    : Array.Empty<string>());
    }

    public override string ToString()
    {
      // Display label for the processor, passed through the gettext lookup.
      return GT._("JPath parser");
    }

    #endregion

    #region ICloneable Members

    object ICloneable.Clone()
    {
      // Shallow copy: the clone shares the dictionary, key list and string list with this instance
      // until one of them reassigns a field.
      return MemberwiseClone();
    }

    #endregion

    /// <summary>
    /// The byte offsets of tokens found during the walk are turned into char offsets before
    /// returning. unknownNames lists names used in placeholders but absent from dataPointNames, and
    /// the result holds one mapping per distinct name in dataPointNames, including names that never
    /// occur.
    /// </summary>
    public static SimpleJPathDataPointMapping[] CreatePatterns(ReadOnlySpan<byte> buffer,
      IEnumerable<string> dataPointNames,
      IEnumerable<(string, JPathTokenBase[], BitStack64)> keyPatterns,
      HashSet<string> stringPatterns,
      out KeyToken[] keyTokens,
      out string[] unknownNames,
      out Utf8JsonReader reader)
    {
      var localMatches = new Dictionary<string, int>();
      var missingNames = new HashSet<string>();
      var pathPatterns = new Dictionary<string, (JPathTokenBase[] Tokens, BitStack64 InRecursiveMode)>();
      // Dictionary.Add throws on a duplicate pattern string, so each key pattern must be unique.
      foreach ((var pattern, var tokens, var recursiveMode) in keyPatterns)
      {
        pathPatterns.Add(pattern, (tokens, recursiveMode));
      }

      // Each name starts with Counter 0; that zero is what later marks its first occurrence.
      var parsedNames = new Dictionary<string, SimpleJPathDataPointMapping>();
      foreach (var name in dataPointNames)
      {
        if (!parsedNames.ContainsKey(name))
        {
          parsedNames[name] = new SimpleJPathDataPointMapping { DataPointName = name };
        }
      }

      reader = new Utf8JsonReader(buffer, JsonExtensions.DefaultOptions);
      // The stack is sized to the reader's MaxDepth plus one, so CurrentDepth always indexes inside it.
      // Slot 0 is the root.
      var stack = new JNode[JsonExtensions.DefaultOptions.MaxDepth + 1].AsSpan();
      stack[0].SetAsRoot();

      var tokenList = new List<KeyToken>();
      var stringBuilder = new StringBuilder();
      int tokenStartIndex, tokenOffsetIndex, propertyNameLength;
      // Each case updates the node at the reader's current depth, so the stack slice from 0 to
      // depth always describes the path to the current token.
      while (JsonExtensions.ReadSafe(ref reader))
      {
        var depth = reader.CurrentDepth;
        var reference = reader.TokenType;
        switch (reference)
        {
          case JsonTokenType.StartArray or JsonTokenType.StartObject:
            // An array starts its element counter at 0 and an object is marked with -1, so
            // IncrementArrayElement can tell whether a child sits inside an array.
            stack[depth].ArrayCounter = reader.TokenType == JsonTokenType.StartArray ? 0 : -1;
            stack[depth].StartIndex = (int)reader.TokenStartIndex;
            // A container nested in an array is itself an element of that array and takes the next
            // index.
            if (JNode.IncrementArrayElement(depth, stack, out var arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            break;
          case JsonTokenType.EndArray or JsonTokenType.EndObject:
            // Close the array section.
            stack[depth].Reset();
            break;
          case JsonTokenType.PropertyName:
            stack[depth].StartIndex = (int)reader.TokenStartIndex;
            stack[depth].SetAsProperty(JsonExtensions.FindEscapedString(reader, buffer, out propertyNameLength), propertyNameLength);
            break;
          case JsonTokenType.String:
            // Increment array counters.
            if (JNode.IncrementArrayElement(depth, stack, out arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            // The raw, still-escaped bytes of the string value are tested, so only a value shaped
            // like "{...}" with no doubled outer brace counts as a placeholder.
            if (TryParseDataPoints(buffer.Slice(JsonExtensions.FindEscapedString(reader, buffer, out var divideStringLength),
                                     divideStringLength), out var dataPointNamePatterns))
            {
              var type = KeyType.Mapping;
              var tokenStart = (int)reader.TokenStartIndex;
              var tokenEnd = (int)reader.BytesConsumed;
              // Passing the key patterns lets array elements appear as filters on their key values
              // instead of plain indices.
              var pattern = BuildPattern(stack.Slice(0, depth + 1), buffer, pathPatterns);
              if (stringPatterns.Contains(pattern))
              {
                // A string mapping keeps the surrounding quotes in the template, so only the brace
                // part is marked for replacement.
                type = KeyType.StringMapping;

                // Shrink start and end to exclude
                // the quotation marks (keep the curly brackets marker)
                tokenStart++;
                tokenEnd--;
              }

              // MatchId counts earlier placeholders with the same pattern: three placeholders
              // under one pattern get 0, 1 and 2.
              if (!localMatches.TryGetValue(pattern, out var matchId))
              {
                matchId = 0;
              }

              #region Add mapping to mapping collection

              for (tokenStartIndex = 0; tokenStartIndex < dataPointNamePatterns.Length; tokenStartIndex++)
              {
                if (parsedNames.TryGetValue(dataPointNamePatterns[tokenStartIndex], out var mapping))
                {
                  // Only the first occurrence of a name fixes its Pattern and MatchId; later ones,
                  // including a repeat inside the same placeholder, only raise Counter.
                  if (mapping.Counter == 0)
                  {
                    mapping.Pattern = pattern;
                    mapping.MatchId = matchId;
                    mapping.Counter = 1;
                  }
                  else
                  {
                    mapping.Counter += 1;
                  }

                  // SimpleJPathDataPointMapping is a struct, so the changed copy must be stored
                  // back or the update would be lost.
                  parsedNames[dataPointNamePatterns[tokenStartIndex]] = mapping;
                }
                else
                {
                  missingNames.Add(dataPointNamePatterns[tokenStartIndex]);
                }
              }

              #endregion

              localMatches[pattern] = matchId + 1;
              tokenList.Add(new KeyToken
              {
                Offset = tokenStart,
                EndOffset = tokenEnd,
                Pattern = pattern,
                Type = type
              });
            }
            else if (TrySuggestKey(stack.Slice(0, depth + 1), buffer, reader, stringBuilder, pathPatterns, out var suggestion))
            {
              tokenList.Add(suggestion);
            }

            break;
          case JsonTokenType.Number or JsonTokenType.True or JsonTokenType.False or JsonTokenType.Null:
          {
            if (JNode.IncrementArrayElement(depth, stack, out arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            if (TrySuggestKey(stack.Slice(0, depth + 1), buffer, reader, stringBuilder, pathPatterns, out var highlight))
            {
              tokenList.Add(highlight);
            }

            break;
          }
        }
      }

      unknownNames = missingNames.ToArray();
      keyTokens = tokenList.ToArray();

      tokenStartIndex = 0;
      tokenOffsetIndex = 0;

      // Tokens were added in document order, and Offset is converted before EndOffset, so the
      // running totals move forward through the buffer and each byte is counted once.
      for (int i = 0; i < keyTokens.Length; i++)
      {
        keyTokens[i].Offset = GetUTF8Offset(keyTokens[i].Offset, buffer, ref tokenStartIndex, ref tokenOffsetIndex);
        keyTokens[i].EndOffset = GetUTF8Offset(keyTokens[i].EndOffset, buffer, ref tokenStartIndex, ref tokenOffsetIndex);
      }

      return parsedNames.Values.ToArray();
    }

    /// <summary>
    /// Converts a byte offset to a char offset by counting chars only in the bytes between the
    /// previous offset and this one and adding them to the running total. For example, if bytes 0
    /// to 5 hold "a", a two-byte "é" and "bc", offset 5 gives 4.
    /// </summary>
    private static int GetUTF8Offset(int byteOffset, ReadOnlySpan<byte> buffer, ref int lastByteOffset, ref int lastUTF8Offset)
    {
      if (byteOffset < lastByteOffset)
      {
        byteOffset = 0;
        lastUTF8Offset = 0;
      }
      var charCount = UTF8Helpers.GetCharCount(buffer.Slice(lastByteOffset, byteOffset - lastByteOffset));
      lastByteOffset = byteOffset;
      lastUTF8Offset += charCount;

      return lastUTF8Offset;
    }

    /// <summary>
    /// Cuts the template into pieces for writing. Each segment holds the literal bytes before a
    /// placeholder, along with that placeholder's names, and a final segment with null names keeps
    /// any remaining bytes. For {"a":"{x}"}, this gives {"a": with ["x"], then the closing brace.
    /// </summary>
    public static SimpleJPathWriteSegment[] CreatePatterns_WriteTemplate(ReadOnlyMemory<byte> templateBytes, IEnumerable<string> stringPatterns, out Utf8JsonReader reader)
    {
      var buffer = templateBytes.Span;

      reader = new Utf8JsonReader(buffer, JsonExtensions.DefaultOptions);
      var stack = new JNode[JsonExtensions.DefaultOptions.MaxDepth + 1].AsSpan();
      stack[0].SetAsRoot();
      var segments = new List<SimpleJPathWriteSegment>();
      var lastOffset = 0;
      while (JsonExtensions.ReadSafe(ref reader))
      {
        var depth = reader.CurrentDepth;
        var tokenType = reader.TokenType;
        switch (tokenType)
        {
          case JsonTokenType.StartArray or JsonTokenType.StartObject:
            stack[depth].ArrayCounter = reader.TokenType == JsonTokenType.StartArray ? 0 : -1;
            stack[depth].StartIndex = (int)reader.TokenStartIndex;
            if (JNode.IncrementArrayElement(depth, stack, out var arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }
            break;
          case JsonTokenType.EndArray or JsonTokenType.EndObject:
            // Close the array section.
            stack[depth].Reset();
            break;
          case JsonTokenType.PropertyName:
            stack[depth].StartIndex = (int)reader.TokenStartIndex;
            stack[depth].SetAsProperty(JsonExtensions.FindEscapedString(reader, buffer, out int index), index);
            break;
          case JsonTokenType.String:
            // Increment array counters.
            if (JNode.IncrementArrayElement(depth, stack, out arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            if (TryParseDataPoints(buffer.Slice(JsonExtensions.FindEscapedString(reader, buffer, out var length), length), out var dataPointNamePatterns))
            {
              // Built without key patterns, so array elements always appear as [n] here, and
              // stringPatterns must use that index form to match.
              var pattern = BuildPattern(stack.Slice(0, depth + 1), buffer);
              var tokenStart = (int)reader.TokenStartIndex;
              var tokenEnd = (int)reader.BytesConsumed;
              if (stringPatterns.Contains(pattern))
              {
                // For string patterns the opening quote stays in the preceding segment and the
                // closing quote in the next one, so an inserted value ends up quoted.
                tokenStart++;
                tokenEnd--;
              }
              segments.Add(new SimpleJPathWriteSegment
              {
                Segment = templateBytes.Slice(lastOffset, tokenStart - lastOffset),
                DataPointNames = dataPointNamePatterns
              });
              lastOffset = tokenEnd;
            }
            break;
          case JsonTokenType.Number or JsonTokenType.True or JsonTokenType.False or JsonTokenType.Null:
            {
              if (JNode.IncrementArrayElement(depth, stack, out arrayElementIndex))
              {
                stack[depth].SetAsArrayItem(arrayElementIndex);
              }

              break;
            }
        }
      }
      if (lastOffset < templateBytes.Length)
      {
        segments.Add(new SimpleJPathWriteSegment { Segment = templateBytes.Slice(lastOffset) });
      }

      return segments.ToArray();
    }

    /// <summary>
    /// Returns true for any placeholder, even one with no names. For example, {a|b||c} gives a, b
    /// and c because empty entries are dropped, and {} gives an empty array.
    /// </summary>
    public static bool TryParseDataPoints(ReadOnlySpan<byte> stringValue, out string[] dataPointNames)
    {
      dataPointNames = null;
      if (TryGetDataPointsSegment(stringValue, out var dataPointsSegment))
      {
        // A UTF-8 byte count is never smaller than its UTF-16 char count, so a buffer the length
        // of the value is large enough for the decoded segment.
        var arrayBuffer = ArrayPool<char>.Shared.Rent(stringValue.Length);
        try
        {
          int length = UTF8Helpers.GetUTF8Chars(dataPointsSegment, arrayBuffer);
          length = UnescapeBrackets(arrayBuffer.AsSpan(0, length));
          var serialized = new string(arrayBuffer, 0, length);
          dataPointNames = serialized.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }
        finally
        {
          ArrayPool<char>.Shared.Return(arrayBuffer);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Collapses each pair of identical braces into one, in place, and returns the new length. For
    /// example, a{{b}} becomes a{b} with length 4, and {{{ becomes {{.
    /// </summary>
    private static int UnescapeBrackets(Span<char> data)
    {
      int index = 0, newIndex = 0;
      while (index < data.Length)
      {
        if (data[index] == '{' || data[index] == '}')
        {
          if ((index + 1) < data.Length && data[index] == data[index + 1])
          {
            index++;
          }
        }
        data[newIndex++] = data[index++];
      }
      return newIndex;
    }

    /// <summary>
    /// Offset and EndOffset are byte positions during the walk and char positions once
    /// CreatePatterns returns.
    /// </summary>
    [DebuggerDisplay("[{Offset}..{EndOffset}] - {Type} - '{Pattern}'")]
    public struct KeyToken
    {
      public KeyType Type;
      public int Offset;
      public int EndOffset;
      public string Pattern;
    }

    /// <summary>
    /// SuggestedKey and UsedKey come from TrySuggestKey; Mapping and StringMapping mark
    /// placeholders.
    /// </summary>
    public enum KeyType
    {
      None,
      SuggestedKey,
      UsedKey,
      Mapping,
      StringMapping
    }

    /// <summary>
    /// Offers a value under an array as a possible key. Its path is written with [*] for each array
    /// element and compared with the known key patterns to choose UsedKey or SuggestedKey, and the
    /// highlight runs from the property name to the end of the value.
    /// </summary>
    private static bool TrySuggestKey(Span<JNode> stack, ReadOnlySpan<byte> document, Utf8JsonReader reader,
      StringBuilder pathBuffer,
      IDictionary<string, (JPathTokenBase[] Tokens, BitStack64 InRecursiveMode)> existingKeys,
      out KeyToken highlight)
    {
      var isExcluded = false;
      // Return false if there is not a single array node in the stack
      int i = 0;
      // Finds the first array element in the path; a value with no array above it is never a key
      // candidate.
      for (; i < stack.Length && stack[i].Type != NameType.ArrayItem;)
      {
        i++;
      }
      highlight = default;
      // Skip if no array in the stack
      if (i >= stack.Length)
      {
        return false;
      }

      pathBuffer.Clear();
      i = 0;
      for (; i < stack.Length;)
      {
        if (stack[i].Type == NameType.ArrayItem)
        {
          pathBuffer.Append("[*]");
        }
        else
        {
          var propertyName = stack[i].GetName(document, out isExcluded);
          if (isExcluded)
          {
            // A dot is inserted before a name only when GetName reports it as excluded.
            pathBuffer.Append('.');
          }

          pathBuffer.Append(propertyName);
        }

        i++;
      }

      var key = pathBuffer.ToString();
      var isAlreadyProcessed = existingKeys.ContainsKey(key);
      var node = stack[stack.Length - 1];
      var data = reader.ValueSpan;
      int start = 0, end;
      switch (node.Type)
      {
        // Only values held directly by a property qualify; a value that is itself an array element
        // has no name to serve as a key.
        case NameType.Property:
          start = node.StartIndex;
          end = start;
          switch (reader.TokenType)
          {
            case JsonTokenType.String:
              if (IsMapping(reader.ValueSpan))
              {
                return false;
              }

              // The two extra bytes cover the quotes, which ValueSpan leaves out.
              end = (int)(reader.TokenStartIndex + data.Length + 2);
              break;
            case JsonTokenType.True or JsonTokenType.False or JsonTokenType.Null or JsonTokenType.Number:
              end = (int)(reader.TokenStartIndex + data.Length);
              break;
          }
          highlight.Offset = start;
          highlight.EndOffset = end;
          highlight.Type = isAlreadyProcessed ? KeyType.UsedKey : KeyType.SuggestedKey;
          highlight.Pattern = key;

          break;
        default:
          return false;
      }

      return true;
    }

    /// <summary>
    /// The pattern is "$" followed by ".name" for each property and an array part for each element;
    /// slot 0, the root, adds nothing. A result may look like $.items[2].value, or like
    /// $.items[?(@.id=='A')].value when keys are given.
    /// </summary>
    private static string BuildPattern(Span<JNode> stack, ReadOnlySpan<byte> document, IDictionary<string, (JPathTokenBase[], BitStack64)> keys = null)
    {
      var builder = new StringBuilder();
      builder.Append("$");
      for (int i = 1; i < stack.Length; i++)
      {
        switch (stack[i].Type)
        {
          case NameType.ArrayItem:
            BuildArrayItemPattern(stack, i, document, keys, builder);
            break;
          case NameType.Property:
            builder.Append('.');
            builder.Append(stack[i].GetPropertyNameString(document));
            break;
        }
      }
      return builder.ToString();
    }

    /// <summary>
    /// Writes the selector for the array element at depth: a filter built from the key values found
    /// inside that element, or its plain index when no key applies.
    /// </summary>
    private static void BuildArrayItemPattern(Span<JNode> stack, int depth, ReadOnlySpan<byte> document,
      IDictionary<string, (JPathTokenBase[] Tokens, BitStack64 Recursive)> keys,
      StringBuilder patternBuilder)
    {
      int conditions = 0;
      if (keys != null && keys.Count > 0)
      {
        var current = stack.Slice(0, depth);
        foreach (var pair in keys)
        {
          var pathTokens = pair.Value.Tokens;
          var isRecursive = pair.Value.Recursive;
          // Only the last [*] of each key pattern is tried; the break below stops the scan after
          // it.
          for (int i = pathTokens.Length - 1; i >= 0; i--)
          {
            if (pathTokens[i] is AnyArrayElementToken)
            {
              // Check if previous tokens match the stack
              if (JPathRunner.EvaluateJPath(pathTokens.AsSpan(0, i), isRecursive, current, document) &&
                  ReadToKeyValue(stack[depth], pathTokens.AsSpan(i), isRecursive.Shift(-i), document, out var keyReader))
              {
                if (conditions == 0)
                {
                  patternBuilder.Append("[?(");
                }
                else
                {
                  // Keys that match are joined with " && ", in the order the keys dictionary
                  // enumerates them.
                  patternBuilder.Append(" && ");
                }

                patternBuilder.Append('@');
                for (int k = i + 1; k < pathTokens.Length; k++)
                {
                  if (pathTokens[k] is OrdinalNameToken token)
                  {
                    patternBuilder.Append('.');
                    patternBuilder.Append(UTF8Helpers.GetUTF8String(token.Name.Span));
                  }
                  else
                  {
                    patternBuilder.Append(pathTokens[k].DebugString);
                  }
                }
                patternBuilder.Append("==");
                switch (keyReader.TokenType)
                {
                  case JsonTokenType.True or JsonTokenType.False:
                    patternBuilder.Append(keyReader.TokenType == JsonTokenType.True ? "true" : "false");
                    break;
                  case JsonTokenType.Null:
                    patternBuilder.Append("null");
                    break;
                  case JsonTokenType.Number:
                    patternBuilder.Append(keyReader.GetDouble());
                    break;
                  case JsonTokenType.String:
                    patternBuilder.Append('\'');
                    // GetString returns the unescaped value, which is placed between single
                    // quotes.
                    patternBuilder.Append(keyReader.GetString());
                    patternBuilder.Append('\'');
                    break;
                }

                conditions++;
              }

              break;
            }
          }
        }
      }

      // Without a matching key, the element is identified by its index, for example [2].
      if (conditions == 0)
      {
        patternBuilder.Append('[');
        patternBuilder.Append(stack[depth].NameIndex);
        patternBuilder.Append(']');
      }
      else
      {
        // Close the filter expression opened with "[?(".
        patternBuilder.Append(")]");
      }
    }

    /// <summary>
    /// Reads forward from the element's start, with the element's node at slot 0, and stops at the
    /// first value whose path matches tokens. The reader is returned on that value, and
    /// BuildArrayItemPattern reads its type and value from it.
    /// </summary>
    private static bool ReadToKeyValue(JNode rootNode, ReadOnlySpan<JPathTokenBase> tokens, BitStack64 isRecursiveStack, ReadOnlySpan<byte> document, out Utf8JsonReader reader)
    {
      var fragment = document.Slice(rootNode.StartIndex);
      reader = new Utf8JsonReader(fragment, JsonExtensions.DefaultOptions);
      var stack = new JNode[JsonExtensions.DefaultOptions.MaxDepth + 1].AsSpan();
      stack[0] = rootNode;
      while (JsonExtensions.ReadSafe(ref reader))
      {
        int depth = reader.CurrentDepth;
        switch (reader.TokenType)
        {
          case JsonTokenType.StartArray or JsonTokenType.StartObject:
            stack[depth].ArrayCounter = reader.TokenType == JsonTokenType.StartArray ? 0 : -1;
            stack[depth].StartIndex = (int)reader.TokenStartIndex;
            if (JNode.IncrementArrayElement(depth, stack, out var arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            break;
          case JsonTokenType.EndArray or JsonTokenType.EndObject:
            // Close the array section.
            stack[depth].Reset();
            break;
          case JsonTokenType.PropertyName:
            stack[depth].SetAsProperty(JsonExtensions.FindEscapedString(reader, fragment, out var index), index);
            break;
          case JsonTokenType.String:
            // Increment array counters.
            if (JNode.IncrementArrayElement(depth, stack, out arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            // Test current tokenset and node set
            if (JPathRunner.EvaluateJPath(tokens, isRecursiveStack, stack.Slice(0, depth + 1), fragment))
            {
              // A key whose value is itself a placeholder cannot serve as a filter value.
              if (IsMapping(reader.ValueSpan))
              {
                return false;
              }
              return true;
            }
            break;
          case JsonTokenType.Number or JsonTokenType.True or JsonTokenType.False or JsonTokenType.Null:
            // Increment array counters.
            if (JNode.IncrementArrayElement(depth, stack, out arrayElementIndex))
            {
              stack[depth].SetAsArrayItem(arrayElementIndex);
            }

            // Test current tokenset and node set
            if (JPathRunner.EvaluateJPath(tokens, isRecursiveStack, stack.Slice(0, depth + 1), fragment))
            {
              return true;
            }
            break;
        }
      }
      return false;
    }


    /// <summary>
    /// True for brace-wrapped bytes that do not open with "{{" or close with "}}". For example, {a}
    /// passes, while {{a}} and {a}} do not.
    /// </summary>
    public static bool IsMapping(ReadOnlySpan<byte> value)
    {
      return value.Length >= 2 &&
                 value[0] == (byte)'{' &&
                 value[value.Length - 1] == (byte)'}' &&
                 value[1] != '{' &&
                 value[value.Length - 2] != '}';
    }

    /// <summary>
    /// The char form of IsMapping, for text that still carries its JSON quotes; for example, "{a}"
    /// with quotes passes.
    /// </summary>
    public static bool IsMappingString(ReadOnlySpan<char> value)
    {
      return value.Length >= 4 &&
                 value[0] == '"' &&
                 value[value.Length - 1] == '"' &&
                 value[1] == '{' &&
                 value[value.Length - 2] == '}' &&
                 value[2] != '{' &&
                 value[value.Length - 3] != '}';
    }

    private static bool TryGetDataPointsSegment(ReadOnlySpan<byte> value, out ReadOnlySpan<byte> dataPointsSegment)
    {
      if (IsMapping(value))
      {
        // Drops the outer braces, leaving the names with their escaped braces still doubled.
        dataPointsSegment = value.Slice(1, value.Length - 2);
        return true;
      }
      dataPointsSegment = ReadOnlySpan<byte>.Empty;
      return false;
    }

    /// <summary>
    /// Pattern and MatchId come from the name's first placeholder, and Counter is the total number
    /// of uses. A name that never occurs keeps Counter 0 and a null Pattern.
    /// </summary>
    [DebuggerDisplay("{DataPointName} - '{Pattern}'[MatchId] (Counter)")]
    public struct SimpleJPathDataPointMapping
    {
      public string DataPointName;
      public string Pattern;
      public int MatchId;
      public int Counter;
    }

    /// <summary>
    /// Segment is the literal bytes written before the values of DataPointNames, which is null for
    /// the final segment.
    /// </summary>
    public struct SimpleJPathWriteSegment
    {
      public ReadOnlyMemory<byte> Segment;
      public string[] DataPointNames;
    }
  }
}
