using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Holds its value as a float, like the other Real classes; the element name is
    /// "realSetValueAction".
    /// </summary>
    [SerializationGuid("{14D3160F-22FB-4AA3-84A4-52AD716E8B3A}")]
    public class RealSetValueAction : SetValueAction<float>
    {
        public const string XML_ELEMENT_realSetValueAction = "realSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_realSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
