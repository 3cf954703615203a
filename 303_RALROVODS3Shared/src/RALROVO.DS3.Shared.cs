/*
 * Defines JSON data-transfer types for application permission requests and responses, each paired
 * with a static `_Def` class that lists its JSON property names and their indices. `Read` starts
 * on a `StartObject` token and walks the property names. It hands each known name to a
 * deserializer on `StjReadContext` and skips unknown ones, so the reader ends on the object's
 * `EndObject`. `Write` emits the object and passes each property to `StjWriteContext` with its
 * name and its `_Def` index, in index order. `HasAnySubValue` and `Reduce` let callers collapse an
 * object with no populated properties into `NoValue`.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// A user entry carrying a nested `AmUserBase` under "id" and a list of permission id strings
    /// under "permIds". Its `GetDefinition` lookup uses the indices 0 and 1 that `Write` passes for
    /// these two properties.
    /// </summary>
    public class AmUserWithAllPerms : IStjSerializable, IReducible<AmUserWithAllPerms>
    {
        public virtual NullableStruct<AmUserBase> Id { get; set; }
        /// <summary>
        /// Read from the "permIds" JSON array with each element read by
        /// `StjScalarRW.ReadStringNullable`, so elements may be null strings.
        /// </summary>
        public virtual NullableStruct<List<string>> PermIds { get; set; }

        /// <summary>
        /// True as soon as either property reports a sub-value. The nested `if` is a short-circuit
        /// OR: when `Id` has content, `PermIds` is never consulted.
        /// </summary>
        public virtual bool HasAnySubValue
        {
            get
            {
                if (!Id.HasAnySubValue)
                {
                    return PermIds.HasAnySubValue;
                }

                return true;
            }
        }


        /// <summary>
        /// Returns a new instance built from each property's own `Reduce` result, or `NoValue` when
        /// neither property has content. So an object whose id and list are both empty disappears
        /// rather than being kept as a hollow shell.
        /// </summary>
        public virtual NullableStruct<AmUserWithAllPerms> Reduce()
        {
            if (HasAnySubValue)
            {
                return new AmUserWithAllPerms
                {
                    Id = Id.Reduce(),
                    PermIds = PermIds.Reduce()
                };
            }

            return NullableStruct<AmUserWithAllPerms>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "AmUserWithAllPerms";
        }

        /// <summary>
        /// The returned map is shared and read-only; it ties each JSON name to the same index
        /// `Write` passes to the context.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return AmUserWithAllPerms_Def.Properties;
        }

        /// <summary>
        /// The reader must be positioned on the object's `StartObject` token; on return it rests on
        /// the matching `EndObject`, which lets a parent reader continue with its own next token.
        /// Properties absent from the JSON keep whatever value they had before the call; a property
        /// repeated in the JSON is assigned twice, so the last occurrence wins.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                // Any other starting token, such as a JSON null or an array, fails here and the
                // exception is routed through the catch below with no property name.
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                // Moves to the first property name, or straight to `EndObject` for `{}`, in which
                // case the loop body never runs.
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    // Advances from the property name onto the first token of its value, which is
                    // where each deserializer and `Skip` expect to start.
                    reader.Read();
                    switch (name)
                    {
                        case "id":
                            Id = context.DeserializeObject<AmUserBase>(ref reader);
                            break;
                        case "permIds":
                            // Each branch must leave the reader on the last token of its value;
                            // the `Read` at the bottom of the loop then lands on the next property
                            // name or on `EndObject`.
                            PermIds = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                            break;
                        default:
                            // Unknown names are ignored rather than rejected. `Skip` jumps over a
                            // whole nested object or array, and leaves a primitive value in place
                            // for the next `Read` to step past.
                            reader.Skip();
                            break;
                    }

                    // Cleared before advancing so that a failure in the following `Read` is not
                    // reported against the property just finished.
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                // Passes the type alias and the current property name (null if the failure
                // happened outside a property) so the context can report where parsing failed.
                context.RethrowException(e, "AmUserWithAllPerms", name);
            }
        }

        /// <summary>
        /// Writes "id" at index 0 and "permIds" at index 1, matching the order and indices in the
        /// definition map. Whether an unset property is written at all is left to the context
        /// helpers.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeObjectProperty(writer, "id", 0, Id);
            // The delegate writes one list element; the context supplies the surrounding array and
            // calls it per string.
            context.SerializeListOfScalarsProperty(writer, "permIds", 1, PermIds, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Name and index constants for `ConditionFilter`. `Read` and `Write` use the string literals
    /// directly, not these constants, so renaming a JSON property means changing the switch case,
    /// the `Write` call, the constant and the `Properties` entry together.
    /// </summary>
    public static class ConditionFilter_Def
    {
        public const string Name = "ConditionFilter";

        public const int AllowedKeySets_Index = 0;

        public const string AllowedKeySets_JsonName = "allowedKeySets";

        public const int Matches_Index = 1;

        public const string Matches_JsonName = "matches";

        /// <summary>
        /// Maps each JSON name to the index that `ConditionFilter.Write` passes for it;
        /// "allowedKeySets" is 0 and "matches" is 1.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { "allowedKeySets", 0 },
            { "matches", 1 }
        });
    }

    /// <summary>
    /// A filter holding two lists of nested objects: `ConditionKeys` entries under "allowedKeySets"
    /// and `ConditionMatch` entries under "matches". Each element is read and written through its
    /// own `Read`/`Write`.
    /// </summary>
    public class ConditionFilter : IStjSerializable, IReducible<ConditionFilter>
    {
        public virtual NullableStruct<List<ConditionKeys>> AllowedKeySets { get; set; }

        public virtual NullableStruct<List<ConditionMatch>> Matches { get; set; }

        /// <summary>
        /// Same short-circuit OR as the other types: true if the key sets have content, otherwise
        /// whatever `Matches` reports.
        /// </summary>
        public virtual bool HasAnySubValue
        {
            get
            {
                if (!AllowedKeySets.HasAnySubValue)
                {
                    return Matches.HasAnySubValue;
                }

                return true;
            }
        }


        /// <summary>
        /// An instance with both lists empty reduces to `NoValue`; otherwise both lists are reduced
        /// independently into a fresh instance.
        /// </summary>
        public virtual NullableStruct<ConditionFilter> Reduce()
        {
            if (HasAnySubValue)
            {
                return new ConditionFilter
                {
                    AllowedKeySets = AllowedKeySets.Reduce(),
                    Matches = Matches.Reduce()
                };
            }

            return NullableStruct<ConditionFilter>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "ConditionFilter";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return ConditionFilter_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        case "allowedKeySets":
                            // `DeserializeListOfObjects` builds each element through the element
                            // type's own `Read`, so a malformed nested entry fails inside
                            // `ConditionKeys.Read` and is reported there first.
                            AllowedKeySets = context.DeserializeListOfObjects<ConditionKeys>(ref reader);
                            break;
                        case "matches":
                            Matches = context.DeserializeListOfObjects<ConditionMatch>(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "ConditionFilter", name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // List properties of objects need no per-element delegate, because each element writes
            // itself through `IStjSerializable.Write`.
            context.SerializeListOfObjectsProperty(writer, "allowedKeySets", 0, AllowedKeySets);
            context.SerializeListOfObjectsProperty(writer, "matches", 1, Matches);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Single-property definition: "keys" at index 0.
    /// </summary>
    public static class ConditionKeys_Def
    {
        public const string Name = "ConditionKeys";

        public const int Keys_Index = 0;

        public const string Keys_JsonName = "keys";

        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { { "keys", 0 } });
    }

    /// <summary>
    /// Wraps one list of key strings under the JSON name "keys".
    /// </summary>
    public class ConditionKeys : IStjSerializable, IReducible<ConditionKeys>
    {
        public virtual NullableStruct<List<string>> Keys { get; set; }

        /// <summary>
        /// With one property, the object has content exactly when its key list does.
        /// </summary>
        public virtual bool HasAnySubValue => Keys.HasAnySubValue;


        public virtual NullableStruct<ConditionKeys> Reduce()
        {
            if (HasAnySubValue)
            {
                return new ConditionKeys
                {
                    Keys = Keys.Reduce()
                };
            }

            return NullableStruct<ConditionKeys>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "ConditionKeys";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return ConditionKeys_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    // With a single known property, an `if` replaces the switch; every other name
                    // is skipped just as in the multi-property types.
                    if (name == "keys")
                    {
                        // Elements are read as nullable strings, so `["a", null]` yields a
                        // two-element list whose second entry is null.
                        Keys = context.DeserializeListOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "ConditionKeys", name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeListOfScalarsProperty(writer, "keys", 0, Keys, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Single-property definition: "match" at index 0.
    /// </summary>
    public static class ConditionMatch_Def
    {
        public const string Name = "ConditionMatch";

        public const int Match_Index = 0;

        public const string Match_JsonName = "match";

        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { { "match", 0 } });
    }

    /// <summary>
    /// Wraps one string-to-string dictionary under the JSON name "match"; each JSON property of
    /// that object becomes one dictionary entry.
    /// </summary>
    public class ConditionMatch : IStjSerializable, IReducible<ConditionMatch>
    {
        /// <summary>
        /// Values are nullable strings, so a JSON entry like `"k": null` is kept as a key with a
        /// null value.
        /// </summary>
        public virtual NullableStruct<Dictionary<string, string>> Match { get; set; }

        public virtual bool HasAnySubValue => Match.HasAnySubValue;


        public virtual NullableStruct<ConditionMatch> Reduce()
        {
            if (HasAnySubValue)
            {
                return new ConditionMatch
                {
                    Match = Match.Reduce()
                };
            }

            return NullableStruct<ConditionMatch>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "ConditionMatch";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return ConditionMatch_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    if (name == "match")
                    {
                        // The context's dictionary result is converted by an explicit cast to the
                        // property's `NullableStruct` dictionary type before assignment.
                        Match = (NullableStruct<Dictionary<string, string>>)context.DeserializeDictionaryOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "ConditionMatch", name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The delegate writes one dictionary value; keys and the enclosing object are written
            // by the context.
            context.SerializeDictionaryOfScalarsProperty(writer, "match", 0, Match, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Four properties in index order: application 0, entity 1, conditions 2, permissions 3.
    /// </summary>
    public static class CreateAppPermissionsRequest_Def
    {
        public const string Name = "CreateAppPermissionsRequest";

        public const int Application_Index = 0;

        public const string Application_JsonName = "application";

        public const int Entity_Index = 1;

        public const string Entity_JsonName = "entity";

        public const int Conditions_Index = 2;

        public const string Conditions_JsonName = "conditions";

        public const int Permissions_Index = 3;

        public const string Permissions_JsonName = "permissions";

        /// <summary>
        /// Must stay in step with the indices passed in `CreateAppPermissionsRequest.Write`; a
        /// mismatch would pair a name with the wrong index in anything that looks properties up
        /// through `GetDefinition`.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { "application", 0 },
            { "entity", 1 },
            { "conditions", 2 },
            { "permissions", 3 }
        });
    }

    /// <summary>
    /// Request body combining an application name, a nested entity identification, a
    /// string-to-string conditions map and a map from names to `AmPermissionValue` enum values.
    /// </summary>
    public class CreateAppPermissionsRequest : IStjSerializable, IReducible<CreateAppPermissionsRequest>
    {
        public virtual NullableStruct<string> Application { get; set; }

        public virtual NullableStruct<AmEntityIdentification> Entity { get; set; }

        public virtual NullableStruct<Dictionary<string, string>> Conditions { get; set; }

        public virtual NullableStruct<Dictionary<string, AmPermissionValue>> Permissions { get; set; }

        /// <summary>
        /// Checks the four properties in declaration order and returns true at the first with
        /// content. For example, with `Application` empty but `Entity` populated, it returns true
        /// without looking at `Conditions` or `Permissions`.
        /// </summary>
        public virtual bool HasAnySubValue
        {
            get
            {
                if (!Application.HasAnySubValue)
                {
                    if (!Entity.HasAnySubValue)
                    {
                        if (!Conditions.HasAnySubValue)
                        {
                            return Permissions.HasAnySubValue;
                        }

                        return true;
                    }

                    return true;
                }

                return true;
            }
        }


        /// <summary>
        /// Each of the four properties is reduced separately, so a reduced request can keep, say,
        /// `Permissions` while `Application` becomes empty.
        /// </summary>
        public virtual NullableStruct<CreateAppPermissionsRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new CreateAppPermissionsRequest
                {
                    Application = Application.Reduce(),
                    Entity = Entity.Reduce(),
                    Conditions = Conditions.Reduce(),
                    Permissions = Permissions.Reduce()
                };
            }

            return NullableStruct<CreateAppPermissionsRequest>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "CreateAppPermissionsRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return CreateAppPermissionsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    switch (name)
                    {
                        case "application":
                            // Reads a single string that may be JSON null.
                            Application = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "entity":
                            Entity = context.DeserializeObject<AmEntityIdentification>(ref reader);
                            break;
                        case "conditions":
                            // Same explicit cast as in `ConditionMatch`, turning the context's
                            // dictionary result into the property type.
                            Conditions = (NullableStruct<Dictionary<string, string>>)context.DeserializeDictionaryOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                            break;
                        case "permissions":
                            // Dictionary values are parsed by `StjScalarRW.ReadEnum`, and `Write`
                            // below emits them with `WriteEnum`, so reading and writing go through
                            // the same enum pair in `StjScalarRW`.
                            Permissions = (NullableStruct<Dictionary<string, AmPermissionValue>>)context.DeserializeDictionaryOfScalars<AmPermissionValue>(ref reader, StjScalarRW.ReadEnum<AmPermissionValue>);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "CreateAppPermissionsRequest", name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // The scalar helper takes a delegate just as the collection helpers do, here to write
            // the one string value.
            context.SerializeProperty(writer, "application", 0, Application, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            context.SerializeObjectProperty(writer, "entity", 1, Entity);
            context.SerializeDictionaryOfScalarsProperty(writer, "conditions", 2, Conditions, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            // Enum values go through `WriteEnum` rather than the plain string writer used for the
            // conditions map.
            context.SerializeDictionaryOfScalarsProperty(writer, "permissions", 3, Permissions, delegate (AmPermissionValue v)
            {
                StjScalarRW.WriteEnum(writer, context, v);
            });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Single-property definition: "recordId" at index 0.
    /// </summary>
    public static class CreateAppPermissionsResponse_Def
    {
        public const string Name = "CreateAppPermissionsResponse";

        public const int RecordId_Index = 0;

        public const string RecordId_JsonName = "recordId";

        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int> { { "recordId", 0 } });
    }

    /// <summary>
    /// Response carrying the identifier string of a created record.
    /// </summary>
    public class CreateAppPermissionsResponse : IStjSerializable, IReducible<CreateAppPermissionsResponse>
    {
        public virtual NullableStruct<string> RecordId { get; set; }

        public virtual bool HasAnySubValue => RecordId.HasAnySubValue;


        public virtual NullableStruct<CreateAppPermissionsResponse> Reduce()
        {
            if (HasAnySubValue)
            {
                return new CreateAppPermissionsResponse
                {
                    RecordId = RecordId.Reduce()
                };
            }

            return NullableStruct<CreateAppPermissionsResponse>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "CreateAppPermissionsResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return CreateAppPermissionsResponse_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    // Any property other than "recordId" is skipped, so extra fields in a response
                    // do not break parsing.
                    if (name == "recordId")
                    {
                        RecordId = context.DeserializeScalarStringNullable(ref reader);
                    }
                    else
                    {
                        reader.Skip();
                    }

                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "CreateAppPermissionsResponse", name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty(writer, "recordId", 0, RecordId, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Two string properties: recordId 0 and application 1.
    /// </summary>
    public static class DeleteAppPermissionsRequest_Def
    {
        public const string Name = "DeleteAppPermissionsRequest";

        public const int RecordId_Index = 0;

        public const string RecordId_JsonName = "recordId";

        public const int Application_Index = 1;

        public const string Application_JsonName = "application";

        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { "recordId", 0 },
            { "application", 1 }
        });
    }

    /// <summary>
    /// Request naming a record and the application it belongs to; both are nullable strings.
    /// </summary>
    public class DeleteAppPermissionsRequest : IStjSerializable, IReducible<DeleteAppPermissionsRequest>
    {
        public virtual NullableStruct<string> RecordId { get; set; }

        public virtual NullableStruct<string> Application { get; set; }

        /// <summary>
        /// True if either string has content; with both empty the request reduces to `NoValue`.
        /// </summary>
        public virtual bool HasAnySubValue
        {
            get
            {
                if (!RecordId.HasAnySubValue)
                {
                    return Application.HasAnySubValue;
                }

                return true;
            }
        }


        public virtual NullableStruct<DeleteAppPermissionsRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new DeleteAppPermissionsRequest
                {
                    RecordId = RecordId.Reduce(),
                    Application = Application.Reduce()
                };
            }

            return NullableStruct<DeleteAppPermissionsRequest>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "DeleteAppPermissionsRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteAppPermissionsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    // Both cases use the same nullable-string deserializer; only the target
                    // property differs.
                    switch (name)
                    {
                        case "recordId":
                            RecordId = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case "application":
                            Application = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "DeleteAppPermissionsRequest", name);
            }
        }

        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // Written in index order, recordId before application, each through the plain string
            // writer.
            context.SerializeProperty(writer, "recordId", 0, RecordId, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            context.SerializeProperty(writer, "application", 1, Application, delegate (string v)
            {
                StjScalarRW.Write(writer, context, v);
            });
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// A definition with no properties; the map is empty.
    /// </summary>
    public static class DeleteAppPermissionsResponse_Def
    {
        public const string Name = "DeleteAppPermissionsResponse";

        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>());
    }

    /// <summary>
    /// A response type with no properties. It still takes part in the same read/write protocol, so
    /// it can be serialized where a response object is expected.
    /// </summary>
    public class DeleteAppPermissionsResponse : IStjSerializable, IReducible<DeleteAppPermissionsResponse>
    {
        /// <summary>
        /// Constant false because there are no properties to hold content.
        /// </summary>
        public virtual bool HasAnySubValue => false;


        /// <summary>
        /// Since `HasAnySubValue` is always false, this always returns `NoValue`; the branch that
        /// creates a new instance never runs.
        /// </summary>
        public virtual NullableStruct<DeleteAppPermissionsResponse> Reduce()
        {
            if (HasAnySubValue)
            {
                return new DeleteAppPermissionsResponse();
            }

            return NullableStruct<DeleteAppPermissionsResponse>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "DeleteAppPermissionsResponse";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return DeleteAppPermissionsResponse_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    // Every property is unknown to this type, so each value is discarded with
                    // `Skip`; the call still consumes the whole object and leaves the reader on
                    // `EndObject`.
                    reader.Skip();
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "DeleteAppPermissionsResponse", name);
            }
        }

        /// <summary>
        /// Always emits an empty JSON object `{}`.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// A definition with no properties, used by `GetAppPermissionsRequest.GetDefinition`.
    /// </summary>
    public static class GetAppPermissionsRequest_Def
    {
        public const string Name = "GetAppPermissionsRequest";

        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>());
    }

    /// <summary>
    /// A request type with no properties; it serializes to `{}` and ignores any properties it is
    /// given.
    /// </summary>
    public class GetAppPermissionsRequest : IStjSerializable, IReducible<GetAppPermissionsRequest>
    {
        /// <summary>
        /// Constant false, so `Reduce` always yields `NoValue`.
        /// </summary>
        public virtual bool HasAnySubValue => false;


        public virtual NullableStruct<GetAppPermissionsRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new GetAppPermissionsRequest();
            }

            return NullableStruct<GetAppPermissionsRequest>.NoValue;
        }

        public virtual string GetAlias()
        {
            return "GetAppPermissionsRequest";
        }

        public virtual ReadOnlyDictionary<string, int> GetDefinition()
        {
            return GetAppPermissionsRequest_Def.Properties;
        }

        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            string name = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
                }

                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    name = reader.GetString();
                    reader.Read();
                    // Property values are skipped unconditionally, accepting any input object
                    // while keeping nothing from it.
                    reader.Skip();
                    name = null;
                    reader.Read();
                }
            }
            catch (Exception e)
            {
                context.RethrowException(e, "GetAppPermissionsRequest", name);
            }
        }

        /// <summary>
        /// Writes only the braces, since there is nothing to serialize.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Definition for a four-property request: domainGuid 0, domainName 1, application 2,
    /// returnSystemAccounts 3.
    /// </summary>
    public static class GetAppPermissionsToDomainRequest_Def
    {
        public const string Name = "GetAppPermissionsToDomainRequest";

        public const int DomainGuid_Index = 0;

        public const string DomainGuid_JsonName = "domainGuid";

        public const int DomainName_Index = 1;

        public const string DomainName_JsonName = "domainName";

        public const int Application_Index = 2;

        public const string Application_JsonName = "application";

        public const int ReturnSystemAccounts_Index = 3;

        public const string ReturnSystemAccounts_JsonName = "returnSystemAccounts";

        /// <summary>
        /// Maps each of the four JSON names to its index. Any type whose `GetDefinition` returns
        /// this map has to pass the same indices to the write context.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { "domainGuid", 0 },
            { "domainName", 1 },
            { "application", 2 },
            { "returnSystemAccounts", 3 }
        });
    }
}
