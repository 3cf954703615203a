/*
 * Startup run command for a project, serialized to JSON by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ProjectMessageRunCommand
	{
		Stop, LocalStart
	}
}
