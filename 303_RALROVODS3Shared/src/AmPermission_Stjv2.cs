/*
 * Reads and writes permission-related records as JSON with System.Text.Json's Utf8JsonReader and
 * Utf8JsonWriter. Each static _Def class holds a type alias and, for each property, a numeric
 * index and a camelCase JSON name, plus a read-only map from name to index. Each matching class
 * returns its alias and map from GetAlias and GetDefinition, and uses the same constants in Read
 * and Write. Read walks one JSON object, hands each known property to a StjReadContext
 * deserializer and skips unknown ones. Write sends each property, in index order, through a
 * StjWriteContext with a lambda that writes the bare value.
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
    /// Per-application permission record for one member, with its own and effective permission
    /// maps; its name and index constants come from AmMemberAppPermissions_Def.
    /// </summary>
    public class AmMemberAppPermissions : IStjSerializable
    {
        #region Public data
        /// <summary>
        /// Every property is wrapped in NullableStruct, and Read assigns only the ones whose JSON
        /// name appears in the input. A property absent from the JSON keeps whatever value it had
        /// before Read ran.
        /// </summary>
        public virtual NullableStruct<AmExtendedMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> MemberDomainGuid { get; set; }
        public virtual NullableStruct<String> Application { get; set; }
        public virtual NullableStruct<int> Order { get; set; }
        /// <summary>
        /// Maps string keys to string values, read element by element with
        /// StjScalarRW.ReadStringNullable, so a JSON null value is accepted by that reader.
        /// </summary>
        public virtual NullableStruct<Dictionary<String, String>> Conditions { get; set; }
        /// <summary>
        /// OwnPerms and EffectivePerms share the value enum AmEffectivePermissionValue here,
        /// whereas AmMemberAppPermissionToSet types its OwnPerms with AmPermissionValue.
        /// </summary>
        public virtual NullableStruct<Dictionary<String, AmEffectivePermissionValue>> OwnPerms { get; set; }
        public virtual NullableStruct<Dictionary<String, AmEffectivePermissionValue>> EffectivePerms { get; set; }
        public virtual NullableStruct<String> MemberName { get; set; }
        public virtual NullableStruct<String> MemberDomainName { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Leaves every property at its default; callers fill the object through Read or by setting
        /// properties.
        /// </summary>
        public AmMemberAppPermissions() { }
        /// <summary>
        /// The alias is also passed to RethrowException in Read, so errors name the type that
        /// failed.
        /// </summary>
        public virtual string GetAlias() { return AmMemberAppPermissions_Def.Name; }
        /// <summary>
        /// Returns the shared static map, so every instance hands out the same read-only
        /// dictionary.
        /// </summary>
        public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmMemberAppPermissions_Def.Properties; }
        /// <summary>
        /// Precondition: the reader must be on the object's StartObject token. On normal exit the
        /// reader sits on the token that ended the loop, normally the object's EndObject, so an
        /// enclosing reader can continue from there.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            // Holds the property being read so an error can be reported with it; it stays null
            // outside a property value.
            String pname = null;
            try
            {
                // Rejects any other start token, such as an array or a bare value. That error is
                // reported with a null property name.
                if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType)); }
                // Moves to the first PropertyName, or to EndObject for an empty object, in which
                // case the loop body never runs and nothing is assigned.
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    pname = reader.GetString();
                    // Advances from the name to the first token of its value, which is where every
                    // deserializer and Skip expect to start.
                    reader.Read();
                    // C# string switches compare ordinally, so "MemberType" or "membertype" would
                    // not match "memberType" and would fall to the skip branch. If the same name
                    // appears twice, the later value overwrites the earlier one.
                    switch (pname)
                    {
                        case AmMemberAppPermissions_Def.MemberType_JsonName:
                            // Enums go through DeserializeScalarEnum with the specific enum type,
                            // so the context decides how enum tokens are turned into values.
                            MemberType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                            break;
                        case AmMemberAppPermissions_Def.MemberGuid_JsonName:
                            MemberGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberAppPermissions_Def.MemberDomainGuid_JsonName:
                            MemberDomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberAppPermissions_Def.Application_JsonName:
                            Application = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmMemberAppPermissions_Def.Order_JsonName:
                            Order = context.DeserializeScalarInt32(ref reader);
                            break;
                        case AmMemberAppPermissions_Def.Conditions_JsonName:
                            // Dictionaries are read through the context with a per-element reader
                            // delegate, so the same helper serves string maps and enum maps.
                            Conditions = context.DeserializeDictionaryOfScalars<String>(ref reader, StjScalarRW.ReadStringNullable);
                            break;
                        case AmMemberAppPermissions_Def.OwnPerms_JsonName:
                            // The element reader is StjScalarRW.ReadEnum for the permission enum,
                            // paired with WriteEnum in Write so values are read back the same way
                            // they are written.
                            OwnPerms = context.DeserializeDictionaryOfScalars<AmEffectivePermissionValue>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermissionValue>);
                            break;
                        case AmMemberAppPermissions_Def.EffectivePerms_JsonName:
                            EffectivePerms = context.DeserializeDictionaryOfScalars<AmEffectivePermissionValue>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermissionValue>);
                            break;
                        case AmMemberAppPermissions_Def.MemberName_JsonName:
                            MemberName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmMemberAppPermissions_Def.MemberDomainName_JsonName:
                            MemberDomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        // Unknown names are tolerated. For an object or array value, Skip moves to
                        // its closing token. For a primitive value the reader already sits on the
                        // value's only token.
                        default:
                            reader.Skip();
                            break;
                    }
                    // Cleared before moving on, so a failure in the following Read is not blamed
                    // on the property just finished.
                    pname = null;
                    // The loop relies on each deserializer leaving the reader on the last token of
                    // its value, as Skip does. This Read then lands on the next PropertyName or on
                    // EndObject. Example: {"order":5,"x":[1,2]} reads 5, then moves to "x", skips
                    // to the closing bracket, and ends on EndObject.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Every exception, including JsonException from the start check, goes to the
                // context with the type alias and the current property name. The caller sees
                // whatever the context produces from these.
                context.RethrowException(ex, AmMemberAppPermissions_Def.Name, pname);
            }
        }
        /// <summary>
        /// Writes one complete JSON object, in the same property order as the index constants, 0
        /// first.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            // SerializeProperty gets the JSON name, the index and the wrapped value. Any choice to
            // write or omit a property is therefore made by the context. The lambda only writes
            // the bare value once the name is handled.
            context.SerializeProperty<AmExtendedMemberType>(writer, AmMemberAppPermissions_Def.MemberType_JsonName, AmMemberAppPermissions_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum<AmExtendedMemberType>(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberAppPermissions_Def.MemberGuid_JsonName, AmMemberAppPermissions_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberAppPermissions_Def.MemberDomainGuid_JsonName, AmMemberAppPermissions_Def.MemberDomainGuid_Index, MemberDomainGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberAppPermissions_Def.Application_JsonName, AmMemberAppPermissions_Def.Application_Index, Application, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<int>(writer, AmMemberAppPermissions_Def.Order_JsonName, AmMemberAppPermissions_Def.Order_Index, Order, (v) => { StjScalarRW.Write(writer, context, v); });
            // Dictionary properties use SerializeDictionaryOfScalarsProperty, whose lambda writes
            // a single element value, string here and enum in the next two calls.
            context.SerializeDictionaryOfScalarsProperty<String>(writer, AmMemberAppPermissions_Def.Conditions_JsonName, AmMemberAppPermissions_Def.Conditions_Index, Conditions, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeDictionaryOfScalarsProperty<AmEffectivePermissionValue>(writer, AmMemberAppPermissions_Def.OwnPerms_JsonName, AmMemberAppPermissions_Def.OwnPerms_Index, OwnPerms, (v) => { StjScalarRW.WriteEnum<AmEffectivePermissionValue>(writer, context, v); });
            context.SerializeDictionaryOfScalarsProperty<AmEffectivePermissionValue>(writer, AmMemberAppPermissions_Def.EffectivePerms_JsonName, AmMemberAppPermissions_Def.EffectivePerms_Index, EffectivePerms, (v) => { StjScalarRW.WriteEnum<AmEffectivePermissionValue>(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberAppPermissions_Def.MemberName_JsonName, AmMemberAppPermissions_Def.MemberName_Index, MemberName, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberAppPermissions_Def.MemberDomainName_JsonName, AmMemberAppPermissions_Def.MemberDomainName_Index, MemberDomainName, (v) => { StjScalarRW.Write(writer, context, v); });
            // Closes the object opened by WriteStartObject; the two calls must stay paired or the
            // writer's output is malformed.
            writer.WriteEndObject();
        }
        #endregion
    }
    /// <summary>
    /// Name and index constants for AmMemberAppPermissionToSet. Each _Index is paired with the
    /// _JsonName beneath it, and indices run 0 to 5 without gaps.
    /// </summary>
    public static class AmMemberAppPermissionToSet_Def
    {
        /// <summary>
        /// Returned by GetAlias and used to label read errors.
        /// </summary>
        public const String Name = "AmMemberAppPermissionToSet";

        /// <summary>
        /// The index identifies the property to the write context; the JSON name is the exact,
        /// case-sensitive key matched in Read.
        /// </summary>
        public const int MemberType_Index = 0;
        public const String MemberType_JsonName = "memberType";

        public const int MemberGuid_Index = 1;
        public const String MemberGuid_JsonName = "memberGuid";

        public const int MemberDomainGuid_Index = 2;
        public const String MemberDomainGuid_JsonName = "memberDomainGuid";

        public const int Application_Index = 3;
        public const String Application_JsonName = "application";

        public const int Conditions_Index = 4;
        public const String Conditions_JsonName = "conditions";

        public const int OwnPerms_Index = 5;
        public const String OwnPerms_JsonName = "ownPerms";

        /// <summary>
        /// Maps each JSON name to its index for GetDefinition. Dictionary's collection initializer
        /// calls Add, so a repeated JSON name here would throw while the static class initializes.
        /// </summary>
        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<String, int>(new Dictionary<String, int>
        {
            { MemberType_JsonName, MemberType_Index },
            { MemberGuid_JsonName, MemberGuid_Index },
            { MemberDomainGuid_JsonName, MemberDomainGuid_Index },
            { Application_JsonName, Application_Index },
            { Conditions_JsonName, Conditions_Index },
            { OwnPerms_JsonName, OwnPerms_Index },
        });
    }
    /// <summary>
    /// Writable counterpart of AmMemberAppPermissions with six of its properties: no order,
    /// effective permissions or display names.
    /// </summary>
    public class AmMemberAppPermissionToSet : IStjSerializable
    {
        #region Public data
        public virtual NullableStruct<AmExtendedMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> MemberDomainGuid { get; set; }
        public virtual NullableStruct<String> Application { get; set; }
        public virtual NullableStruct<Dictionary<String, String>> Conditions { get; set; }
        /// <summary>
        /// Values are AmPermissionValue rather than the AmEffectivePermissionValue used for
        /// reported permissions.
        /// </summary>
        public virtual NullableStruct<Dictionary<String, AmPermissionValue>> OwnPerms { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Properties start at their defaults until Read or a caller sets them.
        /// </summary>
        public AmMemberAppPermissionToSet() { }
        public virtual string GetAlias() { return AmMemberAppPermissionToSet_Def.Name; }
        public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmMemberAppPermissionToSet_Def.Properties; }
        /// <summary>
        /// Same token walk as AmMemberAppPermissions.Read: the reader must start on StartObject,
        /// unknown names are skipped, duplicates overwrite, and errors carry this type's alias.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            String pname = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType)); }
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    pname = reader.GetString();
                    reader.Read();
                    switch (pname)
                    {
                        case AmMemberAppPermissionToSet_Def.MemberType_JsonName:
                            MemberType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                            break;
                        case AmMemberAppPermissionToSet_Def.MemberGuid_JsonName:
                            MemberGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberAppPermissionToSet_Def.MemberDomainGuid_JsonName:
                            MemberDomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberAppPermissionToSet_Def.Application_JsonName:
                            Application = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmMemberAppPermissionToSet_Def.Conditions_JsonName:
                            // Conditions are read and written with the same string element reader
                            // and writer as in AmMemberAppPermissions.
                            Conditions = context.DeserializeDictionaryOfScalars<String>(ref reader, StjScalarRW.ReadStringNullable);
                            break;
                        case AmMemberAppPermissionToSet_Def.OwnPerms_JsonName:
                            // Element values use ReadEnum with AmPermissionValue, matching
                            // WriteEnum with the same type in Write.
                            OwnPerms = context.DeserializeDictionaryOfScalars<AmPermissionValue>(ref reader, StjScalarRW.ReadEnum<AmPermissionValue>);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    // Reset before advancing so a failure on the next token reports no property
                    // name.
                    pname = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Reports the failure with this type's alias and the property name, or null
                // outside a property.
                context.RethrowException(ex, AmMemberAppPermissionToSet_Def.Name, pname);
            }
        }
        /// <summary>
        /// Emits the six properties in index order 0 to 5, each through the write context.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<AmExtendedMemberType>(writer, AmMemberAppPermissionToSet_Def.MemberType_JsonName, AmMemberAppPermissionToSet_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum<AmExtendedMemberType>(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberAppPermissionToSet_Def.MemberGuid_JsonName, AmMemberAppPermissionToSet_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberAppPermissionToSet_Def.MemberDomainGuid_JsonName, AmMemberAppPermissionToSet_Def.MemberDomainGuid_Index, MemberDomainGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberAppPermissionToSet_Def.Application_JsonName, AmMemberAppPermissionToSet_Def.Application_Index, Application, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeDictionaryOfScalarsProperty<String>(writer, AmMemberAppPermissionToSet_Def.Conditions_JsonName, AmMemberAppPermissionToSet_Def.Conditions_Index, Conditions, (v) => { StjScalarRW.Write(writer, context, v); });
            // Dictionary of permission values whose elements are written as AmPermissionValue
            // enums.
            context.SerializeDictionaryOfScalarsProperty<AmPermissionValue>(writer, AmMemberAppPermissionToSet_Def.OwnPerms_JsonName, AmMemberAppPermissionToSet_Def.OwnPerms_Index, OwnPerms, (v) => { StjScalarRW.WriteEnum<AmPermissionValue>(writer, context, v); });
            writer.WriteEndObject();
        }
        #endregion
    }
    /// <summary>
    /// Constants for AmMemberPermission: twelve properties indexed 0 to 11. The JSON names match
    /// the other types, but an index is only meaningful within its own type; for example ownValue
    /// is 7 here and 5 in AmMemberPermissionToSet.
    /// </summary>
    public static class AmMemberPermission_Def
    {
        public const String Name = "AmMemberPermission";

        public const int MemberType_Index = 0;
        public const String MemberType_JsonName = "memberType";

        public const int MemberGuid_Index = 1;
        public const String MemberGuid_JsonName = "memberGuid";

        public const int MemberDomainGuid_Index = 2;
        public const String MemberDomainGuid_JsonName = "memberDomainGuid";

        public const int TargetDomainGuid_Index = 3;
        public const String TargetDomainGuid_JsonName = "targetDomainGuid";

        public const int PermissionGuid_Index = 4;
        public const String PermissionGuid_JsonName = "permissionGuid";

        public const int PermissionName_Index = 5;
        public const String PermissionName_JsonName = "permissionName";

        public const int PermissionSection_Index = 6;
        public const String PermissionSection_JsonName = "permissionSection";

        public const int OwnValue_Index = 7;
        public const String OwnValue_JsonName = "ownValue";

        public const int EffectiveValue_Index = 8;
        public const String EffectiveValue_JsonName = "effectiveValue";

        public const int MemberName_Index = 9;
        public const String MemberName_JsonName = "memberName";

        public const int MemberDomainName_Index = 10;
        public const String MemberDomainName_JsonName = "memberDomainName";

        public const int TargetDomainName_Index = 11;
        public const String TargetDomainName_JsonName = "targetDomainName";

        /// <summary>
        /// Name-to-index map returned by AmMemberPermission.GetDefinition, covering all twelve
        /// constants above.
        /// </summary>
        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<String, int>(new Dictionary<String, int>
        {
            { MemberType_JsonName, MemberType_Index },
            { MemberGuid_JsonName, MemberGuid_Index },
            { MemberDomainGuid_JsonName, MemberDomainGuid_Index },
            { TargetDomainGuid_JsonName, TargetDomainGuid_Index },
            { PermissionGuid_JsonName, PermissionGuid_Index },
            { PermissionName_JsonName, PermissionName_Index },
            { PermissionSection_JsonName, PermissionSection_Index },
            { OwnValue_JsonName, OwnValue_Index },
            { EffectiveValue_JsonName, EffectiveValue_Index },
            { MemberName_JsonName, MemberName_Index },
            { MemberDomainName_JsonName, MemberDomainName_Index },
            { TargetDomainName_JsonName, TargetDomainName_Index },
        });
    }
    /// <summary>
    /// Single permission entry for a member against a target domain, carrying the permission's
    /// identity, section, own and effective values, and display names.
    /// </summary>
    public class AmMemberPermission : IStjSerializable
    {
        #region Public data
        public virtual NullableStruct<AmExtendedMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> MemberDomainGuid { get; set; }
        public virtual NullableStruct<Guid> TargetDomainGuid { get; set; }
        public virtual NullableStruct<Guid> PermissionGuid { get; set; }
        public virtual NullableStruct<String> PermissionName { get; set; }
        /// <summary>
        /// Three enum-typed values, each read with DeserializeScalarEnum and written with WriteEnum
        /// for its own enum type.
        /// </summary>
        public virtual NullableStruct<AmPermissionSection> PermissionSection { get; set; }
        public virtual NullableStruct<AmPermissionValue> OwnValue { get; set; }
        public virtual NullableStruct<AmEffectivePermissionValue> EffectiveValue { get; set; }
        public virtual NullableStruct<String> MemberName { get; set; }
        public virtual NullableStruct<String> MemberDomainName { get; set; }
        public virtual NullableStruct<String> TargetDomainName { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// No values are set here; Read fills properties only for names found in the JSON.
        /// </summary>
        public AmMemberPermission() { }
        public virtual string GetAlias() { return AmMemberPermission_Def.Name; }
        public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmMemberPermission_Def.Properties; }
        /// <summary>
        /// Reader must start on StartObject. After the loop the reader is on the token that ended
        /// it, normally EndObject. Unknown names are skipped.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            String pname = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType)); }
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    pname = reader.GetString();
                    reader.Read();
                    switch (pname)
                    {
                        case AmMemberPermission_Def.MemberType_JsonName:
                            MemberType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                            break;
                        case AmMemberPermission_Def.MemberGuid_JsonName:
                            MemberGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermission_Def.MemberDomainGuid_JsonName:
                            MemberDomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermission_Def.TargetDomainGuid_JsonName:
                            // TargetDomainGuid is a plain Guid here, unlike the Guid? used for the
                            // same name in AmMemberPermissionToSet.
                            TargetDomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermission_Def.PermissionGuid_JsonName:
                            PermissionGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermission_Def.PermissionName_JsonName:
                            PermissionName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmMemberPermission_Def.PermissionSection_JsonName:
                            // Section, own value and effective value each use their own enum type,
                            // so one JSON token can map to different enum members depending on the
                            // field.
                            PermissionSection = context.DeserializeScalarEnum<AmPermissionSection>(ref reader);
                            break;
                        case AmMemberPermission_Def.OwnValue_JsonName:
                            OwnValue = context.DeserializeScalarEnum<AmPermissionValue>(ref reader);
                            break;
                        case AmMemberPermission_Def.EffectiveValue_JsonName:
                            EffectiveValue = context.DeserializeScalarEnum<AmEffectivePermissionValue>(ref reader);
                            break;
                        case AmMemberPermission_Def.MemberName_JsonName:
                            MemberName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmMemberPermission_Def.MemberDomainName_JsonName:
                            MemberDomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        case AmMemberPermission_Def.TargetDomainName_JsonName:
                            TargetDomainName = context.DeserializeScalarStringNullable(ref reader);
                            break;
                        default:
                            // Skips values under unknown names so newer JSON with extra fields can
                            // still be read.
                            reader.Skip();
                            break;
                    }
                    pname = null;
                    // Moves past the value just handled to the next PropertyName or EndObject,
                    // which ends the loop.
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // The alias and the current name, null outside a property, go to the context with
                // the exception.
                context.RethrowException(ex, AmMemberPermission_Def.Name, pname);
            }
        }
        /// <summary>
        /// Writes all twelve properties in index order; the write context handles any omission of
        /// unset values.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<AmExtendedMemberType>(writer, AmMemberPermission_Def.MemberType_JsonName, AmMemberPermission_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum<AmExtendedMemberType>(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermission_Def.MemberGuid_JsonName, AmMemberPermission_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermission_Def.MemberDomainGuid_JsonName, AmMemberPermission_Def.MemberDomainGuid_Index, MemberDomainGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermission_Def.TargetDomainGuid_JsonName, AmMemberPermission_Def.TargetDomainGuid_Index, TargetDomainGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermission_Def.PermissionGuid_JsonName, AmMemberPermission_Def.PermissionGuid_Index, PermissionGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberPermission_Def.PermissionName_JsonName, AmMemberPermission_Def.PermissionName_Index, PermissionName, (v) => { StjScalarRW.Write(writer, context, v); });
            // Enum values go through WriteEnum with their declared type so the output matches what
            // DeserializeScalarEnum reads back.
            context.SerializeProperty<AmPermissionSection>(writer, AmMemberPermission_Def.PermissionSection_JsonName, AmMemberPermission_Def.PermissionSection_Index, PermissionSection, (v) => { StjScalarRW.WriteEnum<AmPermissionSection>(writer, context, v); });
            context.SerializeProperty<AmPermissionValue>(writer, AmMemberPermission_Def.OwnValue_JsonName, AmMemberPermission_Def.OwnValue_Index, OwnValue, (v) => { StjScalarRW.WriteEnum<AmPermissionValue>(writer, context, v); });
            context.SerializeProperty<AmEffectivePermissionValue>(writer, AmMemberPermission_Def.EffectiveValue_JsonName, AmMemberPermission_Def.EffectiveValue_Index, EffectiveValue, (v) => { StjScalarRW.WriteEnum<AmEffectivePermissionValue>(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberPermission_Def.MemberName_JsonName, AmMemberPermission_Def.MemberName_Index, MemberName, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberPermission_Def.MemberDomainName_JsonName, AmMemberPermission_Def.MemberDomainName_Index, MemberDomainName, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<String>(writer, AmMemberPermission_Def.TargetDomainName_JsonName, AmMemberPermission_Def.TargetDomainName_Index, TargetDomainName, (v) => { StjScalarRW.Write(writer, context, v); });
            writer.WriteEndObject();
        }
        #endregion
    }
    /// <summary>
    /// Constants for AmMemberPermissionToSet: six properties indexed 0 to 5, reusing the JSON names
    /// of AmMemberPermission with different indices.
    /// </summary>
    public static class AmMemberPermissionToSet_Def
    {
        public const String Name = "AmMemberPermissionToSet";

        public const int MemberType_Index = 0;
        public const String MemberType_JsonName = "memberType";

        public const int MemberGuid_Index = 1;
        public const String MemberGuid_JsonName = "memberGuid";

        public const int MemberDomainGuid_Index = 2;
        public const String MemberDomainGuid_JsonName = "memberDomainGuid";

        public const int TargetDomainGuid_Index = 3;
        public const String TargetDomainGuid_JsonName = "targetDomainGuid";

        public const int PermissionGuid_Index = 4;
        public const String PermissionGuid_JsonName = "permissionGuid";

        /// <summary>
        /// Index 5 here, compared with 7 for the same JSON name in AmMemberPermission_Def, so
        /// indices must be taken from the matching _Def class.
        /// </summary>
        public const int OwnValue_Index = 5;
        public const String OwnValue_JsonName = "ownValue";

        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<String, int>(new Dictionary<String, int>
        {
            { MemberType_JsonName, MemberType_Index },
            { MemberGuid_JsonName, MemberGuid_Index },
            { MemberDomainGuid_JsonName, MemberDomainGuid_Index },
            { TargetDomainGuid_JsonName, TargetDomainGuid_Index },
            { PermissionGuid_JsonName, PermissionGuid_Index },
            { OwnValue_JsonName, OwnValue_Index },
        });
    }
    /// <summary>
    /// Writable form of a single member permission, with identity, target domain, permission and
    /// the value to apply.
    /// </summary>
    public class AmMemberPermissionToSet : IStjSerializable
    {
        #region Public data
        public virtual NullableStruct<AmExtendedMemberType> MemberType { get; set; }
        public virtual NullableStruct<Guid> MemberGuid { get; set; }
        public virtual NullableStruct<Guid> MemberDomainGuid { get; set; }
        /// <summary>
        /// Typed Guid? and read with DeserializeScalarGuidNullable, so a JSON null target domain
        /// can be represented. Every other Guid field in these types uses plain Guid.
        /// </summary>
        public virtual NullableStruct<Guid?> TargetDomainGuid { get; set; }
        public virtual NullableStruct<Guid> PermissionGuid { get; set; }
        public virtual NullableStruct<AmPermissionValue> OwnValue { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// All six properties start at their defaults.
        /// </summary>
        public AmMemberPermissionToSet() { }
        public virtual string GetAlias() { return AmMemberPermissionToSet_Def.Name; }
        public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmMemberPermissionToSet_Def.Properties; }
        /// <summary>
        /// Same object walk as the other Read methods; only TargetDomainGuid uses a nullable-Guid
        /// reader.
        /// </summary>
        public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
        {
            String pname = null;
            try
            {
                if (reader.TokenType != JsonTokenType.StartObject) { throw new JsonException(string.Format("Expected StartObject token but found {0}.", reader.TokenType)); }
                reader.Read();
                while (reader.TokenType == JsonTokenType.PropertyName)
                {
                    pname = reader.GetString();
                    reader.Read();
                    switch (pname)
                    {
                        case AmMemberPermissionToSet_Def.MemberType_JsonName:
                            MemberType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                            break;
                        case AmMemberPermissionToSet_Def.MemberGuid_JsonName:
                            MemberGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermissionToSet_Def.MemberDomainGuid_JsonName:
                            MemberDomainGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermissionToSet_Def.TargetDomainGuid_JsonName:
                            // The nullable Guid reader is the one that fits the Guid? payload of
                            // this property; the plain Guid reader is used for the rest.
                            TargetDomainGuid = context.DeserializeScalarGuidNullable(ref reader);
                            break;
                        case AmMemberPermissionToSet_Def.PermissionGuid_JsonName:
                            PermissionGuid = context.DeserializeScalarGuid(ref reader);
                            break;
                        case AmMemberPermissionToSet_Def.OwnValue_JsonName:
                            OwnValue = context.DeserializeScalarEnum<AmPermissionValue>(ref reader);
                            break;
                        default:
                            // Unknown names are skipped; an object or array value is passed over
                            // up to its closing token.
                            reader.Skip();
                            break;
                    }
                    pname = null;
                    reader.Read();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported with this type's alias and the property then being read.
                context.RethrowException(ex, AmMemberPermissionToSet_Def.Name, pname);
            }
        }
        /// <summary>
        /// Writes the six properties in index order 0 to 5.
        /// </summary>
        public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
        {
            writer.WriteStartObject();
            context.SerializeProperty<AmExtendedMemberType>(writer, AmMemberPermissionToSet_Def.MemberType_JsonName, AmMemberPermissionToSet_Def.MemberType_Index, MemberType, (v) => { StjScalarRW.WriteEnum<AmExtendedMemberType>(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermissionToSet_Def.MemberGuid_JsonName, AmMemberPermissionToSet_Def.MemberGuid_Index, MemberGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermissionToSet_Def.MemberDomainGuid_JsonName, AmMemberPermissionToSet_Def.MemberDomainGuid_Index, MemberDomainGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            // SerializeProperty is instantiated with Guid?, so the lambda receives a nullable Guid
            // and overload resolution picks the Write that takes one.
            context.SerializeProperty<Guid?>(writer, AmMemberPermissionToSet_Def.TargetDomainGuid_JsonName, AmMemberPermissionToSet_Def.TargetDomainGuid_Index, TargetDomainGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<Guid>(writer, AmMemberPermissionToSet_Def.PermissionGuid_JsonName, AmMemberPermissionToSet_Def.PermissionGuid_Index, PermissionGuid, (v) => { StjScalarRW.Write(writer, context, v); });
            context.SerializeProperty<AmPermissionValue>(writer, AmMemberPermissionToSet_Def.OwnValue_JsonName, AmMemberPermissionToSet_Def.OwnValue_Index, OwnValue, (v) => { StjScalarRW.WriteEnum<AmPermissionValue>(writer, context, v); });
            writer.WriteEndObject();
        }
        #endregion
    }
    /// <summary>
    /// Constants for a parent-child relation between two members: each side has a type, a GUID and
    /// a native-domain GUID, indexed 0 to 5.
    /// </summary>
    public static class AmMemberRelation_Def
    {
        public const String Name = "AmMemberRelation";

        public const int ParentType_Index = 0;
        public const String ParentType_JsonName = "parentType";

        public const int ParentGuid_Index = 1;
        public const String ParentGuid_JsonName = "parentGuid";

        public const int ParentNativeDomainGuid_Index = 2;
        public const String ParentNativeDomainGuid_JsonName = "parentNativeDomainGuid";

        public const int ChildType_Index = 3;
        public const String ChildType_JsonName = "childType";

        public const int ChildGuid_Index = 4;
        public const String ChildGuid_JsonName = "childGuid";

        public const int ChildNativeDomainGuid_Index = 5;
        public const String ChildNativeDomainGuid_JsonName = "childNativeDomainGuid";

        /// <summary>
        /// Name-to-index map for the six relation properties; a repeated name would throw when the
        /// static class initializes.
        /// </summary>
        public static readonly ReadOnlyDictionary<String, int> Properties = new ReadOnlyDictionary<String, int>(new Dictionary<String, int>
        {
            { ParentType_JsonName, ParentType_Index },
            { ParentGuid_JsonName, ParentGuid_Index },
            { ParentNativeDomainGuid_JsonName, ParentNativeDomainGuid_Index },
            { ChildType_JsonName, ChildType_Index },
            { ChildGuid_JsonName, ChildGuid_Index },
            { ChildNativeDomainGuid_JsonName, ChildNativeDomainGuid_Index },
        });
    }
}
