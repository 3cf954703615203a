/*
 * A set-value action for float values, adding only its own element name and serialization GUID.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("14D3160F-22FB-4AA3-84A4-52AD716E8B3A")]
    public class RealSetValueAction : SetValueAction<float>
    {
        public new const string XML_ELEMENT_realSetValueAction = "realSetValueAction";

        public override string DefaultName => XML_ELEMENT_realSetValueAction;
    }
}
