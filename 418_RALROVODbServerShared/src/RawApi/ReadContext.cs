/*
 * Loads a whole text payload into memory as lines and walks it with one cursor that every reader
 * in this namespace shares. ReadLine advances the cursor and normalizes the line. ReadUntilHeading
 * skips forward past the next [name] heading. EnumerateKvps yields key:value lines until a blank
 * line or a heading. RawHeader, RawMetadata and RawData take turns with this cursor in that order.
 * Warnings collects non-fatal problems instead of throwing.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using System.Text;
// ReSharper disable IdentifierTypo
// Ignore Spelling: Kvps

namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction for reading contents of raw payload.
/// </summary>
public class ReadContext
{
    /// <summary>
    /// All input lines are read up front, so parsing never touches the stream.
    /// </summary>
    private readonly string[] m_Lines;
    /// <summary>
    /// Set once the cursor moves past the last line, after which CurrentLineValue keeps the last
    /// line's text.
    /// </summary>
    private bool m_IsEnd = false;

    /// <summary>
    /// A heading is a whole line of word characters in brackets; "[data]" captures "data", and
    /// trailing spaces or other characters break the match.
    /// </summary>
    private static readonly Regex m_RegexHeading = new Regex(@"^\[(\w+)\]$");
    private static readonly char[] m_KvpsSeparator = { m_KvpsSeparatorChar };
    private static readonly char m_KvpsSeparatorChar = ':';

    private ReadContext(string[] lines)
    {
        m_Lines = lines;
    }

    internal string CurrentLineValue
    {
        get;
        private set;
    }

    /// <summary>
    /// -1 means no line has been read yet, and ReadUntilHeading checks for it to load the first
    /// line.
    /// </summary>
    internal int CurrentLine { get; private set; } = -1;

    internal List<string> Warnings { get; private set; } = new List<string>();

    /// <summary>
    /// Creates a new read context.
    /// </summary>
    /// <param name="reader">Text reader.</param>
    /// <param name="trimCRChar">Is to trim \r from lines?</param>
    /// <param name="useEnumerable">Is to use enumerable?</param>
    /// <returns>RawReadContext.</returns>
    public static async Task<ReadContext> CreateReadContext(TextReader reader, bool trimCRChar, bool useEnumerable = false)
    {
        var lines = await Read(reader, trimCRChar);
        return new ReadContext(lines);
    }

    /// <summary>
    /// Creates a new read context.
    /// </summary>
    /// <param name="contentEncoding">Content encoding.</param>
    /// <param name="inputStream">Input stream.</param>
    /// <returns>RawReadContext.</returns>
    public static async Task<ReadContext> CreateReadContext(string contentEncoding, Stream inputStream)
    {
        Stream workingStream;
        bool closeWorkingStreamBeforeProcessing;
        if (contentEncoding == "deflate")
        {
            // leaveOpen keeps the caller's stream open when the decompressor is disposed. Any
            // other encoding value, including null, is read as plain UTF-8.
            workingStream = new DeflateStream(inputStream, CompressionMode.Decompress, leaveOpen: true);
            closeWorkingStreamBeforeProcessing = true;
        }
        else
        {
            workingStream = inputStream;
            closeWorkingStreamBeforeProcessing = false;
        }

        // Disposing this reader when the method exits also disposes the stream it wraps, which for
        // plain input is inputStream itself.
        using var reader = new StreamReader(workingStream, Encoding.UTF8);
        var readContext = await ReadContext.CreateReadContext(reader, trimCRChar: false, useEnumerable: false);

        if (closeWorkingStreamBeforeProcessing)
        {
            workingStream.Dispose();
        }

        return readContext;
    }

    private static async Task<string[]> Read(TextReader reader, bool trimCRChar)
    {
        var tmp = new List<string>();
        while ((await reader.ReadLineAsync() is var line) && line is not null)
        {
            if (trimCRChar)
            {
                // This strips every trailing '\r'. ReadLine also drops one trailing '\r' whatever
                // this flag is.
                line = line.TrimEnd('\r');
            }

            tmp.Add(line);
        }

        return tmp.ToArray();
    }

    /// <summary>
    /// Checks for end of context.
    /// </summary>
    /// <returns>True, if end is reached.</returns>
    public bool IsEndOrHeading()
    {
        return m_IsEnd || m_RegexHeading.IsMatch(CurrentLineValue);
    }

    /// <summary>
    /// Reads current line.
    /// </summary>
    /// <returns>Current line value.</returns>
    public string ReadLine()
    {
        CurrentLine++;
        if (CurrentLine >= m_Lines.Length)
        {
            m_IsEnd = true;
        }
        else
        {
            // Leading whitespace is dropped, so indented lines parse like unindented ones.
            CurrentLineValue = m_Lines[CurrentLine].TrimStart();

            // Ignore comment
            if (CurrentLineValue.StartsWith('#'))
            {
                // A comment line becomes blank, so inside a key-value block it ends EnumerateKvps
                // just as an empty line would.
                CurrentLineValue = string.Empty;
            }

            // Trim trailing '\r' caused by Windows type line ending
            if (CurrentLineValue.EndsWith('\r'))
            {
                CurrentLineValue = CurrentLineValue.Substring(0, CurrentLineValue.Length - 1);
            }
        }

        return CurrentLineValue;
    }

    /// <summary>
    /// Reads context until heading is found.
    /// </summary>
    /// <param name="heading">Heading.</param>
    /// <returns>True if a heading was found, otherwise false.</returns>
    public bool ReadUntilHeading(out string heading)
    {
        if (CurrentLine == -1)
        {
            ReadLine();
        }

        while (!m_IsEnd)
        {
            var matchResult = m_RegexHeading.Match(CurrentLineValue);
            // A successful match has the whole-match group plus the one captured name.
            if (matchResult.Groups.Count == 2)
            {
                heading = matchResult.Groups[1].Value;
                // The heading line is consumed, which leaves the cursor on the first line of its
                // block.
                ReadLine();
                return true;
            }

            ReadLine();
        }

        heading = string.Empty;
        return false;
    }

    /// <summary>
    /// Reads all key value pairs available.
    /// </summary>
    /// <returns>Enumerable of tuple of string and string.</returns>
    public IEnumerable<(string, string)> EnumerateKvps()
    {
        while (!IsEndOrHeading())
        {
            if (CurrentLineValue == string.Empty)
            {
                // The blank line is not consumed; the following ReadUntilHeading or RawData loop
                // moves past it.
                break;
            }

            // The line is split at the first ':' only, so "from:2024-01-01T00:00:00Z" yields the
            // key "from" and the full timestamp as its value.
            var sepIndex = CurrentLineValue.IndexOf(m_KvpsSeparatorChar);
            if (sepIndex > -1)
            {
                string key = CurrentLineValue.Substring(0, sepIndex);
                string value = CurrentLineValue.Substring(sepIndex + 1);
                // This is a lazy iterator: the shared cursor moves only as the caller enumerates,
                // so the sequence must be consumed fully and only once.
                yield return (key, value);
            }
            else
            {
                Warnings.Add($"Invalid key value pair at line {CurrentLine}");
            }

            ReadLine();
        }
    }
}
