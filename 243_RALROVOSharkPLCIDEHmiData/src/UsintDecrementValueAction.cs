namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Represents an action that decrements a <see cref="byte"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("369AE8E5-FA5B-453D-B4A1-78D27E84A27B")]
    public class UsintDecrementValueAction : DecrementValueAction<byte>
    {
        /// <summary>
        /// This stores a decrement of a byte variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_uSintDecrementValueAction = "uSintDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uSintDecrementValueAction;

        #endregion
    }
}
