/*
 * Represents a request body with no fields. Any JSON object is accepted and its contents
 * discarded, Write always emits {}, and Reduce always returns NoValue, so an instance never
 * survives reduction.
 */
using System;
using System.Collections.Generic;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class ProlongateTokenValidityRequest : IStjSerializable, IReducible<ProlongateTokenValidityRequest> {
    /// <summary>
    /// Constant false: there are no properties to hold a sub-value.
    /// </summary>
    public virtual bool HasAnySubValue => false;
    public virtual NullableStruct<ProlongateTokenValidityRequest> Reduce() {
        if (HasAnySubValue) {
            return new ProlongateTokenValidityRequest {
            };
        } else {
            return NullableStruct<ProlongateTokenValidityRequest>.NoValue;
        }
    }
}
// Typical definition object
public static partial class ProlongateTokenValidityRequest_Def {
    public const string  Name = "ProlongateTokenValidityRequest"; 
    /// <summary>
    /// No entries, matching the lack of properties; GetDefinition returns this shared read-only
    /// map.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
    });
}
// Serializer methods
public partial class ProlongateTokenValidityRequest : IStjSerializable {
    public virtual string GetAlias() {
        return ProlongateTokenValidityRequest_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return ProlongateTokenValidityRequest_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
        string? name = null;
        try {
            // Arrays, strings and other non-object tokens are refused before any property is read,
            // so the error carries no property name.
            if (reader.TokenType != JsonTokenType.StartObject) {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }
            reader.Read();
            while (reader.TokenType == JsonTokenType.PropertyName) {
                name = reader.GetString();
                reader.Read();

                switch (name) {
                    default:
                        // The only branch: every key, whatever its value, is skipped.
                        reader.Skip();
                        break;
                }

                name = null;
                reader.Read();
            }
        } catch (Exception e) {
            context.RethrowException(e, ProlongateTokenValidityRequest_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        // Writes nothing between the braces, so the output never depends on the instance.
        writer.WriteStartObject();
        writer.WriteEndObject();
    }
}
