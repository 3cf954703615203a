/*
 * Defines a response carrying a domain GUID and name, a dictionary from string keys to
 * AmAppPermissionsRecord, and a list of AmUserWithAllPerms. The static _Def class holds the alias,
 * each property's JSON name and index, and a read-only table mapping names to indexes. The
 * response class uses these constants in GetAlias, GetDefinition, Read's error reports and Write.
 * Read walks one JSON object and passes the two collections to the context's object deserializers.
 * Write emits the four properties in index order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Service.Shared.Rest.V3;
using System.Collections.ObjectModel;
using RALROVO.Service.Shared.SerializationStj;
using System.Text.Json;
using RALROVO.Core.Extensions;

namespace RALROVO.DS3.Shared
{
    public static class GetAppPermissionsToDomainResponse_Def
    {
        public const string Name = "GetAppPermissionsToDomainResponse";

        public const int DomainGuid_Index = 0;
        public const string DomainGuid_JsonName = "domainGuid";

        public const int DomainName_Index = 1;
        public const string DomainName_JsonName = "domainName";

        public const int Perms_Index = 2;
        public const string Perms_JsonName = "perms";

        public const int Users_Index = 3;
        public const string Users_JsonName = "users";

        /// <summary>
        /// Maps each JSON name to its index. The table is built once at type initialization, so a
        /// duplicated name would make that initialization throw. It is wrapped read-only so callers
        /// cannot add or remove entries.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { DomainGuid_JsonName, DomainGuid_Index },
            { DomainName_JsonName, DomainName_Index },
            { Perms_JsonName, Perms_Index },
            { Users_JsonName, Users_Index },
        });
    }

    public class GetAppPermissionsToDomainResponse 
        : IStjSerializable
        , IReducible<GetAppPermissionsToDomainResponse>
    {
        #region Properties
        public virtual NullableStruct<Guid> DomainGuid { get; set; }

        public virtual NullableStruct<string> DomainName { get; set; }

        public virtual NullableStruct<Dictionary<string, AmAppPermissionsRecord>> Perms { get; set; }

        public virtual NullableStruct<List<AmUserWithAllPerms>> Users { get; set; }
        #endregion

        #region IReducible

        public virtual bool HasAnySubValue =>
            DomainGuid.HasAnySubValue ||
            DomainName.HasAnySubValue ||
            Perms.HasAnySubValue ||
            Users.HasAnySubValue;

        public virtual NullableStruct<GetAppPermissionsToDomainResponse> Reduce()
        {
            // Returns NoValue when no field has anything. Otherwise it returns a fresh response
            // whose scalars and collections each come from their own wrapper's Reduce.
            return HasAnySubValue
                ? new GetAppPermissionsToDomainResponse
                {
                    DomainGuid = DomainGuid.Reduce(),
                    DomainName = DomainName.Reduce(),
                    Perms = Perms.Reduce(),
                    Users = Users.Reduce()
                }
                : NullableStruct<GetAppPermissionsToDomainResponse>.NoValue;
        }

        #endregion

        #region IStjSerializable

        public virtual string GetAlias()
        {
            return GetAppPermissionsToDomainResponse_Def.Name;
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetAppPermissionsToDomainResponse_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string propName = null;
            try
            {
                // The caller must leave the reader on StartObject. The whole object, nested
                // collections included, is consumed, and the reader ends on the closing EndObject.
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    propName = reader.GetString();
                    reader.Read();

                    // The case labels are literals equal to the _Def JsonName constants, so a
                    // rename in _Def must be repeated here or Read will skip the renamed property.
                    switch (propName)
                    {
                        case "domainGuid":
                            DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;

                        case "domainName":
                            DomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        case "perms":
                            // The dictionary helper's result needs an explicit cast to the
                            // property's wrapper type. The list case below assigns directly.
                            Perms = (NullableStruct<Dictionary<string, AmAppPermissionsRecord>>)context.DeserializeDictionaryOfObjects<AmAppPermissionsRecord>(ref reader);
                            break;

                        case "users":
                            Users = context.DeserializeListOfObjects<AmUserWithAllPerms>(ref reader);
                            break;

                        default:
                            // An unrecognised name is skipped together with its whole value.
                            reader.Skip();
                            break;
                    }

                    // Reset so that an error between properties is not attributed to the last one
                    // read.
                    propName = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Uses the _Def alias, so error reports name the same type that GetAlias returns.
                context.RethrowException(ex, GetAppPermissionsToDomainResponse_Def.Name, propName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            // Scalars go through SerializeProperty with a writer lambda. The dictionary and the
            // list use dedicated context helpers that take only the wrapper. Names and indexes
            // come from _Def and so stay in step with GetDefinition.
            writer.WriteStartObject();

            context.SerializeProperty(writer, GetAppPermissionsToDomainResponse_Def.DomainGuid_JsonName, GetAppPermissionsToDomainResponse_Def.DomainGuid_Index,
                DomainGuid, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeProperty(writer, GetAppPermissionsToDomainResponse_Def.DomainName_JsonName, GetAppPermissionsToDomainResponse_Def.DomainName_Index,
                DomainName, v => { StjScalarRW.Write(writer, context, v); });

            context.SerializeDictionaryOfObjectsProperty(writer, GetAppPermissionsToDomainResponse_Def.Perms_JsonName, GetAppPermissionsToDomainResponse_Def.Perms_Index,
                Perms);

            context.SerializeListOfObjectsProperty(writer, GetAppPermissionsToDomainResponse_Def.Users_JsonName, GetAppPermissionsToDomainResponse_Def.Users_Index,
                Users);

            writer.WriteEndObject();
        }

        #endregion
    }
}
