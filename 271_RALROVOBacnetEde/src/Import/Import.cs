namespace RALROVO.Bacnet.Ede.Import
{

    /// <summary>
    /// Each Import call parses straight into the shared model; the parser objects are kept only as
    /// fields.
    /// </summary>
    public class Import {
        public Import(Model model) {
            //Set the model to the one that is given to the constructor
            this.m_Model = model;
        }

        //Function to be called for parsing EDE
        public void ImportEde(string str) {
            //new instance where parsing happens
            m_EdeParser = new EdeParser(str, m_Model);
        }

        //same for import Units
        public void ImportUnits(string str) {
            // Units are added to the model's existing entries, and a clash of descriptions clears
            // all units.
            m_UnitParser = new UnitParser(str, m_Model);
        }

        //same for states
        public void ImportState(string str) {
            m_StateParser = new StateParser(str, m_Model);
        }

        //same for object types
        public void ImportObjType(string str) {
            m_ObjTypeParser = new ObjTypeParser(str, m_Model);
        }

        //private variables
        private Model m_Model;
        /// <summary>
        /// These fields only hold the most recent parser; everything they parse already lives in
        /// the model.
        /// </summary>
        private EdeParser m_EdeParser;
        private UnitParser m_UnitParser;
        private StateParser m_StateParser;
        private ObjTypeParser m_ObjTypeParser;

    }
}
