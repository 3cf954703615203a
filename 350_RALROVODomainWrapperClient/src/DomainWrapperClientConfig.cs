/*
 * Holds a client's connection settings: a server URI, a DS2/DS3 type choice and per-type options,
 * defaulting to DS2 on localhost.
 */
namespace RALROVO.DomainWrapper.Client
{
    public class DomainWrapperClientConfig
    {
        public DomainWrapperClientConfig()
        {
            DSUri    = "http://localhost:18502";
            DSType = DomainWrapperClient.DomainClientType.DS2;

            // Only the DS2 options are created here; DS3Config stays null until a caller assigns
            // it.
            DS2Config       = new DomainWrapperClientDS2Config();
        }

        public string DSUri
        {
            get;
            set;
        }

        public DomainWrapperClient.DomainClientType DSType
        {
            get;
            set;
        }

        public DomainWrapperClientDS2Config DS2Config { get; set; }

        public DomainWrapperClientDS3Config DS3Config { get; set; }
    }
}
