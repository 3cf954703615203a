/*
 * Fills an existing instance from a JSON object with a forward-only Utf8JsonReader that must start
 * on StartObject and is left on the matching EndObject. Properties may arrive in any order. Known
 * names overwrite the matching property, so a repeated name keeps its last value. Unknown names
 * are skipped along with their whole value, and properties absent from the JSON keep whatever
 * value the instance already had.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class AmTimeSpanInputOutputAlarmSettingsData
    {
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the name of the property whose value is being read, so a rethrown exception
            // can point at the failing field.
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
                    // Moves from the name onto the value token; each branch below must stop on
                    // that value's last token so the Read at the end of the loop reaches the next
                    // name or EndObject.
                    reader.Read();

                    switch (prop)
                    {
                        case AmTimeSpanInputOutputAlarmSettingsData_Def.LAlr_JsonName:
                            LAlr = context.DeserializeScalarTimeSpan(ref reader);
                            break;
                        case AmTimeSpanInputOutputAlarmSettingsData_Def.HAlr_JsonName:
                            HAlr = context.DeserializeScalarTimeSpan(ref reader);
                            break;
                        case AmTimeSpanInputOutputAlarmSettingsData_Def.LAlrAct_JsonName:
                            LAlrAct = context.DeserializeScalarBool(ref reader);
                            break;
                        case AmTimeSpanInputOutputAlarmSettingsData_Def.HAlrAct_JsonName:
                            HAlrAct = context.DeserializeScalarBool(ref reader);
                            break;

                        default:
                            reader.Skip();
                           break;
                    }

                    // Cleared before advancing, so a failure on the next token is not blamed on
                    // the property just finished.
                    prop = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
               context.RethrowException(ex, "AmTimeSpanInputOutputAlarmSettingsData", prop);
            }
        }
    }
}
