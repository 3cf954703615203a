namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that sets a <see cref="short"/> value.
    /// </summary>
    [SerializationGuid("ED4BC7BF-5FB1-47EB-AF8C-A1B8F79D4F06")]
    public class IntSetValueAction : SetValueAction<short>
    {
        /// <summary>
        /// The element name and the SerializationGuid identify this class in stored files. Changing
        /// either stops existing files from loading as this type.
        /// </summary>
        public const string XML_ELEMENT_intSetValueAction = "intSetValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_intSetValueAction;

        #endregion
    }
}
