using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Performs multiple requests in single connection.
    /// Request/response pair can be bind by Id. If there was en error in request, the
    /// request is skipped, and following request are processed.
    /// If response Result.Code is whatever other than Ok, the return json is not be performed
    /// and response Data is null... only result is filled.
    /// </summary>
    /// <remarks>
    /// The sequence can be performed in 2 mode:
    /// a) Processing of some request dependes on previous request (use single location tx) - [options.singleTransaction: true]
    /// b) Total processing result does not depend on some request processing (poll of independent requests tx)  - [options.allowContinuousErrors: true]
    /// c) Single request error bypass following requests, the processing of whole sequence is aborted ... if options.singleTransaction = false and options.allowContinuousErrors = false
    ///
    /// If great attention has to be paid to book-keeping the requests and responses (using the 'Id' item).
    /// The response items order is same as requests order, response item can get the same ID as request to make the relationship and processing easy,
    /// but as was said, the requests has to be made with respect to the processing logic mode of the sequence.
    /// </remarks>
    public class SequenceRequest : IRalrovoValidatable
    {
        /// <summary>
        /// Common for all requests
        /// </summary>
        public ServerCredentialsV3 Credentials { get; set; }

        /// <summary>
        /// Options mode.
        /// </summary>
        public SequenceRequestOptions Options { get; set; }

        public List<SequenceSingleRequest> Requests { get; set; }

        /// <summary>
        /// Requests may not be null or empty under the two false flags passed to ValidateList.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("credentials", Credentials);
            ctx.ValidateObject("options", Options);
            ctx.ValidateList("requests", Requests, false, false);
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }

    /// <summary>
    /// Options of [/v3/sequence] request processing
    /// The two options can not be specified in the same time
    /// </summary>
    /// <see cref="SequenceRequestOptions.SingleTransaction"/>
    /// <see cref="SequenceRequestOptions.AllowContinuousErrors"/>
    public class SequenceRequestOptions : IRalrovoValidatable
    {
        public bool SingleTransaction { get; set; }

        public bool AllowContinuousErrors { get; set; }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Both flags true is rejected, while both false is allowed and is the
            // abort-on-first-error mode.
            if (SingleTransaction && AllowContinuousErrors)
            {
                ctx.AddInvalidMessage("", $"Cannot set {nameof(AllowContinuousErrors)} and {nameof(SingleTransaction)} in the same time.");
            }
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }

    public class SequenceSingleRequest : IRalrovoValidatable
    {
        /// <summary>
        ///  id of request (the response item has the same id to make the bind easy)
        /// </summary>
        public string Id { get; set; }
        public string RelativeUri { get; set; }

        /// <summary>
        /// GET, POST, PUT, DELETE
        /// </summary>
        public string HttpMethod { get; set; }

        /// <summary>
        /// Raw JSON of the inner request, forwarded without being typed here.
        /// </summary>
        public JsonElement Body { get; set; }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Each check reports its message when the given condition is true, i.e. when the value
            // is null or empty.
            ctx.ValidateValue("id", string.IsNullOrEmpty(Id), "Cannot be empty.");
            ctx.ValidateValue("relativeUri", string.IsNullOrEmpty(RelativeUri), "Cannot be empty.");
            ctx.ValidateValue("httpMethod", string.IsNullOrEmpty(HttpMethod), "Cannot be empty.");
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }
}
