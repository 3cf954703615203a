/*
 * Constant user-facing texts for operation results. They include a success value, a generic error,
 * and specific failures for configuration, services, IIS websites, database scripts and structure,
 * the default domain and settings. A separate set covers backup states.
 */
namespace WpfSetup.Model
{
    public static class OperationResultMessages
    {
        /// <summary>
        /// Same text as InstallationStatus_Success among the collector messages, but defined
        /// separately, so changing one does not change the other.
        /// </summary>
        public const string Res_Success = "Success";
        public const string Res_GenericError = "Generic error";
        public const string Res_CannotGenarateConfiguration = "Configuration generation error.";
        public const string Res_CannotStartService = "Service is installed, but cannot be started.";
        public const string Res_SeriviceNotRemoved = "Service was not removed correctly.";
        public const string Res_IISSiteSetupFailed = "IIS Website setup failed.";
        public const string Res_CannotRemoveIISSite = "Cannot remove Website from IIS.";
        public const string Res_CannotStopIISSite = "Cannot stop existing Site from IIS.";
        public const string Res_UpdateScriptsFailed = "Database update scripts cannot be executed.";
        public const string Res_DefaultDomainSetupFailed = "Cannot setup default domain.";
        public const string Res_InitialDatabaseStructureFailed = "Database structure was not set.";
        public const string Res_InitialDatabaseStructureGenericError = "Database structure generic error.";
        public const string Res_ConfigFileIsNotAccesible = "Cannot change settings.";

        //Backup
        public const string Res_Backup_Prepared = "Backup prepared.";
        /// <summary>
        /// The backup texts run from prepared through in progress to complete, warning or error.
        /// The last four match the backup values of ActionStepType by meaning, and ActionStepType
        /// has no prepared value.
        /// </summary>
        public const string Res_Backup_Complete = "Backup complete.";
        public const string Res_Backup_InProgress = "Backup in progress.";
        public const string Res_Backup_Warning = "Backup completed with warning.";
        public const string Res_Backup_Error = "Backup cannot be completed.";

    }
}
