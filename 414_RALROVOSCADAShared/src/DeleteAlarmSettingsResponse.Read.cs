/*
 * Accepts any JSON object for a response with no members: each property is skipped along with its
 * value, nothing on the instance changes, and the reader ends on the object's EndObject. A
 * non-object token fails the StartObject check. The exception goes to context.RethrowException
 * with the type name and, while inside a property, that property's name.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class DeleteAlarmSettingsResponse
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
               context.RethrowException(ex, DeleteAlarmSettingsResponse_Def.Name, prop);
            }
        }
    }
}
