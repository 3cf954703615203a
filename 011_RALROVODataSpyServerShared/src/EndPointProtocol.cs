/*
 * Names the transport protocol of an endpoint, either TCP or UDP.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public enum EndPointProtocol
    {
        Tcp,
        Udp
    }

}
