/*
 * Reads and writes semicolon-separated text in which lines starting with '#' are comments or
 * header rows. The readers find where data starts, split a line into cells with quote handling,
 * and map header cells to column positions. The writers quote cell text and append header rows to
 * a StringBuilder. With the default ';' and '"', a non-empty cell without line breaks that
 * ProcessCellContent quotes is read back unchanged by GetCells. The header mappers compare
 * trimmed, lowercased header text, so the names or ids they are given must already be lowercase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALROVO.Bacnet.Ede
{
    public static class CsvHelpers
    {
        /// <summary>
        /// True only when the first line is a '#' comment containing text, compared
        /// case-insensitively; a null or empty array gives false.
        /// </summary>
        internal static bool CheckHeader(string[] lines, string text)
        {
            return lines != null && lines.Length >= 1 && lines[0].StartsWith("#") && lines[0].ToLowerInvariant().Contains(text.ToLowerInvariant());
        }

        /// <summary>
        /// Returns the index of the first line not starting with '#', or -1 for null input or when
        /// every line is a comment. An empty line counts as data, so ["# a", "", "x"] gives 1.
        /// </summary>
        internal static int GetFirstDataLine(string[] lines)
        {
            if (lines != null)
            {
                for (int i = 0; i < lines.Length; ++i)
                {
                    if (!lines[i].StartsWith("#"))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Splits one line into cells at delimiter, keeping delimiters between qualifiers as text
        /// and reading a doubled qualifier inside quotes as one qualifier character. Example:
        /// 1;"a;b";"say ""hi""" gives 1, a;b and say "hi". A qualifier anywhere, even in mid-cell,
        /// toggles quoting and is itself dropped.
        /// </summary>
        internal static string[] GetCells(string line, char delimiter = ';', char qualifier = '\"')
        {
            // Blank lines give null rather than an empty array, and callers skip null rows; a
            // whitespace delimiter or qualifier is refused the same way.
            if (string.IsNullOrWhiteSpace(line) || char.IsWhiteSpace(delimiter) || char.IsWhiteSpace(qualifier))
            {
                return null;
            }

            List<string> cells = new List<string>();
            StringBuilder sbCell = new StringBuilder();
            bool textQualifierOpened = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == delimiter && !textQualifierOpened)
                {
                    cells.Add(sbCell.ToString());
                    sbCell.Clear();
                }
                else if (line[i] == qualifier)
                {
                    if (textQualifierOpened)
                    {
                        // Inside quotes, a doubled qualifier is an escaped qualifier: the second
                        // one is skipped and one is kept. A single qualifier closes the quoted
                        // text.
                        if (i + 1 < line.Length && line[i + 1] == qualifier)
                        {
                            i++;
                            sbCell.Append(line[i]);
                        }
                        else
                        {
                            textQualifierOpened = false;
                        }
                    }
                    else
                    {
                        textQualifierOpened = true;
                    }
                }
                else
                {
                    sbCell.Append(line[i]);
                }
            }

            // The last cell is added only when it has text, so a line ending in the delimiter
            // yields no trailing empty cell: a;b; gives two cells, not three.
            if (sbCell.Length > 0)
            {
                cells.Add(sbCell.ToString());
            }

            return cells.ToArray();
        }

        /// <summary>
        /// Bounds-checked cell read: a row with too few cells gives false and null content, which
        /// lets callers treat short rows as missing values.
        /// </summary>
        internal static bool GetCellContent(string[] cellsInRow, int index, out string content)
        {
            if (cellsInRow.Length > index)
            {
                content = cellsInRow[index];
                return true;
            }
            content = null;
            return false;
        }

        /// <summary>
        /// Quotes content only when it holds the delimiter, the qualifier or a line break, doubling
        /// each qualifier inside; any other text is returned as is. Example: a"b;c becomes
        /// "a""b;c".
        /// </summary>
        internal static string ProcessCellContent(string content, char delimiter = ';', char qualifier = '\"')
        {
            if (content.Any(ch => ch == delimiter || ch == qualifier || ch == '\r' || ch == '\n'))
            {
                StringBuilder sbContent = new StringBuilder();
                sbContent.Append(qualifier);
                foreach (char ch in content)
                {
                    sbContent.Append(ch);
                    if (ch == qualifier)
                    {
                        sbContent.Append(qualifier);
                    }
                }
                sbContent.Append(qualifier);
                return sbContent.ToString();
            }
            else
            {
                return content;
            }
        }

        /// <summary>
        /// Finds the column position of each required header in a ';'-split header line and
        /// succeeds only when every distinct required name is present. Cells are matched after
        /// stripping leading '#', trimming and lowercasing, so "# Code ; Object Type" with code and
        /// object type required gives code at 0 and object type at 1. Quoted cells are not handled
        /// here.
        /// </summary>
        internal static bool GetColumnHeaderIndexDictionary(string headersLine, IEnumerable<string> requiredHeaders, out Dictionary<string, int> columnHeaderIndexDictionary)
        {
            columnHeaderIndexDictionary = null;
            if (string.IsNullOrWhiteSpace(headersLine) || requiredHeaders == null)
            {
                return false;
            }
            HashSet<string> uniqueRequiredHeaders = new HashSet<string>(requiredHeaders);
            Dictionary<string, int> tmpColumnHeaderIndexDictionary = new Dictionary<string, int>();
            string[] symbolNames = headersLine.Split(';');
            if (symbolNames == null)
            {
                return false;
            }
            for (int i = 0; i < symbolNames.Length; i++)
            {
                string symbolName = symbolNames[i].TrimStart('#').Trim().ToLowerInvariant();
                // The first column with a given name wins, and later repeats are ignored, so
                // duplicate headers can't throw on Add.
                if (uniqueRequiredHeaders.Contains(symbolName) && !tmpColumnHeaderIndexDictionary.ContainsKey(symbolName))
                {
                    tmpColumnHeaderIndexDictionary.Add(symbolName, i);
                }
            }
            // The count is compared against the HashSet, so a required name listed twice only has
            // to appear once.
            if (tmpColumnHeaderIndexDictionary.Count() == uniqueRequiredHeaders.Count())
            {
                columnHeaderIndexDictionary = tmpColumnHeaderIndexDictionary;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the index of the first non-blank line whose lowercased text contains, as a
        /// substring, every mandatory id or one of its equivalents. It returns -1 when there is no
        /// such line, no input or no mandatory parameter. Substring matching lets the line carry
        /// '#', other columns and any spacing.
        /// </summary>
        internal static int GetParameterHeadersLine(string[] lines, IEnumerable<ParameterInfo> parameterInfos)
        {
            if (lines == null || lines.Count() == 0 || parameterInfos == null || parameterInfos.Count() == 0)
            {
                return -1;
            }
            var mandatoryParameterInfos = parameterInfos.Where(parameterInfo => parameterInfo.IsMandatory).ToArray();
            if (mandatoryParameterInfos.Length == 0)
            {
                return -1;
            }
            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                if (!string.IsNullOrWhiteSpace(lines[lineIndex]))
                {
                    string lowerCaseLine = lines[lineIndex].ToLowerInvariant();
                    if (mandatoryParameterInfos.All(parameterInfo => lowerCaseLine.Contains(parameterInfo.Id) || (parameterInfo.IdEquivalents != null && parameterInfo.IdEquivalents.Any(idEquivalent => lowerCaseLine.Contains(idEquivalent)))))
                    {
                        return lineIndex;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps each non-blank header cell's column index to a parameter id. A cell equal to an id
        /// or an equivalent maps to the canonical id, and any other cell keeps its own cleaned
        /// text. Succeeds only when every mandatory id is among the mapped values. Example: "#
        /// Device-Object-Instance" cleans to device-object-instance and maps to device
        /// obj.-instance.
        /// </summary>
        internal static bool GetParameterIndexHeaderDictionary(string headersLine, IEnumerable<ParameterInfo> parameterInfos, out Dictionary<int, string> parameterIndexHeaderDictionary)
        {
            parameterIndexHeaderDictionary = null;
            if (string.IsNullOrWhiteSpace(headersLine) || parameterInfos == null)
            {
                return false;
            }
            var mandatoryParameterInfos = parameterInfos.Where(parameterInfo => parameterInfo.IsMandatory).ToArray();
            if (mandatoryParameterInfos.Length == 0)
            {
                return false;
            }
            string[] cellsInRow = headersLine.Split(';');
            if (cellsInRow == null)
            {
                return false;
            }
            Dictionary<int, string> tmpParameterHeaderIndexDictionary = new Dictionary<int, string>();
            for (int i = 0; i < cellsInRow.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(cellsInRow[i]))
                {
                    string cellContent = cellsInRow[i].TrimStart('#').Trim().ToLowerInvariant();
                    string headerId = cellContent;
                    // Every parameter is checked without breaking, so if two match the same cell,
                    // the last one in enumeration order decides.
                    foreach (ParameterInfo parameterInfo in parameterInfos)
                    {
                        if (cellContent.Equals(parameterInfo.Id) || (parameterInfo.IdEquivalents != null && parameterInfo.IdEquivalents.Any(idEquivalent => cellContent.Equals(idEquivalent))))
                        {
                            headerId = parameterInfo.Id;
                        }
                    }
                    tmpParameterHeaderIndexDictionary.Add(i, headerId);
                }
            }
            if (mandatoryParameterInfos.All(parameterInfo => tmpParameterHeaderIndexDictionary.ContainsValue(parameterInfo.Id)))
            {
                parameterIndexHeaderDictionary = tmpParameterHeaderIndexDictionary;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one row: the header in the first cell, then each parameter formatted with the
        /// invariant culture, then empty cells up to columnsCount, each cell followed by ';'.
        /// columnsCount is raised to fit all parameters. Example: columnsCount 4, header
        /// PROJECT_NAME and parameter x give PROJECT_NAME;x;;; and a line break.
        /// </summary>
        internal static void AppendHeader(StringBuilder sbEdeContent, int columnsCount, string header, params object[] parameters)
        {
            if (sbEdeContent == null || string.IsNullOrEmpty(header))
            {
                return;
            }
            if (columnsCount < parameters.Length + 1)
            {
                columnsCount = parameters.Length + 1;
            }
            for (int i = 0; i < columnsCount; ++i)
            {
                if (i == 0)
                {
                    sbEdeContent.Append(header);
                }
                else if (parameters != null && i - 1 < parameters.Length)
                {
                    sbEdeContent.AppendFormat(CultureInfo.InvariantCulture, "{0}", parameters[i - 1]);
                }
                sbEdeContent.Append(';');
            }
            sbEdeContent.AppendLine();
        }

        /// <summary>
        /// Writes two comment rows describing the record columns: the first says mandatory or
        /// optional for each column, and the second gives its parameter id. Ids missing from
        /// ParameterInfosDictionary are skipped in both rows, so the two rows stay aligned column
        /// by column.
        /// </summary>
        internal static void AppendRecordParameterHeaders(StringBuilder sbEdeContent, IEnumerable<string> usedParameterIds)
        {
            StringBuilder headerLine1 = new StringBuilder().Append("#");
            StringBuilder headerLine2 = new StringBuilder().Append("# ");
            foreach (string parameterId in usedParameterIds)
            {
                if (ParameterInfos.ParameterInfosDictionary.TryGetValue(parameterId, out ParameterInfo parameterInfo))
                {
                    headerLine1.Append(parameterInfo.IsMandatory ? "mandatory" : "optional").Append(';');
                    headerLine2.Append(parameterInfo.Id).Append(';');
                }
            }
            sbEdeContent.AppendLine(headerLine1.ToString());
            sbEdeContent.AppendLine(headerLine2.ToString());
        }
    }
}
