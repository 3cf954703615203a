/*
 * Reads semicolon-separated unit rows into the model. The code and unit-text columns come from a
 * header line when one is recognized; otherwise code is column 0 and text is column 1. A row is
 * used only when it has both cells and the code parses as an unsigned integer.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Bacnet.Ede.Import
{
    public class CsvImporterUnits
    {
        private const string COLUMN_HEADER_code = "code";
        private const string COLUMN_HEADER_unit_text = "unit text";

        private Model m_Model;
        private string m_Content;
        private readonly Dictionary<string, int> m_default_columnHeaderIndexDictionary = new Dictionary<string, int>
        {
            { COLUMN_HEADER_code, 0 },
            { COLUMN_HEADER_unit_text, 1 },
        };

        internal CsvImporterUnits(Model model, string content)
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
            // As in the state-text importer, only the second line is checked for column headers.
            if (firstDataLine > 0 && CsvHelpers.GetColumnHeaderIndexDictionary(lines[1], m_default_columnHeaderIndexDictionary.Keys, out Dictionary<string, int> columnHeaders))
            {
                columnHeaderIndexDictionary = columnHeaders;
            }

            for (int i = firstDataLine; i < lines.Length; ++i)
            {
                string[] cells = CsvHelpers.GetCells(lines[i], ';', '"');
                if (cells != null
                    && CsvHelpers.GetCellContent(cells, columnHeaderIndexDictionary[COLUMN_HEADER_code], out string codeAsString)
                    && uint.TryParse(codeAsString, out uint code)
                    && CsvHelpers.GetCellContent(cells, columnHeaderIndexDictionary[COLUMN_HEADER_unit_text], out string unitText))
                {
                    UnitTextItem existingUnitText = m_Model.GetUnitText(code);
                    // A code already in the model keeps its first text when the new one differs by
                    // more than case; the row is then skipped and reading continues, whereas the
                    // state-text importer stops. 'kW' then 'KW' for one code passes this check and
                    // is added again.
                    if (existingUnitText == null
                        || existingUnitText.UnitText.Equals(unitText, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_Model.AddUnitText(code, unitText);
                    }
                }
            }
        }
    }
}
