/*
 * Filter operators, numbered from 1 so that 0 matches no member, and serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.StructuredStorage.Shared
{
 [JsonConverter(typeof(StringEnumConverter))]
 public enum SSFilterOperator
 {
  AND = 1,
  OR,
  NOT,
  EQ,
  NQ,
  GT,
  GTE,
  LT,
  LTE,
 }
}
