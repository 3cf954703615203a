namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that decrements a <see cref="uint"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("6F73F58E-63C6-43BB-8DD0-330F255F300E")]
    public class UdintDecrementValueAction : DecrementValueAction<uint>
    {
        /// <summary>
        /// This stores a decrement of a uint variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_uDintDecrementValueAction = "uDintDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_uDintDecrementValueAction;

        #endregion
    }
}
