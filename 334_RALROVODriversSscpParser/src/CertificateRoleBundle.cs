/*
 * Groups certificate records under one role, with a status code.
 */
namespace RALROVO.Drivers.SscpParser
{
    public struct CertificateRoleBundle
    {
        public ErrorCodes Status;
        public CertificateRoleType Role;
        public CertificateRecord[] Certificates;
    }
}
