/*
 * Exposes the notification module to the SCADA plugin host as a library with a fixed GUID. It owns
 * one NotificationModuleDescription and forwards project start, project stop and unload to that
 * description's current module instance.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using System;

namespace RALROVO.SCADA.Modules.Notifications
{
    public class NotificationLibrary : ModuleLibrary<SystemModuleDescription>
    {
        /// <summary>
        /// Returned by LibraryGuid; being internal static, other code in this assembly can read it
        /// without an instance.
        /// </summary>
        internal static readonly Guid m_LibraryGuid = new Guid("43AB1834-F4E7-46D3-B843-71F652ED5373");

        private NotificationModuleDescription m_NotificationModuleDescription;

        public NotificationLibrary()
            : base("Notification library")
        {
            // Kept in a field as well as added to the base list so the lifecycle overrides can
            // reach its module instance.
            m_NotificationModuleDescription = new NotificationModuleDescription();
            //Добавляем модуль
            m_ModuleDescriptions.Add(m_NotificationModuleDescription);
        }

        public override Guid LibraryGuid
        {
            get
            {
                return m_LibraryGuid;
            }
        }

        public override void ProjectStarting(ProjectStartingParams startingParams)
        {
            m_NotificationModuleDescription.GetCurrentModuleInstance().ProjectStarting(startingParams);
        }

        public override void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            m_NotificationModuleDescription.GetCurrentModuleInstance().ProjectStopping(stoppingParams);
        }

        public override void UnloadLibrary()
        {
            // The module instance is disposed before the base unload runs.
            m_NotificationModuleDescription.GetCurrentModuleInstance().Dispose();
            base.UnloadLibrary();
        }

    }
}
