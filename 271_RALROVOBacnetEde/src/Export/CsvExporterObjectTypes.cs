/*
 * Writes the object-type table as semicolon text: two header lines, then one row per model object
 * type sorted by Code, each holding the quoted code and name followed by two empty cells.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALROVO.Bacnet.Ede.Export
{
    public class CsvExporterObjectTypes
    {
        private Model m_Model;

        internal CsvExporterObjectTypes(Model model)
        {
            m_Model = model;
        }

        internal string Export()
        {
            var sb = new StringBuilder("#Encoding of BACnet Object Types;;;");
            sb.AppendLine();
            sb.AppendLine("#Code;Object Type;;");

            foreach (var ot in m_Model.ObjectTypes.OrderBy(o => o.Code))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\";\"{1}\";;", ot.Code, ot.ObjectType);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
