/*
 * Two options for choosing a domain: the configured default, or one found from auth info.
 */
namespace RALROVO.Domain2.Shared.Api
{
    public enum DefaultDomainBehaviour
    {
        UseDefaultDomainByConfig,
        FindDomainByAuthInfo
    }
}
