/*
 * Writes the four alarm setting properties as one JSON object. Each goes through
 * context.SerializeProperty with its JSON name, its index from
 * AmTimeSpanInputOutputAlarmSettingsData_Def and a callback that writes the raw value with
 * StjScalarRW. Output follows indexes 0 to 3, although Read does not depend on order.
 */
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class AmTimeSpanInputOutputAlarmSettingsData
    {
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Name and index are passed as a pair and must match the same entry of the Properties
            // dictionary.
            context.SerializeProperty(
                    writer, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.LAlr_JsonName, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.LAlr_Index,
                    LAlr, 
                    v => StjScalarRW.Write(writer, context, v));    

            context.SerializeProperty(
                    writer, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.HAlr_JsonName, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.HAlr_Index,
                    HAlr, 
                    v => StjScalarRW.Write(writer, context, v));    

            // The bool properties use the same StjScalarRW.Write call shape as the TimeSpan ones;
            // the compiler picks the overload from the type of v.
            context.SerializeProperty(
                    writer, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.LAlrAct_JsonName, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.LAlrAct_Index,
                    LAlrAct, 
                    v => StjScalarRW.Write(writer, context, v));    

            context.SerializeProperty(
                    writer, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.HAlrAct_JsonName, 
                    AmTimeSpanInputOutputAlarmSettingsData_Def.HAlrAct_Index,
                    HAlrAct, 
                    v => StjScalarRW.Write(writer, context, v));    


            writer.WriteEndObject();
        }
    }
}
