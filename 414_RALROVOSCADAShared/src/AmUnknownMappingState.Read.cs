/*
 * Populates an AmUnknownMappingState from a JSON object; the reader starts on StartObject and ends
 * on its EndObject. Id and Text are read as nullable strings, Show as an AmUnknownMappingStateType
 * enum and AlarmState as a bool. Any other property is skipped along with its whole value.
 * Repeated names overwrite, and properties missing from the input are left untouched.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class AmUnknownMappingState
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
                    // Names are compared exactly, so a property spelled "Id" or "ID" falls to the
                    // default branch and is ignored.
                    prop = reader.GetString();
                    reader.Read();

                    switch (prop)
                    {
                        case AmUnknownMappingState_Def.Id_JsonName:
                            Id = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmUnknownMappingState_Def.Text_JsonName:
                            Text = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmUnknownMappingState_Def.Show_JsonName:
                            Show = context.DeserializeScalarEnum<AmUnknownMappingStateType>(ref reader);
                            break;
                        case AmUnknownMappingState_Def.AlarmState_JsonName:
                            AlarmState = context.DeserializeScalarBool(ref reader);
                            break;

                        default:
                            reader.Skip();
                           break;
                    }

                    // Reset so that an error raised while advancing to the next name or to
                    // EndObject is reported without a property name.
                    prop = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
               context.RethrowException(ex, AmUnknownMappingState_Def.Name, prop);
            }
        }
    }
}
