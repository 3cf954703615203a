/*
 * Holds an optional token string and an optional validity period as a TimeSpan?, read from and
 * written to a JSON object with keys token and tokenValidFor. Read assigns only the keys present,
 * Write hands token then tokenValidFor to SerializeProperty, and Reduce discards the whole
 * response when neither property has a sub-value. ProlongateTokenValidityResponse_Def gives them
 * indexes 0 and 1.
 */
using System;
using System.Collections.Generic;
using RALROVO.DS3.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared; 
public partial class ProlongateTokenValidityResponse : IStjSerializable, IReducible<ProlongateTokenValidityResponse> {
    // [GENERATED]
    public virtual NullableStruct<string> Token { get; set; } = null; 
    // [GENERATED]
    public virtual NullableStruct<TimeSpan?> TokenValidFor { get; set; } = null; 
    /// <summary>
    /// Either the token or the validity period alone keeps the response from reducing to NoValue.
    /// </summary>
    public virtual bool HasAnySubValue => Token.HasAnySubValue || TokenValidFor.HasAnySubValue;
    public virtual NullableStruct<ProlongateTokenValidityResponse> Reduce() {
        if (HasAnySubValue) {
            // For example, a response with only Token set reduces to a new response with
            // Token.Reduce() and the reduction of the still empty TokenValidFor.
            return new ProlongateTokenValidityResponse {
                Token = Token.Reduce(),
                TokenValidFor = TokenValidFor.Reduce(),
            };
        } else {
            return NullableStruct<ProlongateTokenValidityResponse>.NoValue;
        }
    }
}
// Typical definition object
public static partial class ProlongateTokenValidityResponse_Def {
    public const string  Name = "ProlongateTokenValidityResponse"; 
    public const int Token_Index  = 0;
    public const string Token_JsonName = "token";
    public const int TokenValidFor_Index  = 1;
    public const string TokenValidFor_JsonName = "tokenValidFor";
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
            { "token", Token_Index },
            { "tokenValidFor", TokenValidFor_Index },
    });
}
// Serializer methods
public partial class ProlongateTokenValidityResponse : IStjSerializable {
    public virtual string GetAlias() {
        return ProlongateTokenValidityResponse_Def.Name;
    }

    public virtual ReadOnlyDictionary<string,int> GetDefinition() {
        return ProlongateTokenValidityResponse_Def.Properties;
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
                    case "token": 
                        // Scalars here come from typed context readers, one for nullable strings
                        // and one for nullable TimeSpans.
                        Token = context.DeserializeScalarStringNullable(ref reader);
                        break;
					case "tokenValidFor": 
                        TokenValidFor = context.DeserializeScalarTimeSpanNullable(ref reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }

                name = null;
                // Moves from the scalar value just read to the next key or the closing EndObject.
                reader.Read();
            }
        } catch (Exception e) {
            // The name passed here is the key whose value was being read when the exception was
            // thrown, or null if it happened between properties.
            context.RethrowException(e, ProlongateTokenValidityResponse_Def.Name, name);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context) {
        writer.WriteStartObject();
        // Both properties use SerializeProperty with a callback that writes one value through the
        // matching StjScalarRW.Write overload, for string here and TimeSpan? below.
        context.SerializeProperty<string>(writer, "token", ProlongateTokenValidityResponse_Def.Token_Index, Token, (v) => { StjScalarRW.Write(writer, context, v);});
        context.SerializeProperty<TimeSpan?>(writer, "tokenValidFor", ProlongateTokenValidityResponse_Def.TokenValidFor_Index, TokenValidFor, (v) => { StjScalarRW.Write(writer, context, v);});
        writer.WriteEndObject();
    }
}
