namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

	/// <summary>
    /// Represents an action that increments a <see cref="double"/> variable by a specific value.
    /// </summary>
    /// <remarks>
    /// <para>Value will not get incremented above specified maximum.</para>
    /// </remarks>
    [SerializationGuid("C08D716B-276B-4516-8BDF-2E94DBF3D5EA")]
    public class LrealIncrementValueAction : IncrementValueAction<double>
    {
        /// <summary>
        /// This stores an increment of a double variable. The element name and the
        /// SerializationGuid identify this class in files, so changing either breaks existing
        /// files.
        /// </summary>
        public const string XML_ELEMENT_lRealIncrementValueAction = "lRealIncrementValueAction";
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_lRealIncrementValueAction;

        #endregion
    }
}
