/*
 * Represents a response with no fields: Read consumes any JSON object while ignoring its keys,
 * Write always emits {}, and Reduce always gives NoValue.
 */
using System;
using System.Collections.Generic;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class SetDefaultDomainResponse : IStjSerializable, IReducible<SetDefaultDomainResponse> {
    /// <summary>
    /// No properties exist, so this is constant false and Reduce always takes the NoValue branch.
    /// </summary>
    public virtual bool HasAnySubValue => false;
    public virtual NullableStruct<SetDefaultDomainResponse> Reduce() {
        if (HasAnySubValue) {
            return new SetDefaultDomainResponse {
            };
        } else {
            return NullableStruct<SetDefaultDomainResponse>.NoValue;
        }
    }
}
// Typical definition object
public static partial class SetDefaultDomainResponse_Def {
    public const string  Name = "SetDefaultDomainResponse"; 
    /// <summary>
    /// Empty map shared by every instance through GetDefinition.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
    });
}
// Serializer methods
public partial class SetDefaultDomainResponse : IStjSerializable {
    public virtual string GetAlias() {
        return SetDefaultDomainResponse_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return SetDefaultDomainResponse_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
        string? name = null;
        try {
            if (reader.TokenType != JsonTokenType.StartObject) {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }
            reader.Read();
            // For {} the Read above already lands on EndObject and the loop body never runs.
            while (reader.TokenType == JsonTokenType.PropertyName) {
                name = reader.GetString();
                reader.Read();

                switch (name) {
                    default:
                        // Every key falls here, and Skip drops its value, nested structures
                        // included.
                        reader.Skip();
                        break;
                }

                name = null;
                reader.Read();
            }
        } catch (Exception e) {
            // The type name identifies this response to the context; the property name is the key
            // being skipped, or null outside a key.
            context.RethrowException(e, SetDefaultDomainResponse_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        writer.WriteEndObject();
    }
}
