using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region Request

    /// <summary>
    /// Input parameters for API request
    /// </summary>
    public class SetScadaConfigInput : IRalrovoValidatable
    {
        /// <summary>
        /// Configuration data for scada
        /// </summary>
        public ScadaConfig Config { get; set; }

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
            ctx.RegisterValidator<ScadaConfig>((subctx, o) =>
            {
                subctx.ValidateValue("id", System.String.IsNullOrWhiteSpace(o.Id), "Cannot be empty.");
                // The list is required even if empty is intended, so clients must send an array
                // rather than null.
                subctx.ValidateList(nameof(o.ProjectStorageIds), o.ProjectStorageIds, isRequired: true);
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
    public class SetScadaConfigOutput : System.IEquatable<SetScadaConfigOutput>
    {
        /// <summary>
        /// Scada identity
        /// </summary>
        public string Id { get; set; }

        #region System.IEquatable impl
        public bool Equals(SetScadaConfigOutput other)
        {
            return System.String.Equals(Id, other?.Id);
        }
        #endregion
    }
    #endregion

    #region Configuration entities

    /// <summary>
    /// Configuration data for scada
    /// </summary>
    public class ScadaConfig : System.IEquatable<ScadaConfig>
    {
        /// <summary>
        /// Scada identity
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Hosting endpoint for scada WCF service
        /// </summary>
        public string WcfHostUrl { get; set; }

        /// <summary>
        /// Access endpoint for RALROVO.SCADA.Access.ServiceHost service
        /// </summary>
        public string AccessUrl { get; set; }

        /// <summary>
        /// Stat endpoint for RALROVO.SCADA.Statistics.ServiceHost service
        /// </summary>
        public string StatServerUrl { get; set; }

        /// <summary>
        /// Project Id list for use by the _CC_ProjectBrowser units
        /// </summary>
        public string[] ProjectStorageIds { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// ProjectStorageIds compare order-independently: ["b","a"] equals ["a","b"].
        /// </summary>
        public bool Equals(ScadaConfig other)
        {
            return
                string.Equals(other?.Id, Id) &&
                string.Equals(other?.WcfHostUrl, WcfHostUrl) &&
                string.Equals(other?.AccessUrl, AccessUrl) &&
                string.Equals(other?.StatServerUrl, StatServerUrl) &&
                ProjectStorageIds.EqualsSorted(other?.ProjectStorageIds, o => o);
        }
        #endregion
    }

    /// <summary>
    /// List of scada configs with Equals()
    /// </summary>
    public class ScadaConfigs : System.Collections.Generic.List<ScadaConfig>, System.IEquatable<ScadaConfigs>
    {
        #region System.IEquatable.Impl
        /// <summary>
        /// Order of items is ignored; matching is done after sorting by Id.
        /// </summary>
        public bool Equals(ScadaConfigs other)
        {
            return this.EqualsSorted(other, o => o?.Id);
        }
        #endregion
    }


    /// <summary>
    /// Configuration data for scada's project storage
    /// </summary>
    public class ScadaConfigProjectStorage: System.IEquatable<ScadaConfigProjectStorage>
    {
        /// <summary>
        /// Project storage identity
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Hosting endpoint for project storage WCF service
        /// </summary>
        public string Url { get; set; }

        #region System.IEquatable impl
        /// <summary>
        /// Ordinal comparison of Id and Url.
        /// </summary>
        public bool Equals(ScadaConfigProjectStorage other)
        {
            return
                System.String.Equals(Id, other?.Id) &&
                System.String.Equals(Url, other?.Url);
        }
        #endregion
    }
    #endregion
}
