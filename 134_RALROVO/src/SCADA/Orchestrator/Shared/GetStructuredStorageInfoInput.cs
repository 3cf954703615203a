using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetStructuredStorageInfoInput
    {
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class GetStructuredStorageInfoOutput
    {
        /// <summary>
        /// List of StructuredStorages
        /// </summary>
        public List<StructuredStorageInfo> List { get; set; }
    }


    /// <summary>
    /// Item for list of registered StructuredStorages
    /// </summary>
    public class StructuredStorageInfo
    {
        /// <summary>
        /// StructuredStorage identity
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Is the storage central
        /// </summary>
        public bool IsCentral { get; set; }

        /// <summary>
        /// Endpoint URL
        /// </summary>
        public string AccessUrl { get; set; }
    }
    #endregion
}
