namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that sets a <see cref="long"/> value.
    /// </summary>
    [SerializationGuid("FD8A0171-4923-401B-8A5C-2CEAE51B50A2")]
    public class LIntSetValueAction : SetValueAction<long>
    {
        /// <summary>
        /// The element name and the SerializationGuid identify this class in stored files. Changing
        /// either stops existing files from loading as this type.
        /// </summary>
        public const string XML_ELEMENT_lIntSetValueAction = "lIntSetValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_lIntSetValueAction;

        #endregion
    }
}
