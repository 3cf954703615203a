namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that decrements a <see cref="double"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("DA2B06AC-D715-495F-B920-E4687B364756")]
    public class LrealDecrementValueAction : DecrementValueAction<double>
    {
        /// <summary>
        /// This stores a decrement of a double variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_lRealDecrementValueAction = "lRealDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_lRealDecrementValueAction;

        #endregion
    }
}
