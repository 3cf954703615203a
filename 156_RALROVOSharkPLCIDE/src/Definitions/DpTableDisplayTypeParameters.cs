/*
 * Holds the display-type settings for a data point table, adding one flag that records whether
 * SCADA variables are imported.
 */
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class DpTableDisplayTypeParameters : HmiDisplayTypeParameters
    {
        public bool ImportScadaVariables;

        /// <summary>
        /// Copies only the import flag; any other settings are left at their defaults in the copy.
        /// </summary>
        public override object Clone()
        {
            return new DpTableDisplayTypeParameters
            {
                ImportScadaVariables = this.ImportScadaVariables
            };
        }
    }
}
