/*
 * Provides three process-wide tables that turn external permission names into SCADA project, data
 * point and chart permissions. Each name key is the ToString form of a ScadaExternaPermissions
 * member, and each plain name and its Restricted counterpart map to the same internal permission.
 * Every getter takes the one shared lock, builds its table on first access by giving it an item
 * factory and then registering the name pairs, and hands back that same instance on every later
 * call. UserRightsChangesCache passes ChartMapping to TransformExternalPermissions when it builds
 * a user's chart rights.
 */
using RALROVO.Core.Access.Authentication;
using System;

namespace RALROVO.SCADA.Server.Runtime
{
    /// <summary>
    /// Содержит мапинги внешних прав на представление в духе SCADA
    /// поля статические, так как единообразие представления прав во всём сканере, в т.ч. на сервере
    /// </summary>
    internal class ScadaExternalPermissions
    {
        #region Private Fields
        /// <summary>
        /// One lock serves all three getters, so building one table briefly blocks readers of the
        /// other two. It is held on every read, not only on creation, so no caller can receive a
        /// table that is still being filled.
        /// </summary>
        static Object m_Lock = new Object(); 
        #endregion

        /// <summary>
        /// Stays null until the first ProjectMapping read and is never reset afterwards, so the
        /// same twelve-entry table is served for the life of the process.
        /// </summary>
        private static ExternalPermissionsMapping<RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission, RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem> m_ProjectMapping;
        public static ExternalPermissionsMapping<RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission, RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem> ProjectMapping
        {
            get
            {
                lock (m_Lock)
                {
                    // The null check runs inside the lock, so when two threads race on first
                    // access the second one finds the table already built and skips the Add calls.
                    if (m_ProjectMapping == null)
                    {
                        // The factory tells the mapping how to build a ProjectPermissionItem from
                        // an internal permission and an allow flag.
                        m_ProjectMapping = new ExternalPermissionsMapping<RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission, RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem>((perm, allow) => new RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermissionItem(perm, allow));
                        // ProjectView and ProjectViewRestricted both resolve to View. Nothing in
                        // this table tells the two names apart; the same pairing repeats for every
                        // permission below.
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectView.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.View);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectViewRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.View);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectManage.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.Manage);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectManageRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.Manage);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectSetCommandParameters.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.SetCommandParameters);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectSetCommandParametersRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.SetCommandParameters);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectWriteData.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.WriteData);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectWriteDataRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.WriteData);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectWriteEvent.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.WriteEvent);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectWriteEventRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.WriteEvent);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectAffectCommands.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.AffectCommands);
                        m_ProjectMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ProjectAffectCommandsRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.ProjectPermission.AffectCommands);
                    }
                    // The lock covers only creation and the return. Callers then use the shared
                    // instance outside it.
                    return m_ProjectMapping;
                }
            }
        }


        /// <summary>
        /// Built lazily on the first DataPointMapping read, under the same lock as the other
        /// tables.
        /// </summary>
        private static ExternalPermissionsMapping<RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission, RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermissionItem> m_DataPointMapping;
        public static ExternalPermissionsMapping<RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission, RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermissionItem> DataPointMapping
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_DataPointMapping == null)
                    {
                        // Same pattern as the project table, with a factory that builds
                        // DataPointPermissionItem objects.
                        m_DataPointMapping = new ExternalPermissionsMapping<RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission, RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermissionItem>((perm, allow) => new RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermissionItem(perm, allow));
                        // Ten entries: five internal permissions, each reachable from a plain name
                        // and a Restricted name.
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointView.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.View);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointViewRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.View);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointChange.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.Change);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointChangeRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.Change);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointWriteValue.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.WriteValue);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointWriteValueRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.WriteValue);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointWriteParams.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.WriteParams);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointWriteParamsRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.WriteParams);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointWriteData.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.WriteData);
                        m_DataPointMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.DataPointWriteDataRestricted.ToString(), RALROVO.SCADA.Shared.Kernel.Rights.DataPointPermission.WriteData);
                    }
                        return m_DataPointMapping;
                }
            }
        }



        /// <summary>
        /// Built lazily on the first ChartMapping read. This is the table the chart rights recount
        /// hands to TransformExternalPermissions.
        /// </summary>
        private static ExternalPermissionsMapping<RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission, RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem> m_ChartMapping;
        public static ExternalPermissionsMapping<RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission, RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem> ChartMapping
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_ChartMapping == null)
                    {
                        m_ChartMapping = new ExternalPermissionsMapping<RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission, RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem>((perm, allow) => new RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermissionItem(perm, allow));
                        m_ChartMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ChartView.ToString(), RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.View);
                        m_ChartMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ChartViewRestricted.ToString(), RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.View);
                        m_ChartMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ChartEdit.ToString(), RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.Edit);
                        m_ChartMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ChartEditRestricted.ToString(), RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.Edit);
                        // The external names say CustomSettings but the internal permission is
                        // UseCustomSettings, so a search by one name will not find the other.
                        m_ChartMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ChartCustomSettings.ToString(), RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.UseCustomSettings);
                        m_ChartMapping.Add(RALROVO.SCADA.Shared.Authorization.ScadaExternaPermissions.ChartCustomSettingsRestricted.ToString(), RALROVO.SCADA.Shared.History.Chart.Rights.ChartPermission.UseCustomSettings);
                    }
                    return m_ChartMapping;
                }
            }
        }
    }
}
