/*
 * Generic V3 request envelope holding optional credentials, the typed payload, segmentation state,
 * the data specification and client diagnostics, and validating them as named parts.
 */
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class RequestV3<T> : IRalrovoValidatable
	{
		[System.Text.Json.Serialization.JsonPropertyName("credentials")]
		public ServerCredentialsV3 CredentialsV3 { get; set; }

		public T Request { get; set; }

		public RequestResponseSegmentation Segmentation { get; set; }

		public RequestDataSpecification DataSpecification { get; set; }

		public RequestDiagnostics Diagnostics { get; set; }

		public RequestV3()
		{
			Request = default;
		}

		public virtual void SetRequestData(T requestData)
		{
			Request = requestData;
		}

		public void Validate(RalrovoValidationContext ctx)
		{
			// Credentials are checked only when the options are ValidationOptionsV3 with
			// ValidateCredentials set. Any other options object, or null, skips them.
			if ((ctx.Options as ValidationOptionsV3)?.ValidateCredentials ?? false)
			{
				ctx.ValidateObject("credentials", CredentialsV3);
			}

			// The remaining four parts are always validated as required, under their camelCase
			// JSON names.
			ctx.ValidateObject("request", Request, isRequired: true);
			ctx.ValidateObject("dataSpecification", DataSpecification, isRequired: true);
			ctx.ValidateObject("segmentation", Segmentation, isRequired: true);
			ctx.ValidateObject("diagnostics", Diagnostics, isRequired: true);
		}

		public void RegisterValidators(RalrovoValidationContext ctx)
		{
		}
	}
}
