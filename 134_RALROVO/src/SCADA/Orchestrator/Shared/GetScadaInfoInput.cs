using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetScadaInfoInput
    {
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class GetScadaInfoOutput
    {
        /// <summary>
        /// List of Scadas
        /// </summary>
        public List<ScadaInfo> List { get; set; }
    }


    /// <summary>
    /// Item for list of registered Scadas
    /// </summary>
    public class ScadaInfo
    {
        /// <summary>
        /// Scada identity
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Endpoint URL
        /// </summary>
        public string AccessUrl { get; set; }
    }
    #endregion
}
