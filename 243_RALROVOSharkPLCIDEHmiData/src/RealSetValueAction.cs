using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Holds its value as a byte, so only whole numbers from 0 to 255 convert; the element name is
    /// "realSetValueAction".
    /// </summary>
    [SerializationGuid("{14D3160F-22FB-4AA3-84A4-52AD716E8B3A}")]
    public class RealSetValueAction : SetValueAction<byte>
    {
        public const string XML_ELEMENT_realSetValueAction = "realSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_realSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
