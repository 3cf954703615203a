using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetProjectStorageInfoInput
    {
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class GetProjectStorageInfoOutput
    {
        /// <summary>
        /// List of ProjectStorages
        /// </summary>
        public List<ProjectStorageInfo> List { get; set; }
    }


    /// <summary>
    /// Item for list of registered ProjectStorages
    /// </summary>
    public class ProjectStorageInfo
    {
        /// <summary>
        /// ProjectStorage identity
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Endpoint URL
        /// </summary>
        public string AccessUrl { get; set; }
    }
    #endregion
}
