/*
 * Converts a request to remove a member from a domain to and from JSON. The request holds the
 * member's AmMemberType, the member Guid and the domain Guid. RemoveMemberFromDomainRequest_Def
 * supplies the JSON names and the indices 0 to 2. Read dispatches on the names, and Write emits
 * the three fields in that order. The enum goes through StjScalarRW.WriteEnum and the Guids
 * through StjScalarRW.Write.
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
    /// <summary>Def aka JsonName lookup for type RemoveMemberFromDomainRequest</summary>
    public static class RemoveMemberFromDomainRequest_Def
    {
        public const string Name = "RemoveMemberFromDomainRequest";
        public const int MemberType_Index = 0; public const string MemberType_JsonName = "memberType";
        public const int MemberGuid_Index = 1; public const string MemberGuid_JsonName = "memberGuid";
        public const int DomainGuid_Index = 2; public const string DomainGuid_JsonName = "domainGuid";
        /// <summary>
        /// Values 0 to 2 repeat the _Index constants, and the keys repeat the _JsonName constants.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"memberType", 0}
            ,
            {"memberGuid", 1}
            ,
            {"domainGuid", 2}
        });
    }

    public class RemoveMemberFromDomainRequest
        : IStjSerializable
    {
        public virtual NullableStruct<AmMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> DomainGuid { get; set; }

        #region Constructors
        public RemoveMemberFromDomainRequest()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RemoveMemberFromDomainRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RemoveMemberFromDomainRequest_Def.Properties;
        }
        /// <summary>
        /// Both Guid fields use the same reader, so only the JSON name tells them apart:
        /// {"domainGuid":g} fills DomainGuid and leaves MemberGuid unchanged.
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
                        // The enum is read with DeserializeScalarEnum and written with
                        // StjScalarRW.WriteEnum, so changing MemberType's type means updating both
                        // calls.
                        case RemoveMemberFromDomainRequest_Def.MemberType_JsonName: MemberType = context.DeserializeScalarEnum<AmMemberType>(ref reader); break;
                        case RemoveMemberFromDomainRequest_Def.MemberGuid_JsonName: MemberGuid = context.DeserializeScalarGuid(ref reader); break;
                        case RemoveMemberFromDomainRequest_Def.DomainGuid_JsonName: DomainGuid = context.DeserializeScalarGuid(ref reader); break;
                        // Names matching no case, including differently cased ones such as
                        // "MemberGuid", are skipped with their whole value.
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // The context receives the alias and the property whose value was being read, or
                // null outside a value.
                context.RethrowException(ex, "RemoveMemberFromDomainRequest", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The enum uses WriteEnum while the Guids use Write. The order of these calls is the
            // order of the fields in the output.
            context.SerializeProperty(writer, RemoveMemberFromDomainRequest_Def.MemberType_JsonName, RemoveMemberFromDomainRequest_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum(writer, context, v);});
            context.SerializeProperty(writer, RemoveMemberFromDomainRequest_Def.MemberGuid_JsonName, RemoveMemberFromDomainRequest_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v);});
            context.SerializeProperty(writer, RemoveMemberFromDomainRequest_Def.DomainGuid_JsonName, RemoveMemberFromDomainRequest_Def.DomainGuid_Index, DomainGuid, (v) => { StjScalarRW.Write(writer, context, v);});
            writer.WriteEndObject();
        }
    }
}
