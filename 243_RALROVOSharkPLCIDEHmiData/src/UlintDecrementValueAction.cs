namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that decrements a <see cref="ulong"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("6B453B6C-8AD4-4845-88A1-D358E7D54D83")]
    public class UlintDecrementValueAction : DecrementValueAction<ulong>
    {
        /// <summary>
        /// This stores a decrement of a ulong variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_uLintDecrementValueAction = "uLintDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uLintDecrementValueAction;

        #endregion
    }
}
