using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.SCADA.Shared;

public static class AmLinearAnalogInputAlarmSettingsData_Def
{
    public const string Name = "AmLinearAnalogInputAlarmSettingsData";

    public const int LAlr_Index = 0;
    public const string LAlr_JsonName = "lAlr";
    public const int HAlr_Index = 1;
    public const string HAlr_JsonName = "hAlr";
    public const int LAlrAct_Index = 2;
    public const string LAlrAct_JsonName = "lAlrAct";
    public const int HAlrAct_Index = 3;
    public const string HAlrAct_JsonName = "hAlrAct";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [LAlr_JsonName] = LAlr_Index,
        [HAlr_JsonName] = HAlr_Index,
        [LAlrAct_JsonName] = LAlrAct_Index,
        [HAlrAct_JsonName] = HAlrAct_Index
    });
}

public partial class AmLinearAnalogInputAlarmSettingsData:
    IStjSerializable
{
    public virtual string GetAlias() => "0d8c784c-e7c6-40f9-9833-10d91631526d";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmLinearAnalogInputAlarmSettingsData_Def.Properties;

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
                    case AmLinearAnalogInputAlarmSettingsData_Def.LAlr_JsonName:
                    {
                        this.LAlr = context.DeserializeScalarDouble(ref reader);
                        break;
                    }
                    case AmLinearAnalogInputAlarmSettingsData_Def.HAlr_JsonName:
                    {
                        this.HAlr = context.DeserializeScalarDouble(ref reader);
                        break;
                    }
                    case AmLinearAnalogInputAlarmSettingsData_Def.LAlrAct_JsonName:
                    {
                        this.LAlrAct = context.DeserializeScalarBool(ref reader);
                        break;
                    }
                    case AmLinearAnalogInputAlarmSettingsData_Def.HAlrAct_JsonName:
                    {
                        this.HAlrAct = context.DeserializeScalarBool(ref reader);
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
            context.RethrowException(__exc, AmLinearAnalogInputAlarmSettingsData_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeProperty(writer, AmLinearAnalogInputAlarmSettingsData_Def.LAlr_JsonName, AmLinearAnalogInputAlarmSettingsData_Def.LAlr_Index, this.LAlr, v=> StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmLinearAnalogInputAlarmSettingsData_Def.HAlr_JsonName, AmLinearAnalogInputAlarmSettingsData_Def.HAlr_Index, this.HAlr, v=> StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmLinearAnalogInputAlarmSettingsData_Def.LAlrAct_JsonName, AmLinearAnalogInputAlarmSettingsData_Def.LAlrAct_Index, this.LAlrAct, v=> StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmLinearAnalogInputAlarmSettingsData_Def.HAlrAct_JsonName, AmLinearAnalogInputAlarmSettingsData_Def.HAlrAct_Index, this.HAlrAct, v=> StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
}
