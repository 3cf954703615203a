/*
 * Carries two optional lists, one of domain identifications and one of extended member
 * identifications, and moves them to and from JSON through System.Text.Json's Utf8JsonReader and
 * Utf8JsonWriter. The _Def class supplies the type name and each property's JSON name and index,
 * which GetAlias, GetDefinition and Write draw on. Read fills the properties from the tokens it
 * finds, Write passes domains then members to the context's list helpers, and Reduce turns an
 * instance with no sub-values into NoValue.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class GetFullEntityIdentificationsResponse : IStjSerializable, IReducible<GetFullEntityIdentificationsResponse> {
    // [GENERATED]
    public virtual NullableStruct<List<AmDomainIdentification>> Domains { get; set; } = null; 
    // [GENERATED]
    public virtual NullableStruct<List<AmExtendedMemberIdentification>> Members { get; set; } = null; 
    /// <summary>
    /// True as soon as either list reports a sub-value; Reduce bases its whole result on this.
    /// </summary>
    public virtual bool HasAnySubValue => Domains.HasAnySubValue || Members.HasAnySubValue;
    public virtual NullableStruct<GetFullEntityIdentificationsResponse> Reduce() {
        if (HasAnySubValue) {
            // Returns a new instance built from the reduced lists; this instance is left as it
            // was.
            return new GetFullEntityIdentificationsResponse {
                Domains = Domains.Reduce(),
                Members = Members.Reduce(),
            };
        } else {
            return NullableStruct<GetFullEntityIdentificationsResponse>.NoValue;
        }
    }
}
// Typical definition object
public static partial class GetFullEntityIdentificationsResponse_Def {
    public const string  Name = "GetFullEntityIdentificationsResponse"; 
    public const int Domains_Index  = 0;
    public const string Domains_JsonName = "domains";
    public const int Members_Index  = 1;
    public const string Members_JsonName = "members";
    /// <summary>
    /// Keys repeat the literals that Read's switch and Write's calls use directly, so a renamed
    /// JSON property has to change in all three places.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
            { "domains", Domains_Index },
            { "members", Members_Index },
    });
}
// Serializer methods
public partial class GetFullEntityIdentificationsResponse : IStjSerializable {
    public virtual string GetAlias() {
        return GetFullEntityIdentificationsResponse_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return GetFullEntityIdentificationsResponse_Def.Properties;
    }

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
        string? name = null;
        try {
            if (reader.TokenType != JsonTokenType.StartObject) {
                throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
            }
            reader.Read();
            // Loops over properties until a non-property token, normally the object's EndObject,
            // so the reader is left on this object's last token for the caller.
            while (reader.TokenType == JsonTokenType.PropertyName) {
                name = reader.GetString();
                reader.Read();

                switch (name) {
                    case "domains": 
                        Domains = context.DeserializeListOfObjects<AmDomainIdentification>(ref reader);
                        break;
					case "members": 
                        Members = context.DeserializeListOfObjects<AmExtendedMemberIdentification>(ref reader);
                        break;
                    default:
                        // Unknown property names are skipped together with their whole value, so
                        // extra fields don't break the read.
                        reader.Skip();
                        break;
                }

                // Reset so that a failure in the next Read is reported without a stale property
                // name.
                name = null;
                reader.Read();
            }
        } catch (Exception e) {
            context.RethrowException(e, GetFullEntityIdentificationsResponse_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        context.SerializeListOfObjectsProperty<AmDomainIdentification>(writer, "domains", GetFullEntityIdentificationsResponse_Def.Domains_Index, Domains);
        context.SerializeListOfObjectsProperty<AmExtendedMemberIdentification>(writer, "members", GetFullEntityIdentificationsResponse_Def.Members_Index, Members);
        writer.WriteEndObject();
    }
}
