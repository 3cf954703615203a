/*
 * Holds the name and an empty JSON property table for SetMemberPermissionsResponse, which defines
 * no serialized fields.
 */
using RALROVO.Service.Shared;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared
{
        public static class SetMemberPermissionsResponse_Def
        {
            public const string Name = "SetMemberPermissionsResponse";
            /// <summary>
            /// Empty, so no JSON name resolves to an index.
            /// </summary>
            public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
            {
            });
        }
}
