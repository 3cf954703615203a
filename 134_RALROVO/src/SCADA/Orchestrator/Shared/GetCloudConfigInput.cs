using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Get

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetCloudConfigInput
    {
    }

    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class GetCloudConfigOutput : System.IEquatable<GetCloudConfigOutput>
    {
        /// <summary>
        /// Cloud configuration
        /// </summary>
        public CloudConfig Config { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// EqualsPair is called on Config, which may be null, so it must be an extension that copes
        /// with a null receiver; a null other compares as other.Config being null.
        /// </summary>
        public bool Equals(GetCloudConfigOutput other)
        {
            return Config.EqualsPair(other?.Config);
        }
        #endregion
    }
    #endregion
}
