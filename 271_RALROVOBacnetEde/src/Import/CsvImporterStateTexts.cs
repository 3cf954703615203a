/*
 * Reads semicolon-separated state-text rows into the model. The text is split into lines on CRLF
 * or LF. The reference-number column is taken from a header line when one is recognized and
 * otherwise defaults to column 0, and every other cell of a row becomes one state text. A
 * reference number already in the model must come with exactly the same texts, or import stops
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Bacnet.Ede.Import
{
    public class CsvImporterStateTexts
    {
        private const string COLUMN_HEADER_reference_number = "reference number";

        private Model m_Model;
        private string m_Content;
        /// <summary>
        /// Fallback column map used when no header line is recognized: the reference number sits in
        /// the first column.
        /// </summary>
        private readonly Dictionary<string, int> m_default_columnHeaderIndexDictionary = new Dictionary<string, int>
        {
            { COLUMN_HEADER_reference_number, 0 }
        };

        internal CsvImporterStateTexts(Model model, string content)
        {
            m_Model = model;
            m_Content = content;
        }

        internal void Import()
        {
            string[] lines = m_Content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            int firstDataLine = CsvHelpers.GetFirstDataLine(lines);
            if (firstDataLine == -1)
            {
                // no data found
                return;
            }

            Dictionary<string, int> columnHeaderIndexDictionary = m_default_columnHeaderIndexDictionary;
            // Header detection looks only at lines[1], the second line, and only when data does
            // not start on the first line.
            if (firstDataLine > 0 && CsvHelpers.GetColumnHeaderIndexDictionary(lines[1], m_default_columnHeaderIndexDictionary.Keys, out Dictionary<string, int> columnHeaders))
            {
                columnHeaderIndexDictionary = columnHeaders;
            }

            for (int i = firstDataLine; i < lines.Length; ++i)
            {
                string[] cells = CsvHelpers.GetCells(lines[i], ';', '"');
                // A row is skipped when it cannot be split, lacks the reference cell, or that cell
                // is not an unsigned integer, such as '-1' or 'abc'.
                if (cells != null
                    && CsvHelpers.GetCellContent(cells, columnHeaderIndexDictionary[COLUMN_HEADER_reference_number], out string referenceNumberAsString)
                    && uint.TryParse(referenceNumberAsString, out uint referenceNumber))
                {
                    List<string> stateTexts = new List<string>();
                    // Cells keep their order and interior empties are kept, so cells
                    // ['5','Off','','On'] give Off, '', On.
                    for (int c = 0; c < cells.Length; ++c)
                    {
                        if (c != columnHeaderIndexDictionary[COLUMN_HEADER_reference_number])
                            stateTexts.Add(cells[c]);
                    }

                    // Remove all nulls or empty at the end
                    for (int j = stateTexts.Count() - 1; j >= 0; --j)
                    {
                        // Trailing padding, such as the empty cells the state-text exporter
                        // writes, is dropped: ['Off','On','',''] becomes ['Off','On'], and a row
                        // of only empties becomes an empty list.
                        if (!string.IsNullOrEmpty(stateTexts[j]))
                            break;
                        else
                            stateTexts.RemoveAt(j);
                    }

                    StateTextsItem newStateText = new StateTextsItem(referenceNumber, stateTexts);
                    StateTextsItem existingStateText = m_Model.GetStateTexts(referenceNumber);
                    if (existingStateText != null)
                    {
                        bool conflicting = false;
                        if (newStateText.StateTexts.Count() != existingStateText.StateTexts.Count())
                        {
                            conflicting = true;
                        }
                        if (!conflicting)
                        {
                            for (int j = 0; j < newStateText.StateTexts.Count(); ++j)
                            {
                                // Strings are compared with !=, so the match is ordinal and
                                // case-sensitive; 'On' and 'on' count as a conflict.
                                if (newStateText.StateTexts.ElementAt(j) != existingStateText.StateTexts.ElementAt(j))
                                {
                                    conflicting = true;
                                    break;
                                }
                            }
                        }
                        if (conflicting)
                        {
                            // Detected the same reference number with different content. This is not supported. Stop processing additional part of the file.
                            return;
                        }
                    }
                    // Reached both for a new reference number and for a repeat with identical
                    // texts.
                    m_Model.AddStateTexts(referenceNumber, stateTexts);
                }
            }
        }
    }
}
