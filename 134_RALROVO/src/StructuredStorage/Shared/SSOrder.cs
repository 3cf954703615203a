/*
 * Sort direction. None is 0, so an unset field defaults to it, and values are written to JSON by
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.StructuredStorage.Shared
{
 [JsonConverter(typeof(StringEnumConverter))]
 public enum SSOrder
 {
  None = 0,
  Ascending,
  Descending,
 }
}
