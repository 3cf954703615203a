/*
 * Filter condition that pairs one property with an operator and carries no value, using the JSON
 * names "operator" and "property".
 */
using System.Text.Json.Serialization;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class RequestConditionScalarWithImplicitV3 : RequestConditionV3
	{
		[JsonPropertyName("operator")]
		public RequestConditionOperatorScalarWithImplicitV3 Operator { get; set; }

		[JsonPropertyName("property")]
		public string Property { get; set; }
	}
}
