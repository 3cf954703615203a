/*
 * Reads a delete request from a JSON object. The id member is read as a nested
 * AmDatapointIdentification through context.DeserializeObject, and all other members are skipped
 * with their values. The reader starts on StartObject and ends on its EndObject. A missing id
 * leaves Id as it was, and a repeated id keeps the last one.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class DeleteAlarmSettingsRequest
    {
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string prop = null;

            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    prop = reader.GetString();
                    reader.Read();

                    switch (prop)
                    {
                        case DeleteAlarmSettingsRequest_Def.Id_JsonName:
                            Id = context.DeserializeObject<AmDatapointIdentification>(ref reader);
                            break;

                        default:
                            reader.Skip();
                           break;
                    }

                    // prop is cleared before advancing so a failure there carries no property
                    // name.
                    prop = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
               context.RethrowException(ex, DeleteAlarmSettingsRequest_Def.Name, prop);
            }
        }
    }
}
