namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="uint"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("0BB45AC2-AFBC-49D4-BC7A-1FD83102DB3D")]
    public class UdintIncrementValueAction : IncrementValueAction<uint>
    {
        /// <summary>
        /// This stores an increment of a uint variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_uDintIncrementValueAction = "uDintIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uDintIncrementValueAction;

        #endregion
    }
}
