using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class DeleteConfigInput : IRalrovoValidatable
    {
        /// <summary>
        /// Type of configuration for deletion
        /// </summary>
        public ConfigType ConfigType { get; set; }

        /// <summary>
        /// Config identity. Null allowed for Global and Cloud configs
        /// </summary>
        public string ConfigId { get; set; }

        #region IRalrovoValidatable impl
        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            // ConfigId is not checked here, since it may be null for Global and Cloud; ids for
            // Scada and ProjectStorage must be enforced elsewhere.
            ctx.ValidateValue("configType", !System.Enum.IsDefined(typeof(ConfigType), ConfigType), $"Unknown ConfigType '{ConfigType}'.");
        }
        #endregion
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class DeleteConfigOutput : System.IEquatable<DeleteConfigOutput>
    {
        #region System.IEquatable impl
        public bool Equals(DeleteConfigOutput other)
        {
            return true;
        }
        #endregion
    }
    #endregion


    #region Helpers

    /// <summary>
    /// Type of configuration
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConfigType
    {
        /// <summary>
        /// Serialized by name, so renaming a member changes the wire value; numeric order also
        /// matters for integer payloads.
        /// </summary>
        Global = 0,
        Cloud,
        Scada,
        ProjectStorage,
    }
    #endregion
}
