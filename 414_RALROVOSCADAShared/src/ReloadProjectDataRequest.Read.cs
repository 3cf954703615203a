/*
 * Reads a reload request from a JSON object: projectId as a Guid, and deleteDataX and
 * deleteDataXAlarms as bools, with all other members skipped along with their values. The reader
 * starts on StartObject and stops on its EndObject. Each match overwrites its property, so a
 * repeated name keeps its last value, and flags absent from the input keep their previous value on
 * this instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class ReloadProjectDataRequest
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
                    // Advances from the name onto its value. Each branch below must leave the
                    // reader on the value's last token so the Read at the end of the loop reaches
                    // the next name or EndObject.
                    reader.Read();

                    switch (prop)
                    {
                        case ReloadProjectDataRequest_Def.ProjectId_JsonName:
                            ProjectId = context.DeserializeScalarGuid(ref reader);
                            break;
                        case ReloadProjectDataRequest_Def.DeleteDataX_JsonName:
                            DeleteDataX = context.DeserializeScalarBool(ref reader);
                            break;
                        case ReloadProjectDataRequest_Def.DeleteDataXAlarms_JsonName:
                            DeleteDataXAlarms = context.DeserializeScalarBool(ref reader);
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
               context.RethrowException(ex, ReloadProjectDataRequest_Def.Name, prop);
            }
        }
    }
}
