/*
 * Converts a phase-one domain registration request to and from JSON. The request holds a parent
 * domain Guid, a domain name and an AmDomainAdminForRegistrationPhase1 admin.
 * RegisterDomainPhase1Request_Def fixes the JSON names and the indices 0 to 2. Read dispatches on
 * those names, and Write emits the fields in the same order. Scalars go through typed context
 * readers and StjScalarRW writers, while the admin object takes the context's object path in both
 * directions.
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
    /// <summary>Def aka JsonName lookup for type RegisterDomainPhase1Request</summary>
    public static class RegisterDomainPhase1Request_Def
    {
        /// <summary>
        /// Holds the same text as GetAlias's literal, but the two are separate strings, so a rename
        /// must change both.
        /// </summary>
        public const string Name = "RegisterDomainPhase1Request";
        public const int ParentDomainGuid_Index = 0; public const string ParentDomainGuid_JsonName = "parentDomainGuid";
        public const int DomainName_Index = 1; public const string DomainName_JsonName = "domainName";
        public const int AdminUser_Index = 2; public const string AdminUser_JsonName = "adminUser";
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"parentDomainGuid", 0}
            ,
            {"domainName", 1}
            ,
            {"adminUser", 2}
        });
    }

    public class RegisterDomainPhase1Request
        : IStjSerializable
    {
        public virtual NullableStruct<Guid> ParentDomainGuid { get; set; }
        public virtual NullableStruct<string> DomainName { get; set; }
        public virtual NullableStruct<AmDomainAdminForRegistrationPhase1> AdminUser { get; set; }

        #region Constructors
        public RegisterDomainPhase1Request()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RegisterDomainPhase1Request";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RegisterDomainPhase1Request_Def.Properties;
        }
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Set before each value is parsed, so a failure inside, say, the parentDomainGuid
            // value is reported against that name. It is reset after the value, so later failures
            // carry null.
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
                        // Each case pairs a field with the context reader for its type: Guid,
                        // string, or nested object. Write pairs the same field with the matching
                        // writer, so changing a field's type means changing both places.
                        case RegisterDomainPhase1Request_Def.ParentDomainGuid_JsonName: ParentDomainGuid = context.DeserializeScalarGuid(ref reader); break;
                        case RegisterDomainPhase1Request_Def.DomainName_JsonName: DomainName = context.DeserializeScalarStringNullable(ref reader); break;
                        case RegisterDomainPhase1Request_Def.AdminUser_JsonName: AdminUser = context.DeserializeObject<AmDomainAdminForRegistrationPhase1>(ref reader); break;
                        // Names matching no case, such as "DomainName" with a capital D, are
                        // skipped together with their whole value, nested objects and arrays
                        // included.
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "RegisterDomainPhase1Request", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The scalar fields hand the context a lambda that writes the value through
            // StjScalarRW. The admin object goes through SerializeObjectProperty instead. The
            // order of these calls is the order of the fields in the output.
            context.SerializeProperty(writer, RegisterDomainPhase1Request_Def.ParentDomainGuid_JsonName, RegisterDomainPhase1Request_Def.ParentDomainGuid_Index, ParentDomainGuid, (v) => { StjScalarRW.Write(writer, context, v);});
            context.SerializeProperty(writer, RegisterDomainPhase1Request_Def.DomainName_JsonName, RegisterDomainPhase1Request_Def.DomainName_Index, DomainName, (v) => { StjScalarRW.Write(writer, context, v);});
            context.SerializeObjectProperty(writer, RegisterDomainPhase1Request_Def.AdminUser_JsonName, RegisterDomainPhase1Request_Def.AdminUser_Index, AdminUser);
            writer.WriteEndObject();
        }
    }
}
