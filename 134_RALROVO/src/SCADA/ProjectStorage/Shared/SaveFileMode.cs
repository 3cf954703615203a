/*
 * Mode for saving a file, written to JSON as the member name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
 [JsonConverter(typeof(StringEnumConverter))]
 public enum SaveFileMode
 {
  CreateOrUpdate,
  CreateNew,
  Update,
 }
}
