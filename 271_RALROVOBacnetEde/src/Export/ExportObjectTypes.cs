/*
 * Writes the object-type table: two header lines, then one line per object type sorted by Id, with
 * code and description quoted and two empty trailing fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
namespace RALROVO.Bacnet.Ede.Export {
    public class ExportObjectTypes {
        public ExportObjectTypes(Model model) {
            this.m_Model = model;
        }
        private Model m_Model;

        public string GetObjTypeText() {
            var obj_txt = new StringBuilder("#Encoding of BACnet Object Types;;;");
            obj_txt.AppendLine();
            obj_txt.AppendLine("#Code;Object Type;;");
            foreach (var unit in m_Model.ObjTypes.OrderBy(o => o.Id)) {
                obj_txt.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\";\"{1}\";;", unit.Id, unit.Description);
                obj_txt.AppendLine();
            }
            return obj_txt.ToString();
        }
    }
}
