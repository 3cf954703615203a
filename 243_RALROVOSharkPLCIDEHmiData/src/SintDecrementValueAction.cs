namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that decrements a <see cref="sbyte"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("D1A75C0C-CEFD-454B-A961-785BEBD7018F")]
    public class SintDecrementValueAction : DecrementValueAction<sbyte>
    {
        /// <summary>
        /// This stores a decrement of an sbyte variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_sIntDecrementValueAction = "sIntDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_sIntDecrementValueAction;

        #endregion
    }
}
