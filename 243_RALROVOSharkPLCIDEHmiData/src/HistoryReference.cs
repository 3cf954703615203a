namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// HMI Page Reference.
    /// </summary>
    /// <remarks>
    /// <para>Used to store data of <see cref="HistoryReference"/>, to be displayed on a <see cref="Canvas"/>.</para>
    /// </remarks>
    [SerializationGuid("8281DA4F-C50E-4C0E-873C-B7E631187C93")]
    public class HistoryReference : PageReferenceBase
    {
        /// <summary>
        /// Only the element name differs from a menu reference. All data and its reading and
        /// writing come from PageReferenceBase.
        /// </summary>
        public const string XML_ELEMENT_historyReference = "historyReference";

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_historyReference;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryReference"/> class.
        /// </summary>
        public HistoryReference()
        {
        }

        #endregion
    }
}
