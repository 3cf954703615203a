/*
 * Emits an empty JSON object, as the response has no members to write.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class ReloadProjectDataResponse
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();


            writer.WriteEndObject();
        }
    }
}
