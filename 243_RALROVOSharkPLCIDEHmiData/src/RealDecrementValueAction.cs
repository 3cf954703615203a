namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that decrements a <see cref="float"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get decremented below specified minimum.</para>
    /// </remarks>
    [SerializationGuid("66150B7E-DF3D-477A-B9FE-12EE5138E1D7")]
    public class RealDecrementValueAction : DecrementValueAction<float>
    {
        /// <summary>
        /// This stores a decrement of a float variable. The element name and the SerializationGuid
        /// identify this class in files, so changing either breaks existing files.
        /// </summary>
        public const string XML_ELEMENT_realDecrementValueAction = "realDecrementValueAction";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_realDecrementValueAction;

        #endregion
    }
}
