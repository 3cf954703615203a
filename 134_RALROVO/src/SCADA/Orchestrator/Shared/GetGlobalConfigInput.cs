using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetGlobalConfigInput
    {
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class GetGlobalConfigOutput : System.IEquatable<GetGlobalConfigOutput>
    {
        /// <summary>
        /// Global configuration
        /// </summary>
        public GlobalConfig Config { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Null Config relies on EqualsPair handling a null receiver.
        /// </summary>
        public bool Equals(GetGlobalConfigOutput other)
        {
            return Config.EqualsPair(other?.Config);
        }
        #endregion
    }
    #endregion
}
