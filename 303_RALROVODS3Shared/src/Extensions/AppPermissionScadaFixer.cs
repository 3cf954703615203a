/*
 * Classifies a SCADA application permission set by the names of its condition keys, then prunes
 * its permission map down to a whitelist for that kind of object. Both
 * FixAppPermissionsConsistency overloads follow the same path: detect the kind with
 * DetectScadaObjectByAppPermissionConditions, clear the caller's reference when the kind is
 * Unknown, and otherwise look the kind up in the static table and remove every permission key not
 * on the chosen whitelist. For kinds that have a view permission, the allow list applies only when
 * that permission is explicitly Allow; otherwise the deny list is used, or the allow list when
 * there is no deny list. Null input and applications other than SCADA are left unchanged and
 * reported as Unknown.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt.Access.Authentication;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.DS3.Shared.Extensions;

public static class AppPermissionScadaFixer
{
    /// <summary>
    /// SCADA对象对应的权限白名单信息
    /// </summary>
    private record struct PermissionWhiteListInfo(string ViewPermission, HashSet<string> WhiteListForAllow, HashSet<string> WhiteListForDeny)
    {
        /// <summary>
        /// 一般对象和权限设计上来说有一个view权限决定了对该对象的访问(即查看列表)，从安全角度考虑，如果用户没有这个权限，
        /// 就不应该显示系统存在那个对象
        /// </summary>
        public string ViewPermission { get; set; } = ViewPermission;
        /// <summary>
        /// 拥有view权限时可以保留的权限
        /// </summary>
        public HashSet<string> WhiteListForAllow { get; set; } = WhiteListForAllow;
        /// <summary>
        /// 没有view权限时可以保留的权限，为null时使用WhiteListForAllow
        /// </summary>
        public HashSet<string> WhiteListForDeny { get; set; } = WhiteListForDeny;
    }
    /// <summary>
    /// 各类SCADA应用权限对象对应的权限白名单
    /// </summary>
    private static Dictionary<ScadaAppPermObject, PermissionWhiteListInfo> m_PermissionWhiteList = new()
    {
        [ScadaAppPermObject.System] = new PermissionWhiteListInfo(null,
            ApplicationConstants.SCADA.Permission.PermissionsForSystem, null),
        [ScadaAppPermObject.Domain] = new PermissionWhiteListInfo(
            null, ApplicationConstants.SCADA.Permission.PermissionsForDomain, null),
        [ScadaAppPermObject.Project] = new PermissionWhiteListInfo(
            null, ApplicationConstants.SCADA.Permission.PermissionsForProject, null),
        [ScadaAppPermObject.Datapoint] = new PermissionWhiteListInfo(
            "Datapoint_View",
            ApplicationConstants.SCADA.Permission.PermissionsForDatapointAllow,
            ApplicationConstants.SCADA.Permission.PermissionsForDatapointDeny),
        [ScadaAppPermObject.Chart] = new PermissionWhiteListInfo(
            "Chart_View",
            ApplicationConstants.SCADA.Permission.PermissionsForChartAllow,
            ApplicationConstants.SCADA.Permission.PermissionsForChartDeny),
        [ScadaAppPermObject.Schema] = new PermissionWhiteListInfo(
            "Schema_View",
            ApplicationConstants.SCADA.Permission.PermissionsForSchemaAllow,
            ApplicationConstants.SCADA.Permission.PermissionsForSchemaDeny)
    };
    /// <summary>
    /// Takes the record by ref so an unclassifiable SCADA record can be cleared for the caller. The
    /// permission map is changed in place, and the result is Unknown both for skipped input and for
    /// input it has nulled.
    /// </summary>
    public static ScadaAppPermObject FixAppPermissionsConsistency(ref AmAppPermissionsRecord appPerms)
    {
        ScadaAppPermObject op = ScadaAppPermObject.Unknown;
        if (appPerms != null && appPerms.Application == "SCADA")
        {
            // A null or empty conditions map classifies as System.
            op = DetectScadaObjectByAppPermissionConditions(appPerms.Conditions.ValueOrDefault);
            if (op == ScadaAppPermObject.Unknown)
            {
                // From here the caller's variable is null, so callers must not assume the record
                // survives the call.
                appPerms = null;
            }
            else
            {
                // Deconstruction follows the positional order of view permission, allow list and
                // deny list. The lookup cannot miss, because every kind other than Unknown has an
                // entry.
                var (viewPermission, allow, deny) = m_PermissionWhiteList[op];
                // Stays null when the kind has no view permission or the map lacks it, and null is
                // handled the same as a denied view.
                bool? canView = null;
                if (viewPermission != null)
                {
                    if (appPerms.Permissions.ValueOrDefault?.TryGetValue(
                            viewPermission, out AmPermissionValue viewPermissionValue) == true)
                    {
                        canView = viewPermissionValue == AmPermissionValue.Allow;
                    }
                }
                // Example: a Datapoint record whose Datapoint_View is Deny or absent keeps only
                // the keys in PermissionsForDatapointDeny, while Allow keeps
                // PermissionsForDatapointAllow. System, Domain and Project have no view permission
                // and no deny list, so they always use their allow list.
                var rightWhiteList = canView != true ? deny ?? allow : allow;
                // A null permission map is skipped by the null-conditional.
                appPerms.Permissions.ValueOrDefault?.RemoveAll(p => !rightWhiteList.Contains(p.Key));
            }
        }
        return op;
    }
    /// <summary>
    /// Applies the same rules as the record overload, but reads OwnPerms and compares against the
    /// effective-value Allow, so the two overloads only stay consistent if they are edited
    /// together.
    /// </summary>
    public static ScadaAppPermObject FixAppPermissionsConsistency(ref AmAppPermissionsCopy appPerms)
    {
        ScadaAppPermObject op = ScadaAppPermObject.Unknown;
        if (appPerms != null && appPerms.Application == "SCADA")
        {
            op = DetectScadaObjectByAppPermissionConditions(appPerms.Conditions);
            if (op == ScadaAppPermObject.Unknown)
            {
                appPerms = null;
            }
            else
            {
                var (viewPermission, allow, deny) = m_PermissionWhiteList[op];
                bool? canView = null;
                if (viewPermission != null)
                {
                    if (appPerms.OwnPerms?.TryGetValue(
                            viewPermission, out AmEffectivePermissionValueCopy viewPermissionValue) == true)
                    {
                        canView = viewPermissionValue == AmEffectivePermissionValueCopy.Allow;
                    }
                }
                var rightWhiteList = canView != true ? deny ?? allow : allow;
                appPerms.OwnPerms?.RemoveAll(p => !rightWhiteList.Contains(p.Key));
            }
        }
        return op;
    }
    /// <summary>
    /// Matches only on condition key names and ignores their values. Domain.Name is optional at
    /// every level and is added to each expected count.
    /// </summary>
    public static ScadaAppPermObject DetectScadaObjectByAppPermissionConditions(Dictionary<string, string> conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return ScadaAppPermObject.System;
        }
        var set = new HashSet<string>(conditions.Keys);
        if (set.Contains("Domain.Guid"))
        {
            bool bName = set.Contains("Domain.Name");
            // Example: {Domain.Guid, Domain.Name} has a count of 2, which equals 1 + 1, so it is a
            // Domain. Any extra key sends it on to the project checks.
            if (set.Count == 1 + (bName ? 1 : 0))
            {
                return ScadaAppPermObject.Domain;
            }
            else
            {
                if (set.Contains("Project.Guid"))
                {
                    // Domain.Guid and Project.Guid, with or without Domain.Name, make a Project.
                    if (set.Count == 2 + (bName ? 1 : 0))
                    {
                        return ScadaAppPermObject.Project;
                    }
                    else if (set.Count == 3 + (bName ? 1 : 0))
                    {
                        // With exactly one extra key, that key decides the kind. DP.Guid or
                        // Project.Path is tested first, so it wins over Schema.Guid and
                        // Chart.Guid.
                        if (set.Contains("DP.Guid") || set.Contains("Project.Path"))
                        {
                            return ScadaAppPermObject.Datapoint;
                        }
                        else if (set.Contains("Schema.Guid"))
                        {
                            return ScadaAppPermObject.Schema;
                        }
                        else if (set.Contains("Chart.Guid"))
                        {
                            return ScadaAppPermObject.Chart;
                        }
                    }
                }
            }
        }
        // Any other combination, such as Project.Guid without Domain.Guid or an unrecognised extra
        // key, gives Unknown, and the fixers then discard the record.
        return ScadaAppPermObject.Unknown;
    }
}
