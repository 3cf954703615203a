/*
 * Run command used by StartupRunCommand, written to JSON as the member name through
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
 [JsonConverter(typeof(StringEnumConverter))]
 public enum ProjectMessageRunCommand
 {
  Stop,
  LocalStart,
 }
}
