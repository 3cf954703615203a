/*
 * Holds metadata for a server certificate and a web server certificate, each beside a presence
 * flag.
 */
namespace RALROVO.Drivers.SscpParser
{
    public class CertificatesMetadata
    {
        public bool ServerCertificatePresent;
        public CertificateMetadata ServerCertificate;

        public bool WebServerCertificatePresent;
        public CertificateMetadata WebServerCertificate;
    }
}
