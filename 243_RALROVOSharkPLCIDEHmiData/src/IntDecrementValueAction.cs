namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that decrements a <see cref="short"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("FA853D72-B43F-4087-BED7-3DC13F91422A")]
    public class IntDecrementValueAction : DecrementValueAction<short>
    {
        /// <summary>
        /// This stores a decrement of a short variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_intDecrementValueAction = "intDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_intDecrementValueAction;

        #endregion
    }
}
