namespace RALROVO.SharkPLC.IDE.HmiData
{
    using RALROVO.Core.Persistence.Serialization;
    
    /// <summary>
    /// HMI Page Reference.
    /// </summary>
    /// <remarks>
    /// <para>Used to store data of <see cref="MenuReference"/>, to be displayed on a <see cref="Canvas"/>.</para>
    /// </remarks>
    [SerializationGuid("BE906FC1-DE27-4270-A23D-87C82A7987C4")]
    public class MenuReference : PageReferenceBase
    {
        /// <summary>
        /// Only the element name differs from a history reference. All data and its reading and
        /// writing come from PageReferenceBase.
        /// </summary>
        public const string XML_ELEMENT_menuReference = "menuReference";
        
        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_menuReference;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="MenuReference"/> class.
        /// </summary>
        public MenuReference()
        {
        }

        #endregion
    }
}
