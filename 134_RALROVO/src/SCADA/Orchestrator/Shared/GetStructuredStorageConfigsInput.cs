using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetStructuredStorageConfigsInput
    {
        /// <summary>
        /// Configuration identity filter (Null - return all configurations)
        /// </summary>
        public string IdFilter { get; set; }
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class GetStructuredStorageConfigsOutput : System.IEquatable<GetStructuredStorageConfigsOutput>
    {
        /// <summary>
        /// List of configurations that match the Id filter
        /// </summary>
        public System.Collections.Generic.List<StructuredStorageConfig> Configs { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Configs compare regardless of order, sorted by Id.
        /// </summary>
        public bool Equals(GetStructuredStorageConfigsOutput other)
        {
            return Configs.EqualsSorted(other?.Configs, o => o?.Id);
        }
        #endregion
    }
    #endregion
}
