/*
 * Models a request with no properties: Reduce always yields NoValue, Read walks and discards
 * whatever keys the input object has, and Write always produces an empty object {}.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class GetTimezonesRequest : IStjSerializable, IReducible<GetTimezonesRequest> {
    /// <summary>
    /// Fixed at false because the type declares no properties, so Reduce never builds a new
    /// instance.
    /// </summary>
    public virtual bool HasAnySubValue => false;
    public virtual NullableStruct<GetTimezonesRequest> Reduce() {
        if (HasAnySubValue) {
            return new GetTimezonesRequest {
            };
        } else {
            return NullableStruct<GetTimezonesRequest>.NoValue;
        }
    }
}
// Typical definition object
public static partial class GetTimezonesRequest_Def {
    public const string  Name = "GetTimezonesRequest"; 
    /// <summary>
    /// Empty map, so GetDefinition reports no properties.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
    });
}
// Serializer methods
public partial class GetTimezonesRequest : IStjSerializable {
    public virtual string GetAlias() {
        return GetTimezonesRequest_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return GetTimezonesRequest_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
        string? name = null;
        try {
            if (reader.TokenType != JsonTokenType.StartObject) {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }
            reader.Read();
            // Still loops over properties so that an object with unexpected fields is consumed up
            // to its EndObject rather than rejected.
            while (reader.TokenType == JsonTokenType.PropertyName) {
                name = reader.GetString();
                reader.Read();

                switch (name) {
                    default:
                        // Skip passes over the whole value, nested objects and arrays included.
                        reader.Skip();
                        break;
                }

                name = null;
                reader.Read();
            }
        } catch (Exception e) {
            // A non-object input fails the StartObject check and reaches the context here with a
            // null property name.
            context.RethrowException(e, GetTimezonesRequest_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        writer.WriteEndObject();
    }
}
