/*
 * Writes the reload request as a JSON object with projectId, deleteDataX and deleteDataXAlarms in
 * index order. Each is passed to context.SerializeProperty with its name, index, current value and
 * a StjScalarRW.Write callback.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class ReloadProjectDataRequest
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty(
                    writer, 
                    ReloadProjectDataRequest_Def.ProjectId_JsonName, 
                    ReloadProjectDataRequest_Def.ProjectId_Index,
                    ProjectId, 
                    v => StjScalarRW.Write(writer, context, v));    

            // The two bool flags share the callback shape of the Guid member; the Write overload
            // is chosen from the compile-time type of v.
            context.SerializeProperty(
                    writer, 
                    ReloadProjectDataRequest_Def.DeleteDataX_JsonName, 
                    ReloadProjectDataRequest_Def.DeleteDataX_Index,
                    DeleteDataX, 
                    v => StjScalarRW.Write(writer, context, v));    

            context.SerializeProperty(
                    writer, 
                    ReloadProjectDataRequest_Def.DeleteDataXAlarms_JsonName, 
                    ReloadProjectDataRequest_Def.DeleteDataXAlarms_Index,
                    DeleteDataXAlarms, 
                    v => StjScalarRW.Write(writer, context, v));    


            writer.WriteEndObject();
        }
    }
}
