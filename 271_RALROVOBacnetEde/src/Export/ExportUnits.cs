/*
 * Writes the unit text table: one header line, then one line per unit from the model's Units
 * dictionary, sorted by Id, as quoted code and quoted description.
 */
using System.Linq;
using System.Text;
using System.Globalization;
namespace RALROVO.Bacnet.Ede.Export {
    public class ExportUnits {
        public ExportUnits(Model model) {
            this.m_Model = model;
        }
        private Model m_Model;

        public string GetUnitText() {
            var unit_text = new StringBuilder();
            unit_text.AppendLine("# Unit Texts Reference;");
            foreach (var unit in this.m_Model.Units.Values.OrderBy(i => i.Id)) {
                unit_text.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\";\"{1}\"", unit.Id, unit.Description);
                unit_text.AppendLine();
            }
            return (unit_text.ToString());
        }
    }
}
