/*
 * Declares a factory contract that builds an IDS3Client from a service identifier and base URI
 * string.
 */
namespace RALROVO.DS3.Client
{
    public interface IDS3ClientFactory
    {
        IDS3Client CreateClient(string serviceId, string serviceBaseUri);
    }
}
