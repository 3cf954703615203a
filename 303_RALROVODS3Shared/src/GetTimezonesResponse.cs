/*
 * Wraps one optional list of AmTimezone objects under the JSON key timezones. Read fills it from
 * the object's tokens, skipping any other key, Write passes it to the context's list-of-objects
 * helper, and Reduce gives NoValue when the list has no sub-value. GetTimezonesResponse_Def ties
 * the key to index 0.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class GetTimezonesResponse : IStjSerializable, IReducible<GetTimezonesResponse> {
    // [GENERATED]
    public virtual NullableStruct<List<AmTimezone>> Timezones { get; set; } = null; 
    /// <summary>
    /// Depends on the list alone, so the response is empty exactly when the list reports no
    /// sub-value.
    /// </summary>
    public virtual bool HasAnySubValue => Timezones.HasAnySubValue;
    public virtual NullableStruct<GetTimezonesResponse> Reduce() {
        if (HasAnySubValue) {
            // For a list with a sub-value, returns a new response holding Timezones.Reduce();
            // otherwise the NoValue branch below applies.
            return new GetTimezonesResponse {
                Timezones = Timezones.Reduce(),
            };
        } else {
            return NullableStruct<GetTimezonesResponse>.NoValue;
        }
    }
}
// Typical definition object
public static partial class GetTimezonesResponse_Def {
    public const string  Name = "GetTimezonesResponse"; 
    public const int Timezones_Index  = 0;
    public const string Timezones_JsonName = "timezones";
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
            { "timezones", Timezones_Index },
    });
}
// Serializer methods
public partial class GetTimezonesResponse : IStjSerializable {
    public virtual string GetAlias() {
        return GetTimezonesResponse_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return GetTimezonesResponse_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
        string? name = null;
        try {
            if (reader.TokenType != JsonTokenType.StartObject) {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName) {
                name = reader.GetString();
                reader.Read();

                switch (name) {
                    case "timezones": 
                        // Each list element is built as an AmTimezone by the context; an absent
                        // key leaves Timezones at its initial value.
                        Timezones = context.DeserializeListOfObjects<AmTimezone>(ref reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }

                name = null;
                // Moves on to the next property or to the closing EndObject, which ends the loop.
                reader.Read();
            }
        } catch (Exception e) {
            context.RethrowException(e, GetTimezonesResponse_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        // The same JSON name and index 0 as in the _Def class are passed with the list.
        context.SerializeListOfObjectsProperty<AmTimezone>(writer, "timezones", GetTimezonesResponse_Def.Timezones_Index, Timezones);
        writer.WriteEndObject();
    }
}
