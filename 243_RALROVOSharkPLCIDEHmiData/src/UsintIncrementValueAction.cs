namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="byte"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("E38B075F-0843-4F21-A46A-48458668E917")]
    public class UsintIncrementValueAction : IncrementValueAction<byte>
    {
        /// <summary>
        /// This stores an increment of a byte variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_uSintIncrementValueAction = "uSintIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uSintIncrementValueAction;

        #endregion
    }
}
