/*
 * Converts a phase-two domain registration request to and from JSON. The request holds a code
 * string and an AmDomainAdminForRegistrationPhase2 admin object. RegisterDomainPhase2Request_Def
 * holds the JSON names and the indices 0 and 1. Read matches incoming names against them, and
 * Write emits the fields in index order. The admin type here is the phase-two type, so the
 * adminUser value is read with a different type than in the phase-one request.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    /// <summary>Def aka JsonName lookup for type RegisterDomainPhase2Request</summary>
    public static class RegisterDomainPhase2Request_Def
    {
        public const string Name = "RegisterDomainPhase2Request";
        public const int Code_Index = 0; public const string Code_JsonName = "code";
        public const int AdminUser_Index = 1; public const string AdminUser_JsonName = "adminUser";
        /// <summary>
        /// Keys repeat Code_JsonName and AdminUser_JsonName as literals, paired with their index
        /// constants.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"code", 0}
            ,
            {"adminUser", 1}
        });
    }

    public class RegisterDomainPhase2Request
        : IStjSerializable
    {
        public virtual NullableStruct<string> Code { get; set; }
        public virtual NullableStruct<AmDomainAdminForRegistrationPhase2> AdminUser { get; set; }

        #region Constructors
        public RegisterDomainPhase2Request()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RegisterDomainPhase2Request";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RegisterDomainPhase2Request_Def.Properties;
        }
        /// <summary>
        /// Throws a JsonException unless the reader is on StartObject. The loop then runs only
        /// while a property name is current, so {} ends at once and leaves Code and AdminUser
        /// unchanged.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string? currentPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    currentPropertyName = reader.GetString()!;
                    reader.Read();
                    switch (currentPropertyName)
                    {
                        case RegisterDomainPhase2Request_Def.Code_JsonName: Code = context.DeserializeScalarStringNullable(ref reader); break;
                        case RegisterDomainPhase2Request_Def.AdminUser_JsonName: AdminUser = context.DeserializeObject<AmDomainAdminForRegistrationPhase2>(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    // After a scalar read, a Skip or a nested object read, the reader sits on the
                    // value's last token. This step moves it to the next name or to EndObject.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "RegisterDomainPhase2Request", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty(writer, RegisterDomainPhase2Request_Def.Code_JsonName, RegisterDomainPhase2Request_Def.Code_Index, Code, (v) => { StjScalarRW.Write(writer, context, v);});
            context.SerializeObjectProperty(writer, RegisterDomainPhase2Request_Def.AdminUser_JsonName, RegisterDomainPhase2Request_Def.AdminUser_Index, AdminUser);
            writer.WriteEndObject();
        }
    }
}
