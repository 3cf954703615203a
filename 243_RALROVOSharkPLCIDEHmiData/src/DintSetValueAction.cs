namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that sets a <see cref="int"/> value.
    /// </summary>
    [SerializationGuid("ADDA60EE-1E81-4B9E-A431-4BC8F20C436C")]
    public class DintSetValueAction : SetValueAction<int>
    {
        /// <summary>
        /// The element name and the SerializationGuid identify this class in stored files. Changing
        /// either stops existing files from loading as this type.
        /// </summary>
        public const string XML_ELEMENT_DintSetValueAction = "dIntSetValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_DintSetValueAction;

        #endregion
    }
}
