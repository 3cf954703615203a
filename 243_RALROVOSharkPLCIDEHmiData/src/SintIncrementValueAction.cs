namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="sbyte"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("CB865093-96F4-48C3-9FA5-F1E04E665DB7")]
    public class SintIncrementValueAction : IncrementValueAction<sbyte>
    {
        /// <summary>
        /// This stores an increment of an sbyte variable. The element name and the
        /// SerializationGuid identify this class in files, so changing either breaks existing
        /// files.
        /// </summary>
        public const string XML_ELEMENT_sIntIncrementValueAction = "sIntIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_sIntIncrementValueAction;

        #endregion
    }
}
