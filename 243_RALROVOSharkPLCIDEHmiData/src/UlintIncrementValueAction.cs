namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="ulong"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("176D28C8-4D6F-4FFE-BDCE-54AED663B291")]
    public class UlintIncrementValueAction : IncrementValueAction<ulong>
    {
        /// <summary>
        /// This stores an increment of a ulong variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_uLintIncrementValueAction = "uLintIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uLintIncrementValueAction;

        #endregion
    }
}
