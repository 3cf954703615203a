namespace RALROVO.SCADA.Shared;

using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class AmDateTimeInputOutputAlarmSettingsData_Def
{
    public const string Name = "AmDateTimeInputOutputAlarmSettingsData";

    public const int AlarmDifferenceLimit_Index = 0;
    public const string AlarmDifferenceLimit_JsonName = "alarmDifferenceLimit";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [AlarmDifferenceLimit_JsonName] = AlarmDifferenceLimit_Index
    });
}

public partial class AmDateTimeInputOutputAlarmSettingsData:
    IStjSerializable
{
    public virtual string GetAlias() => "77b51a3e-fce6-4f50-aae7-45a1bd1839cc";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmDateTimeInputOutputAlarmSettingsData_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        string __jsonName = null;
        try
        {
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                __jsonName = reader.GetString();
                reader.Read();

                switch (__jsonName)
                {
                    case AmDateTimeInputOutputAlarmSettingsData_Def.AlarmDifferenceLimit_JsonName:
                    {
                        this.AlarmDifferenceLimit = context.DeserializeScalarTimeSpan(ref reader);
                        break;
                    }
                    default:
                    {
                        reader.Skip();
                        break;
                    }
                }
                
                __jsonName = null;
                reader.Read();
            }
        }
        catch (System.Exception __exc)
        {
            context.RethrowException(__exc, AmDateTimeInputOutputAlarmSettingsData_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeProperty(writer, AmDateTimeInputOutputAlarmSettingsData_Def.AlarmDifferenceLimit_JsonName, AmDateTimeInputOutputAlarmSettingsData_Def.AlarmDifferenceLimit_Index, this.AlarmDifferenceLimit, v=> StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
}
