using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.SCADA.Shared;

public static class AmDiscreteOutputAlarmSettingsData_Def
{
    public const string Name = "AmDiscreteOutputAlarmSettingsData";

    public const int Mappings_Index = 0;
    public const string Mappings_JsonName = "mappings";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [Mappings_JsonName] = Mappings_Index
    });
}

public class AmDiscreteOutputAlarmSettingsData:
    AmAbstractAlarmSettingsData,
    IStjSerializable,
    IReducible<AmDiscreteOutputAlarmSettingsData>
{
    public virtual NullableStruct<AmStateMappings> Mappings { get; set; }

    public virtual bool HasAnySubValue =>
        Mappings.HasAnySubValue;

    public virtual NullableStruct<AmDiscreteOutputAlarmSettingsData> Reduce()
    {
        return HasAnySubValue ? new AmDiscreteOutputAlarmSettingsData()
        {
            Mappings = Mappings.Reduce()
        } : NullableStruct<AmDiscreteOutputAlarmSettingsData>.NoValue;
    }

    public virtual string GetAlias() => "d6129fe9-4c9b-4693-8e86-b9b3c29f3144";

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmDiscreteOutputAlarmSettingsData_Def.Properties;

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
                    case AmDiscreteOutputAlarmSettingsData_Def.Mappings_JsonName:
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
            context.RethrowException(__exc, AmDiscreteOutputAlarmSettingsData_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeObjectProperty(writer, AmDiscreteOutputAlarmSettingsData_Def.Mappings_JsonName, AmDiscreteOutputAlarmSettingsData_Def.Mappings_Index, this.Mappings);
        writer.WriteEndObject();
    }
}
