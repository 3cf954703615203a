/*
 * Reads a create request from a JSON object whose id and properties members are nested objects.
 * Each is handed to context.DeserializeObject with its target type, so the inner layout is handled
 * by that type's own reading. Unknown members are skipped whole, the last of any repeated member
 * wins, and the reader finishes on the object's EndObject.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class CreateAlarmSettingsRequest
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
                        case CreateAlarmSettingsRequest_Def.Id_JsonName:
                            Id = context.DeserializeObject<AmDatapointIdentification>(ref reader);
                            break;
                        case CreateAlarmSettingsRequest_Def.Properties_JsonName:
                            // Assigns the instance property Properties, not the static name map of
                            // the same name in CreateAlarmSettingsRequest_Def.
                            Properties = context.DeserializeObject<AmDatapointAlarmSettingsProperties>(ref reader);
                            break;

                        default:
                            reader.Skip();
                           break;
                    }

                    prop = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
               context.RethrowException(ex, CreateAlarmSettingsRequest_Def.Name, prop);
            }
        }
    }
}
