/*
 * Loads code-to-object-type pairs from two-column CSV text into the model. The columns default to
 * code at 0 and object type at 1. When the content starts with comment lines, the second line is
 * read for those column names, and if both are found, their positions are used instead.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Bacnet.Ede.Import
{
    public class CsvImporterObjectTypes
    {
        private const string COLUMN_HEADER_code = "code";
        private const string COLUMN_HEADER_object_type = "object type";

        private Model m_Model;
        private string m_Content;

        private Dictionary<string, int> m_default_columnHeaderIndexDictionary = new Dictionary<string, int>() {
            {COLUMN_HEADER_code, 0}
            ,{COLUMN_HEADER_object_type, 1}
        };

        internal CsvImporterObjectTypes(Model model, string content)
        {
            this.m_Model = model;
            this.m_Content = content;
        }

        internal void Import()
        {
            var lines = m_Content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            int firstLine = CsvHelpers.GetFirstDataLine(lines);
            if (firstLine == -1)
            {
                return;
            }

            var columnHeaderIndexDictionary = m_default_columnHeaderIndexDictionary;
            if (firstLine > 0 && CsvHelpers.GetColumnHeaderIndexDictionary(lines[1], m_default_columnHeaderIndexDictionary.Keys, out Dictionary<string, int> customColumnHeaderIndexDictionary))
            {
                columnHeaderIndexDictionary = customColumnHeaderIndexDictionary;
            }

            for (int i = firstLine; i < lines.Length; ++i)
            {
                string[] cellsInRow = CsvHelpers.GetCells(lines[i]);
                // Rows whose code is not an unsigned integer, or which lack either cell, are
                // skipped.
                if (cellsInRow != null && CsvHelpers.GetCellContent(cellsInRow, columnHeaderIndexDictionary[COLUMN_HEADER_code], out string codeStr)
                    && uint.TryParse(codeStr, out uint code) && CsvHelpers.GetCellContent(cellsInRow, columnHeaderIndexDictionary[COLUMN_HEADER_object_type], out string objectType))
                {
                    ObjectTypeItem existingObjectTypeItem = m_Model.GetObjectType(code);
                    // A code already in the model is never replaced, because AddObjectType keeps
                    // the first entry for a code; a repeated code with different text is passed
                    // over.
                    if (existingObjectTypeItem == null || existingObjectTypeItem.ObjectType.Equals(objectType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_Model.AddObjectType(code, objectType);
                    }
                }
            }
        }
    }
}
