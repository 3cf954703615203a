using RALROVO.DS3.Shared;
using System;
using System.Linq;
using System.Runtime.InteropServices;


namespace RALROVO.DS3.Client;


public class TokenInfoHelper
{
    AmTokenInfo m_TokenInfo;

    public TokenInfoHelper(AmTokenInfo tokenInfo)
    {
        this.m_TokenInfo = tokenInfo;
    }

    /// <summary>
    /// Refuses on an empty application or permission name, or when neither domain name nor guid is
    /// given. A missing user or permission list also refuses.
    /// </summary>
    public bool HasAllowedDomainAppPermission(string application, string appPermissionName, string againstDomainName, Guid? againstDomainGuid)
    {
        if (string.IsNullOrEmpty(application))
        {
            return false;
        }
        if (string.IsNullOrEmpty(appPermissionName))
        {
            return false;
        }
        if (string.IsNullOrEmpty(againstDomainName) && !againstDomainGuid.HasValue)
        {
            return false;
        }

        var filteredAppPermissions = m_TokenInfo.User.ValueOrDefault?.AppPermissions.ValueOrDefault?.Where(o => o.Application == application);
        if (filteredAppPermissions == null || !filteredAppPermissions.Any())
        {
            return false;
        }

        // Sort is stable, so the outcome is Order descending, with more conditions first among
        // equal Order. The first rule below that lists the permission decides.
        var orderedFilteredAppPermissions = filteredAppPermissions.OrderByDescending(o => o.Conditions.ValueOrDefault?.Count())
                                                                            .OrderByDescending(o => o.Order);

        foreach (var appPermission in orderedFilteredAppPermissions)
        {
            // A rule with no conditions applies to every domain.
            var appPermissionConditionsCount = appPermission.Conditions.ValueOrDefault?.Count() ?? 0;
            if (appPermissionConditionsCount == 0)
            {
                var matchingPermission = AmEffectivePermissionValue.Deny;
                if (appPermission.EffectivePerms.ValueOrDefault?.TryGetValue(appPermissionName, out matchingPermission) ?? false)
                {
                    // The first matching rule is final: any value other than Yes refuses, even if
                    // a later rule would grant.
                    return matchingPermission == AmEffectivePermissionValue.Allow;
                }
                continue;
            }

            // Only rules with exactly the two domain conditions are considered. Rules with any
            // other number of conditions are skipped.
            if (appPermissionConditionsCount == 2)
            {
                var isDomainGuidConditionDefined = appPermission.Conditions.Value!.TryGetValue("Domain.Guid", out var filterDomainGuid);
                var isDomainNameConditionDefined = appPermission.Conditions.Value!.TryGetValue("Domain.Name", out var filterDomainName);
                if (isDomainGuidConditionDefined && isDomainNameConditionDefined)
                {
                    // When a guid is supplied, only the guid is compared and the name is ignored.
                    // An unparsable guid condition never matches.
                    if (againstDomainGuid.HasValue)
                    {
                        if (Guid.TryParse(filterDomainGuid!, out var defaultDomainGuid) && againstDomainGuid.Value == defaultDomainGuid)
                        {
                            var matchingPermission = AmEffectivePermissionValue.Deny;
                            if (appPermission.EffectivePerms.ValueOrDefault?.TryGetValue(appPermissionName, out matchingPermission) ?? false)
                            {
                                return matchingPermission == AmEffectivePermissionValue.Allow;
                            }
                        }

                        continue;
                    }
                    else
                    {
                        // Name comparison is ordinal and case-sensitive.
                        if (againstDomainName == filterDomainName)
                        {
                            var matchingPermission = AmEffectivePermissionValue.Deny;
                            if (appPermission.EffectivePerms.ValueOrDefault?.TryGetValue(appPermissionName, out matchingPermission) ?? false)
                            {
                                return matchingPermission == AmEffectivePermissionValue.Allow;
                            }
                        }
                    }
                }
            }
        }

        // Nothing matched, so access is refused by default.
        return false;
    }
}
