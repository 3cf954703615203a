/*
 * Enum values serialize to and from JSON as their names, not numbers.
 */
using System.Text.Json.Serialization;

namespace RALROVO.Core2.Rest.RemoteData
{

  [JsonConverter(typeof(JsonStringEnumConverter))]
  public enum RequestConditionOperatorScalarWithImplicitV3
  {
    IsNull,
    IsNotNull,
    IsNullOrEmpty
  }

}
