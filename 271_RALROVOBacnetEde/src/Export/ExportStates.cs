/*
 * Writes the state text table. The header lines are padded to the largest state count of any
 * entry, and each row is padded to that same width, so all rows have equal field counts.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;


namespace RALROVO.Bacnet.Ede.Export {
    public class ExportStates {
        public ExportStates(Model model) {
            this.m_Model = model;
        }
        private Model m_Model;

        public string GetStateText() {
            var states_text = new StringBuilder();
            int maxColumns = this.GetStateDefaultRowsAndMaxStateCount(states_text);
            int iterator = 1;
            foreach (var item in this.m_Model.States) {
                // Rows are numbered 1, 2, 3 in list order, not by State.Id. For example, entries
                // [a,b] and [x,y,z] give maxColumns 3, the header '#Reference Number;0;1;2;' and
                // the rows '1;a;b;;' and '2;x;y;z;'.
                GetString(iterator++, maxColumns, item, states_text);
                states_text.AppendLine();
            }
            return (states_text.ToString());
        }

        public void GetString(int index, int maxColumns, State states, StringBuilder sb) {
            sb.AppendFormat(CultureInfo.InvariantCulture,"{0};", index);
            foreach (var state in states.States) {
                sb.Append(state + ";");
                maxColumns--;
            }
            while (maxColumns-- > 0) {
                sb.Append(';');
            }
        }

        public int GetStateDefaultRowsAndMaxStateCount(StringBuilder sb) {
            int maxColumns = 0;
            sb.Append("#State Text Reference;");
            foreach (var item in m_Model.States) {
                maxColumns = Math.Max(maxColumns, item.States.Count);
            }

            for (int i = 0; i < maxColumns; i++) {
                sb.Append(';');
            }

            sb.AppendLine();
            sb.Append("#Reference Number;");
            for (int i = 0; i < maxColumns; i++) {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0};", i);
            }
            sb.AppendLine();

            return (maxColumns);
        }
    }
}
