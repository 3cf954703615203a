using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.SCADA.Shared;

public static class AmDiscreteInputAlarmSettingsData_Def
{
    public const string Name = "AmDiscreteInputAlarmSettingsData";

    public const int Mappings_Index = 0;
    public const string Mappings_JsonName = "mappings";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [Mappings_JsonName] = Mappings_Index
    });
}

public class AmDiscreteInputAlarmSettingsData:
    AmAbstractAlarmSettingsData,
    IStjSerializable,
    IReducible<AmDiscreteInputAlarmSettingsData>
{
    public virtual NullableStruct<AmStateMappings> Mappings { get; set; }

    public virtual bool HasAnySubValue =>
        Mappings.HasAnySubValue;

    public virtual NullableStruct<AmDiscreteInputAlarmSettingsData> Reduce()
    {
        return HasAnySubValue ? new AmDiscreteInputAlarmSettingsData()
        {
            Mappings = Mappings.Reduce()
        } : NullableStruct<AmDiscreteInputAlarmSettingsData>.NoValue;
    }

    public virtual string GetAlias() => "2f04d90c-ee95-4cb6-b945-146e33021945";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmDiscreteInputAlarmSettingsData_Def.Properties;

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
                    case AmDiscreteInputAlarmSettingsData_Def.Mappings_JsonName:
                    {
                        this.Mappings = context.DeserializeObject<AmStateMappings>(ref reader);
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
            context.RethrowException(__exc, AmDiscreteInputAlarmSettingsData_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeObjectProperty(writer, AmDiscreteInputAlarmSettingsData_Def.Mappings_JsonName, AmDiscreteInputAlarmSettingsData_Def.Mappings_Index, this.Mappings);
        writer.WriteEndObject();
    }
}
