using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// The request class of the our GlobalAPI requests, accepted by the server.
    /// </summary>
    /// <typeparam name="T">The type of the inner request.</typeparam>
    public class GlobalRequestV3<T> : IRalrovoValidatable where T : BaseRequestV3
    {

        /// <summary>
        /// Server credentials. Can be take by value or by reference 
        /// </summary> 
        [JsonProperty(PropertyName = "credentials")]
        public ServerCredentialsV3 CredentialsV3 { get; set; }



        /// <summary>
        /// The inner request.
        /// </summary>
        public T Request { get; set; }

        /// <summary>
        /// Data specification for output response.
        /// </summary>
        public RequestResponseSegmentation Segmentation { get; set; }

        /// <summary>
        /// Data specification for input request.
        /// </summary>
        public RequestDataSpecification DataSpecification { get; set; }

        /// <summary>
        /// Query can contains informations to get technical information about request proccess
        /// </summary>
        public RequestDiagnostics Diagnostics { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GlobalRequestV3()
        {
            // T is constrained to a class, so this sets Request to null;
            // CreateDefaultRequestIfNull is not read here.
            Request = default(T);
        }

        /// <summary>
        /// Sets the inner request.
        /// </summary>
        /// <param name="requestData">Inner request.</param>
        public virtual void SetRequestData(T requestData)
        {
            Request = requestData;
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="ctx">Validation context.</param>
        public void Validate(RalrovoValidationContext ctx)
        {
            //if true validate credential object by IValidateble interface and ValidateIdentification method and implemented structural validation and semantcical validation
            if ((ctx.Options as ValidationOptionsV3)?.ValidateCredentials ?? false)
            {
                // Credentials are required only when the options ask for it; when options are
                // missing or of another type they are skipped.
                ctx.ValidateObject("credentials", CredentialsV3, false);
            }

            // The inner request is optional at this level; its own Validate decides what it needs.
            ctx.ValidateObject("request", Request, true);
            ctx.ValidateObject("dataSpecification", DataSpecification, true);
            ctx.ValidateObject("segmentation", Segmentation, true);
            ctx.ValidateObject("diagnostics", Diagnostics, true);
        }

        /// <summary>
        /// Registers the custom validators that would be used instead of the default ones.
        /// </summary>
        /// <param name="ctx">Actual validation context.</param>
        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }
}
