/*
 * Writes the request as a JSON object containing id and properties. Both go through
 * SerializeObjectProperty because they are nested objects rather than scalars, so no value
 * callback is passed.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class CreateAlarmSettingsRequest
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeObjectProperty(
                    writer, 
                    CreateAlarmSettingsRequest_Def.Id_JsonName, 
                    CreateAlarmSettingsRequest_Def.Id_Index,
                    Id);

            // Written after id, matching index order.
            context.SerializeObjectProperty(
                    writer, 
                    CreateAlarmSettingsRequest_Def.Properties_JsonName, 
                    CreateAlarmSettingsRequest_Def.Properties_Index,
                    Properties);

            writer.WriteEndObject();
        }
    }
}
