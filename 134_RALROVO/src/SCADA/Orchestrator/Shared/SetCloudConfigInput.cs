/*
 * Defines the request, the empty response and the data types for setting the cloud configuration,
 * which carries domain credentials. Validate names the top-level properties, and
 * RegisterValidators supplies rules keyed by type for CloudConfig and SetOptions. Equality
 * cascades from CloudConfig down to CloudConfigDomain.
 */
using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class SetCloudConfigInput : IRalrovoValidatable
    {
        /// <summary>
        /// Cloud configuration
        /// </summary>
        public CloudConfig Config { get; set; }

        /// <summary>
        /// Set operation options
        /// </summary>
        public SetOptions Options { get; set; }

        #region IRalrovoValidatable impl
        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("config", Config, isRequired: false);
            ctx.ValidateObject("options", Options, isRequired: true);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
            // The CloudConfig may be left out of the request, but if it is sent it must carry a
            // Domain.
            ctx.RegisterValidator<CloudConfig>((subctx, o) =>
            {
                subctx.ValidateObject("domain", o.Domain, isRequired: true);
            });
            ctx.RegisterValidator<SetOptions>((subctx, o) =>
            {
                // Enum.IsDefined rejects values such as 3 or -1, which fit the underlying int but
                // match no SetMode member (0 to 2).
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
    public class SetCloudConfigOutput : System.IEquatable<SetCloudConfigOutput>
    {
        #region System.IEquatable impl
        public bool Equals(SetCloudConfigOutput other)
        {
            // The response has no fields, so it always compares equal, even to null.
            return true;
        }
        #endregion
    }
    #endregion

    #region Data entities

    /// <summary>
    /// Cloud configuration
    /// </summary>
    public class CloudConfig : System.IEquatable<CloudConfig>
    {
        /// <summary>
        /// Domain configuration
        /// </summary>
        public CloudConfigDomain Domain { get; set; }

        #region System.IEquatable impl
        public bool Equals(CloudConfig other)
        {
            // Equality rests on Domain alone, compared through the EqualsPair extension. A null
            // other passes null as the second argument.
            return Domain.EqualsPair(other?.Domain);
        }
        #endregion
    }


    /// <summary>
    /// Domain configuration
    /// </summary>
    public class CloudConfigDomain : System.IEquatable<CloudConfigDomain>
    {
        /// <summary>
        /// Username for network connections
        /// </summary>
        public string NegotiationUserName { get; set; }

        /// <summary>
        /// Password for network connections
        /// </summary>
        public string NegotiationPassword { get; set; }

        #region System.IEquatable impl
        public bool Equals(CloudConfigDomain other)
        {
            // Both fields are compared ordinally and case-sensitively. When other is null, this
            // returns true only if both the user name and the password are null here.
            return System.String.Equals(NegotiationPassword, other?.NegotiationPassword) && System.String.Equals(NegotiationUserName, other?.NegotiationUserName);
        }
        #endregion
    }
    #endregion
}
