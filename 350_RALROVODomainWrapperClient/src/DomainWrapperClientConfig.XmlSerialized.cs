/*
 * DSType and DSUri, a read-only view of DomainServerUri, are excluded from XML; DSType picks which
 * of DS2Config or DS3Config the DomainWrapperClient constructor uses.
 */
using System.Xml.Serialization;

namespace RALROVO.DomainWrapper.Client
{
    public class DomainWrapperClientConfig
    {
        [XmlIgnore]
        public DomainWrapperClient.DomainClientType DSType { get; set; }

        [XmlIgnore]
        public string DSUri => this.DomainServerUri;

        public string DomainServerUri { get; set; }
        public DomainWrapperClientConfigDS2 DS2Config { get; set; }
        public DomainWrapperClientConfigDS3 DS3Config { get; set; }
    }
}
