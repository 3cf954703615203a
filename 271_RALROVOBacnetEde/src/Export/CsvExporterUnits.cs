/*
 * Writes the unit table as a title line followed by one row per model unit sorted by Code, with
 * the code and unit text each in quotes, separated by ';' and with no trailing separator.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALROVO.Bacnet.Ede.Export
{
    public class CsvExporterUnits
    {
        private Model m_Model;

        internal CsvExporterUnits(Model model)
        {
            m_Model = model;
        }

        internal string Export()
        {
            var sb = new StringBuilder();
            sb.AppendLine("# Unit Texts Reference;");

            foreach (var unit in m_Model.UnitTexts.OrderBy(i => i.Code))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\";\"{1}\"", unit.Code, unit.UnitText);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
