/*
 * Model types that read and write themselves as JSON through System.Text.Json, driven by the key
 * and slot constants of the matching `_Def` classes. `Read` walks a `Utf8JsonReader` object one
 * property at a time, hands each known key to a typed helper on `StjReadContext`, skips unknown
 * keys, and routes any exception through `RethrowException` with the type and property name.
 * `Write` emits every property in slot order through `StjWriteContext`, passing each key, slot and
 * value together. `HasAnySubValue` ORs the properties' own checks, and `Reduce` uses it to turn an
 * instance with nothing in it into `NoValue`, or else rebuilds it from each property's reduced
 * form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using static System.Text.Json.JsonTokenType; // used for more brevity in Read() methods
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared;

/// <summary>
/// Ownership entry for one application: an owner given by type, GUID and domain GUID, an ordering
/// number, string conditions, and effective permission values keyed by string.
/// </summary>
public class AmAppPermissions : IStjSerializable, IReducible<AmAppPermissions>
{
   public virtual NullableStruct<AmExtendedMemberType> OwnerType { get; set; }
   public virtual NullableStruct<Guid> OwnerGuid { get; set; }
   public virtual NullableStruct<Guid> OwnerDomainGuid { get; set; }
   public virtual NullableStruct<string> Application { get; set; }
   public virtual NullableStruct<int> Order { get; set; }
   /// <summary>
   /// Condition map with string keys and string values. `Read` fills it through the nullable-string
   /// scalar reader.
   /// </summary>
   public virtual NullableStruct<Dictionary<string,string>> Conditions { get; set; }
   /// <summary>
   /// Per-key permission map whose values are `AmEffectivePermissionValue` enum members, read and
   /// written as enums.
   /// </summary>
   public virtual NullableStruct<Dictionary<string,AmEffectivePermissionValue>> OwnPerms { get; set; }
   /// <summary>
   /// True when at least one of the seven properties reports a sub value. The `||` chain stops at
   /// the first one that does.
   /// </summary>
   public virtual bool HasAnySubValue {
      get {
         return OwnerType.HasAnySubValue ||
                OwnerGuid.HasAnySubValue ||
                OwnerDomainGuid.HasAnySubValue ||
                Application.HasAnySubValue ||
                Order.HasAnySubValue ||
                Conditions.HasAnySubValue ||
                OwnPerms.HasAnySubValue;
      }
   }

   /// <summary>
   /// Collapses an instance in two ways. If no property has a sub value, the result is `NoValue`
   /// rather than an empty object. Otherwise the result is a new instance whose seven properties
   /// are each replaced by their own `Reduce()`. For example, an instance where only `Order` has a
   /// value yields a fresh object carrying `Order.Reduce()`, with each of the other six set to its
   /// own reduced form.
   /// </summary>
   public virtual NullableStruct<AmAppPermissions> Reduce()
   {
      if (HasAnySubValue) {
         return new AmAppPermissions() {
            OwnerType = OwnerType.Reduce(),
            OwnerGuid = OwnerGuid.Reduce(),
            OwnerDomainGuid = OwnerDomainGuid.Reduce(),
            Application = Application.Reduce(),
            Order = Order.Reduce(),
            Conditions = Conditions.Reduce(),
            OwnPerms = OwnPerms.Reduce() 
         };
      } else {
         return NullableStruct<AmAppPermissions>.NoValue;
      }
   }
   /// <summary>
   /// Parameterless constructor used by the object initializer in `Reduce`.
   /// </summary>
   public AmAppPermissions() { }

   /// <summary>
   /// Type label returned as the alias, here "AmAppPermissions".
   /// </summary>
   public virtual string GetAlias() { return nameof(AmAppPermissions); }
   /// <summary>
   /// Returns the shared read-only key-to-slot map, not a copy.
   /// </summary>
   public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmAppPermissions_Def.Properties; }
   /// <summary>
   /// Expects the reader to sit on this object's `StartObject` token and stops when the current
   /// token is no longer a property name, which for well-formed JSON is the matching `EndObject`.
   /// If a key appears twice, the later value overwrites the earlier one. Keys that never appear
   /// leave their properties untouched.
   /// </summary>
   public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
      // Holds the key currently being read so that the catch block can name it. It stays null
      // outside a property.
      string jsonName = null;
      try {
         if (reader.TokenType != StartObject) throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
         // Moves to the first key, or straight to `EndObject` for `{}`, in which case the loop
         // body never runs.
         reader.Read();
         while (reader.TokenType == PropertyName) {
            jsonName = reader.GetString();
            // Steps from the key to its value. Each helper below is then handed the reader
            // positioned on the value's first token.
            reader.Read();
            // A C# switch on a string compares ordinally, so keys must match the camelCase
            // constants exactly, including case.
            switch (jsonName) {
               case AmAppPermissions_Def.OwnerType_JsonName: {
                  // The owner type is parsed as an `AmExtendedMemberType` enum value.
                  OwnerType = context.DeserializeScalarEnum<AmExtendedMemberType>(ref reader);
                  break;
               }
               case AmAppPermissions_Def.OwnerGuid_JsonName: {
                  OwnerGuid = context.DeserializeScalarGuid(ref reader);
                  break;
               }
               case AmAppPermissions_Def.OwnerDomainGuid_JsonName: {
                  OwnerDomainGuid = context.DeserializeScalarGuid(ref reader);
                  break;
               }
               case AmAppPermissions_Def.Application_JsonName: {
                  Application = context.DeserializeScalarStringNullable(ref reader);
                  break;
               }
               case AmAppPermissions_Def.Order_JsonName: {
                  Order = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmAppPermissions_Def.Conditions_JsonName: {
                  // Parses an object of string values. Each value goes through
                  // `StjScalarRW.ReadStringNullable`.
                  Conditions = context.DeserializeDictionaryOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                  break;
               }
               case AmAppPermissions_Def.OwnPerms_JsonName: {
                  // Parses an object whose values are `AmEffectivePermissionValue` enum members,
                  // using the generic `StjScalarRW.ReadEnum` reader.
                  OwnPerms = context.DeserializeDictionaryOfScalars<AmEffectivePermissionValue>(ref reader, StjScalarRW.ReadEnum<AmEffectivePermissionValue>);
                  break;
               }
               default: {
                  // For an unknown key, `Skip` passes over a nested object or array as a whole, so
                  // the next `Read` lands on the following key rather than inside the skipped
                  // value.
                  reader.Skip();
                  break;
               }
            }
            // Clears the key before advancing, so an error in the next `Read` is not attributed to
            // the property just finished.
            jsonName = null;
            // Moves past the value's last token to the next key or to `EndObject`.
            reader.Read();
         }
      } catch (Exception ex) {
         // Every failure, including the `StartObject` check, leaves through the context together
         // with the type label and the key that was being read, which is null if the failure
         // happened between properties.
         context.RethrowException(ex, AmAppPermissions_Def.Name, jsonName);
      }
   }

   /// <summary>
   /// Writes one JSON object. Each property is handed to the context along with its key and slot,
   /// and the lambda is the callback that writes the value itself. The calls follow slot order 0 to
   /// 6.
   /// </summary>
   public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
   {
      writer.WriteStartObject();

      // Enum-typed values use `WriteEnum` rather than the plain scalar `Write`.
      context.SerializeProperty(writer, AmAppPermissions_Def.OwnerType_JsonName, AmAppPermissions_Def.OwnerType_Index, OwnerType, v => StjScalarRW.WriteEnum(writer, context, v));
      context.SerializeProperty(writer, AmAppPermissions_Def.OwnerGuid_JsonName, AmAppPermissions_Def.OwnerGuid_Index, OwnerGuid, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmAppPermissions_Def.OwnerDomainGuid_JsonName, AmAppPermissions_Def.OwnerDomainGuid_Index, OwnerDomainGuid, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmAppPermissions_Def.Application_JsonName, AmAppPermissions_Def.Application_Index, Application, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmAppPermissions_Def.Order_JsonName, AmAppPermissions_Def.Order_Index, Order, v => StjScalarRW.Write(writer, context, v));
      // Dictionary properties go through `SerializeDictionaryOfScalarsProperty`, with a per-value
      // writer. Condition values use plain `Write`, while `OwnPerms` values use `WriteEnum`.
      context.SerializeDictionaryOfScalarsProperty(writer, AmAppPermissions_Def.Conditions_JsonName, AmAppPermissions_Def.Conditions_Index, Conditions, v => StjScalarRW.Write(writer, context, v));
      context.SerializeDictionaryOfScalarsProperty(writer, AmAppPermissions_Def.OwnPerms_JsonName, AmAppPermissions_Def.OwnPerms_Index, OwnPerms, v => StjScalarRW.WriteEnum(writer, context, v));

      writer.WriteEndObject();
   }
}

/// <summary>
/// Permission record tying an application and an identified entity to string conditions and
/// `AmPermissionValue` entries keyed by string.
/// </summary>
public class AmAppPermissionsRecord : IStjSerializable, IReducible<AmAppPermissionsRecord>
{
   public virtual NullableStruct<string> RecordId { get; set; }
   public virtual NullableStruct<string> Application { get; set; }
   /// <summary>
   /// Nested object rather than a scalar. It is read with `DeserializeObject` and written with
   /// `SerializeObjectProperty`, and no per-value lambda is involved.
   /// </summary>
   public virtual NullableStruct<AmEntityIdentification> Entity { get; set; }
   public virtual NullableStruct<Dictionary<string,string>> Conditions { get; set; }
   /// <summary>
   /// Uses `AmPermissionValue`, not the `AmEffectivePermissionValue` used by
   /// `AmAppPermissions.OwnPerms`.
   /// </summary>
   public virtual NullableStruct<Dictionary<string,AmPermissionValue>> Permissions { get; set; }
   /// <summary>
   /// True if any of the five properties, including the nested `Entity`, reports a sub value.
   /// </summary>
   public virtual bool HasAnySubValue {
      get {
         return RecordId.HasAnySubValue ||
                Application.HasAnySubValue ||
                Entity.HasAnySubValue ||
                Conditions.HasAnySubValue ||
                Permissions.HasAnySubValue;
      }
   }

   /// <summary>
   /// Returns `NoValue` when `HasAnySubValue` is false. Otherwise it builds a new record whose
   /// properties, `Entity` included, are each their own `Reduce()`.
   /// </summary>
   public virtual NullableStruct<AmAppPermissionsRecord> Reduce()
   {
      if (HasAnySubValue) {
         return new AmAppPermissionsRecord() {
            RecordId = RecordId.Reduce(),
            Application = Application.Reduce(),
            Entity = Entity.Reduce(),
            Conditions = Conditions.Reduce(),
            Permissions = Permissions.Reduce() 
         };
      } else {
         return NullableStruct<AmAppPermissionsRecord>.NoValue;
      }
   }
   public AmAppPermissionsRecord() { }

   public virtual string GetAlias() { return nameof(AmAppPermissionsRecord); }
   public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmAppPermissionsRecord_Def.Properties; }
   /// <summary>
   /// Same token walk as `AmAppPermissions.Read`: start on `StartObject`, then read key, value,
   /// advance until `EndObject`, skip unknown keys, and report errors with the current key.
   /// </summary>
   public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
      string jsonName = null;
      try {
         if (reader.TokenType != StartObject) throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
         reader.Read();
         while (reader.TokenType == PropertyName) {
            jsonName = reader.GetString();
            reader.Read();
            switch (jsonName) {
               case AmAppPermissionsRecord_Def.RecordId_JsonName: {
                  RecordId = context.DeserializeScalarStringNullable(ref reader);
                  break;
               }
               case AmAppPermissionsRecord_Def.Application_JsonName: {
                  Application = context.DeserializeScalarStringNullable(ref reader);
                  break;
               }
               case AmAppPermissionsRecord_Def.Entity_JsonName: {
                  // Hands the reader, positioned on the nested object's start, to the context,
                  // which builds an `AmEntityIdentification` from it.
                  Entity = context.DeserializeObject<AmEntityIdentification>(ref reader);
                  break;
               }
               case AmAppPermissionsRecord_Def.Conditions_JsonName: {
                  Conditions = context.DeserializeDictionaryOfScalars<string>(ref reader, StjScalarRW.ReadStringNullable);
                  break;
               }
               case AmAppPermissionsRecord_Def.Permissions_JsonName: {
                  // Dictionary values are parsed as `AmPermissionValue` enum members.
                  Permissions = context.DeserializeDictionaryOfScalars<AmPermissionValue>(ref reader, StjScalarRW.ReadEnum<AmPermissionValue>);
                  break;
               }
               default: {
                  reader.Skip();
                  break;
               }
            }
            jsonName = null;
            reader.Read();
         }
      } catch (Exception ex) {
         // Errors are tagged "AmAppPermissionsRecord" plus the key being read.
         context.RethrowException(ex, AmAppPermissionsRecord_Def.Name, jsonName);
      }
   }

   /// <summary>
   /// Writes the five properties in slot order 0 to 4.
   /// </summary>
   public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
   {
      writer.WriteStartObject();

      context.SerializeProperty(writer, AmAppPermissionsRecord_Def.RecordId_JsonName, AmAppPermissionsRecord_Def.RecordId_Index, RecordId, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmAppPermissionsRecord_Def.Application_JsonName, AmAppPermissionsRecord_Def.Application_Index, Application, v => StjScalarRW.Write(writer, context, v));
      // Nested object written by the context from the entity value. There is no scalar writer
      // callback.
      context.SerializeObjectProperty(writer, AmAppPermissionsRecord_Def.Entity_JsonName, AmAppPermissionsRecord_Def.Entity_Index, Entity);
      context.SerializeDictionaryOfScalarsProperty(writer, AmAppPermissionsRecord_Def.Conditions_JsonName, AmAppPermissionsRecord_Def.Conditions_Index, Conditions, v => StjScalarRW.Write(writer, context, v));
      // Permission values are written as enums.
      context.SerializeDictionaryOfScalarsProperty(writer, AmAppPermissionsRecord_Def.Permissions_JsonName, AmAppPermissionsRecord_Def.Permissions_Index, Permissions, v => StjScalarRW.WriteEnum(writer, context, v));

      writer.WriteEndObject();
   }
}

/// <summary>
/// Domain reference made of a GUID and a name.
/// </summary>
public class AmDomainIdentification : IStjSerializable, IReducible<AmDomainIdentification>
{
   public virtual NullableStruct<Guid> Guid { get; set; }
   public virtual NullableStruct<string> Name { get; set; }
   /// <summary>
   /// True if either the GUID or the name reports a sub value.
   /// </summary>
   public virtual bool HasAnySubValue {
      get {
         return Guid.HasAnySubValue ||
                Name.HasAnySubValue;
      }
   }

   /// <summary>
   /// `NoValue` when neither property has a sub value. Otherwise a new instance holding both
   /// reduced properties.
   /// </summary>
   public virtual NullableStruct<AmDomainIdentification> Reduce()
   {
      if (HasAnySubValue) {
         return new AmDomainIdentification() {
            Guid = Guid.Reduce(),
            Name = Name.Reduce() 
         };
      } else {
         return NullableStruct<AmDomainIdentification>.NoValue;
      }
   }
   public AmDomainIdentification() { }

   public virtual string GetAlias() { return nameof(AmDomainIdentification); }
   public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmDomainIdentification_Def.Properties; }
   /// <summary>
   /// Reads only the keys "guid" and "name", and skips every other key.
   /// </summary>
   public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
      string jsonName = null;
      try {
         if (reader.TokenType != StartObject) throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
         reader.Read();
         while (reader.TokenType == PropertyName) {
            jsonName = reader.GetString();
            reader.Read();
            switch (jsonName) {
               case AmDomainIdentification_Def.Guid_JsonName: {
                  // The "guid" value is parsed as a `Guid` scalar.
                  Guid = context.DeserializeScalarGuid(ref reader);
                  break;
               }
               case AmDomainIdentification_Def.Name_JsonName: {
                  Name = context.DeserializeScalarStringNullable(ref reader);
                  break;
               }
               default: {
                  reader.Skip();
                  break;
               }
            }
            jsonName = null;
            reader.Read();
         }
      } catch (Exception ex) {
         // Errors are tagged "AmDomainIdentification" plus the key being read.
         context.RethrowException(ex, AmDomainIdentification_Def.Name, jsonName);
      }
   }

   /// <summary>
   /// Writes "guid" at slot 0, then "name" at slot 1.
   /// </summary>
   public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
   {
      writer.WriteStartObject();

      context.SerializeProperty(writer, AmDomainIdentification_Def.Guid_JsonName, AmDomainIdentification_Def.Guid_Index, Guid, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainIdentification_Def.Name_JsonName, AmDomainIdentification_Def.Name_Index, Name, v => StjScalarRW.Write(writer, context, v));

      writer.WriteEndObject();
   }
}

/// <summary>
/// Per-domain summary: the domain's GUID, name and state, plus eight 32-bit counters for
/// subdomains, native users and native groups.
/// </summary>
public class AmDomainStats : IStjSerializable, IReducible<AmDomainStats>
{
   public virtual NullableStruct<Guid> DomainGuid { get; set; }
   public virtual NullableStruct<string> DomainName { get; set; }
   /// <summary>
   /// Domain state as an `AmDomainState` enum, read with `DeserializeScalarEnum` and written with
   /// `WriteEnum`.
   /// </summary>
   public virtual NullableStruct<AmDomainState> DomainState { get; set; }
   /// <summary>
   /// Counters are plain `int` values. None of this code relates the total, valid and blocked
   /// counts to each other.
   /// </summary>
   public virtual NullableStruct<int> TotalSubdomains { get; set; }
   public virtual NullableStruct<int> BlockedSubdomains { get; set; }
   public virtual NullableStruct<int> ValidSubdomains { get; set; }
   public virtual NullableStruct<int> TotalNativeUsers { get; set; }
   public virtual NullableStruct<int> ValidNativeUsers { get; set; }
   public virtual NullableStruct<int> BlockedNativeUsers { get; set; }
   public virtual NullableStruct<int> TotalNativeGroups { get; set; }
   public virtual NullableStruct<int> TotalNativeImplicitGroups { get; set; }
   /// <summary>
   /// True if any of the eleven properties reports a sub value.
   /// </summary>
   public virtual bool HasAnySubValue
   {
      get
      {
         return DomainGuid.HasAnySubValue ||
                DomainName.HasAnySubValue ||
                DomainState.HasAnySubValue ||
                TotalSubdomains.HasAnySubValue ||
                BlockedSubdomains.HasAnySubValue ||
                ValidSubdomains.HasAnySubValue ||
                TotalNativeUsers.HasAnySubValue ||
                ValidNativeUsers.HasAnySubValue ||
                BlockedNativeUsers.HasAnySubValue ||
                TotalNativeGroups.HasAnySubValue ||
                TotalNativeImplicitGroups.HasAnySubValue;
      }
   }

   /// <summary>
   /// `NoValue` when no property has a sub value. Otherwise a new instance with all eleven
   /// properties reduced individually.
   /// </summary>
   public virtual NullableStruct<AmDomainStats> Reduce()
   {
      if (HasAnySubValue) {
         return new AmDomainStats() {
            DomainGuid = DomainGuid.Reduce(),
            DomainName = DomainName.Reduce(),
            DomainState = DomainState.Reduce(),
            TotalSubdomains = TotalSubdomains.Reduce(),
            BlockedSubdomains = BlockedSubdomains.Reduce(),
            ValidSubdomains = ValidSubdomains.Reduce(),
            TotalNativeUsers = TotalNativeUsers.Reduce(),
            ValidNativeUsers = ValidNativeUsers.Reduce(),
            BlockedNativeUsers = BlockedNativeUsers.Reduce(),
            TotalNativeGroups = TotalNativeGroups.Reduce(),
            TotalNativeImplicitGroups = TotalNativeImplicitGroups.Reduce() 
         };
      } else {
         return NullableStruct<AmDomainStats>.NoValue;
      }
   }
   public AmDomainStats() { }

   public virtual string GetAlias() { return nameof(AmDomainStats); }
   public virtual ReadOnlyDictionary<string, int> GetDefinition() { return AmDomainStats_Def.Properties; }
   /// <summary>
   /// Same walk as the other readers. All eight counter keys go through `DeserializeScalarInt32`.
   /// </summary>
   public virtual void Read(ref Utf8JsonReader reader, StjReadContext context) {
      string jsonName = null;
      try {
         if (reader.TokenType != StartObject) throw new JsonException($"Expected StartObject token but found {reader.TokenType}.");
         reader.Read();
         while (reader.TokenType == PropertyName) {
            jsonName = reader.GetString();
            reader.Read();
            switch (jsonName) {
               case AmDomainStats_Def.DomainGuid_JsonName: {
                  DomainGuid = context.DeserializeScalarGuid(ref reader);
                  break;
               }
               case AmDomainStats_Def.DomainName_JsonName: {
                  DomainName = context.DeserializeScalarStringNullable(ref reader);
                  break;
               }
               case AmDomainStats_Def.DomainState_JsonName: {
                  // Domain state is parsed as an `AmDomainState` enum value.
                  DomainState = context.DeserializeScalarEnum<AmDomainState>(ref reader);
                  break;
               }
               case AmDomainStats_Def.TotalSubdomains_JsonName: {
                  // Each counter is parsed by `DeserializeScalarInt32`, so a value outside the
                  // `int` range is left to that helper.
                  TotalSubdomains = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.BlockedSubdomains_JsonName: {
                  BlockedSubdomains = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.ValidSubdomains_JsonName: {
                  ValidSubdomains = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.TotalNativeUsers_JsonName: {
                  TotalNativeUsers = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.ValidNativeUsers_JsonName: {
                  ValidNativeUsers = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.BlockedNativeUsers_JsonName: {
                  BlockedNativeUsers = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.TotalNativeGroups_JsonName: {
                  TotalNativeGroups = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               case AmDomainStats_Def.TotalNativeImplicitGroups_JsonName: {
                  TotalNativeImplicitGroups = context.DeserializeScalarInt32(ref reader);
                  break;
               }
               default: {
                  // Unknown keys are skipped whole, so extra fields in the input do not break the
                  // read.
                  reader.Skip();
                  break;
               }
            }
            jsonName = null;
            reader.Read();
         }
      } catch (Exception ex) {
         // Errors are tagged "AmDomainStats" plus the key being read.
         context.RethrowException(ex, AmDomainStats_Def.Name, jsonName);
      }
   }

   /// <summary>
   /// Writes all eleven properties in slot order 0 to 10. Only `DomainState` uses the enum writer.
   /// </summary>
   public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
   {
      writer.WriteStartObject();

      context.SerializeProperty(writer, AmDomainStats_Def.DomainGuid_JsonName, AmDomainStats_Def.DomainGuid_Index, DomainGuid, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.DomainName_JsonName, AmDomainStats_Def.DomainName_Index, DomainName, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.DomainState_JsonName, AmDomainStats_Def.DomainState_Index, DomainState, v => StjScalarRW.WriteEnum(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.TotalSubdomains_JsonName, AmDomainStats_Def.TotalSubdomains_Index, TotalSubdomains, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.BlockedSubdomains_JsonName, AmDomainStats_Def.BlockedSubdomains_Index, BlockedSubdomains, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.ValidSubdomains_JsonName, AmDomainStats_Def.ValidSubdomains_Index, ValidSubdomains, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.TotalNativeUsers_JsonName, AmDomainStats_Def.TotalNativeUsers_Index, TotalNativeUsers, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.ValidNativeUsers_JsonName, AmDomainStats_Def.ValidNativeUsers_Index, ValidNativeUsers, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.BlockedNativeUsers_JsonName, AmDomainStats_Def.BlockedNativeUsers_Index, BlockedNativeUsers, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.TotalNativeGroups_JsonName, AmDomainStats_Def.TotalNativeGroups_Index, TotalNativeGroups, v => StjScalarRW.Write(writer, context, v));
      context.SerializeProperty(writer, AmDomainStats_Def.TotalNativeImplicitGroups_JsonName, AmDomainStats_Def.TotalNativeImplicitGroups_Index, TotalNativeImplicitGroups, v => StjScalarRW.Write(writer, context, v));

      writer.WriteEndObject();
   }
}
