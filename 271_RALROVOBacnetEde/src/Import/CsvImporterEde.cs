/*
 * Fills a Model from EDE text in two passes over the same lines. The first run of non-comment
 * lines after the leading comments holds key;value pairs that set model properties through a
 * setter table, and that pass stops at the next '#' line. Then the parameter header line is
 * located and its columns are mapped to parameter ids. Every later line that supplies non-blank
 * values for all mandatory parameters becomes a Record. Data is only added to the model; nothing
 * already in it is cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RALROVO.Bacnet.Ede.Import
{
    public class CsvImporterEde
    {
        private Model m_Model;

        private string m_Content;

        /// <summary>
        /// Dictionary["header", SetterAction]
        /// </summary>
        private Dictionary<string, Action<Model, string>> m_HeaderSettersDictionary = new Dictionary<string, Action<Model, string>>() {
            {"PROJECT_NAME", (model, stringValue) => { model.ProjectName = stringValue; }},
            {"VERSION_OF_REFERENCEFILE", (model, stringValue) => { model.VersionOfReferenceFile = double.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value) ? value : 0d; }},
            {"TIMESTAMP_OF_LAST_CHANGE", (model, stringValue) => { model.TimeStampOfLastChange = stringValue; }},
            {"AUTHOR_OF_LAST_CHANGE", (model, stringValue) => { model.AuthorOfLastChange = stringValue; }},
            {"VERSION_OF_LAYOUT", (model, stringValue) => { model.VersionOfLayout = double.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value) ? value : 0d; }},
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvImporterEde"/> class.
        /// </summary>
        internal CsvImporterEde(Model model, string content)
        {
            this.m_Model = model;
            this.m_Content = content;
        }

        /// <summary>
        /// Imports the in-memory CSV as EDE.
        /// </summary>
        internal void Import()
        {
            if (string.IsNullOrWhiteSpace(m_Content))
            {
                return;
            }
            // Both "\r\n" and "\n" endings are split on; "\r\n" comes first, so a Windows ending
            // is not split at its '\n' with the '\r' left behind.
            var lines = m_Content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            int firstLine = CsvHelpers.GetFirstDataLine(lines);
            if (firstLine == -1)
            {
                return;
            }

            // Reads key;value rows starting at the first data line; a row with fewer than two
            // cells is skipped.
            for (int i = firstLine; i < lines.Length; ++i)
            {
                if (lines[i].StartsWith("#"))
                {
                    break;
                }
                string[] cellsInRow = CsvHelpers.GetCells(lines[i]);
                if (cellsInRow != null && CsvHelpers.GetCellContent(cellsInRow, 0, out string key) && CsvHelpers.GetCellContent(cellsInRow, 1, out string stringValue))
                {
                    // Keys match case-insensitively. Unknown keys are ignored, and numbers that
                    // fail to parse become 0 under the invariant culture's rules.
                    key = key.ToUpperInvariant().Trim();
                    if (m_HeaderSettersDictionary.ContainsKey(key))
                    {
                        // The value cell is passed untrimmed, and the setter decides how to parse
                        // it.
                        m_HeaderSettersDictionary[key].Invoke(m_Model, stringValue);
                    }
                }
            }

            // The parameter header is searched for from the top of the content, not from where the
            // key;value block ended.
            int headerLineIndex = CsvHelpers.GetParameterHeadersLine(lines, ParameterInfos.ParameterInfosDictionary.Values);
            if (headerLineIndex == -1)
            {
                return;
            }
            if (CsvHelpers.GetParameterIndexHeaderDictionary(lines[headerLineIndex], ParameterInfos.ParameterInfosDictionary.Values, out Dictionary<int, string> parameterColumns))
            {
                var mandatoryParameterInfos = ParameterInfos.ParameterInfosDictionary.Values.Where(parameterInfo => parameterInfo.IsMandatory).ToArray();
                // Every line after the header is tried as a record, including '#' lines; rows
                // missing any mandatory value are dropped.
                for (int i = headerLineIndex + 1; i < lines.Length; ++i)
                {
                    string[] cellsInRow = CsvHelpers.GetCells(lines[i]);
                    if (cellsInRow != null)
                    {
                        Dictionary<string, string> parametersDictionary = new Dictionary<string, string>();
                        for (int j = 0; j < cellsInRow.Length;++j)
                        {
                            // Only mapped columns with non-blank text are kept, so an empty cell
                            // counts as an absent parameter, not as an empty value.
                            if (parameterColumns.ContainsKey(j) && CsvHelpers.GetCellContent(cellsInRow, j, out string value) && !string.IsNullOrWhiteSpace(value))
                            {
                                parametersDictionary.Add(parameterColumns[j], value);
                            }
                        }
                        if (mandatoryParameterInfos.All(parameterInfo => parametersDictionary.ContainsKey(parameterInfo.Id)))
                        {
                            // Each accepted row gets its own new dictionary, which is handed to
                            // the Record as is.
                            m_Model.AddRecord(new Record(parametersDictionary));
                        }
                    }
                }
            }
        }
    }
}
