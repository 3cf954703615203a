/*
 * Shared orchestrator constants: enums for config type, project creation phase and domain server
 * type, the REST route strings, and the numeric result codes. The first three enums carry
 * StringEnumConverter, so they travel in JSON as member names. OrchestratorResultCode has no
 * converter and serializes as its number, which is Newtonsoft's default.
 */
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region ConfigType

    /// <summary>
    /// Renaming a member here changes the JSON text that both sides must send and read.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum ConfigType
    {
        Global = 0,
        Cloud = 1,
        Scada = 2,
        ProjectStorage = 3
    }
    #endregion ConfigType

    #region CreateProjectByOrchestratorPhase

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum CreateProjectByOrchestratorPhase
    {
        /// <summary>
        /// Numbering starts at 1, so an unset field holds 0. That value names no phase, and the
        /// converter writes it as the number 0.
        /// </summary>
        NegotiatingTargets = 1,
        ProjectCreated = 2
    }
    #endregion CreateProjectByOrchestratorPhase

    #region DomainServerType

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum DomainServerType
    {
        /// <summary>
        /// The explicit values 0 to 2 also fix what integer JSON input maps to, since the converter
        /// accepts numbers as well as names.
        /// </summary>
        DS1 = 0,
        DS2 = 1,
        DS3 = 2
    }
    #endregion DomainServerType

    public static class OrchestratorConstants
    {
        public const string ServerType = "Orchestrator";
        public const string JsonContentType = "application/json";

        public const string BasePath = "orchestrator";
        public const string APIRootPath = "api";
        /// <summary>
        /// Constant folding makes this "orchestrator/api".
        /// </summary>
        public const string BaseAndAPIRootPath = BasePath + "/" + APIRootPath;

        /// <summary>
        /// Route segments from here down have no leading slash, so joining one to a base path needs
        /// a '/' between them.
        /// </summary>
        public const string APIPing = "ping";
        public const string APIInvalidateCache = "cache/invalidate";

        public const string APIConfigGetGlobal = "config/global/get";
        public const string APIConfigSetGlobal = "config/global/set";

        public const string APIConfigGetScada = "config/scada/get";
        public const string APIConfigSetScada = "config/scada/set";

        public const string APIConfigGetProjectStorage = "config/projectstorage/get";
        public const string APIConfigSetProjectStorage = "config/projectstorage/set";

        public const string APIConfigGetStructuredStorage = "config/structuredstorage/get";
        public const string APIConfigSetStructuredStorage = "config/structuredstorage/set";

        public const string APIConfigGetCloud = "config/cloud/get";
        public const string APIConfigSetCloud = "config/cloud/set";

        public const string APIConfigDelete = "config/delete";

        public const string APIProjectCreate = "project/create";
        public const string APIProjectRead = "project/read";
        public const string APIProjectUpdate = "project/update";
        public const string APIProjectDelete = "project/delete";

        public const string APIGetFileChanges = "file/changes";

        public const string APIInfoProjectStorage = "info/projectstorage";
        public const string APIInfoScada = "info/scada";
        public const string APIInfoDomain = "info/domain";

        public const string APIQuotaRegister = "quota/register";
        public const string APIQuotaGet = "quota/get";
        public const string APIQuotaSetLimit = "quota/set/limit";
        public const string APIQuotaUpdateDomainCurrent = "quota/update/domain/current";
    }

    #region OrchestratorResultCode

    /// <summary>
    /// Plain integer codes with no converter, so JSON carries the number. The values fall into
    /// bands: 0 to 4 general, 100 as a base, 300 reserved, 301 to 305 for storage and quota, then
    /// 333 and 400.
    /// </summary>
    public enum OrchestratorResultCode
    {
        OK = 0,
        InvalidParameters = 1,
        InternalError = 2,
        Cancelled = 3,
        TemporarilyUnavailable = 4,

        //DS server error code
        DSBaseCode = 100,

        //Reserved error code
        None = 300,

        //Storage error codes
        Storage_WrongRecordId = 301,
        Storage_RecordNotFound = 302,
        Storage_RecordAlreadyExists = 303,
        Storage_RecordIsAmbiguous = 304,

        //Remaining orchestrator codes
        QuotaExceeded = 305,
        ErrorByMessage = 333,

        UserNotFound = 400,

        // the names the orchestrator client (321) sets or tests
        Ok = OK,
        /// <summary>
        /// Failed and UnexpectedError share the value 2 with InternalError, and Ok shares 0 with
        /// OK. Turning 2 back into a name may therefore give any of the three names, so compare
        /// values, not ToString() output.
        /// </summary>
        Failed = InternalError,
        UnexpectedError = InternalError
    }
    #endregion
}
