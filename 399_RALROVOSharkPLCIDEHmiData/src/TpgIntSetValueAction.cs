using RALROVO.Core.Persistence.Serialization;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    // Created dedicated classes for deriving from a generic type, due to serialization issues.

    [SerializationGuid("1B0FD088-F2A9-4FAB-A4C6-D5009B068699")]
    public class TpgIntSetValueAction : TpgSetValueActionBase<TpgStateDefinition<ushort>>
    {
        /// <summary>
        /// Concrete ushort state variant; the class name differs from this file's name.
        /// </summary>
        public const string XML_ELEMENT_tpgIntSetValueAction = "tpgIntSetValueAction";
        public const string XML_ELEMENT_tpgIntStateDefinition = "tpgIntStateDefinition";

        public override string DefaultName => XML_ELEMENT_tpgIntSetValueAction;
        public override string ElementKeyName => XML_ELEMENT_tpgIntStateDefinition;
    }
}
