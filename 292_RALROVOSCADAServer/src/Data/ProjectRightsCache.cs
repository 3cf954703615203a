using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// The effective project rights of each principal, computed once (as KernelData.PrepareRightsTable
    /// computes the data point rights: the principal's groups and its external permissions over the
    /// projects and project groups) and kept until the kernel replaces the cache. Computing a table
    /// also recounts the principal's rights-changes hashes (projects, data points, charts) and lets
    /// the system modules recount theirs. Needs the kernel project data lock.
    /// </summary>
    internal class ProjectRightsCache
    {
        private readonly Dictionary<Guid, GenericEffectiveRightsTable> m_Tables = new Dictionary<Guid, GenericEffectiveRightsTable>();

        public GenericEffectiveRightsTable GetRightsTable_ReqKernelProjectDataLock(ScadaConnectedPrincipalState principalState, ProjectCollection projects,
            Func<Guid, ActiveProjectInfo> activeProjectInfoGetter, Func<Guid, ProjectCharts> projectChartsGetter, SystemModules systemModules, IServerEnvironment serverEnvironment)
        {
            var principal = principalState.Principal;
            GenericEffectiveRightsTable table;
            lock (m_Tables)
            {
                if (m_Tables.TryGetValue(principal.Id, out table))
                    return table;
                Permissions externalPermissions = principal.TransformExternalPermissions<ProjectPermission, ProjectPermissionItem>(ScadaExternalPermissions.ProjectMapping);
                table = new GenericEffectiveRightsTable(TaggableGroupPermissionCalculation<TaggableProjectItem>.CalculateRightsWithExternalDomainRights(
                    principal, projects.Projects, projects.ProjectGroups, true, false, externalPermissions, serverEnvironment.CreateProjectGetter<string>(p => p.Domain)));
                m_Tables[principal.Id] = table;
            }
            UserRightsChangesCache.GetInstance.RecountUserRightsChangesHash_ReqKernelProjectDataLock(principalState, projects.Projects, table, activeProjectInfoGetter, projectChartsGetter);
            systemModules?.CallAllModulesForRecountUserRightsChangesHash(principalState, serverEnvironment);
            return table;
        }
    }
}
