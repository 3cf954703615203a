/*
 * Converts a request to remove a member from a group to and from JSON. The request holds the
 * member's AmMemberType, its Guid and the parent group's Guid. It has the same shape as the domain
 * removal request, except that the third field is "parentGroupGuid" instead of "domainGuid".
 * RemoveMemberFromGroupRequest_Def holds the names and the indices 0 to 2. Read picks a typed
 * context reader per name, and Write emits the fields in index order.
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
    /// <summary>Def aka JsonName lookup for type RemoveMemberFromGroupRequest</summary>
    public static class RemoveMemberFromGroupRequest_Def
    {
        public const string Name = "RemoveMemberFromGroupRequest";
        public const int MemberType_Index = 0; public const string MemberType_JsonName = "memberType";
        public const int MemberGuid_Index = 1; public const string MemberGuid_JsonName = "memberGuid";
        public const int ParentGroupGuid_Index = 2; public const string ParentGroupGuid_JsonName = "parentGroupGuid";
        /// <summary>
        /// Literals repeat the _JsonName constants with their indices; GetDefinition returns this
        /// instance.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> {
            {"memberType", 0}
            ,
            {"memberGuid", 1}
            ,
            {"parentGroupGuid", 2}
        });
    }

    public class RemoveMemberFromGroupRequest
        : IStjSerializable
    {
        public virtual NullableStruct<AmMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> ParentGroupGuid { get; set; }

        #region Constructors
        public RemoveMemberFromGroupRequest()
        {
        }
        #endregion

        public virtual string GetAlias()
        {
            return "RemoveMemberFromGroupRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return RemoveMemberFromGroupRequest_Def.Properties;
        }
        /// <summary>
        /// Requires StartObject and normally ends on EndObject. Sending "domainGuid" instead of
        /// "parentGroupGuid" matches no case, so that value is skipped and ParentGroupGuid keeps
        /// its prior value.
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
                    // The null-forgiving operator relies on the current token being a
                    // PropertyName, whose GetString result is a string.
                    currentPropertyName = reader.GetString()!;
                    reader.Read();
                    switch (currentPropertyName)
                    {
                        case RemoveMemberFromGroupRequest_Def.MemberType_JsonName: MemberType = context.DeserializeScalarEnum<AmMemberType>(ref reader); break;
                        case RemoveMemberFromGroupRequest_Def.MemberGuid_JsonName: MemberGuid = context.DeserializeScalarGuid(ref reader); break;
                        case RemoveMemberFromGroupRequest_Def.ParentGroupGuid_JsonName: ParentGroupGuid = context.DeserializeScalarGuid(ref reader); break;
                        default: reader.Skip(); break;
                    }
                    currentPropertyName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // The alias and the property being read, or null between properties, go to the
                // context with the exception.
                context.RethrowException(ex, "RemoveMemberFromGroupRequest", currentPropertyName);
            }
        }
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // MemberType goes through WriteEnum and the two Guids through Write. Keeping the calls
            // in index order keeps the output aligned with the dictionary.
            context.SerializeProperty(writer, RemoveMemberFromGroupRequest_Def.MemberType_JsonName, RemoveMemberFromGroupRequest_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum(writer, context, v);});
            context.SerializeProperty(writer, RemoveMemberFromGroupRequest_Def.MemberGuid_JsonName, RemoveMemberFromGroupRequest_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v);});
            context.SerializeProperty(writer, RemoveMemberFromGroupRequest_Def.ParentGroupGuid_JsonName, RemoveMemberFromGroupRequest_Def.ParentGroupGuid_Index, ParentGroupGuid, (v) => { StjScalarRW.Write(writer, context, v);});
            writer.WriteEndObject();
        }
    }
}
