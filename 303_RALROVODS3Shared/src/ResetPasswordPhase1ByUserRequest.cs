/*
 * Serializes ResetPasswordPhase1ByUserRequest, a domain name and a login given as strings, to and
 * from a JSON object. Read walks the object's properties, reading "domainName" and "login" with
 * context.DeserializeScalarStringNullable and skipping anything else. Write emits both through
 * context.SerializeProperty with the names and indexes from ResetPasswordPhase1ByUserRequest_Def.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
        public static class ResetPasswordPhase1ByUserRequest_Def
        {
            public const string Name = "ResetPasswordPhase1ByUserRequest";
            public const int DomainName_Index = 0;
            public const string DomainName_JsonName = "domainName";
            public const int Login_Index = 1;
            public const string Login_JsonName = "login";
            /// <summary>
            /// Built from the index constants, so renumbering them changes both this table and what
            /// Write passes. The string keys, though, are literals that must stay equal to the
            /// _JsonName constants.
            /// </summary>
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                { "domainName", DomainName_Index },
                { "login", Login_Index }
            });
        }

    public class ResetPasswordPhase1ByUserRequest : IStjSerializable
    {
        public virtual NullableStruct<String> DomainName { get; set; }
        public virtual NullableStruct<String> Login { get; set; }

        public ResetPasswordPhase1ByUserRequest()
        {
        }


        public virtual String GetAlias()
        {
            return "ResetPasswordPhase1ByUserRequest";
        }

        public virtual ReadOnlyDictionary<String, int> GetDefinition()
        {
            return ResetPasswordPhase1ByUserRequest_Def.Properties;
        }


        /// <summary>
        /// The reader must stand on StartObject. On return it stands on the token that ended the
        /// loop, normally the object's EndObject, so the caller can continue from there.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string currProp = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType));
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    // Recorded before the value is read, so a failure while reading it reaches
                    // RethrowException along with the property's name.
                    currProp = reader.GetString();
                    reader.Read();

                    switch (currProp)
                    {
                        case ResetPasswordPhase1ByUserRequest_Def.DomainName_JsonName:
                            this.DomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case ResetPasswordPhase1ByUserRequest_Def.Login_JsonName:
                            this.Login = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    currProp = null;

                    // Advances past the value just consumed. A missing property leaves its field
                    // untouched, and a repeated one overwrites it.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "ResetPasswordPhase1ByUserRequest", currProp);
            }
        }


        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Both fields are strings, so each lambda resolves to the String overload of
            // StjScalarRW.Write.
            context.SerializeProperty<String>(writer, ResetPasswordPhase1ByUserRequest_Def.DomainName_JsonName, ResetPasswordPhase1ByUserRequest_Def.DomainName_Index, this.DomainName, (v) => StjScalarRW.Write(writer, context, v));
            context.SerializeProperty<String>(writer, ResetPasswordPhase1ByUserRequest_Def.Login_JsonName, ResetPasswordPhase1ByUserRequest_Def.Login_Index, this.Login, (v) => StjScalarRW.Write(writer, context, v));
            writer.WriteEndObject();
        }
    }
}
