/*
 * An increment action over float values; only its element name and serialization GUID differ from
 * IncrementValueAction<float>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("46D21EA3-5778-4DA4-BFE1-6ADD64389C9D")]
    public class RealIncrementValueAction : IncrementValueAction<float>
    {
        public new const string XML_ELEMENT_realIncrementValueAction = "realIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_realIncrementValueAction;
    }
}
