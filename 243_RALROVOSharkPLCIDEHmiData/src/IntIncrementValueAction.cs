namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="short"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("91603C39-AEE4-45EF-91DE-741AD36B8E4C")]
    public class IntIncrementValueAction : IncrementValueAction<short>
    {
        /// <summary>
        /// This stores an increment of a short variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_intIncrementValueAction = "intIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_intIncrementValueAction;

        #endregion
    }
}
