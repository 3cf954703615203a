/*
 * Emits an empty JSON object, matching the empty property map in the definition.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class DeleteAlarmSettingsResponse
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();


            writer.WriteEndObject();
        }
    }
}
