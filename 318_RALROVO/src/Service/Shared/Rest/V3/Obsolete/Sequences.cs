/*
 * Request model for a batch of sub-requests: credentials, options and a list of items, each with
 * an id, relative URI and HTTP method. Each class checks its own fields through the context it
 * receives and registers no extra validators.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using RALROVO.Core2.Rest.RemoteData;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.Service.Shared.Rest.V3.Obsolete
{
  public class SequenceRequest : IRalrovoValidatable {
    public ServerCredentialsV3 Credentials { get; set; }

    public SequenceRequestOptions Options { get; set; }

    public List<SequenceSingleRequest> Requests { get; set; }

    /// <summary>
    /// Hands each member to the context under the names "credentials", "options" and "requests";
    /// the list goes through ValidateList.
    /// </summary>
    public void Validate(RalrovoValidationContext ctx) {
      ctx.ValidateObject("credentials", Credentials);
      ctx.ValidateObject("options", Options);
      ctx.ValidateList("requests", Requests);
    }

    public void RegisterValidators(RalrovoValidationContext ctx) { }
  }

  public class SequenceRequestOptions : IRalrovoValidatable {
    public bool SingleTransaction { get; set; }

    public bool AllowContinuousErrors { get; set; }

    public void Validate(RalrovoValidationContext ctx) {
      // The two flags exclude each other; the message is added under an empty name rather than a
      // property name.
      if (SingleTransaction && AllowContinuousErrors) {
        ctx.AddInvalidMessage("", "Cannot set AllowContinuousErrors and SingleTransaction in the same time.");
      }
    }

    public void RegisterValidators(RalrovoValidationContext ctx) { }
  }

  public class SequenceSingleRequest : IRalrovoValidatable {
    public string Id { get; set; }

    public string RelativeUri { get; set; }

    public string HttpMethod { get; set; }

    public void Validate(RalrovoValidationContext ctx) {
      // Each condition passed is true when its field is null or empty, paired with that field's
      // message.
      ctx.ValidateValue("id", string.IsNullOrEmpty(Id), "Cannot be empty.");
      ctx.ValidateValue("relativeUri", string.IsNullOrEmpty(RelativeUri), "Cannot be empty.");
      ctx.ValidateValue("httpMethod", string.IsNullOrEmpty(HttpMethod), "Cannot be empty.");
    }

    public void RegisterValidators(RalrovoValidationContext ctx) { }
  }
}
