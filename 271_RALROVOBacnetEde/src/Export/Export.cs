/*
 * Bundles the four text exporters for one model. The constructor builds exporters for the EDE
 * table, object types, states and units, all bound to the same Model, and each public method
 * forwards to one of them and returns its text. Exporters read the model when called, so changes
 * made after construction appear in later exports.
 */
using RALROVO.Bacnet.Ede;
using RALROVO.Bacnet.Ede.Export;

namespace RALROVO.Bacnet.Ede.Export {

    /// <summary>
    /// Class which manages export
    /// </summary>
    public class Export {
        //Constructor
        public Export(Model model) {
            this.m_Model = model;
            this.m_ExportEde = new ExportEde(model);
            this.m_ExportObjectTypes = new ExportObjectTypes(model);
            this.m_ExportStates = new ExportStates(model);
            this.m_ExportUnits = new ExportUnits(model);
        }

        //Function to export ede
        public string ExportEde() {
            return (this.m_ExportEde.GetEDE());
        }

        //Same for units
        public string ExportUnits() {
            return (this.m_ExportUnits.GetUnitText());
        }

        //same for states
        public string ExportStates() {
            return (this.m_ExportStates.GetStateText());
        }

        //same for object types
        public string ExportObjectTypes() {
            return (this.m_ExportObjectTypes.GetObjTypeText());
        }

        private Model m_Model;
        private ExportEde m_ExportEde;
        private ExportObjectTypes m_ExportObjectTypes;
        private ExportStates m_ExportStates;
        private ExportUnits m_ExportUnits;
    }
}
