namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that sets a bool value at bit address.
    /// </summary>
    [SerializationGuid("24271679-5105-42CC-AD84-6F3E0BA7DF41")]
    public class BoolSetValueAction : SetValueAction<bool>
    {
        /// <summary>
        /// The element name and the SerializationGuid identify this class in stored files. Changing
        /// either stops existing files from loading as this type.
        /// </summary>
        public const string XML_ELEMENT_boolSetValueAction = "boolSetValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_boolSetValueAction;

        #endregion
    }
}
