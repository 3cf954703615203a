/*
 * Writes the delete request as a JSON object with a single id member, serialized as a nested
 * object through SerializeObjectProperty at index 0.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class DeleteAlarmSettingsRequest
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeObjectProperty(
                    writer, 
                    DeleteAlarmSettingsRequest_Def.Id_JsonName, 
                    DeleteAlarmSettingsRequest_Def.Id_Index,
                    Id);

            writer.WriteEndObject();
        }
    }
}
