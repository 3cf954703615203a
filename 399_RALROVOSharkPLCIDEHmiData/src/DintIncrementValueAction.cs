/*
 * An increment action over int values; only its element name and serialization GUID differ from
 * IncrementValueAction<int>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("0F54A4E9-C38A-41EA-9D03-5E40C3183A8B")]
    public class DintIncrementValueAction : IncrementValueAction<int>
    {
        public new const string XML_ELEMENT_dIntIncrementValueAction = "dIntIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_dIntIncrementValueAction;
    }
}
