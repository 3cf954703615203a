using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.SCADA.Shared;

public static class AmDatapointIdentification_Def
{
    public const string Name = "AmDatapointIdentification";

    public const int ProjectId_Index = 0;
    public const string ProjectId_JsonName = "projectId";
    public const int DataPointId_Index = 1;
    public const string DataPointId_JsonName = "dataPointId";

    public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
    {
        [ProjectId_JsonName] = ProjectId_Index,
        [DataPointId_JsonName] = DataPointId_Index
    });
}

public class AmDatapointIdentification:
    IStjSerializable,
    IReducible<AmDatapointIdentification>
{
    public virtual NullableStruct<Guid> ProjectId { get; set; }

    public virtual NullableStruct<Guid> DataPointId { get; set; }

    public virtual bool HasAnySubValue =>
        ProjectId.HasAnySubValue ||
        DataPointId.HasAnySubValue;

    public virtual NullableStruct<AmDatapointIdentification> Reduce()
    {
        return HasAnySubValue ? new AmDatapointIdentification()
        {
            ProjectId = ProjectId.Reduce(),
            DataPointId = DataPointId.Reduce()
        } : NullableStruct<AmDatapointIdentification>.NoValue;
    }

    public virtual string GetAlias() => AmDatapointIdentification_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmDatapointIdentification_Def.Properties;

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
                    case AmDatapointIdentification_Def.ProjectId_JsonName:
                    {
                        this.ProjectId = context.DeserializeScalarGuid(ref reader);
                        break;
                    }
                    case AmDatapointIdentification_Def.DataPointId_JsonName:
                    {
                        this.DataPointId = context.DeserializeScalarGuid(ref reader);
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
            context.RethrowException(__exc, AmDatapointIdentification_Def.Name, __jsonName);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();
        context.SerializeProperty(writer, AmDatapointIdentification_Def.ProjectId_JsonName, AmDatapointIdentification_Def.ProjectId_Index, this.ProjectId, v=> StjScalarRW.Write(writer, context, v));
        context.SerializeProperty(writer, AmDatapointIdentification_Def.DataPointId_JsonName, AmDatapointIdentification_Def.DataPointId_Index, this.DataPointId, v=> StjScalarRW.Write(writer, context, v));
        writer.WriteEndObject();
    }
}
