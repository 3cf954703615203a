/*
 * Fixed schema tables for five JSON object types. Each static class pairs every property's JSON
 * key (`_JsonName`) with its slot number (`_Index`), and the slot numbers run 0, 1, 2 … in
 * declaration order. `Properties` collects those pairs into a read-only name-to-index map, and the
 * serialization classes return it from `GetDefinition`. `Name` is the type label that the readers
 * pass to `RethrowException`. To add a property, add a new `_Index`/`_JsonName` pair and its
 * `Properties` entry here, plus a matching `case` in `Read` and a `Serialize` call in `Write`.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared;

/// <summary>
/// Schema for `AmAppPermissions`: seven properties with slots 0 to 6.
/// </summary>
public static class AmAppPermissions_Def {
   /// <summary>
   /// Type label used when a read error is reported for this type.
   /// </summary>
   public const string Name = "AmAppPermissions";
   public const int OwnerType_Index = 0;
   public const string OwnerType_JsonName = "ownerType";
   public const int OwnerGuid_Index = 1;
   public const string OwnerGuid_JsonName = "ownerGuid";
   public const int OwnerDomainGuid_Index = 2;
   public const string OwnerDomainGuid_JsonName = "ownerDomainGuid";
   public const int Application_Index = 3;
   public const string Application_JsonName = "application";
   public const int Order_Index = 4;
   public const string Order_JsonName = "order";
   public const int Conditions_Index = 5;
   public const string Conditions_JsonName = "conditions";
   public const int OwnPerms_Index = 6;
   public const string OwnPerms_JsonName = "ownPerms";
   /// <summary>
   /// Key-to-slot lookup. For example, `Properties["order"]` is 4. The collection initializer calls
   /// `Dictionary.Add`, so two entries with the same key would throw while the class is being
   /// initialized.
   /// </summary>
   public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>() {
      {OwnerType_JsonName, OwnerType_Index}, {OwnerGuid_JsonName, OwnerGuid_Index}, {OwnerDomainGuid_JsonName, OwnerDomainGuid_Index}, {Application_JsonName, Application_Index}, {Order_JsonName, Order_Index}, {Conditions_JsonName, Conditions_Index}, {OwnPerms_JsonName, OwnPerms_Index} 
   });
}

/// <summary>
/// Schema for `AmAppPermissionsRecord`. `application` and `conditions` share their JSON keys with
/// `AmAppPermissions` but sit at slots 1 and 3 here, not 3 and 5, so slots are only meaningful
/// within one type.
/// </summary>
public static class AmAppPermissionsRecord_Def {
   public const string Name = "AmAppPermissionsRecord";
   public const int RecordId_Index = 0;
   public const string RecordId_JsonName = "recordId";
   public const int Application_Index = 1;
   public const string Application_JsonName = "application";
   public const int Entity_Index = 2;
   public const string Entity_JsonName = "entity";
   public const int Conditions_Index = 3;
   public const string Conditions_JsonName = "conditions";
   public const int Permissions_Index = 4;
   public const string Permissions_JsonName = "permissions";
   /// <summary>
   /// JSON key to slot for the record type. For example, `Properties["permissions"]` is 4.
   /// </summary>
   public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>() {
      {RecordId_JsonName, RecordId_Index}, {Application_JsonName, Application_Index}, {Entity_JsonName, Entity_Index}, {Conditions_JsonName, Conditions_Index}, {Permissions_JsonName, Permissions_Index} 
   });
}

/// <summary>
/// Schema for `AmDomainIdentification`. The constant `Name` is the type label, while `Name_Index`
/// and `Name_JsonName` describe the property whose key is "name" at slot 1.
/// </summary>
public static class AmDomainIdentification_Def {
   public const string Name = "AmDomainIdentification";
   public const int Guid_Index = 0;
   public const string Guid_JsonName = "guid";
   public const int Name_Index = 1;
   public const string Name_JsonName = "name";
   public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>() {
      {Guid_JsonName, Guid_Index}, {Name_JsonName, Name_Index} 
   });
}

/// <summary>
/// Schema for `AmDomainStats`: eleven properties, with the counters at slots 3 to 10.
/// </summary>
public static class AmDomainStats_Def {
   public const string Name = "AmDomainStats";
   public const int DomainGuid_Index = 0;
   public const string DomainGuid_JsonName = "domainGuid";
   public const int DomainName_Index = 1;
   public const string DomainName_JsonName = "domainName";
   public const int DomainState_Index = 2;
   public const string DomainState_JsonName = "domainState";
   public const int TotalSubdomains_Index = 3;
   public const string TotalSubdomains_JsonName = "totalSubdomains";
   public const int BlockedSubdomains_Index = 4;
   public const string BlockedSubdomains_JsonName = "blockedSubdomains";
   public const int ValidSubdomains_Index = 5;
   public const string ValidSubdomains_JsonName = "validSubdomains";
   public const int TotalNativeUsers_Index = 6;
   public const string TotalNativeUsers_JsonName = "totalNativeUsers";
   public const int ValidNativeUsers_Index = 7;
   public const string ValidNativeUsers_JsonName = "validNativeUsers";
   public const int BlockedNativeUsers_Index = 8;
   public const string BlockedNativeUsers_JsonName = "blockedNativeUsers";
   public const int TotalNativeGroups_Index = 9;
   public const string TotalNativeGroups_JsonName = "totalNativeGroups";
   public const int TotalNativeImplicitGroups_Index = 10;
   public const string TotalNativeImplicitGroups_JsonName = "totalNativeImplicitGroups";
   /// <summary>
   /// Key-to-slot lookup for all eleven stats properties. For example,
   /// `Properties["blockedNativeUsers"]` is 8 and `Properties["totalNativeImplicitGroups"]` is 10.
   /// </summary>
   public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>() {
      {DomainGuid_JsonName, DomainGuid_Index}, {DomainName_JsonName, DomainName_Index}, {DomainState_JsonName, DomainState_Index}, {TotalSubdomains_JsonName, TotalSubdomains_Index}, {BlockedSubdomains_JsonName, BlockedSubdomains_Index}, {ValidSubdomains_JsonName, ValidSubdomains_Index}, {TotalNativeUsers_JsonName, TotalNativeUsers_Index}, {ValidNativeUsers_JsonName, ValidNativeUsers_Index}, {BlockedNativeUsers_JsonName, BlockedNativeUsers_Index}, {TotalNativeGroups_JsonName, TotalNativeGroups_Index}, {TotalNativeImplicitGroups_JsonName, TotalNativeImplicitGroups_Index} 
   });
}

/// <summary>
/// Schema for `AmEntityIdentification`: an entity's type, GUID and name plus its domain's GUID and
/// name, at slots 0 to 4.
/// </summary>
public static class AmEntityIdentification_Def {
   public const string Name = "AmEntityIdentification";
   public const int EntityType_Index = 0;
   public const string EntityType_JsonName = "entityType";
   public const int EntityGuid_Index = 1;
   public const string EntityGuid_JsonName = "entityGuid";
   public const int EntityName_Index = 2;
   public const string EntityName_JsonName = "entityName";
   public const int DomainGuid_Index = 3;
   public const string DomainGuid_JsonName = "domainGuid";
   public const int DomainName_Index = 4;
   public const string DomainName_JsonName = "domainName";
   public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>() {
      {EntityType_JsonName, EntityType_Index}, {EntityGuid_JsonName, EntityGuid_Index}, {EntityName_JsonName, EntityName_Index}, {DomainGuid_JsonName, DomainGuid_Index}, {DomainName_JsonName, DomainName_Index} 
   });
}
