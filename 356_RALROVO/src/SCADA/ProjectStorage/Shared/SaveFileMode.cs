/*
 * Save mode for a file, serialized to JSON by member name.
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
		Update
	}
}
