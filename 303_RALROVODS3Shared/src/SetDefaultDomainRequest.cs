/*
 * Carries one optional Guid under the JSON key guid. Read takes it from the object and skips any
 * other key, Write hands it to SerializeProperty with a Guid-writing callback, and Reduce turns an
 * instance without that Guid into NoValue. SetDefaultDomainRequest_Def gives the key index 0.
 */
using System;
using System.Collections.Generic;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class SetDefaultDomainRequest : IStjSerializable, IReducible<SetDefaultDomainRequest> {
    // [GENERATED]
    public virtual NullableStruct<System.Guid> Guid { get; set; } = default; 
    /// <summary>
    /// The request is non-empty exactly when its single Guid reports a sub-value.
    /// </summary>
    public virtual bool HasAnySubValue => Guid.HasAnySubValue;
    public virtual NullableStruct<SetDefaultDomainRequest> Reduce() {
        if (HasAnySubValue) {
            // Returns a fresh request holding the reduced Guid, not this instance.
            return new SetDefaultDomainRequest {
                Guid = Guid.Reduce(),
            };
        } else {
            return NullableStruct<SetDefaultDomainRequest>.NoValue;
        }
    }
}
// Typical definition object
public static partial class SetDefaultDomainRequest_Def {
    public const string  Name = "SetDefaultDomainRequest"; 
    public const int Guid_Index  = 0;
    public const string Guid_JsonName = "guid";
    /// <summary>
    /// One entry, guid mapped to 0, matching the literal in Read's switch and in Write.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
            { "guid", Guid_Index },
    });
}
// Serializer methods
public partial class SetDefaultDomainRequest : IStjSerializable {
    public virtual string GetAlias() {
        return SetDefaultDomainRequest_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return SetDefaultDomainRequest_Def.Properties;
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
                    case "guid": 
                        // A repeated guid key overwrites the earlier value; a missing one leaves
                        // Guid at its default initial value.
                        Guid = context.DeserializeScalarGuid(ref reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }

                name = null;
                // Advances past the Guid's value token to the next key or EndObject.
                reader.Read();
            }
        } catch (Exception e) {
            // Any failure, including a non-object input, reaches the context with the type name
            // and the current key or null.
            context.RethrowException(e, SetDefaultDomainRequest_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        context.SerializeProperty<System.Guid>(writer, "guid", SetDefaultDomainRequest_Def.Guid_Index, Guid, (v) => { StjScalarRW.Write(writer, context, v);});
        writer.WriteEndObject();
    }
}
