/*
 * Defines a request with four optional lists: domain GUIDs, domain names, AmMemberByGuid objects
 * and AmMemberByName objects. A _Def class gives these lists the indexes 0 to 3. Read fills them
 * from a JSON object through the context's list helpers: scalar lists use a per-item reader,
 * object lists are read by element type, and unknown properties are skipped. Write emits the four
 * lists in index order with the matching list serializer. Reduce collapses an instance with no
 * field set to NoValue.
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
    public static class GetFullEntityIdentificationsRequest_Def
    {
        public const string Name = "GetFullEntityIdentificationsRequest";

        public const int DomainsByGuid_Index = 0;
        public const string DomainsByGuid_JsonName = "domainsByGuid";

        public const int DomainsByName_Index = 1;
        public const string DomainsByName_JsonName = "domainsByName";

        public const int MembersByGuid_Index = 2;
        public const string MembersByGuid_JsonName = "membersByGuid";

        public const int MembersByName_Index = 3;
        public const string MembersByName_JsonName = "membersByName";

        /// <summary>
        /// Four entries. The same constants feed Write and the error alias, but Read's switch uses
        /// literal strings, so a rename must be made there too.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { DomainsByGuid_JsonName, DomainsByGuid_Index },
            { DomainsByName_JsonName, DomainsByName_Index },
            { MembersByGuid_JsonName, MembersByGuid_Index },
            { MembersByName_JsonName, MembersByName_Index },
        });
    }

    public class GetFullEntityIdentificationsRequest 
        : IStjSerializable
        , IReducible<GetFullEntityIdentificationsRequest>
    {
        #region Properties
        public virtual NullableStruct<List<Guid>> DomainsByGuid { get; set; }

        public virtual NullableStruct<List<string>> DomainsByName { get; set; }

        public virtual NullableStruct<List<AmMemberByGuid>> MembersByGuid { get; set; }

        public virtual NullableStruct<List<AmMemberByName>> MembersByName { get; set; }
        #endregion

        #region IReducible

        /// <summary>
        /// True when any one of the four list wrappers has a sub-value.
        /// </summary>
        public virtual bool HasAnySubValue =>
            DomainsByGuid.HasAnySubValue ||
            DomainsByName.HasAnySubValue ||
            MembersByGuid.HasAnySubValue ||
            MembersByName.HasAnySubValue;

        public virtual NullableStruct<GetFullEntityIdentificationsRequest> Reduce()
        {
            // Example: with only DomainsByName set, a new request is returned holding the Reduce
            // result of each of its four wrappers. With none set, the result is NoValue.
            return HasAnySubValue
                ? new GetFullEntityIdentificationsRequest
                {
                    DomainsByGuid = DomainsByGuid.Reduce(),
                    DomainsByName = DomainsByName.Reduce(),
                    MembersByGuid = MembersByGuid.Reduce(),
                    MembersByName = MembersByName.Reduce()
                }
                : NullableStruct<GetFullEntityIdentificationsRequest>.NoValue;
        }

        #endregion

        #region IStjSerializable

        public virtual string GetAlias()
        {
            return GetFullEntityIdentificationsRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetFullEntityIdentificationsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                // Precondition: the reader must already sit on the object's opening token.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    switch (propName)
                    {
                        case "domainsByGuid":
                            // Reads domain GUIDs as a JSON array, one item at a time with
                            // ReadGuid.
                            DomainsByGuid = context.DeserializeListOfScalars<Guid>(ref reader, StjScalarRW.ReadGuid);
                            break;

                        case "domainsByName":
                            DomainsByName = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                            break;

                        case "membersByGuid":
                            // Member entries are objects that the context deserializes as
                            // AmMemberByGuid items.
                            MembersByGuid = context.DeserializeListOfObjects<AmMemberByGuid>(ref reader);
                            break;

                        case "membersByName":
                            MembersByName = context.DeserializeListOfObjects<AmMemberByName>(ref reader);
                            break;

                        default:
                            // An unknown name is skipped with its whole value, so the reader stays
                            // aligned for the next property.
                            reader.Skip();
                            break;
                    }

                    // Cleared so that errors between properties are reported without a name.
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Hands the exception, the _Def alias and the property name to the context.
                context.RethrowException(ex, GetFullEntityIdentificationsRequest_Def.Name, propName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Writes in the order domainsByGuid, domainsByName, membersByGuid, membersByName,
            // matching indexes 0 to 3. Scalar lists pass a lambda that writes one item, while
            // object lists pass only the wrapper.
            writer.WriteStartObject();

            context.SerializeListOfScalarsProperty(writer, GetFullEntityIdentificationsRequest_Def.DomainsByGuid_JsonName, GetFullEntityIdentificationsRequest_Def.DomainsByGuid_Index,
                DomainsByGuid, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeListOfScalarsProperty(writer, GetFullEntityIdentificationsRequest_Def.DomainsByName_JsonName, GetFullEntityIdentificationsRequest_Def.DomainsByName_Index,
                DomainsByName, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeListOfObjectsProperty(writer, GetFullEntityIdentificationsRequest_Def.MembersByGuid_JsonName, GetFullEntityIdentificationsRequest_Def.MembersByGuid_Index,
                MembersByGuid);

            context.SerializeListOfObjectsProperty(writer, GetFullEntityIdentificationsRequest_Def.MembersByName_JsonName, GetFullEntityIdentificationsRequest_Def.MembersByName_Index,
                MembersByName);

            writer.WriteEndObject();
        }

        #endregion
    }
}
