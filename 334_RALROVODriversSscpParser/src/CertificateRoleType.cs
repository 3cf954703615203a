/*
 * Numbers certificate roles from 0 to 5, with Last set just after the final role.
 */
namespace RALROVO.Drivers.SscpParser
{
    public enum CertificateRoleType : int
    {
        None              = 0,
        Server            = 1,
        Client            = 2,
        Web               = 3,
        ServerCa          = 4,
        ClientCa          = 5,
        Last              = 6
    };
}
