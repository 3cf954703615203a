/*
 * Reads a get request from a JSON object, taking projectId as a Guid through
 * context.DeserializeScalarGuid and skipping any other member with its value. A missing projectId
 * leaves ProjectId unchanged, and a duplicate keeps the last value. Any exception while reading
 * that value reaches RethrowException with prop still set to projectId.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class GetAlarmSettingsRequest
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
                        case GetAlarmSettingsRequest_Def.ProjectId_JsonName:
                            ProjectId = context.DeserializeScalarGuid(ref reader);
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
               context.RethrowException(ex, GetAlarmSettingsRequest_Def.Name, prop);
            }
        }
    }
}
