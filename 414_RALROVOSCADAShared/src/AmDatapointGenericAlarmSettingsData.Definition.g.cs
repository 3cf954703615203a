namespace RALROVO.SCADA.Shared;

using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class AmDatapointGenericAlarmSettingsData_Def
{
    public const string Name = "AmDatapointGenericAlarmSettingsData";

    public const int ActTimeDiff_Index = 0;
    public const string ActTimeDiff_JsonName = "actTimeDiff";
    public const int CommError_Index = 1;
    public const string CommError_JsonName = "commError";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [ActTimeDiff_JsonName] = ActTimeDiff_Index,
        [CommError_JsonName] = CommError_Index
    });
}

public partial class AmDatapointGenericAlarmSettingsData:
    IStjSerializable
{
    public virtual string GetAlias() => AmDatapointGenericAlarmSettingsData_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmDatapointGenericAlarmSettingsData_Def.Properties;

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
                    case AmDatapointGenericAlarmSettingsData_Def.ActTimeDiff_JsonName:
                    {
                        this.ActTimeDiff = context.DeserializeObject<AmActTimeDiffAlarmSettingsData>(ref reader);
                        break;
                    }
                    case AmDatapointGenericAlarmSettingsData_Def.CommError_JsonName:
                    {
                        this.CommError = context.DeserializeObject<AmCommErrorAlarmSettingsData>(ref reader);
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
            context.RethrowException(__exc, AmDatapointGenericAlarmSettingsData_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeObjectProperty(writer, AmDatapointGenericAlarmSettingsData_Def.ActTimeDiff_JsonName, AmDatapointGenericAlarmSettingsData_Def.ActTimeDiff_Index, this.ActTimeDiff);
        context.SerializeObjectProperty(writer, AmDatapointGenericAlarmSettingsData_Def.CommError_JsonName, AmDatapointGenericAlarmSettingsData_Def.CommError_Index, this.CommError);
        writer.WriteEndObject();
    }
}
