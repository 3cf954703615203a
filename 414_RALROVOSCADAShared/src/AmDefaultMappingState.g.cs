using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.SCADA.Shared;

public static class AmDefaultMappingState_Def
{
    public const string Name = "AmDefaultMappingState";

    public const int StateId_Index = 0;
    public const string StateId_JsonName = "stateId";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [StateId_JsonName] = StateId_Index
    });
}

public class AmDefaultMappingState:
    IStjSerializable,
    IReducible<AmDefaultMappingState>
{
    public virtual NullableStruct<string> StateId { get; set; }

    public virtual bool HasAnySubValue =>
        StateId.HasAnySubValue;

    public virtual NullableStruct<AmDefaultMappingState> Reduce()
    {
        return HasAnySubValue ? new AmDefaultMappingState()
        {
            StateId = StateId.Reduce()
        } : NullableStruct<AmDefaultMappingState>.NoValue;
    }

    public virtual string GetAlias() => AmDefaultMappingState_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmDefaultMappingState_Def.Properties;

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
                    case AmDefaultMappingState_Def.StateId_JsonName:
                    {
                        this.StateId = context.DeserializeScalarStringNullable(ref reader);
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
            context.RethrowException(__exc, AmDefaultMappingState_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeProperty(writer, AmDefaultMappingState_Def.StateId_JsonName, AmDefaultMappingState_Def.StateId_Index, this.StateId, v=> StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
}
