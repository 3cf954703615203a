namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Represents an action that decrements a <see cref="int"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("7E3E7BB4-8F6B-48DC-9988-28008592382F")]
    public class DintDecrementValueAction : DecrementValueAction<int>
    {
        /// <summary>
        /// This stores a decrement of an int variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_dIntDecrementValueAction = "dIntDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_dIntDecrementValueAction;

        #endregion
    }
}
