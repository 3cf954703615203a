/*
 * Defines a request of six optional fields: lists of AmMemberByGuid and AmMemberByName objects, a
 * GroupsByRegex string, lists of domain GUIDs and of domain names, and an omitGroupsWithoutUsers
 * flag. The _Def class gives these fields the alias, their JSON names and the indexes 0 to 5. Read
 * sends each JSON property to the matching context helper: object lists by element type, scalar
 * lists with a per-item reader, and single scalars directly. Unknown names are skipped. Write
 * mirrors that split field by field in index order, and Reduce returns NoValue when all six fields
 * are empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Service.Shared.Rest.V3;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Core.Extensions;

namespace RALROVO.DS3.Shared
{
    public static class GetExpandedMembershipRequest_Def
    {
        public const string Name = "GetExpandedMembershipRequest";

        public const int MembersByGuid_Index = 0;
        public const string MembersByGuid_JsonName = "membersByGuid";

        public const int MembersByName_Index = 1;
        public const string MembersByName_JsonName = "membersByName";

        public const int GroupsByRegex_Index = 2;
        public const string GroupsByRegex_JsonName = "groupsByRegex";

        public const int GroupsByRegexDomainsByGuid_Index = 3;
        public const string GroupsByRegexDomainsByGuid_JsonName = "groupsByRegexDomainsByGuid";

        public const int GroupsByRegexDomainsByName_Index = 4;
        public const string GroupsByRegexDomainsByName_JsonName = "groupsByRegexDomainsByName";

        public const int OmitGroupsWithoutUsers_Index = 5;
        public const string OmitGroupsWithoutUsers_JsonName = "omitGroupsWithoutUsers";

        /// <summary>
        /// Six entries in index order. GetDefinition returns this table, so each name and index
        /// here must match what Write passes for that field.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { MembersByGuid_JsonName, MembersByGuid_Index },
            { MembersByName_JsonName, MembersByName_Index },
            { GroupsByRegex_JsonName, GroupsByRegex_Index },
            { GroupsByRegexDomainsByGuid_JsonName, GroupsByRegexDomainsByGuid_Index },
            { GroupsByRegexDomainsByName_JsonName, GroupsByRegexDomainsByName_Index },
            { OmitGroupsWithoutUsers_JsonName, OmitGroupsWithoutUsers_Index },
        });
    }

    public class GetExpandedMembershipRequest 
        : IStjSerializable
        , IReducible<GetExpandedMembershipRequest>
    {
        #region Properties
        public virtual NullableStruct<List<AmMemberByGuid>> MembersByGuid { get; set; }

        public virtual NullableStruct<List<AmMemberByName>> MembersByName { get; set; }

        public virtual NullableStruct<string> GroupsByRegex { get; set; }

        public virtual NullableStruct<List<Guid>> GroupsByRegexDomainsByGuid { get; set; }

        public virtual NullableStruct<List<string>> GroupsByRegexDomainsByName { get; set; }

        public virtual NullableStruct<bool> OmitGroupsWithoutUsers { get; set; }
        #endregion

        #region IReducible

        /// <summary>
        /// Any one of the six wrappers having a sub-value makes the whole request count as set.
        /// </summary>
        public virtual bool HasAnySubValue =>
            MembersByGuid.HasAnySubValue ||
            MembersByName.HasAnySubValue ||
            GroupsByRegex.HasAnySubValue ||
            GroupsByRegexDomainsByGuid.HasAnySubValue ||
            GroupsByRegexDomainsByName.HasAnySubValue ||
            OmitGroupsWithoutUsers.HasAnySubValue;

        public virtual NullableStruct<GetExpandedMembershipRequest> Reduce()
        {
            // Example: with only OmitGroupsWithoutUsers set, a new request is returned holding
            // that flag's Reduce result, and each of the other five fields holds its own unset
            // wrapper's Reduce result.
            return HasAnySubValue
                ? new GetExpandedMembershipRequest
                {
                    MembersByGuid = MembersByGuid.Reduce(),
                    MembersByName = MembersByName.Reduce(),
                    GroupsByRegex = GroupsByRegex.Reduce(),
                    GroupsByRegexDomainsByGuid = GroupsByRegexDomainsByGuid.Reduce(),
                    GroupsByRegexDomainsByName = GroupsByRegexDomainsByName.Reduce(),
                    OmitGroupsWithoutUsers = OmitGroupsWithoutUsers.Reduce()
                }
                : NullableStruct<GetExpandedMembershipRequest>.NoValue;
        }

        #endregion

        #region IStjSerializable

        public virtual string GetAlias()
        {
            return GetExpandedMembershipRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetExpandedMembershipRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                // Precondition: the reader must already sit on the object's opening token. Any
                // other token throws into the catch.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    // The labels are literal copies of the _Def JsonName constants. A rename in
                    // _Def that is not repeated here makes Read skip that property.
                    switch (propName)
                    {
                        case "membersByGuid":
                            // The context builds each AmMemberByGuid element itself, starting from
                            // the value token the reader is on.
                            MembersByGuid = context.DeserializeListOfObjects<AmMemberByGuid>(ref reader);
                            break;

                        case "membersByName":
                            MembersByName = context.DeserializeListOfObjects<AmMemberByName>(ref reader);
                            break;

                        case "groupsByRegex":
                            GroupsByRegex = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case "groupsByRegexDomainsByGuid":
                            // Scalar lists take a delegate that reads one item: ReadGuid here, and
                            // ReadStringNullable for the names list below.
                            GroupsByRegexDomainsByGuid = context.DeserializeListOfScalars<Guid>(ref reader, StjScalarRW.ReadGuid);
                            break;

                        case "groupsByRegexDomainsByName":
                            GroupsByRegexDomainsByName = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                            break;

                        case "omitGroupsWithoutUsers":
                            OmitGroupsWithoutUsers = context.DeserializeScalarBool(ref reader);
                            break;

                        default:
                            // Unknown names are skipped along with their whole value, so extra
                            // input fields do not fail the read.
                            reader.Skip();
                            break;
                    }

                    // Reset so that a failure on the next token is not attributed to this
                    // property.
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Reports the failure with the _Def alias and the property being read, or null
                // between values.
                context.RethrowException(ex, GetExpandedMembershipRequest_Def.Name, propName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // The serializer matches the reader for each field. List-of-objects helpers take only
            // the wrapper, list-of-scalars helpers take a lambda for one item, and scalar
            // properties take a lambda for the value.
            writer.WriteStartObject();

            context.SerializeListOfObjectsProperty(writer, GetExpandedMembershipRequest_Def.MembersByGuid_JsonName, GetExpandedMembershipRequest_Def.MembersByGuid_Index,
                MembersByGuid);

            context.SerializeListOfObjectsProperty(writer, GetExpandedMembershipRequest_Def.MembersByName_JsonName, GetExpandedMembershipRequest_Def.MembersByName_Index,
                MembersByName);

            context.SerializeProperty(writer, GetExpandedMembershipRequest_Def.GroupsByRegex_JsonName, GetExpandedMembershipRequest_Def.GroupsByRegex_Index,
                GroupsByRegex, v => { StjScalarRW.Write(writer, context, v); });

            // Here the lambda receives one Guid per list element. For the names list below it
            // receives one string each time.
            context.SerializeListOfScalarsProperty(writer, GetExpandedMembershipRequest_Def.GroupsByRegexDomainsByGuid_JsonName, GetExpandedMembershipRequest_Def.GroupsByRegexDomainsByGuid_Index,
                GroupsByRegexDomainsByGuid, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeListOfScalarsProperty(writer, GetExpandedMembershipRequest_Def.GroupsByRegexDomainsByName_JsonName, GetExpandedMembershipRequest_Def.GroupsByRegexDomainsByName_Index,
                GroupsByRegexDomainsByName, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeProperty(writer, GetExpandedMembershipRequest_Def.OmitGroupsWithoutUsers_JsonName, GetExpandedMembershipRequest_Def.OmitGroupsWithoutUsers_Index,
                OmitGroupsWithoutUsers, v => { StjScalarRW.Write(writer, context, v); });

            writer.WriteEndObject();
        }

        #endregion
    }
}
