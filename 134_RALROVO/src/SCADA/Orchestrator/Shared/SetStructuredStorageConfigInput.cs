using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class SetStructuredStorageConfigInput : IRalrovoValidatable
    {
        /// <summary>
        /// Configuration for structured storage
        /// </summary>
        public StructuredStorageConfig Config { get; set; }

        /// <summary>
        /// Set operation options
        /// </summary>
        public SetOptions Options { get; set; }

        #region IRalrovoValidatable impl
        /// <summary>
        /// Config is optional; Options is required.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("config", Config, isRequired: false);
            ctx.ValidateObject("options", Options, isRequired: true);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<StructuredStorageConfig>((subctx, o) =>
            {
                // Only Id is required; endpoints are not checked.
                subctx.ValidateValue("id", System.String.IsNullOrWhiteSpace(o.Id), "Cannot be empty.");
            });
            ctx.RegisterValidator<SetOptions>((subctx, o) =>
            {
                subctx.ValidateValue("mode", !System.Enum.IsDefined(typeof(SetMode), o.Mode), "Unknown value.");
            });
        }
        #endregion
    }
    #endregion

    #region Response

    /// <summary>
    /// Output parameters for API result
    /// </summary>
    public class SetStructuredStorageConfigOutput : System.IEquatable<SetStructuredStorageConfigOutput>
    {
        /// <summary>
        /// Storage identity
        /// </summary>
        public string Id { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Ordinal comparison of Id; null equals null.
        /// </summary>
        public bool Equals(SetStructuredStorageConfigOutput other)
        {
            return System.String.Equals(Id, other?.Id);
        }
        #endregion

    }
    #endregion

    #region Configuration entities

    /// <summary>
    /// Structured storage configuration
    /// </summary>
    public class StructuredStorageConfig : System.IEquatable<StructuredStorageConfig>
    {
        /// <summary>
        /// Structured storage identity
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Is central structured storage server
        /// </summary>
        public bool IsCentral { get; set; }

        /// <summary>
        /// Hosting endpoint
        /// </summary>
        public string HostUrl { get; set; }

        /// <summary>
        /// Base URL for physical filestream access
        /// </summary>
        public string AccessUrl { get; set; }

        /// <summary>
        /// Storage endpoint
        /// </summary>
        public string StorageUrl { get; set; }

        /// <summary>
        /// Stat endpoint
        /// </summary>
        public string StatServerUrl { get; set; }

        #region System.IEquatable impl
        public bool Equals(StructuredStorageConfig other)
        {
            // IsCentral compares as a nullable bool, so a null other gives false there.
            return
                System.String.Equals(Id, other?.Id) &&
                other?.IsCentral == IsCentral &&
                System.String.Equals(HostUrl, other?.HostUrl) &&
                System.String.Equals(AccessUrl, other?.AccessUrl) &&
                System.String.Equals(StorageUrl, other?.StorageUrl) &&
                System.String.Equals(StatServerUrl, other?.StatServerUrl);
        }
        #endregion
    }
    #endregion
}
