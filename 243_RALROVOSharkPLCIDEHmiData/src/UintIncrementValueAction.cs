namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="ushort"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("DA3C325E-9F57-4EC9-B59E-E069406D4856")]
    public class UintIncrementValueAction : IncrementValueAction<ushort>
    {
        /// <summary>
        /// This stores an increment of a ushort variable. The element name and the
        /// SerializationGuid identify this class in files, so changing either breaks existing
        /// files.
        /// </summary>
        public const string XML_ELEMENT_uIntIncrementValueAction = "uIntIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uIntIncrementValueAction;

        #endregion
    }
}
