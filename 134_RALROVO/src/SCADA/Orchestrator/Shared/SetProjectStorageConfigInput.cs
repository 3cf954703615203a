using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class SetProjectStorageConfigInput : IRalrovoValidatable
    {
        /// <summary>
        /// Configuration for project storage
        /// </summary>
        public ProjectStorageConfig Config { get; set; }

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
            ctx.RegisterValidator<ProjectStorageConfig>((subctx, o) =>
            {
                // Only Id is checked; URLs may be null or empty.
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
    public class SetProjectStorageConfigOutput : System.IEquatable<SetProjectStorageConfigOutput>
    {
        /// <summary>
        /// Project storage identity
        /// </summary>
        public string Id { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Ordinal comparison of Id; null equals null.
        /// </summary>
        public bool Equals(SetProjectStorageConfigOutput other)
        {
            return System.String.Equals(Id, other?.Id);
        }
        #endregion
    }
    #endregion

    #region Configuration entities

    /// <summary>
    /// Configuration data for project storage
    /// </summary>
    public class ProjectStorageConfig : System.IEquatable<ProjectStorageConfig>
    {
        /// <summary>
        /// Project storage identity
        /// </summary>
        public string Id { get; set; }


        /// <summary>
        /// Hosting endpoint for project storage WCF service
        /// </summary>
        public string HostUrl { get; set; }

        /// <summary>
        /// Access endpoint for RALROVO.SCADA.ProjectStorage.ServiceHost ServiceAccess global service
        /// </summary>
        public string AccessUrl { get; set; }

        /// <summary>
        /// Storage endpoint for RALROVO.SCADA.ProjectStorage.ServiceHost Storage service
        /// </summary>
        public string StorageUrl { get; set; }

        /// <summary>
        /// Stat server endpoint for RALROVO.SCADA.ProjectStorage.ServiceHost Statistics service
        /// </summary>
        public string StatServerUrl { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Every field compared ordinally; null fields match only null.
        /// </summary>
        public bool Equals(ProjectStorageConfig other)
        {
            return
                System.String.Equals(Id, other?.Id) &&
                System.String.Equals(HostUrl, other?.HostUrl) &&
                System.String.Equals(AccessUrl, other?.AccessUrl) &&
                System.String.Equals(StorageUrl, other?.StorageUrl) &&
                System.String.Equals(StatServerUrl, other?.StatServerUrl);
        }
        #endregion
    }
    #endregion
}
