/*
 * Declares the JSON names and indexes of five properties, recordId, application, entity,
 * conditions and permissions, numbered 0 to 4 in that order, and a read-only Properties map from
 * each name to its index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.DS3.Shared; 
// Typical definition object
public static partial class UpdateAppPermissionsRequest_Def {
    public const string  Name = "UpdateAppPermissionsRequest"; 
    public const int RecordId_Index  = 0;
    public const string RecordId_JsonName = "recordId";
    public const int Application_Index  = 1;
    public const string Application_JsonName = "application";
    public const int Entity_Index  = 2;
    public const string Entity_JsonName = "entity";
    public const int Conditions_Index  = 3;
    public const string Conditions_JsonName = "conditions";
    public const int Permissions_Index  = 4;
    public const string Permissions_JsonName = "permissions";
    /// <summary>
    /// Keys repeat the JsonName constants as literals, so a renamed property must change in both
    /// places.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string,int> {
            { "recordId", RecordId_Index },
            { "application", Application_Index },
            { "entity", Entity_Index },
            { "conditions", Conditions_Index },
            { "permissions", Permissions_Index },
    });
}
