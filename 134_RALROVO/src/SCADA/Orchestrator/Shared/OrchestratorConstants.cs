/*
 * Holds string constants for orchestrator routes and the JSON content type. Routes come in two
 * forms: short parts meant to follow a root such as api/config, and full paths that join a root
 * and a part. For example, APIConfigPath "api/config", a slash and APIPartGetGlobal "get/global"
 * give APIGetGlobalConfig "api/config/get/global".
 */
namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Constants of orchestrator API
    /// </summary>
    public static class OrchestratorConstants
    {
        /// <summary>Content type of API messages</summary>
        public const string JsonContentType = "application/json";
        /// <summary>Base path of service</summary>
        public const string BasePath = "orchestrator";

        /// <summary>API root path</summary>
        public const string APIRootPath = "api";
        /// <summary>Configuration API path</summary>
        public const string APIConfigPath = "api/config";
        /// <summary>Info API path</summary>
        public const string APIInfoPath = "api/info";
        /// <summary>Project API path</summary>
        public const string APIProjectPath = "api/project";

        /// <summary>
        /// Each config kind has a get and a set part under the config root.
        /// </summary>
        public const string APIPartGetGlobal = "get/global";
        public const string APIPartSetGlobal = "set/global";
        public const string APIPartGetScada = "get/scada";
        public const string APIPartSetScada = "set/scada";
        public const string APIPartGetProjectStorage = "get/projectstorage";
        public const string APIPartSetProjectStorage = "set/projectstorage";
        public const string APIPartGetStructuredStorage = "get/structuredstorage";
        public const string APIPartSetStructuredStorage = "set/structuredstorage";
        public const string APIPartGetCloud = "get/cloud";
        public const string APIPartSetCloud = "set/cloud";
        /// <summary>
        /// APIPartDeleteConfig and APIPartDeleteProject hold the same value, "delete", so only the
        /// root in front of them tells a config delete from a project delete.
        /// </summary>
        public const string APIPartDeleteConfig = "delete";
        public const string APIPartCreateProject = "create";
        public const string APIPartReadProjects = "read";
        public const string APIPartUpdateProject = "update";
        public const string APIPartDeleteProject = "delete";

        /// <summary>
        /// These full paths are written out as literals, not built from the root and part
        /// constants. A change to a root or a part must be repeated here to keep both forms in
        /// step. APIPing has no part constant.
        /// </summary>
        public const string APIPing = "api/ping";
        public const string APIGetGlobalConfig = "api/config/get/global";
        public const string APISetGlobalConfig = "api/config/set/global";
        public const string APIGetScadaConfigs = "api/config/get/scada";
        public const string APISetScadaConfig = "api/config/set/scada";
        public const string APIGetProjectStorageConfigs = "api/config/get/projectstorage";
        public const string APISetProjectStorageConfig = "api/config/set/projectstorage";
        public const string APIGetStructuredStorageConfigs = "api/config/get/structuredstorage";
        public const string APISetStructuredStorageConfig = "api/config/set/structuredstorage";
        public const string APIGetCloudConfig = "api/config/get/cloud";
        public const string APISetCloudConfig = "api/config/set/cloud";
        public const string APIDeleteConfig = "api/config/delete";
        /// <summary>
        /// Both info paths sit under api/info and reuse the text of the matching config get parts.
        /// </summary>
        public const string APIGetProjectStorageInfo = "api/info/get/projectstorage";
        public const string APIGetScadaInfo = "api/info/get/scada";
        /// <summary>
        /// Project paths join api/project with the create, read, update and delete parts.
        /// </summary>
        public const string APICreateProject = "api/project/create";
        public const string APIReadProjects = "api/project/read";
        public const string APIUpdateProject = "api/project/update";
        public const string APIDeleteProject = "api/project/delete";
    }
}
