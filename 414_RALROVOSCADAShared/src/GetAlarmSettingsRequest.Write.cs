/*
 * Writes the get request as a JSON object with one projectId member. Its Guid value is written by
 * the StjScalarRW.Write overload chosen for the type of v.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class GetAlarmSettingsRequest
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty(
                    writer, 
                    GetAlarmSettingsRequest_Def.ProjectId_JsonName, 
                    GetAlarmSettingsRequest_Def.ProjectId_Index,
                    ProjectId, 
                    v => StjScalarRW.Write(writer, context, v));    


            writer.WriteEndObject();
        }
    }
}
