namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="long"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("DED4DF87-0580-4ECE-80B0-77D8F07036FC")]
    public class LintIncrementValueAction : IncrementValueAction<long>
    {
        /// <summary>
        /// This stores an increment of a long variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_lIntIncrementValueAction = "lIntIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_lIntIncrementValueAction;

        #endregion
    }
}
