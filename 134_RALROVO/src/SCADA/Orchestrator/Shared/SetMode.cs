using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Specifies how an existing entity will be handled
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SetMode
    {
        /// <summary>Create new or update existing entity</summary>
        CreateOrUpdate = 0,
        /// <summary>Create new entity only</summary>
        CreateNew = 1,
        /// <summary>Update existing entity only</summary>
        Update = 2,
    }
}
