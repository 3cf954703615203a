using System;
using System.Collections.Generic;

using RALROVO.Core.Extensions.Collections;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class GetScadaConfigsInput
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
    public class GetScadaConfigsOutput : IEquatable<GetScadaConfigsOutput>
    {
        /// <summary>
        /// List of configurations that match the Id filter
        /// </summary>
        public ScadaConfigs Configs { get; set; }

        #region System.IEquatable.Impl
        /// <summary>
        /// Delegates to ScadaConfigs.Equals, which ignores order.
        /// </summary>
        public bool Equals(GetScadaConfigsOutput other)
        {
            return Configs.EqualsPair(other?.Configs);
        }
        #endregion
    }
    #endregion
}
