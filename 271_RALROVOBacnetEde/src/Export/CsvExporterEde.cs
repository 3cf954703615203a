/*
 * Builds the main EDE data sheet as semicolon-separated text: a marker line and five project
 * header lines, then a row of parameter headers, then one row per model record with one cell for
 * each parameter id in use.
 */
using System;
using System.Linq;
using System.Text;

namespace RALROVO.Bacnet.Ede.Export
{
    public class CsvExporterEde
    {
        private Model m_Model;

        internal CsvExporterEde(Model model)
        {
            m_Model = model;
        }

        /// <summary>
        /// nb, the count of used parameter ids, is passed to every header call, so those lines are
        /// built for the same column count as the record rows.
        /// </summary>
        internal string Export()
        {
            var parameterIds = m_Model.GetUsedParameterIds();
            var nb = parameterIds.Count();

            StringBuilder sb = new StringBuilder();
            CsvHelpers.AppendHeader(sb, nb, "#Engineering-Data-Exchange");

            CsvHelpers.AppendHeader(sb, nb, EdeHeader.PROJECT_NAME, m_Model.ProjectName);
            CsvHelpers.AppendHeader(sb, nb, EdeHeader.VERSION_OF_REFERENCEFILE, m_Model.VersionOfReferenceFile);
            CsvHelpers.AppendHeader(sb, nb, EdeHeader.TIMESTAMP_OF_LAST_CHANGE, m_Model.TimeStampOfLastChange);
            CsvHelpers.AppendHeader(sb, nb, EdeHeader.AUTHOR_OF_LAST_CHANGE, m_Model.AuthorOfLastChange);
            CsvHelpers.AppendHeader(sb, nb, EdeHeader.VERSION_OF_LAYOUT, m_Model.VersionOfLayout);

            CsvHelpers.AppendRecordParameterHeaders(sb, parameterIds);

            foreach (var r in m_Model.Records)
            {
                // Every id writes a trailing ';' even when the record has no value for it, so
                // columns stay aligned; with ids a, b, c and only b set, the row is ';value;;'.
                foreach (var id in parameterIds)
                {
                    if (r.TryGetValue(id, out string value))
                    {
                        sb.Append(CsvHelpers.ProcessCellContent(value, ';', '"'));
                    }
                    sb.Append(";");
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
