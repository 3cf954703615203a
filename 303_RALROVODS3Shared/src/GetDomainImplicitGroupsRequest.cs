/*
 * Defines a two-field request, a domain GUID and a strictDomainRelation flag, with a _Def class of
 * constants giving the alias, the JSON names and the indexes 0 and 1. Read fills the fields from a
 * JSON object and ignores unknown names. Write emits both fields through the write context using
 * the _Def names and indexes. Reduce turns an instance with neither field set into NoValue.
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
    public static class GetDomainImplicitGroupsRequest_Def
    {
        public const string Name = "GetDomainImplicitGroupsRequest";

        public const int DomainGuid_Index = 0;
        public const string DomainGuid_JsonName = "domainGuid";

        public const int StrictDomainRelation_Index = 1;
        public const string StrictDomainRelation_JsonName = "strictDomainRelation";

        /// <summary>
        /// Holds two entries, domainGuid mapped to 0 and strictDomainRelation mapped to 1.
        /// GetDefinition hands out this one shared instance.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { DomainGuid_JsonName, DomainGuid_Index },
            { StrictDomainRelation_JsonName, StrictDomainRelation_Index },
        });
    }

    public class GetDomainImplicitGroupsRequest 
        : IStjSerializable
        , IReducible<GetDomainImplicitGroupsRequest>
    {
        #region Properties
        public virtual NullableStruct<Guid> DomainGuid { get; set; }

        public virtual NullableStruct<bool> StrictDomainRelation { get; set; }
        #endregion

        #region IReducible

        /// <summary>
        /// False only when both wrappers report no sub-value.
        /// </summary>
        public virtual bool HasAnySubValue =>
            DomainGuid.HasAnySubValue ||
            StrictDomainRelation.HasAnySubValue;

        public virtual NullableStruct<GetDomainImplicitGroupsRequest> Reduce()
        {
            // Example: with only StrictDomainRelation set, HasAnySubValue is true, so a new
            // request is returned holding DomainGuid.Reduce() and StrictDomainRelation.Reduce().
            return HasAnySubValue
                ? new GetDomainImplicitGroupsRequest
                {
                    DomainGuid = DomainGuid.Reduce(),
                    StrictDomainRelation = StrictDomainRelation.Reduce()
                }
                : NullableStruct<GetDomainImplicitGroupsRequest>.NoValue;
        }

        #endregion

        #region IStjSerializable

        public virtual string GetAlias()
        {
            return GetDomainImplicitGroupsRequest_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainImplicitGroupsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                // Precondition: the reader must already be on the object's opening token.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();
                // For an empty JSON object the loop runs zero times, and both fields keep whatever
                // values they already had.
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    // The labels repeat the _Def JsonName constants as literals, so renaming a
                    // property means changing both places.
                    switch (propName)
                    {
                        case "domainGuid":
                            DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;

                        case "strictDomainRelation":
                            StrictDomainRelation = context.DeserializeScalarBool(ref reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }

                    // Cleared so that a failure while advancing is reported without a property
                    // name.
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Passes the exception, the _Def alias and the property name, or null between
                // values, to the context.
                context.RethrowException(ex, GetDomainImplicitGroupsRequest_Def.Name, propName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Each call passes the name, the index, the wrapper and a lambda that writes the raw
            // scalar when the context needs it.
            context.SerializeProperty(writer, GetDomainImplicitGroupsRequest_Def.DomainGuid_JsonName, GetDomainImplicitGroupsRequest_Def.DomainGuid_Index,
                DomainGuid, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeProperty(writer, GetDomainImplicitGroupsRequest_Def.StrictDomainRelation_JsonName, GetDomainImplicitGroupsRequest_Def.StrictDomainRelation_Index,
                StrictDomainRelation, v => { StjScalarRW.Write(writer, context, v); });

            writer.WriteEndObject();
        }

        #endregion
    }
}
