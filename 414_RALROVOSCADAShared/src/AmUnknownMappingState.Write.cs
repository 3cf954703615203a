/*
 * Serializes the four mapping state properties into one JSON object in index order, passing each
 * name, index, current value and a value-writing callback to context.SerializeProperty.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class AmUnknownMappingState
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeProperty(
                    writer, 
                    AmUnknownMappingState_Def.Id_JsonName, 
                    AmUnknownMappingState_Def.Id_Index,
                    Id, 
                    v => StjScalarRW.Write(writer, context, v));    

            context.SerializeProperty(
                    writer, 
                    AmUnknownMappingState_Def.Text_JsonName, 
                    AmUnknownMappingState_Def.Text_Index,
                    Text, 
                    v => StjScalarRW.Write(writer, context, v));    

            // Show is the only property written through StjScalarRW.WriteEnum, matching
            // DeserializeScalarEnum on the reading side; the other three use the plain scalar
            // writer.
            context.SerializeProperty(
                    writer, 
                    AmUnknownMappingState_Def.Show_JsonName, 
                    AmUnknownMappingState_Def.Show_Index,
                    Show, 
                    v => StjScalarRW.WriteEnum(writer, context, v));    

            // The Id, Text and AlarmState callbacks pick their StjScalarRW.Write overload at
            // compile time from the type of v.
            context.SerializeProperty(
                    writer, 
                    AmUnknownMappingState_Def.AlarmState_JsonName, 
                    AmUnknownMappingState_Def.AlarmState_Index,
                    AlarmState, 
                    v => StjScalarRW.Write(writer, context, v));    


            writer.WriteEndObject();
        }
    }
}
