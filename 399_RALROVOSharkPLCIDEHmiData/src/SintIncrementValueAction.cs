/*
 * An increment action over sbyte values; only its element name and serialization GUID differ from
 * IncrementValueAction<sbyte>.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("CB865093-96F4-48C3-9FA5-F1E04E665DB7")]
    public class SintIncrementValueAction : IncrementValueAction<sbyte>
    {
        public new const string XML_ELEMENT_sIntIncrementValueAction = "sIntIncrementValueAction";

        public override string DefaultName => XML_ELEMENT_sIntIncrementValueAction;
    }
}
