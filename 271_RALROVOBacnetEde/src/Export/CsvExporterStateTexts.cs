/*
 * Writes the state-text table in two passes. A header pass finds the largest number of texts in
 * any item and writes two header lines sized to it. Each item then becomes a row, numbered from 1
 * in StateTexts order and padded with empty cells to that width. The count returned by the header
 * pass must be handed to GetString for the rows to line up.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALROVO.Bacnet.Ede.Export
{
    public class CsvExporterStateTexts
    {
        private Model m_Model;

        internal CsvExporterStateTexts(Model model)
        {
            m_Model = model;
        }

        internal string Export()
        {
            var sb = new StringBuilder();
            var nb = GetStateDefaultRowsAndMaxStateCount(sb);

            var index = 1;
            foreach (var states in m_Model.StateTexts)
            {
                GetString(index++, nb, states, sb);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example with maxColumns 3 and texts ["On"]: '1;' then 'On;' leaves 2, so two more ';'
        /// are added, giving '1;On;;;', with the same four separators as the header row.
        /// </summary>
        public void GetString(int index, int maxColumns, StateTextsItem states, StringBuilder sb)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0};", index);
            foreach (var state in states.StateTexts)
            {
                sb.Append(state + ";");
                maxColumns--;
            }
            while (maxColumns-- > 0)
                sb.Append(';');
        }

        public int GetStateDefaultRowsAndMaxStateCount(StringBuilder sb)
        {
            int nb = 0;
            sb.Append("#State Text Reference;");
            foreach (var states in m_Model.StateTexts)
                nb = Math.Max(nb, states.StateTexts.Count());
            for (int i = 0; i < nb; i++)
                sb.Append(';');
            sb.AppendLine();
            sb.Append("#Reference Number;");
            for (int i = 0; i < nb; i++)
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0};", i);
            sb.AppendLine();
            return nb;
        }
    }
}
