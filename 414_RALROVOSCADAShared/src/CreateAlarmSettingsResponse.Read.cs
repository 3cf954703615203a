/*
 * Consumes a JSON object for a response that defines no members. Every property, whatever its
 * name, goes to the default branch and is skipped with its whole value, so any object payload is
 * accepted and leaves the instance unchanged. Input that does not begin with StartObject still
 * fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class CreateAlarmSettingsResponse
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

                        // Skip passes over a nested object or array completely and leaves a scalar
                        // as it is, so the following Read lands on the next name or EndObject.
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
               context.RethrowException(ex, CreateAlarmSettingsResponse_Def.Name, prop);
            }
        }
    }
}
