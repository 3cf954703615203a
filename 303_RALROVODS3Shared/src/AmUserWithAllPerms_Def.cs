/*
 * Holds the JSON name, index and name-to-index map for an AmUserWithAllPerms shape with id and
 * permIds.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmUserWithAllPerms_Def
{
    public const string Name = "AmUserWithAllPerms";

    public const int Id_Index = 0;
    public const string Id_JsonName = "id";

    public const int PermIds_Index = 1;
    public const string PermIds_JsonName = "permIds";

    /// <summary>
    /// Maps id to 0 and permIds to 1, behind a read-only wrapper.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { Id_JsonName,          Id_Index },
        { PermIds_JsonName,     PermIds_Index }
    });
}
