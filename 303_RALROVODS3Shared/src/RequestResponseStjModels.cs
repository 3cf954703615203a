/*
 * Request and response models for domain, membership, permission and runtime-variable calls, each
 * converting itself to and from JSON with System.Text.Json without reflection. Each model that has
 * one pairs with a static `_Def` class holding its JSON names, their indexes and a read-only
 * name-to-index dictionary, which `GetDefinition` returns. `Read` expects the reader on the
 * object's `StartObject`, walks its properties in one loop, hands each known value to a
 * `StjReadContext` helper and skips the rest, ending on the object's `EndObject`. `Write` opens an
 * object, passes each property with its JSON name and index to a `StjWriteContext` helper, then
 * closes it. Read and write keys must stay identical to the `_Def` entries.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.SerializationStj;
using RALROVO.Service.Shared.Rest.V3;

#pragma warning disable CS1591

#endregion

namespace RALROVO.DS3.Shared
{

    /// <summary>
    /// Model with no properties: `Read` consumes and discards any members of the incoming object,
    /// and `Write` always emits `{}`.
    /// </summary>
    public class GetDomainPrefixesRequest : IStjSerializable
    {

        public GetDomainPrefixesRequest()
        {
        }

        /// <summary>
        /// The same literal is passed to `RethrowException` in `Read`, so renaming the alias means
        /// changing both strings.
        /// </summary>
        public virtual string GetAlias()
        {
            return "GetDomainPrefixesRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainPrefixesRequest_Def.Properties;
        }

        /// <summary>
        /// Consumes one JSON object and leaves the reader on its closing `EndObject`. Example with
        /// `{"a":1,"b":{"c":2}}`: Read moves to PropertyName "a", Read to Number 1, Skip stays on
        /// 1, Read to PropertyName "b", Read to StartObject, Skip jumps to the inner EndObject,
        /// Read reaches the outer EndObject and the loop stops.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the property whose value is being read, so an error can be reported against
            // it; null means the failure happened outside any value.
            string lastPropertyName = null;
            try
            {
                // Callers must position the reader on the object's first token; a null literal or
                // an array here is rejected rather than read as an empty model.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                // Steps onto the first property name, or straight onto `EndObject` for `{}`, in
                // which case the loop body never runs.
                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    // Moves from the property name onto the first token of its value, which is
                    // where `Skip` and the context helpers start.
                    reader.Read();

                    // Skip unknown properties.
                    reader.Skip();

                    // Cleared before the next `Read` so that a failure while advancing to the next
                    // name is not blamed on the value just finished.
                    lastPropertyName = null;

                     // Each value handler leaves the reader on the value's last token, so this
                     // single `Read` reaches the next property name or the closing `EndObject`,
                     // which ends the loop.
                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the reader or a helper is handed to the context together with
                // the type alias and the current property name, if any.
                context.RethrowException(ex, "GetDomainPrefixesRequest", lastPropertyName);
            }
        }

        /// <summary>
        /// Writes an empty object because this model carries no data.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// Constants give the JSON name and index of each property so other code can refer to them
    /// without repeating literals; each index matches the entry in `Properties` and the index
    /// passed in `Write`.
    /// </summary>
    public static class GetDomainPrefixesResponse_Def
    {
        public const string Name = "GetDomainPrefixesResponse";
        public const int Prefixes_Index = 0;
        public const string Prefixes_JsonName = "prefixes";

        /// <summary>
        /// Maps JSON name to property index, from 0 to the property count minus 1; the inner
        /// dictionary is referenced nowhere else, so its contents are fixed once the static
        /// initializer runs.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"prefixes", 0}
            });
    }
    /// <summary>
    /// Response carrying a list of `AmDomainPrefixes` under the JSON key "prefixes".
    /// </summary>
    public class GetDomainPrefixesResponse : IStjSerializable
    {
        /// <summary>
        /// Wrapped in `NullableStruct`, which both the list reader in `Read` and the list writer in
        /// `Write` work with.
        /// </summary>
        public virtual NullableStruct<List<AmDomainPrefixes>> Prefixes { get; set; }
        public GetDomainPrefixesResponse()
        {
        }

        public virtual string GetAlias()
        {
            return "GetDomainPrefixesResponse";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainPrefixesResponse_Def.Properties;
        }

        /// <summary>
        /// Same token walk as the other models, with "prefixes" routed to the object-list reader; a
        /// name differing only in case, such as "Prefixes", falls to `default` and is skipped.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // String `switch` compares ordinally and case-sensitively; if a key occurs
                    // twice, the later value overwrites the earlier one.
                    switch (lastPropertyName)
                    {
                        case "prefixes":
                            // The helper starts on the value's first token and must end on its
                            // last, for the loop's trailing `Read` to land on the next name.
                            Prefixes = context.DeserializeListOfObjects<AmDomainPrefixes>(ref reader);
                            break;

                        // Unrecognised keys are tolerated, so senders may include extra fields
                        // without breaking deserialization.
                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetDomainPrefixesResponse", lastPropertyName);
            }
        }

        /// <summary>
        /// Index 0 passed here is the same one recorded for "prefixes" in
        /// `GetDomainPrefixesResponse_Def`.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            context.SerializeListOfObjectsProperty(writer, "prefixes", 0, Prefixes);

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// One property, "guid" at index 0.
    /// </summary>
    public static class GetDomainRequest_Def
    {
        public const string Name = "GetDomainRequest";
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"guid", 0}
            });
    }
    /// <summary>
    /// Request identifying a single item by the GUID under key "guid".
    /// </summary>
    public class GetDomainRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public GetDomainRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetDomainRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    switch (lastPropertyName)
                    {
                        case "guid":
                            // Only the "guid" key sets the property; an object without it leaves
                            // `Guid` at its default `NullableStruct` value.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetDomainRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // The lambda writes only the scalar itself; the helper receives the name and index
            // separately and decides how the property is emitted.
            context.SerializeProperty(writer, "guid", 0, Guid,
                  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// Empty dictionary: this request defines no properties, so `GetDefinition` returns a
    /// dictionary with zero entries.
    /// </summary>
    public static class GetDomainsRequest_Def
    {
        public const string Name = "GetDomainsRequest";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
    }
    /// <summary>
    /// Property-less request; any incoming members are skipped and `Write` emits `{}`.
    /// </summary>
    public class GetDomainsRequest : IStjSerializable
    {

        public GetDomainsRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetDomainsRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // Skip unknown properties.
                    reader.Skip();

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetDomainsRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// One property, "domainGuid" at index 0.
    /// </summary>
    public static class GetDomainUsersRequest_Def
    {
        public const string Name = "GetDomainUsersRequest";
        public const int DomainGuid_Index = 0;
        public const string DomainGuid_JsonName = "domainGuid";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"domainGuid", 0}
            });
    }
    /// <summary>
    /// Request naming one domain by GUID under the camel-case key "domainGuid".
    /// </summary>
    public class GetDomainUsersRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> DomainGuid { get; set; }
        public GetDomainUsersRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetDomainUsersRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetDomainUsersRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    switch (lastPropertyName)
                    {
                        case "domainGuid":
                            // The key must match "domainGuid" exactly; "domainguid" or "guid"
                            // would be skipped by `default`.
                            DomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetDomainUsersRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Written with the same scalar GUID writer that `GetDomainRequest` uses.
            context.SerializeProperty(writer, "domainGuid", 0, DomainGuid,
                  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// Two properties: "domainGuids" at 0 and "effectivePermissions" at 1, in the order they are
    /// written.
    /// </summary>
    public static class GetEffectivePermissionsRequest_Def
    {
        public const string Name = "GetEffectivePermissionsRequest";
        public const int DomainGuids_Index = 0;
        public const string DomainGuids_JsonName = "domainGuids";
        public const int EffectivePermissions_Index = 1;
        public const string EffectivePermissions_JsonName = "effectivePermissions";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"domainGuids", 0},
                {"effectivePermissions", 1}
            });
    }
    /// <summary>
    /// Request holding a list of domain GUIDs and a list of `AmEffectivePermission` values.
    /// </summary>
    public class GetEffectivePermissionsRequest : IStjSerializable
    {
        /// <summary>
        /// List of GUIDs read element by element with `StjScalarRW.ReadGuid`.
        /// </summary>
        public virtual NullableStruct<List<Guid>> DomainGuids { get; set; }
        /// <summary>
        /// List of enum values; reading uses `ReadEnum` and writing uses `WriteEnum`, and the two
        /// must stay paired so a written list can be read back.
        /// </summary>
        public virtual NullableStruct<List<AmEffectivePermission>> EffectivePermissions { get; set; }
        public GetEffectivePermissionsRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetEffectivePermissionsRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetEffectivePermissionsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    switch (lastPropertyName)
                    {
                        case "domainGuids":
                            // The list helper applies the element reader to each array item.
                            DomainGuids = context.DeserializeListOfScalars<Guid>(ref reader, StjScalarRW.ReadGuid);
                            break;

                        case "effectivePermissions":
                            // The enum element reader is the generic
                            // `ReadEnum<AmEffectivePermission>`, passed as a delegate like
                            // `ReadGuid` above.
                            EffectivePermissions = context.DeserializeListOfScalars<AmEffectivePermission>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermission>);
                            break;

                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetEffectivePermissionsRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Index 0 and the key match `GetEffectivePermissionsRequest_Def`; the lambda writes
            // one element at a time.
            context.SerializeListOfScalarsProperty(writer, "domainGuids", 0, DomainGuids,
                  v => StjScalarRW.Write(writer, context, v));

            // Enum elements go through `WriteEnum`, the counterpart of the `ReadEnum` delegate
            // used in `Read`.
            context.SerializeListOfScalarsProperty(writer, "effectivePermissions", 1, EffectivePermissions,
                  v => StjScalarRW.WriteEnum(writer, context, v));

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// One property, "guid" at index 0, the same layout as `GetDomainRequest_Def`.
    /// </summary>
    public static class GetGroupRequest_Def
    {
        public const string Name = "GetGroupRequest";
        public const int Guid_Index = 0;
        public const string Guid_JsonName = "guid";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"guid", 0}
            });
    }
    /// <summary>
    /// Request identifying a group by GUID; its JSON shape matches `GetDomainRequest`, only the
    /// alias differs.
    /// </summary>
    public class GetGroupRequest : IStjSerializable
    {
        public virtual NullableStruct<Guid> Guid { get; set; }
        public GetGroupRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetGroupRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetGroupRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    switch (lastPropertyName)
                    {
                        case "guid":
                            // Values other than a GUID cause the helper to throw, which reaches
                            // the catch with "guid" as the property name.
                            Guid = context.DeserializeScalarGuid(ref reader);
                            break;

                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetGroupRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Same scalar GUID writer and index 0 as in `GetDomainRequest.Write`.
            context.SerializeProperty(writer, "guid", 0, Guid,
                  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// No properties; the dictionary is empty.
    /// </summary>
    public static class GetMemberAppPermissionsRequest_Def
    {
        public const string Name = "GetMemberAppPermissionsRequest";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
    }
    /// <summary>
    /// Property-less request; `Read` discards every member and `Write` emits `{}`.
    /// </summary>
    public class GetMemberAppPermissionsRequest : IStjSerializable
    {

        public GetMemberAppPermissionsRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetMemberAppPermissionsRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetMemberAppPermissionsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // Skip unknown properties.
                    reader.Skip();

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetMemberAppPermissionsRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// No properties; the dictionary is empty.
    /// </summary>
    public static class GetMemberPermissionsRequest_Def
    {
        public const string Name = "GetMemberPermissionsRequest";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
    }
    /// <summary>
    /// Property-less request with the same empty-object behaviour as
    /// `GetMemberAppPermissionsRequest`.
    /// </summary>
    public class GetMemberPermissionsRequest : IStjSerializable
    {

        public GetMemberPermissionsRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetMemberPermissionsRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetMemberPermissionsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // Skip unknown properties.
                    reader.Skip();

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetMemberPermissionsRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// One property, "domainGuids" at index 0.
    /// </summary>
    public static class GetMembershipRequest_Def
    {
        public const string Name = "GetMembershipRequest";
        public const int DomainGuids_Index = 0;
        public const string DomainGuids_JsonName = "domainGuids";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"domainGuids", 0}
            });
    }
    /// <summary>
    /// Request carrying a list of domain GUIDs under "domainGuids", the same key and element type
    /// used by `GetEffectivePermissionsRequest`.
    /// </summary>
    public class GetMembershipRequest : IStjSerializable
    {
        public virtual NullableStruct<List<Guid>> DomainGuids { get; set; }
        public GetMembershipRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetMembershipRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetMembershipRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    switch (lastPropertyName)
                    {
                        case "domainGuids":
                            // Element reader is `ReadGuid`, matching the GUID writer used in
                            // `Write`.
                            DomainGuids = context.DeserializeListOfScalars<Guid>(ref reader, StjScalarRW.ReadGuid);
                            break;

                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetMembershipRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // The list helper receives the key, index 0 and a per-element writer for GUIDs.
            context.SerializeListOfScalarsProperty(writer, "domainGuids", 0, DomainGuids,
                  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// No properties; the dictionary is empty.
    /// </summary>
    public static class GetPermissionListRequest_Def
    {
        public const string Name = "GetPermissionListRequest";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
    }
    /// <summary>
    /// Property-less request; any members sent are skipped.
    /// </summary>
    public class GetPermissionListRequest : IStjSerializable
    {

        public GetPermissionListRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetPermissionListRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetPermissionListRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // Skip unknown properties.
                    reader.Skip();

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetPermissionListRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// No properties; the dictionary is empty.
    /// </summary>
    public static class GetRuntimeVariablesRequest_Def
    {
        public const string Name = "GetRuntimeVariablesRequest";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
    }
    /// <summary>
    /// Property-less request whose reply is `GetRuntimeVariablesResponse`; it serializes as `{}`.
    /// </summary>
    public class GetRuntimeVariablesRequest : IStjSerializable
    {

        public GetRuntimeVariablesRequest()
        {
        }

        public virtual string GetAlias()
        {
            return "GetRuntimeVariablesRequest";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetRuntimeVariablesRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // Skip unknown properties.
                    reader.Skip();

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetRuntimeVariablesRequest", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// Four properties indexed 0 to 3 in the order `Write` emits them: engine status, cache age,
    /// cache version, cache public version.
    /// </summary>
    public static class GetRuntimeVariablesResponse_Def
    {
        public const string Name = "GetRuntimeVariablesResponse";
        public const int EngineStatus_Index = 0;
        public const string EngineStatus_JsonName = "engineStatus";
        public const int CacheAge_Index = 1;
        public const string CacheAge_JsonName = "cacheAge";
        public const int CacheVersion_Index = 2;
        public const string CacheVersion_JsonName = "cacheVersion";
        public const int CachePublicVersion_Index = 3;
        public const string CachePublicVersion_JsonName = "cachePublicVersion";

        /// <summary>
        /// Keys here must equal the `case` labels in `Read` and the names passed in `Write`; adding
        /// a property means extending all three and giving it the next index, 4.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"engineStatus", 0},
                {"cacheAge", 1},
                {"cacheVersion", 2},
                {"cachePublicVersion", 3}
            });
    }
    /// <summary>
    /// Response reporting engine status and cache details, each held in a `NullableStruct`.
    /// </summary>
    public class GetRuntimeVariablesResponse : IStjSerializable
    {
        /// <summary>
        /// Enum read with `DeserializeScalarEnum` and written with `WriteEnum`.
        /// </summary>
        public virtual NullableStruct<AmEngineStatus> EngineStatus { get; set; }
        /// <summary>
        /// Date-time read with the dedicated `DeserializeScalarDateTime` helper and written with
        /// the scalar writer.
        /// </summary>
        public virtual NullableStruct<DateTime> CacheAge { get; set; }
        /// <summary>
        /// Integer read through `DeserializeScalarInt32`.
        /// </summary>
        public virtual NullableStruct<int> CacheVersion { get; set; }
        /// <summary>
        /// The only string here, read with the `Nullable` string variant of the scalar reader.
        /// </summary>
        public virtual NullableStruct<string> CachePublicVersion { get; set; }
        public GetRuntimeVariablesResponse()
        {
        }

        public virtual string GetAlias()
        {
            return "GetRuntimeVariablesResponse";
        }

        /// <summary>
        ///     Gets the definition of the object.
        ///     The definition is a dictionary in which each key is the JSON name or
        ///     the object's property and the value is the property's indentifier, which ranges
        ///     from 0 to the number of the object's properties minus 1.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetRuntimeVariablesResponse_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string lastPropertyName = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();

                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    lastPropertyName = reader.GetString();
                    reader.Read();

                    // Keys may arrive in any order; each sets only its own property, and absent
                    // keys leave theirs untouched.
                    switch (lastPropertyName)
                    {
                        case "engineStatus":
                            // Enum values go through the generic enum reader, the counterpart of
                            // `WriteEnum` in `Write`.
                            EngineStatus = context.DeserializeScalarEnum<AmEngineStatus>(ref reader);
                            break;
                        case "cacheAge":
                            // Date-time values have their own reader; a value of the wrong token
                            // type throws and is reported against "cacheAge".
                            CacheAge = context.DeserializeScalarDateTime(ref reader);
                            break;

                        case "cacheVersion":
                            // A non-integer or out-of-range number for "cacheVersion" throws here
                            // and is reported with that property name.
                            CacheVersion = context.DeserializeScalarInt32(ref reader);
                            break;

                        case "cachePublicVersion":
                            // Uses the nullable string reader, unlike the other three scalars,
                            // which use type-specific readers.
                            CachePublicVersion = context.DeserializeScalarStringNullable(ref reader);
                            break;

                        default:
                            // Skip unknown properties.
                            reader.Skip();
                            break;
                    }

                    lastPropertyName = null;

                     reader.Read();
                }
            }
            catch (Exception ex)
            {
                context.RethrowException(ex, "GetRuntimeVariablesResponse", lastPropertyName);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();

            // Each call passes the key and the index from `GetRuntimeVariablesResponse_Def`; only
            // `engineStatus` uses the enum writer.
            context.SerializeProperty(writer, "engineStatus", 0, EngineStatus,
                  v => StjScalarRW.WriteEnum(writer, context, v));

            context.SerializeProperty(writer, "cacheAge", 1, CacheAge,
                  v => StjScalarRW.Write(writer, context, v));

            context.SerializeProperty(writer, "cacheVersion", 2, CacheVersion,
                  v => StjScalarRW.Write(writer, context, v));

            // The string property goes through the same overloaded scalar `Write` as the date-time
            // and integer properties above.
            context.SerializeProperty(writer, "cachePublicVersion", 3, CachePublicVersion,
                  v => StjScalarRW.Write(writer, context, v));

            writer.WriteEndObject();
        }
    }


    /// <summary>
    /// One property, "foreignTokens" at index 0, following the same name-to-index layout as the
    /// other `_Def` classes.
    /// </summary>
    public static class GetTokensInfoRequest_Def
    {
        public const string Name = "GetTokensInfoRequest";
        public const int ForeignTokens_Index = 0;
        public const string ForeignTokens_JsonName = "foreignTokens";

        public static readonly ReadOnlyDictionary<string, int> Properties =
            new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
                {"foreignTokens", 0}
            });
    }
}
